using System;

/// <summary>
/// Represents tween data wrapper
/// </summary>
public class TweenData
{
    public Action OnUpdate;

    /// <summary>
    /// A positive Speed overrides Time. The default -1 means Time is used.
    /// </summary>
    public float Speed = -1.0f;
    public float Time = 1.0f;
    public iTween.EaseType Easy = iTween.EaseType.linear;
}
