/*
 * Hands an implementer the list of kinder GameObjects to work with.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IKinderController
{
    void SetKinders( List<GameObject> kinders );
}
