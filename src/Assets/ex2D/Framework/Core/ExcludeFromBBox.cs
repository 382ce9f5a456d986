/*
 * A marker component: renderers on a game object that carries it are left out of
 * BoundsEvaluator.GetBounds.
 */
using UnityEngine;

public class ExcludeFromBBox : MonoBehaviour {
	
}
