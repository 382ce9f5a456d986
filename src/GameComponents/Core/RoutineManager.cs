/*
 * Steps a set of possibly nested coroutines by hand, outside Unity's scheduler. Each entry holds
 * its current enumerator and a chain of suspended parents. When a routine yields another
 * IEnumerator, later passes step the child, and when the child ends, the parent takes over again.
 * Callers invoke Update repeatedly, e.g. once per frame.
 */
using System.Collections;
using System.Collections.Generic;

public class RoutineManager
{
    private class RoutineEntry
    {
        public object Marker;
        public IEnumerator Active = null;
        /// <summary>
        /// Forms a stack: each parent entry stores the enumerator to resume and its own parent.
        /// </summary>
        public RoutineEntry ParentRoutine = null;
    }

    List<RoutineEntry> m_activeRoutines = new List<RoutineEntry>();

    public void RunRoutine(IEnumerator routine)
    {
        RunRoutine(routine, null);
    }

    public void RunRoutine(IEnumerator routine, object marker)
    {
        m_activeRoutines.Add(new RoutineEntry
        {    
            Active = routine,
            Marker = marker
        });
    }

    public void StopRoutines(object marker)
    {
        // Uses object.Equals, so passing null stops every routine started without a marker.
        m_activeRoutines.RemoveAll(entry => Equals(entry.Marker, marker));
    }

    // True if one or more routines are active. Run until false.
    public bool Update()
    {
        List<RoutineEntry> toRemove = null;
        // Iterating a snapshot lets routines be added or stopped during a pass. The Contains check
        // skips entries removed earlier in the same pass.
        foreach (var entry in new List<RoutineEntry>(m_activeRoutines))
        {
            if (!m_activeRoutines.Contains(entry))
            {
                continue;
            }

            bool moveNextResult = entry.Active.MoveNext();
            if (!moveNextResult)
            {
                if (entry.ParentRoutine != null)
                {
                    // The resumed parent is not advanced in this pass. For example, if A yields B,
                    // B is stepped from the next pass, and once B ends, A continues one pass after
                    // that.
                    entry.Active = entry.ParentRoutine.Active;
                    entry.ParentRoutine = entry.ParentRoutine.ParentRoutine;
                }
                else
                {
                    if (toRemove == null)
                    {
                        toRemove = new List<RoutineEntry>();
                    }
                    toRemove.Add(entry);
                }
            }
            else
            {
                var current = entry.Active.Current;
                // Any other yielded value, including null, simply waits one pass.
                if (current is IEnumerator)
                {
                    var parentInfo = new RoutineEntry
                    {
                        Active = entry.Active, ParentRoutine = entry.ParentRoutine, Marker = entry.Marker
                    };
                    entry.Active = current as IEnumerator;
                    entry.ParentRoutine = parentInfo;
                }
            }
        }

        if (toRemove != null)
        {
            m_activeRoutines.RemoveAll(entry => toRemove.Contains(entry));
        }

        return m_activeRoutines.Count > 0;
    }
}
