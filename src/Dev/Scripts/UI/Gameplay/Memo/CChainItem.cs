/*
 * A draggable link in a chain puzzle where each item holds at most one child and one parent.
 * Dropping an item on another runs both connectors' filters, then AttachChild tweens the child
 * into place and AttachChildDone reports whether the order is correct, meaning the child's
 * ChainIndex is one more than its parent's. After each attach, the chain is walked up through
 * parents so a root can raise OnChainComplete. Only an unfixed item without a child can be
 * dragged, and dragging it first detaches it from its parent.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[ComponentDescription(Name = "Chain Item")]
/// <summary>
/// Represents concept of "chain item". Chain has head and tail, 
/// each item mast be connected with others.
/// </summary>
public class CChainItem : ComponentBase, IDragDestination, IDragSource, IEventsProvider
{
    public bool IsEnabled = true;
    
    public CChainConnector ConnectorParent;
    public CChainConnector ConnectorChild;

    public CChainObserver ChainObserver;

    public bool IsRoot;
    public bool IsFixed;

    public int ChainIndex;

    public string ItemUid = string.Empty;

    /// <summary>
    /// A value of zero or below makes ChainIsComplete always false.
    /// </summary>
    public int RequiredChainLength = -1; // must be specified for IsRoot = true only

    public EventPoint OnChildConnected = new EventPoint();
    public EventPoint OnInvalidChildConnected = new EventPoint();
    public EventPoint OnConectedAsChild = new EventPoint();

    public EventPoint OnChainComplete = new EventPoint ();

    private CChainItem m_parent;
    private CChainItem m_child;

    /// <summary>
    /// The child's z before attaching, which DetachChild puts back.
    /// </summary>
    private float m_childOldZ;

    /// <summary>
    /// Recorded in Start. DragStoped tweens the item back here over 0.5 s.
    /// </summary>
    private Vector3 m_storedPosition;

    #region IEventsProvider
    IList<EventPointDesc> IEventsProvider.EventPoints
    {
        get 
        {
            List<EventPointDesc> res = new List<EventPointDesc>();

            res.Add(new EventPointDesc() { Name = "Child Connected", EventPoint = OnChildConnected });
            res.Add(new EventPointDesc() { Name = "Invalid Child Connected", EventPoint = OnInvalidChildConnected });
            res.Add(new EventPointDesc() { Name = "Connected As Child", EventPoint = OnConectedAsChild });

            // The chain-complete event is only offered on roots, because only roots raise it.
            if (IsRoot)
            {
                res.Add(new EventPointDesc { Name = "Chain Complete", EventPoint = OnChainComplete });
            }

            return res;
        }
    }
    #endregion

    #region IDragSource, IDragDestination
    IDragSource IDragSource.StartDrag()
    {
        if (!IsEnabled)
        {
            return null;
        }

        // Only the tail of a chain can leave it, because an item with a child refuses the drag.
        // The parent link is cut before the drag starts.
        bool dragAccepted = !IsFixed && (m_child == null);

        if (dragAccepted && m_parent != null)
        {
            m_parent.DetachChild();
            m_parent = null;
        }

        if (dragAccepted)
        {
            Vector3 newPosition = transform.position;
            // While dragging, the item's depth is set from the main camera's z and near clip
            // plane, so Camera.main must exist.
            newPosition.z = Camera.main.transform.position.z + Camera.main.nearClipPlane + 10.1f;

            transform.position = newPosition;
        }

        return dragAccepted ? this : null;
    }

    void IDragSource.DragPerformed(IDragDestination dst)
    {
        // Records the drop target as the parent, and the target's PerformDrag records this item as
        // its child. A target that is not a CChainItem throws.
        m_parent = dst as CChainItem;
        
        if (m_parent == null)
        {
            throw new BrokenLogicException("Isn't CChain Item [{0}]", dst);
        }
    }

    void IDragSource.DragStoped()
    {
        MoveToStoredPosition();
    }

    /// <summary>
    /// A drop is accepted only if this item has no child, the source is a CChainItem, the source's
    /// parent connector accepts this item, and this item's child connector accepts the source. A
    /// missing connector on either side refuses the drop.
    /// </summary>
    bool IDragDestination.AcceptDrag(IDragSource source)
    {
        if (m_child != null)
        {
            return false;
        }

        var item = source as CChainItem;

        if (item == null)
        {
            return false;
        }

        // check for parent connection
        var connector = item.ConnectorParent;

        if (connector == null || !connector.CanConnect(this))
        {
            return false;
        }

        // check for child connection
        if (ConnectorChild == null || !ConnectorChild.CanConnect(item))
        {
            return false;
        }

        return true;
    }

    bool IDragDestination.PerformDrag(IDragSource source)
    {
        var sourceItem = source as CChainItem;

        AttachChild(sourceItem);

        return true;
    }
    #endregion

    #region Engine
    void Start()
    {
        if (ConnectorParent != null)
        {
            ConnectorParent.SetHost(this);
        }

        if (ConnectorChild != null)
        {
            ConnectorChild.SetHost(this);
        }

        m_storedPosition = transform.position;

        Utils.SetupDefaultCollider(gameObject);
    }
    #endregion

    #region Actions
    private void MoveToStoredPosition()
    {
        iTween.MoveTo(gameObject, Utils.Hash("position", m_storedPosition, "time", 0.5f, "easetype", "linear"));
    }
    #endregion

    public CChainItem Parent { get { return m_parent; } }
    public CChainItem Child { get { return m_child; } }

    /// <summary>
    /// Restores the child's pre-attach z and notifies the observer with both items before clearing
    /// the link.
    /// </summary>
    private void DetachChild()
    {
        if (m_child == null)
        {
            Logs.LogW("Call DetachChild on StackObject, but child isn't attached");
        }

        Vector3 newChildPosition = m_child.transform.position;
        newChildPosition.z = m_childOldZ;

        m_child.transform.position = newChildPosition;

        if (ChainObserver != null)
        {
            ChainObserver.NotifyDisconnected(this, m_child);
        }

        m_child = null;
    }

    /// <summary>
    /// Places the child so that its parent connector lands on this item's child connector. With
    /// this connector at (100, 50) and the child's connector at local (0, 20), the child goes to
    /// (100, 30).
    /// </summary>
    private Vector2 EvalChildAttachedPosition(CChainItem child) // world
    {
        var parentPos = MathUtils.V2FromV3(ConnectorChild.transform.position);
        var childPos = MathUtils.V2FromV3(child.ConnectorParent.transform.localPosition);

        return parentPos - childPos;
    }

    private void AttachChild(CChainItem child)
    {
        if (m_child != null)
        {
            throw new Exception(string.Format("Attempt to attach new child '{0}' to '{1}', but there is other child '{2}'", child, this, m_child));
        }

        m_child = child;

        Vector3 newChildPosition = child.transform.position;
        m_childOldZ = newChildPosition.z;
        // The child is placed one unit below this item's z.
        newChildPosition.z = transform.position.z - 1.0f;

        child.transform.position = newChildPosition;

        Vector2 childPos = EvalChildAttachedPosition(child);

        // The order check in AttachChildDone runs only after this 0.15 s tween completes, because
        // iTween calls it by name on this object.
        iTween.MoveTo(child.gameObject, Utils.Hash("position", new Vector3 (childPos.x, childPos.y, newChildPosition.z), 
                                                   "time", 0.15f, 
                                                   "easetype", "linear", 
                                                   "oncomplete", "AttachChildDone", 
                                                   "oncompletetarget", this.gameObject));
    }

    private void AttachChildDone()
    {
        // A parent with index 2 and a child with index 3 is a good order; any other pairing raises
        // OnInvalidChildConnected.
        bool goodOrder = Child.ChainIndex == ChainIndex + 1;

        if (ChainObserver != null)
        {
            ChainObserver.NotifyChanged(goodOrder);
        }

        if (goodOrder)
        {
            OnChildConnected.Raise(gameObject);
        }
        else
        {
            OnInvalidChildConnected.Raise(gameObject);
        }

        Child.OnConectedAsChild.Raise(Child.gameObject);

        // Starts at the new child and follows Parent links upward, so every ancestor, including
        // the root, checks whether its chain is now complete.
        ChainChanged(Child, goodOrder);
    }

    /// <summary>
    /// Only a root whose chain is complete raises OnChainComplete.
    /// </summary>
    private void NotifyChainChanged(bool isGood)
    {
        if (IsRoot && ChainIsComplete)
        {
            OnChainComplete.Raise(gameObject);
        }
    }

    private static void ChainChanged (CChainItem item, bool isGood)
    {
        item.NotifyChainChanged(isGood);

        if (item.Parent != null)
        {
            ChainChanged(item.Parent, isGood);
        }
    }

    /// <summary>
    /// Chain length
    /// </summary>
    public int ChainLength
    {
        get
        {
            int res = 1;

            // Counts this item plus all descendants, so root → a → b gives 3.
            return (m_child == null) ? res : res + m_child.ChainLength;
        }
    }

    /// <summary>
    /// Is chain valid
    /// </summary>
    public bool ChainIsValid
    {
        get
        {
            if (m_child == null)
            {
                return true;
            }

            // Valid only if every link down to the tail raises ChainIndex by exactly one.
            return m_child.ChainIndex == ChainIndex + 1 ? m_child.ChainIsValid : false;
        }
    }

    /// <summary>
    /// Is chain complete, for valid IsRoot items only
    /// </summary>
    public bool ChainIsComplete
    {
        // With RequiredChainLength 4, the chain is complete when it holds exactly 4 items with
        // indices rising by one at each link, such as 0, 1, 2, 3.
        get { return (RequiredChainLength <= 0) ? false : (ChainIsValid && ChainLength == RequiredChainLength); }
    }
}
