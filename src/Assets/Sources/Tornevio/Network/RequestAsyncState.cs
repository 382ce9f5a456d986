/*
 * Progress fields that RequestBase fills in while it reads a response body.
 */
namespace Tornevio.Network
{
    public class RequestAsyncState
    {
        public bool IsProcessed;
        public long TotalBytes;
        public long ReadBytes;
    }
}
