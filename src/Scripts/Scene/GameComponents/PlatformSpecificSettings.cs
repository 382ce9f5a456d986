/// <summary>
/// Holds a platform enum: an Any value beside specific platforms.
/// </summary>
public static class PlatformSpecificSettings
{
    public enum Platforms
    {
        Any, PC, iOS, Android
    }
}
