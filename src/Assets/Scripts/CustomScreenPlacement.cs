/*
 * Places the object by a list of entries chosen by platform or by screen aspect ratio, checked
 * each frame. A platform-specific entry that matches the running platform is applied every frame
 * and takes priority. Otherwise the aspect choice is redone only when the aspect changes: the
 * first entry within 0.1 of it is applied, or else the transform captured in Start is restored.
 * OnBeforeRelocated and OnRelocated messages are sent around that change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomScreenPlacement : MonoBehaviour
{
    [Serializable]
    public class PlacementEntry
    {
        public SceneLoader.SimplePlatform PlatformSpecific;
        public float ScreenAspectRatio = 1.0f;

        public Vector3 Position = Vector3.zero;
        public Vector2 Scaling = Vector2.one;

        public Vector3 Rotation = Vector3.zero;
        public bool EdState = true;

        /// <summary>
        /// Scaling sets x and y only, with z scale forced to 1; Rotation is taken as Euler angles
        /// in degrees.
        /// </summary>
        public static void Apply(Transform transform, PlacementEntry entry)
        {
            transform.position = entry.Position;
            transform.localScale = new Vector3(entry.Scaling.x, entry.Scaling.y, 1.0f);
            transform.rotation = Quaternion.Euler(entry.Rotation);
        }
    }

    public List<PlacementEntry> Entries;

    Vector3 m_initialPosition;
    Vector2 m_initialScaling;
    Quaternion m_initialRotation;

    /// <summary>
    /// Starts at 0, so the check in Start relocates on any real screen.
    /// </summary>
    float m_lastAspect;

    void Start()
    {
        m_initialPosition = transform.position;
        m_initialScaling = transform.localScale;
        m_initialRotation = transform.rotation;

        RelocateForCurrentState();
    }

    void Update()
    {
        RelocateForCurrentState();
    }

    bool IsCurrentPlatform(SceneLoader.SimplePlatform platform)
    {
        if (platform == SceneLoader.SimplePlatform.Any)
            return true;

        bool result = false;

        // Rebuilt on every call. PC covers only the Windows and macOS players, so other runtimes,
        // such as the editor, match only Any.
        Dictionary<SceneLoader.SimplePlatform, RuntimePlatform[]> platforms =
            new Dictionary<SceneLoader.SimplePlatform, RuntimePlatform[]>()
            {
                {SceneLoader.SimplePlatform.PC, new []{RuntimePlatform.WindowsPlayer, RuntimePlatform.OSXPlayer, }},
                {SceneLoader.SimplePlatform.Android, new []{RuntimePlatform.Android, }},
                {SceneLoader.SimplePlatform.iOS, new []{RuntimePlatform.IPhonePlayer, }},
                {SceneLoader.SimplePlatform.AllMobile, new []{RuntimePlatform.Android, RuntimePlatform.IPhonePlayer}}
            };

        RuntimePlatform[] supportedPlatforms;
        if (platforms.TryGetValue(platform, out supportedPlatforms))
        {
            result = Array.Exists(supportedPlatforms, p => p == Application.platform);
        }
        else result = false;
    
        return result;
    }

    void RelocateForCurrentState()
    {
        // Entries marked Any are skipped here. The aspect search below ignores PlatformSpecific,
        // so an entry for another platform can still be chosen by aspect.
        PlacementEntry entry = Entries.Find(e => e.PlatformSpecific != SceneLoader.SimplePlatform.Any && IsCurrentPlatform(e.PlatformSpecific));
        if (entry != null)
        {
            PlacementEntry.Apply(transform, entry);
            // Returning here leaves m_lastAspect unchanged and sends no relocation messages.
            return;
        }

        float currentAspect = (float) Screen.width/(float) Screen.height;
        if (m_lastAspect == currentAspect)
            return;

        gameObject.SendMessage("OnBeforeRelocated", SendMessageOptions.DontRequireReceiver);

        m_lastAspect = currentAspect;
        const float eps = 0.1f;

        // The first entry within 0.1 wins; e.g. 1920x1080 gives 1.778, which matches an entry of
        // 1.7 but not 1.6.
        entry = Entries.Find(e => Mathf.Abs(currentAspect - e.ScreenAspectRatio) <= eps);
        if (entry != null)
        {
            PlacementEntry.Apply(transform, entry);
        }
        else
        {
            // The restored z scale is 1 rather than the original z.
            transform.position = m_initialPosition;
            transform.localScale = new Vector3(m_initialScaling.x, m_initialScaling.y, 1.0f);
            transform.rotation = m_initialRotation;
        }

        gameObject.SendMessage("OnRelocated", SendMessageOptions.DontRequireReceiver);
    }
}
