// Stand-in for the Unity engine: legacy Animation, its states, clips and events (played as timed state).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has Clamp, equal to Once, which this enum lacks.
    /// </summary>
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public sealed class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> events = new List<AnimationEvent>();

        /// <summary>
        /// Settable here; Unity's is read-only.
        /// </summary>
        public float length { get; set; }
        /// <summary>
        /// Get-only here, so it is always Default, while Unity lets it be set.
        /// </summary>
        public WrapMode wrapMode { get; }

        public void AddEvent(AnimationEvent evt)
        {
            events.Add(evt);
        }
    }

    public sealed class AnimationState
    {
        internal float fade = -1f;
        private float clock;

        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip.length; } }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        internal void Start()
        {
            if (!enabled)
            {
                clock = Time.time;
            }
            enabled = true;
            fade = -1f;
        }

        internal void Stop()
        {
            enabled = false;
            time = 0f;
            fade = -1f;
        }

        internal void Advance(GameObject owner)
        {
            float dt = Time.time - clock;
            clock = Time.time;
            if (!enabled)
            {
                return;
            }
            float prev = time, len = length;
            time += dt * speed;
            WrapMode mode = wrapMode == WrapMode.Default ? clip.wrapMode : wrapMode;
            bool periodic = mode == WrapMode.Loop || mode == WrapMode.PingPong;
            bool end = !periodic && mode != WrapMode.ClampForever && (speed > 0f ? time >= len : speed < 0f && time <= 0f);
            if (end)
            {
                time = speed > 0f ? len : 0f;
            }
            foreach (AnimationEvent e in clip.events.ToArray())
            {
                float t = e.time;
                if (periodic && len > 0f)
                {
                    t += Math.Max(0f, (float)Math.Floor((Math.Min(prev, time) - t) / len)) * len;
                }
                for (; t <= Math.Max(prev, time); t += len)
                {
                    if (speed > 0f ? prev <= t && (t < time || end && t <= time) : t <= prev && (t > time || end && t >= time))
                    {
                        Send(owner, e);
                    }
                    if (!periodic || len <= 0f)
                    {
                        break;
                    }
                }
            }
            if (end || fade >= 0f && (fade -= dt) <= 0f)
            {
                Stop();
            }
        }

        /// <summary>
        /// A function with no receiver is skipped silently here, where Unity logs an error.
        /// </summary>
        private static void Send(GameObject owner, AnimationEvent e)
        {
            foreach (MonoBehaviour mb in owner.GetComponents<MonoBehaviour>())
            {
                for (Type type = mb.GetType(); type != null; type = type.BaseType)
                {
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (m.Name != e.functionName || ps.Length > 1)
                        {
                            continue;
                        }
                        Type p = ps.Length == 0 ? null : ps[0].ParameterType;
                        object arg = p == null ? null : p == typeof(AnimationEvent) ? e : p == typeof(float) ? e.floatParameter
                            : p == typeof(int) ? e.intParameter : p == typeof(string) ? e.stringParameter : (object)e.objectReferenceParameter;
                        owner.SendMessage(e.functionName, arg, SendMessageOptions.DontRequireReceiver);
                        return;
                    }
                }
            }
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        public bool playAutomatically = true;
        private AnimationClip defaultClip;
        private List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip
        {
            get { return defaultClip; }
            set
            {
                defaultClip = value;
                if (value != null && this[value.name] == null)
                {
                    AddClip(value, value.name);
                }
            }
        }

        public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState st = this[newName];
            if (st == null)
            {
                st = new AnimationState { name = newName };
                states.Add(st);
            }
            st.clip = clip;
        }

        public bool Play(string animation)
        {
            AnimationState st = this[animation];
            if (st == null)
            {
                return false;
            }
            // There are no layers here, so every other state stops, where Unity stops only the
            // same layer.
            foreach (AnimationState s in states)
            {
                if (s != st)
                {
                    s.Stop();
                }
            }
            st.Start();
            return true;
        }

        public void CrossFade(string animation)
        {
            AnimationState st = this[animation];
            if (st == null)
            {
                return;
            }
            foreach (AnimationState s in states)
            {
                if (s != st && s.enabled && s.fade < 0f)
                {
                    // Other states play on at full weight for 0.3 seconds of Time.time and then
                    // stop; Unity fades their weights out instead.
                    s.fade = 0.3f;
                }
            }
            st.Start();
        }

        public void Blend(string animation)
        {
            AnimationState st = this[animation];
            if (st != null)
            {
                // There are no weights here: the state just starts, where Unity blends its weight
                // toward a target.
                st.Start();
            }
        }

        public void Stop()
        {
            states.ForEach(s => s.Stop());
        }

        public bool IsPlaying(string name)
        {
            AnimationState st = this[name];
            return st != null && st.enabled;
        }

        public IEnumerator GetEnumerator()
        {
            return states.GetEnumerator();
        }

        internal override void EngineEnable(bool on)
        {
            Stop();
            if (on && playAutomatically && clip != null)
            {
                Play(clip.name);
            }
        }

        internal override void EngineUpdate()
        {
            foreach (AnimationState s in states.ToArray())
            {
                s.Advance(gameObject);
            }
        }
    }

    public partial class Component
    {
        public Animation animation { get { return GetComponent<Animation>(); } }
    }
}
