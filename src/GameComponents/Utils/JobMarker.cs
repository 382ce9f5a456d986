using System.Collections;
using UnityEngine;

// A job's end flag: SetDone marks it, WaitForDone waits for the mark and takes it, so the marker serves the next job.
public class JobMarker
{
    private bool m_isDone;

    public void SetDone()
    {
        m_isDone = true;
    }

    public Coroutine WaitForDone(MonoBehaviour host)
    {
        return host.StartCoroutine(Wait());
    }

    private IEnumerator Wait()
    {
        while (!m_isDone)
        {
            yield return null;
        }
        m_isDone = false;
    }
}
