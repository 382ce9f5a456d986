// Stand-in for the NGUI plugin: UIButton (enabled state through its collider).
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public bool isEnabled
    {
        get
        {
            Collider col = GetComponent<Collider>();
            return enabled && col != null && col.enabled;
        }
        set
        {
            Collider col = GetComponent<Collider>();
            if (col != null)
            {
                col.enabled = value;
            }
            else
            {
                enabled = value;
            }
        }
    }
}
