/// <summary>
/// The phases one touch passes through, from its start, through its updates, to its end.
/// </summary>
public enum TouchState
{
    Began,
    Updated,
    Ended
}
