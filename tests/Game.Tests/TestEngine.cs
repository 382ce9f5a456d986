using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Shared test plumbing: a fresh engine and a temporary data folder for every test, and the scene parts the areas share.
public abstract class EngineTest : IDisposable
{
    protected readonly string DataPath;
    readonly List<GEvents.ISubscriber> m_subs = new List<GEvents.ISubscriber>();

    protected EngineTest()
    {
        // Starts from a fresh engine so nothing left by an earlier test leaks in; tests share this
        // state, hence no parallel runs.
        Engine.Reset();
        // A new folder per test, so saved files never carry over between tests.
        DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Application.persistentDataPath = DataPath;
    }

    public void Dispose()
    {
        // Drops the handlers added through Watch so they never fire in a later test.
        m_subs.ForEach(s => s.Unsubscribe());
        Engine.Reset();
        // A failed cleanup must not fail the test; the folder is then left behind.
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }

    // Records the objects an event point hands to it, as any attached action would get them.
    public class RecordAction : ActionBase
    {
        public List<string> Got = new List<string>();
        protected override void DoActionImpl(GameObject target) { Got.Add(target.name); }

        public static RecordAction On(EventPoint point, GameObject host)
        {
            var rec = host.AddComponent<RecordAction>();
            point.AttachedActions.Add(rec);
            return rec;
        }
    }

    protected static T Make<T>(string name = null) where T : Component
    {
        return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
    }

    // An object as a loaded scene holds it: built inactive, its fields set, then activated (Awake sees them all).
    protected static T Scene<T>(string name = null, Action<T> setup = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        // Kept inactive until setup has run, so Awake sees the fields already set.
        go.SetActive(false);
        T c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    protected static GameObject Scene(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (Type t in components) go.AddComponent(t);
        go.SetActive(true);
        return go;
    }

    // A scene object at (x, y, z) with a square box collider, then T.
    protected static T Put<T>(string name, float x, float y, float z = 0, float size = 60, Action<T> setup = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = new Vector3(x, y, z);
        go.AddComponent<BoxCollider>().size = new Vector3(size, size, 1);
        T c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    // The main orthographic camera at the origin; 384: 1 world unit = 1 pixel, the origin at the screen centre (512, 384).
    protected static Camera MainCamera(float size = 384)
    {
        // Camera.main finds it by this tag; at z = -10 it sits in front of objects at z = 0.
        return Scene<Camera>("Main Camera", c => { c.tag = "MainCamera"; c.orthographic = true; c.orthographicSize = size; c.transform.position = new Vector3(0, 0, -10); });
    }

    // The page input: main camera, touches, picking and the page input dispatcher.
    protected static void TouchRig(float size = 384)
    {
        MainCamera(size);
        Scene("Input", typeof(TouchController), typeof(PickingHelper), typeof(PageInput));
    }

    // The mouse at a screen point with its button down or up, then a frame.
    protected static void Mouse(Vector3 screen, bool down, float dt = 0.02f)
    {
        Input.SetMousePosition(screen);
        Input.SetMouseButton(0, down);
        Engine.Step(dt);
    }

    /// <summary>
    /// Needs MainCamera first, since Camera.main must find a camera.
    /// </summary>
    protected static void Press(Vector3 world, bool down, float dt = 0.02f) { Mouse(Camera.main.WorldToScreenPoint(world), down, dt); }

    protected static void Tap(Vector3 world, float then = 0)
    {
        Press(world, true);
        Press(world, false);
        // With no time given, nothing runs after the release frame.
        if (then > 0) Engine.Run(then);
    }

    /// <summary>
    /// One channel at 1000 Hz, so samples equal milliseconds: 0.1 s gives 100 samples, with the
    /// fraction dropped.
    /// </summary>
    protected static AudioClip Clip(string name, float seconds = 0.1f) { return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false); }

    // The scene's sound manager with its named channels.
    protected static SoundManager Channels(params string[] names)
    {
        return Scene<SoundManager>("SoundManager", m =>
        {
            foreach (string name in names)
            {
                var channel = new GameObject(name).AddComponent<SoundChannel>();
                channel.ChannelName = name;
                // Parented while the manager is still inactive, so its Awake finds every channel.
                channel.transform.parent = m.transform;
            }
        });
    }

    // Subscribes for the rest of the test; without a handler, records the events.
    protected List<T> Watch<T>(Action<T> handler = null) where T : GEvents.ActionEvent<T>
    {
        var got = new List<T>();
        // With a handler given, the returned list stays empty.
        m_subs.Add(GEvents.I.Subscribe<T>(handler ?? got.Add));
        return got;
    }
}
