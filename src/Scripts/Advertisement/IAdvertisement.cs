/// <summary>
/// An ad that can be prefetched, shown, and asked whether it is visible.
/// </summary>
public interface IAdvertisement
{
    void Show();
    void Prefetch();
    bool IsVisible { get; }
}
