/*
 * Applies Scale to the exSprite of the given object whenever the action runs.
 */
using UnityEngine;


public class ChangeSpriteScale : MonoBehaviour, IAction1<GameObject>
{
    public Vector2 Scale = Vector2.one;

    public void DoAction(GameObject obj)
    {
        obj.SafeAccessComponentNw<exSprite>(s =>
        {
            s.scale = Scale;
        });
    }
}
