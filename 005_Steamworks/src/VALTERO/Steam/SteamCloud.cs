using System;
using Steamworks;
using UnityEngine;
using VALTERO.Logging;

namespace VALTERO.Steam
{
    /// <summary>
    /// The save files in the user's Steam Cloud (Steam remote storage). The platform adds it when
    /// the configuration uses the cloud; GetStorageElement and CloudFile touch no engine object, so
    /// they can be used from worker jobs.
    /// </summary>
    public class SteamCloud : MonoBehaviour
    {
        private static ILogContext Log = new LogContext (typeof (SteamCloud).FullName);

        private void Awake ()
        {
            ulong totalBytes;
            ulong availableBytes;
            if (SteamRemoteStorage.GetQuota (out totalBytes, out availableBytes)) {
                Log.I ("Steam cloud: {0} of {1} bytes free", availableBytes, totalBytes);
            } else {
                Log.W ("Steam cloud quota could not be read");
            }
        }

        /// <summary>
        /// The named file as now stored in the cloud, or null when there is no such file.
        /// </summary>
        public CloudFile GetStorageElement (string name)
        {
            if (!SteamRemoteStorage.FileExists (name)) {
                return null;
            }
            CloudFile file = new CloudFile (name);
            file.Update (false);
            return file;
        }

        /// <summary>
        /// The content of one cloud file, held here: Write replaces it, Read gives it, and Update
        /// exchanges it with the cloud (true stores it there, false loads it from there). A new
        /// CloudFile is empty until then.
        /// </summary>
        public class CloudFile
        {
            private readonly string name;
            private byte[] data = new byte[0];

            public CloudFile (string name)
            {
                this.name = name;
            }

            /// <summary>
            /// The number of bytes held.
            /// </summary>
            public int Size
            {
                get { return data.Length; }
            }

            public byte[] Read ()
            {
                return (byte[])data.Clone ();
            }

            /// <summary>
            /// Takes the first length bytes of buffer as the new content. False, keeping the old
            /// content, when length does not fit the buffer or the cloud has no room for it
            /// (its free bytes plus what this file takes there now).
            /// </summary>
            public bool Write (byte[] buffer, int length)
            {
                if (buffer == null || length < 0 || length > buffer.Length) {
                    return false;
                }
                ulong totalBytes;
                ulong availableBytes;
                if (!SteamRemoteStorage.GetQuota (out totalBytes, out availableBytes)
                    || (ulong)length > availableBytes + (ulong)SteamRemoteStorage.GetFileSize (name)) {
                    Log.E ("No room in the Steam cloud for {0} bytes of {1}", length, name);
                    return false;
                }
                byte[] copy = new byte[length];
                Array.Copy (buffer, copy, length);
                data = copy;
                return true;
            }

            /// <summary>
            /// True stores the content in the cloud, false loads the cloud's copy (empty when
            /// there is none). False when the store failed.
            /// </summary>
            public bool Update (bool toCloud)
            {
                if (toCloud) {
                    bool written = SteamRemoteStorage.FileWrite (name, data, data.Length);
                    if (!written) {
                        Log.E ("Could not store {0} in the Steam cloud", name);
                    }
                    return written;
                }
                byte[] loaded = new byte[SteamRemoteStorage.GetFileSize (name)];
                int read = loaded.Length == 0 ? 0 : SteamRemoteStorage.FileRead (name, loaded, loaded.Length);
                if (read < loaded.Length) {
                    Array.Resize (ref loaded, read);
                }
                data = loaded;
                return true;
            }
        }
    }
}
