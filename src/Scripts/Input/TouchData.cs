using UnityEngine;

/// <summary>
/// Low leve data container for multi touch system.
/// I've created own class, but can be update to use native unity touch structure
/// in any day.
/// </summary>
public class TouchData
{
    /// <summary>
    /// uniqie identifier per touch.
    /// </summary>
    public int Uid;

    /// <summary>
    /// Touch location
    /// </summary>
    public Vector2 Position;

    /// <summary>
    /// Detla position. Returns zero if phase is Began.
    /// </summary>
    public Vector2 DeltaPosition; 

    /// <summary>
    /// Touch phase.
    /// Began: Finger touched the screen
    /// Updated: Finger is dragging. 
    /// Ended: Finger released; this is the last update that the system will give for this finger
    /// </summary>
    public TouchState State; // A phase of a Touch.

    /// <summary>
    /// debug method
    /// </summary>
    public override string ToString()
    {
        // For debugging only. Vector2 adds its own parentheses inside the brackets, for example
        // "pos:[(10.0, 20.0)]".
        return string.Format("id:{0}, pos:[{1}], d:[{2}], ({3})", Uid, Position, DeltaPosition, State);
    }
}
