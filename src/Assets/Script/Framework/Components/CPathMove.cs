/*
 * Moves the object along the Path transforms over Time seconds and then raises OnComplete. iTween
 * tweens a value linearly from 0 to 100, and each update places the object at that percentage of
 * the path. In the editor it draws the path and a wire sphere at each point.
 */
using static GEvents;
using UnityEngine;

[ComponentDescription(Name = "Path Moved Logic Component")]
public class CPathMove : ComponentBase
{
    public float Time;
    public Color PathColor;
    public Color PointColor;
    public Transform[] Path;

    public EventPoint OnComplete = new EventPoint();

    void Start()
    {
        // iTween calls OnMoveUpdate and OnMoveEnd on this object by name, so renaming those
        // methods stops the updates and the completion event.
        iTween.ValueTo(gameObject, Utils.Hash("from", 0f,
                                              "to", 100f,
                                              "time", Time,
                                              "easetype", iTween.EaseType.linear,
                                              "onupdate", "OnMoveUpdate",
                                              "onupdatetarget", gameObject,
                                              "oncomplete", "OnMoveEnd",
                                              "force_ignore_physics", true,
                                              "oncompletetarget", gameObject));
    }

    void OnMoveUpdate(float value)
    {
        // Turns the 0 to 100 value into the 0 to 1 fraction PutOnPath takes; e.g. 25 puts the
        // object a quarter of the way along.
        iTween.PutOnPath(gameObject, Path, value/100f);
    }

    void OnMoveEnd()
    {
        OnComplete.Raise(gameObject);
    }

    void OnDrawGizmos()
    {
        // Fewer than two points form no path to draw.
        if (Path.Length < 2)
            return;

        iTween.DrawPathGizmos(Path, PathColor);

        Gizmos.color = PointColor;
        foreach (var point in Path)
            Gizmos.DrawWireSphere(point.position, 20);
    }
}
