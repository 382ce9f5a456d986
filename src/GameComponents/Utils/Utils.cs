/*
 * Assorted helpers: Hashtables from key/value pairs, a default box collider, coroutine wrappers
 * (cancellable, delayed, waiting on a predicate), UTF-8 conversion, lowercase hex and MD5. The
 * cancellable wrapper shares a CoroutineInfo with the caller: Break sets IsDone, the wrapper stops
 * before the routine's next step, and IsDone also turns true when the routine finishes.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class Utils
{
    public interface ICoroutineInfo
    {
        bool IsDone { get; }
        void Break();
    }

    private class CoroutineInfo : ICoroutineInfo
    {
        public bool IsDone { get; set; }

        public void Break()
        {
            IsDone = true;
        }
    }

    /// <summary>
    /// Arguments alternate key, value; an odd last argument is dropped and a repeated key keeps its
    /// last value: Hash("a", 1, "b") gives {a: 1}.
    /// </summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable result = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            result[args[i]] = args[i + 1];
        }
        return result;
    }

    /// <summary>
    /// An existing collider is left as it is; the box is fitted to the mesh bounds only when a mesh
    /// with vertices exists, else it keeps AddComponent's default size.
    /// </summary>
    public static void SetupDefaultCollider(GameObject go)
    {
        if (go.collider != null)
        {
            return;
        }
        BoxCollider box = go.AddComponent<BoxCollider>();
        MeshFilter filter = go.GetComponent<MeshFilter>();
        if (filter != null && filter.sharedMesh != null && filter.sharedMesh.vertexCount > 0)
        {
            box.center = filter.sharedMesh.bounds.center;
            box.size = filter.sharedMesh.bounds.size;
        }
    }

    public static Coroutine StartWrappedCoroutine(MonoBehaviour host, IEnumerator routine, out ICoroutineInfo info)
    {
        CoroutineInfo wrapped = new CoroutineInfo();
        info = wrapped;
        return host.StartCoroutine(Wrap(routine, wrapped));
    }

    private static IEnumerator Wrap(IEnumerator routine, CoroutineInfo info)
    {
        // Checking IsDone before MoveNext means a Break takes effect when the routine would next
        // resume; the yield in progress still finishes.
        while (!info.IsDone && routine.MoveNext())
        {
            yield return routine.Current;
        }
        info.IsDone = true;
    }

    public static Coroutine DoWithDelay(MonoBehaviour host, float delay, Action action)
    {
        return host.StartCoroutine(Delay(delay, action));
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so a timeScale of 0 holds the action back.
    /// </summary>
    private static IEnumerator Delay(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    public static Coroutine WaitPredicate(this MonoBehaviour host, Func<bool> predicate, Action action)
    {
        return host.StartCoroutine(WaitFor(predicate, action));
    }

    private static IEnumerator WaitFor(Func<bool> predicate, Action action)
    {
        // The predicate is tested at once and then once per frame; a null action just ends the
        // wait.
        while (!predicate())
        {
            yield return null;
        }
        if (action != null)
        {
            action();
        }
    }

    public static string StringFromBytes(byte[] bytes)
    {
        return StringFromBytes(bytes, Encoding.UTF8);
    }

    public static string StringFromBytes(byte[] bytes, Encoding encoding)
    {
        return encoding.GetString(bytes);
    }

    public static byte[] StringToBytes(string text)
    {
        return Encoding.UTF8.GetBytes(text);
    }

    public static string FormatBytesAsString(byte[] bytes)
    {
        // Two lowercase hex digits per byte: {0x0A, 0xFF} gives "0aff".
        return Convert.ToHexStringLower(bytes);
    }

    /// <summary>
    /// Each call makes a new instance, which the caller disposes.
    /// </summary>
    public static HashAlgorithm GetMD5()
    {
        return MD5.Create();
    }
}
