/*
 * Declares the events raised while other-games data loads. StartLoading and FinishLoading bracket
 * the whole load, GamesDataLoaded carries entries before their images exist, and
 * FinishInitializeData carries the final list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;

public static class OtherGamesEvents
{
    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
    public class StartLoading : GEvents.ActionEvent<StartLoading>
    {}

    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
    public class FinishLoading : GEvents.ActionEvent<FinishLoading>
    {}

    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
    public class GamesDataLoaded : GEvents.ActionEvent<GamesDataLoaded>
    {
        /// <summary>
        /// Entries with Texture unset; images follow later.
        /// </summary>
        public List<OtherGamesDataProvider.GameEntry> GameEntries;
    }

    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
    public class GameIconLoaded : GEvents.ActionEvent<GameIconLoaded>
    {
        public string Title;
        public Texture2D TextureIcon;
    }

    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
    public class FinishInitializeData : GEvents.ActionEvent<FinishInitializeData>
    {
        /// <summary>
        /// Entries with textures read from the cache, or null when none could be loaded.
        /// </summary>
        public List<OtherGamesDataProvider.GameEntry> GameEntries;
    }
}
