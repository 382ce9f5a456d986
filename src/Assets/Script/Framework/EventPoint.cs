/*
 * Keeps a list of actions that run when the point is raised. Raise marks the point as raised, runs
 * each action not flagged DontUse, and drops every action flagged Once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EventPoint
  {
    [Serializable]
    public class EditorState
    {
        public bool FoldoutIsOpened = false;
        public bool IsDragOver = false;
    }

    private bool m_isRaised = false;

    [HideInInspector]
    public EditorState EdState = new EditorState();

    public List<ActionBase> AttachedActions = new List<ActionBase>();

    public void Raise(GameObject go)
    {
      m_isRaised = true;
      
      AttachedActions.RemoveAll(a => {
            if (!a.DontUse)
            {
                a.DoAction(go);
            }
            // Removal depends only on Once, so a Once action flagged DontUse is dropped without
            // ever running.
            return a.Once;
        });
    }

    public bool IsRaised 
    { 
      get 
      { 
        return m_isRaised; 
      } 
    }
}
