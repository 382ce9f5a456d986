/*
 * Turns every direct child of this object into a draggable collectable as the scene loads. Each
 * child gets a CCollectedItem that snaps back to its start when released, a sound that plays when
 * that return starts, and a CTouchable with its own touch sound. Because this runs in Awake, these
 * components exist before any Start method runs.
 */
using UnityEngine;

public class CollectItemAutoConstructor : MonoBehaviour {

    public bool BadItems = false;
    public string ItemUID = string.Empty;
    public AudioClip ReturnClip = null;
    public AudioClip TouchClip = null;

    void Awake()
    {
        foreach(Transform child in transform )
        {
            CCollectedItem ci = child.gameObject.AddComponent<CCollectedItem>();
            ci.AllowDrag = true;
            ci.IsBadItem = BadItems;
            ci.ReturnToStartPosition = true;
            ci.PlaceNearCameraOnCollected = false;
            ci.AllowUnCollect = false;
            if( !BadItems )
                ci.ItemUid = ItemsClass.GetItemUid( ItemUID );
            
            ActionPlaySound aps = child.gameObject.AddComponent<ActionPlaySound>();
            aps.Clip = ReturnClip;
            aps.SoundChannel = "Default";
            
            ci.OnReturnStart.AttachedActions.Add(aps);
            
            CTouchable ct = child.gameObject.AddComponent<CTouchable>();
            
            // A second ActionPlaySound is needed because the first one is already bound to the
            // return event with ReturnClip.
            aps = child.gameObject.AddComponent<ActionPlaySound>();
            aps.Clip = TouchClip;
            aps.SoundChannel = "Default";
            
            ct.OnTouch.AttachedActions.Add(aps);
        }
    }
}
