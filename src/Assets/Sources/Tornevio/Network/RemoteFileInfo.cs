/*
 * Plain data holder for one remote file or directory entry.
 */
using System;

namespace Tornevio.Network
{
    public class RemoteFileInfo
    {
        public string   Name;
        public DateTime DateTime;
        public bool     IsDirectory;
        public long     Size;
    }
}
