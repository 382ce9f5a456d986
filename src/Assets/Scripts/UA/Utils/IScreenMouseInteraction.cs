/// <summary>
/// Receives mouse enter and leave notifications, both without arguments.
/// </summary>
public interface IScreenMouseInteraction
{
    void HandleMouseEnter();
    void HandleMouseLeave();
}
