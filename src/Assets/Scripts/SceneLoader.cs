/*
 * Chooses a scene to load from the entry list by the active platform and the screen aspect ratio.
 * It falls back to DefaultSceneName when no entry matches, and loads nothing, logging an error,
 * when more than one matches. Apply runs in Awake when ApplyAtStart is set. Before loading, it
 * stores the current level index under "OverridePageIndex" in CrossPageData.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneLoader : MonoBehaviour
{
    [System.Serializable]
    public class SceneEntry
    {
        public string SceneName;
        public SimplePlatform Platform;
        public List<float> AspectRatios = new List<float>();
    }

    public enum SimplePlatform
    {
        Any, PC, iOS, Android, AllMobile
    }

    public string DefaultSceneName = string.Empty;
    public bool ApplyAtStart = true;
    public List<SceneEntry> Scenes = new List<SceneEntry>();
    public float AspectRatioDiff = 0.025f;

    private void Awake()
    {
        if (ApplyAtStart == true)
        {
            Apply();
        }
    }

    public void Apply()
    {
        SimplePlatform platform = ActivePlatform;
        float currentAspect = (float)Screen.width / (float)Screen.height;
        List<SceneEntry> scenes = new List<SceneEntry>(Scenes);

        // Entries marked Any survive for every platform; all others must equal the active platform
        // exactly.
        scenes.RemoveAll((entry) => entry.Platform != SimplePlatform.Any && entry.Platform != platform);
        // An entry with no aspect ratios matches any screen; otherwise one listed ratio must lie
        // within AspectRatioDiff, for example 1920x1080 gives 1.7778, so 1.76 (difference 0.0178)
        // matches and 1.6 does not.
        scenes.RemoveAll((entry) => entry.AspectRatios.Count > 0 && entry.AspectRatios.Exists((aspect) => Mathf.Abs(aspect - currentAspect) <= AspectRatioDiff) == false);
        
        string sceneName = string.Empty;

        if (scenes.Count == 0)
        {
            sceneName = DefaultSceneName;
        }
        else if (scenes.Count > 1)
        {
            Debug.LogError(Logs.Fmt("There is more than one scene that is satisfy current criteria: platform={0}, aspect={1}", platform, currentAspect));
        }
        else
        {
            sceneName = scenes[0].SceneName;
        }

        // An empty result, including an empty default, leaves the current scene loaded.
        if (string.IsNullOrEmpty(sceneName) == false)
        {
            CrossPageData.SetData("OverridePageIndex", Application.loadedLevel);
            Application.LoadLevel(sceneName);
        }
    }

    public static SimplePlatform ActivePlatform
    {
        get
        {
            return Singleton<GameInfo>.Instance.SimulatedPlatform.ForScreenPlacement;
        }
    }
}
