// Stand-in for the NGUI plugin: NGUITools.
using UnityEngine;

public static class NGUITools
{
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        // A null go throws here, where NGUI returns null.
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.gameObject.GetComponent<T>();
            if (comp != null)
            {
                return comp;
            }
        }
        return null;
    }
}
