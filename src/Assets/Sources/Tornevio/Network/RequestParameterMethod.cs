namespace Tornevio.Network
{
    /// <summary>
    /// Selects the HTTP method used to pass request parameters.
    /// </summary>
    public enum RequestParameterMethod
    {
        Get,
        Post,
    }
}
