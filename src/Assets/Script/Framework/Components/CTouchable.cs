/*
 * Gives the object a default collider and raises OnTouch with itself as sender whenever a Touched
 * message reaches it.
 */
using static GEvents;
using UnityEngine;

[ComponentDescription(Name = "Touchable")]
[Page.AcquireInputEvents]
public class CTouchable : ComponentBase
{
    public EventPoint OnTouch = new EventPoint();

    void Awake()
    {
        Utils.SetupDefaultCollider(gameObject);
    }

    void Touched()
    {
        OnTouch.Raise(gameObject);
    }
}
