/*
 * Forwards a "Touched" message received by this object to Target, which need not handle it.
 */
using UnityEngine;

public class RedirectTouch : MonoBehaviour
{
    public GameObject Target;

    private void Touched()
    {
        Target.SendMessage("Touched", SendMessageOptions.DontRequireReceiver);
    }
}
