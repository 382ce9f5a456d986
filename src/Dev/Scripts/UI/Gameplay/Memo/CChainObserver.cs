/*
 * Acts as the shared observer for chain items, turning their attach and detach notifications into
 * scene event points. Start assigns it to every CChainItem that has no observer yet.
 */
using UnityEngine;


[ComponentDescription(Name = "Chain Observer")]
/// <summary>
/// Helps observe additional events
/// </summary>
public class CChainObserver : ComponentBase
{
    public EventPoint OnChainChangedGood = new EventPoint();
    public EventPoint OnChainChangetWrong = new EventPoint();

    public EventPoint OnChildDisconnected = new EventPoint();
    public EventPoint OnValidChildDisconnected = new EventPoint();
    public EventPoint OnInvalidChildDisconnected = new EventPoint();

    #region Engine
    void Start()
    {
        // Items that already have an observer assigned keep it, so only unassigned items fall back
        // to this one.
        object[] items = FindObjectsOfType(typeof(CChainItem));

        foreach (CChainItem item in items)
        {
            if (item.ChainObserver == null)
            {
                item.ChainObserver = this;
            }
        }
    }
    #endregion

    public void NotifyChanged(bool good)
    {
        if (good)
        {
            OnChainChangedGood.Raise(this.gameObject);
        }
        else
        {
            OnChainChangetWrong.Raise(this.gameObject);
        }
    }

    public void NotifyDisconnected(CChainItem parent, CChainItem child)
    {
        OnChildDisconnected.Raise(this.gameObject);

        // Uses the same order rule as attaching: a disconnect counts as valid when the parent's
        // index is exactly one below the child's.
        if (parent.ChainIndex == child.ChainIndex - 1)
        {
            OnValidChildDisconnected.Raise(this.gameObject);
        }
        else
        {
            OnInvalidChildDisconnected.Raise(this.gameObject);
        }
    }
}
