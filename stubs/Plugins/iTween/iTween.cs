// Stand-in for the iTween plugin: tweens as components (move, scale, rotate, punch, value) with easing, loops and callbacks.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only ten of iTween's ease types exist here, so a string naming any other one falls back to
    /// the default easeOutExpo.
    /// </summary>
    public enum EaseType { easeInQuad, easeOutQuad, easeOutCubic, easeInOutCubic, easeOutExpo, easeInOutExpo, easeOutCirc, linear, easeInOutBack, easeOutElastic }

    public enum LoopType { none, loop, pingPong }

    enum Kind { MoveTo, MoveBy, ScaleTo, RotateBy, PunchScale, PunchRotation, Value }

    Hashtable args;
    Kind kind;
    EaseType ease;
    LoopType loopType;
    float time, delay, wait, runningTime, percentage, fromF, toF;
    bool isLocal, running, reverse, looped, paused, disposed;
    Vector3 from, to, last;
    Vector3[] path;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(args.Length / 2);
        // An odd trailing argument is silently dropped here, whereas iTween logs an error and
        // returns null.
        for (int i = 0; i < args.Length - 1; i += 2)
        {
            table.Add(args[i], args[i + 1]);
        }
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveTo); }

    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveBy); }

    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.ScaleTo); }

    public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }

    public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, Kind.RotateBy); }

    public static void PunchScale(GameObject target, Hashtable args) { Launch(target, args, Kind.PunchScale); }

    public static void PunchRotation(GameObject target, Hashtable args) { Launch(target, args, Kind.PunchRotation); }

    public static void PunchRotation(GameObject target, Vector3 amount, float time) { PunchRotation(target, Hash("amount", amount, "time", time)); }

    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value); }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.Dispose();
        }
    }

    public static void Pause(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.paused = true;
        }
    }

    public static void Resume(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.paused = false;
        }
    }

    public static int Count(GameObject target)
    {
        return Array.FindAll(target.GetComponents<iTween>(), t => !t.disposed).Length;
    }

    public static void PutOnPath(GameObject target, Vector3[] path, float percent)
    {
        target.transform.position = Interp(ControlPoints(path), percent);
    }

    public static void PutOnPath(GameObject target, Transform[] path, float percent)
    {
        PutOnPath(target, Positions(path), percent);
    }

    /// <summary>
    /// Draws nothing in this stub, whereas iTween draws the path as gizmo lines.
    /// </summary>
    public static void DrawPathGizmos(Transform[] path, Color color)
    {
    }

    static void Launch(GameObject target, Hashtable args, Kind kind)
    {
        // Keys this stub never reads, such as ignoretimescale or looktarget, are stored but have
        // no effect, although iTween honours them.
        Hashtable clean = new Hashtable();
        foreach (DictionaryEntry e in args)
        {
            clean[e.Key.ToString().ToLowerInvariant()] = e.Value is int || e.Value is double ? Convert.ToSingle(e.Value) : e.Value;
        }
        iTween tween = target.AddComponent<iTween>();
        tween.args = clean;
        tween.kind = kind;
        tween.time = tween.Float("time", 1f);
        tween.delay = tween.Float("delay", 0f);
        tween.isLocal = tween.Bool("islocal", false);
        tween.ease = Parse("easetype", clean, EaseType.easeOutExpo);
        tween.loopType = Parse("looptype", clean, LoopType.none);
    }

    static T Parse<T>(string key, Hashtable args, T fallback) where T : struct
    {
        object value = args[key];
        T parsed;
        if (value is T)
        {
            return (T)value;
        }
        return value is string && Enum.TryParse((string)value, true, out parsed) ? parsed : fallback;
    }

    float Float(string key, float fallback)
    {
        return args.Contains(key) ? Convert.ToSingle(args[key]) : fallback;
    }

    bool Bool(string key, bool fallback)
    {
        return args.Contains(key) ? (bool)args[key] : fallback;
    }

    Vector3 Amount()
    {
        Vector3 amount = args["amount"] is Vector3 ? (Vector3)args["amount"] : Vector3.zero;
        amount.x = Float("x", amount.x);
        amount.y = Float("y", amount.y);
        amount.z = Float("z", amount.z);
        return amount;
    }

    void Start()
    {
        wait = delay;
        if (wait <= 0f)
        {
            TweenStart();
        }
    }

    void Update()
    {
        if (disposed || paused)
        {
            return;
        }
        if (!running)
        {
            if (wait > 0f && (wait -= Time.deltaTime) <= 0f)
            {
                TweenStart();
            }
            return;
        }
        if (reverse ? percentage > 0f : percentage < 1f)
        {
            Apply();
            Callback("onupdate");
            runningTime += Time.deltaTime;
            percentage = reverse ? 1f - runningTime / time : runningTime / time;
        }
        else
        {
            Complete();
        }
    }

    void TweenStart()
    {
        Callback("onstart");
        if (!looped)
        {
            ConflictCheck();
            if (disposed)
            {
                return;
            }
            Generate();
        }
        running = true;
    }

    void ConflictCheck()
    {
        foreach (iTween other in GetComponents<iTween>())
        {
            if (other.kind == Kind.Value)
            {
                return;
            }
            if (other != this && other.running && !other.disposed && other.kind == kind)
            {
                if (Same(other.args, args))
                {
                    Dispose();
                }
                else
                {
                    other.Dispose();
                }
                return;
            }
        }
    }

    static bool Same(Hashtable a, Hashtable b)
    {
        if (a.Count != b.Count)
        {
            return false;
        }
        foreach (DictionaryEntry e in a)
        {
            if (!b.Contains(e.Key) || !Equals(e.Value, b[e.Key]))
            {
                return false;
            }
        }
        return true;
    }

    void Generate()
    {
        Transform tr = transform;
        float distance;
        switch (kind)
        {
            case Kind.MoveTo:
                from = isLocal ? tr.localPosition : tr.position;
                if (args.Contains("path"))
                {
                    Vector3[] given = args["path"] is Transform[] ? Positions((Transform[])args["path"]) : (Vector3[])args["path"];
                    bool plotStart = (from - given[0]).magnitude > 1e-5f && Bool("movetopath", true);
                    Vector3[] points = new Vector3[given.Length + (plotStart ? 1 : 0)];
                    points[0] = from;
                    Array.Copy(given, 0, points, plotStart ? 1 : 0, given.Length);
                    path = ControlPoints(points);
                    distance = PathLength(path);
                }
                else
                {
                    // Only position or path is read here, and iTween's separate x, y and z keys
                    // are ignored; with neither key set, to equals from and the object stays put.
                    object position = args["position"];
                    to = position is Transform ? ((Transform)position).position : position is Vector3 ? (Vector3)position : from;
                    distance = (to - from).magnitude;
                }
                break;
            case Kind.ScaleTo:
                from = tr.localScale;
                // Only the scale key is read; iTween also accepts separate x, y and z keys, which
                // this stub does not read.
                to = args["scale"] is Transform ? ((Transform)args["scale"]).localScale : (Vector3)args["scale"];
                distance = (to - from).magnitude;
                break;
            case Kind.Value:
                fromF = Float("from", 0f);
                toF = Float("to", 0f);
                distance = Math.Abs(toF - fromF);
                break;
            default:
                from = kind == Kind.PunchScale ? tr.localScale : Vector3.zero;
                to = kind == Kind.RotateBy ? Amount() * 360f : Amount();
                last = Vector3.zero;
                distance = kind == Kind.PunchScale ? 0f : to.magnitude;
                break;
        }
        if (args.Contains("speed"))
        {
            time = distance / Float("speed", 1f);
        }
    }

    void Apply()
    {
        Transform tr = transform;
        float e = Ease(percentage);
        Vector3 v = from + (to - from) * e;
        switch (kind)
        {
            case Kind.MoveTo:
                if (path != null)
                {
                    v = Interp(path, Math.Clamp(e, 0f, 1f));
                    if (Bool("orienttopath", false))
                    {
                        // Looks a fixed 0.05 ahead on the path, whereas iTween takes this from a
                        // lookahead key that is ignored here.
                        Vector3 dir = Interp(path, Math.Clamp(Ease(Math.Min(1f, percentage + 0.05f)), 0f, 1f)) - v;
                        if (dir.magnitude > 1e-5f)
                        {
                            Quaternion look = Quaternion.LookRotation(dir, Vector3.up);
                            if (isLocal)
                            {
                                tr.localRotation = look;
                            }
                            else
                            {
                                tr.rotation = look;
                            }
                        }
                    }
                }
                if (isLocal)
                {
                    tr.localPosition = v;
                }
                else
                {
                    tr.position = v;
                }
                break;
            case Kind.MoveBy:
                tr.Translate(v - last);
                last = v;
                break;
            case Kind.ScaleTo:
                tr.localScale = v;
                break;
            case Kind.PunchScale:
                tr.localScale = from + to * Punch(percentage);
                break;
            case Kind.Value:
                args["onupdateparams"] = fromF + (toF - fromF) * e;
                break;
            default:
                if (kind == Kind.PunchRotation)
                {
                    v = to * Punch(percentage);
                }
                tr.localRotation = tr.localRotation * Quaternion.Euler(v - last);
                last = v;
                break;
        }
    }

    void Complete()
    {
        running = false;
        percentage = percentage > 0.5f ? 1f : 0f;
        Apply();
        if (kind == Kind.Value)
        {
            Callback("onupdate");
        }
        if (loopType == LoopType.none)
        {
            Dispose();
        }
        else
        {
            if (loopType == LoopType.loop)
            {
                percentage = 0f;
                Apply();
            }
            else
            {
                reverse = !reverse;
            }
            runningTime = 0f;
            looped = true;
            wait = delay;
            if (wait <= 0f)
            {
                TweenStart();
            }
        }
        Callback("oncomplete");
    }

    void Callback(string name)
    {
        string method = args[name] as string;
        GameObject target = args.Contains(name + "target") ? (GameObject)args[name + "target"] : gameObject;
        if (method == null || target == null)
        {
            return;
        }
        object param = args[name + "params"];
        if (param == null)
        {
            target.SendMessage(method, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            target.SendMessage(method, param, SendMessageOptions.DontRequireReceiver);
        }
    }

    void Dispose()
    {
        disposed = true;
        running = false;
        Destroy(this);
    }

    float Ease(float v)
    {
        switch (ease)
        {
            case EaseType.easeInQuad:
                return v * v;
            case EaseType.easeOutQuad:
                return -v * (v - 2f);
            case EaseType.easeOutCubic:
                v--;
                return v * v * v + 1f;
            case EaseType.easeInOutCubic:
                v *= 2f;
                if (v < 1f)
                {
                    return 0.5f * v * v * v;
                }
                v -= 2f;
                return 0.5f * (v * v * v + 2f);
            case EaseType.easeOutExpo:
                return 1f - MathF.Pow(2f, -10f * v);
            case EaseType.easeInOutExpo:
                v *= 2f;
                if (v < 1f)
                {
                    return 0.5f * MathF.Pow(2f, 10f * (v - 1f));
                }
                return 0.5f * (2f - MathF.Pow(2f, -10f * (v - 1f)));
            case EaseType.easeOutCirc:
                v--;
                return MathF.Sqrt(1f - v * v);
            case EaseType.easeInOutBack:
                float s = 1.70158f * 1.525f;
                v *= 2f;
                if (v < 1f)
                {
                    return 0.5f * (v * v * ((s + 1f) * v - s));
                }
                v -= 2f;
                return 0.5f * (v * v * ((s + 1f) * v + s) + 2f);
            case EaseType.easeOutElastic:
                if (v == 0f || v == 1f)
                {
                    return v;
                }
                return MathF.Pow(2f, -10f * v) * MathF.Sin((v - 0.075f) * (2f * MathF.PI) / 0.3f) + 1f;
            default:
                return v;
        }
    }

    static float Punch(float v)
    {
        return v == 0f || v == 1f ? 0f : MathF.Pow(2f, -10f * v) * MathF.Sin(v * (2f * MathF.PI) / 0.3f);
    }

    static Vector3[] Positions(Transform[] path)
    {
        return Array.ConvertAll(path, t => t.position);
    }

    static Vector3[] ControlPoints(Vector3[] path)
    {
        int n = path.Length + 2;
        Vector3[] pts = new Vector3[n];
        Array.Copy(path, 0, pts, 1, path.Length);
        pts[0] = pts[1] + (pts[1] - pts[2]);
        pts[n - 1] = pts[n - 2] + (pts[n - 2] - pts[n - 3]);
        if ((pts[1] - pts[n - 2]).magnitude < 1e-5f)
        {
            pts[0] = pts[n - 3];
            pts[n - 1] = pts[2];
        }
        return pts;
    }

    static Vector3 Interp(Vector3[] pts, float t)
    {
        int sections = pts.Length - 3;
        int cur = Math.Min((int)MathF.Floor(t * sections), sections - 1);
        float u = t * sections - cur;
        Vector3 a = pts[cur], b = pts[cur + 1], c = pts[cur + 2], d = pts[cur + 3];
        return ((d - a + (b - c) * 3f) * (u * u * u) + (a * 2f - b * 5f + c * 4f - d) * (u * u) + (c - a) * u + b * 2f) * 0.5f;
    }

    static float PathLength(Vector3[] pts)
    {
        float length = 0f;
        Vector3 prev = Interp(pts, 0f);
        int steps = (pts.Length - 2) * 20;
        for (int i = 1; i <= steps; i++)
        {
            Vector3 cur = Interp(pts, (float)i / steps);
            length += (cur - prev).magnitude;
            prev = cur;
        }
        return length;
    }
}
