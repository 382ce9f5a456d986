/*
 * Advances stored level progress when a page reports that its game is done.
 */
using UnityEngine;
using static GEvents;

[EventsService]
public class GameProgressService
{

    [EventHandler]
    public void HandleGameIsDone( Page.GameIsDone ev )
    {
        int loadedLevel = Application.loadedLevel;
        int progressLevel = GameInfo.GetGameProgress();

        // Progress moves only when the finished scene is the furthest one reached and below the
        // last page. With progress at 3, finishing scene 3 stores 4. Finishing scene 2 changes
        // nothing, and at 12 the value stays put.
        if( loadedLevel == progressLevel 
           && loadedLevel < GameInfo.PagesCount )
        {
            GameInfo.SetGameProgress( loadedLevel + 1 );
        }
    }
}
