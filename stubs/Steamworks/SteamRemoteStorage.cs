// Stand-in for Steamworks.NET's SteamRemoteStorage (the Steam client and its cloud cannot be had
// here): the user's remote files are files in a folder on this machine (SteamworksHost
// .RemoteStorageFolder). As on Steam: names are lower-cased, a file holds at most 100 MiB, and all
// files together stay within the quota (SteamworksHost.RemoteStorageQuota); a name that would leave
// the folder is refused.
using System;
using System.IO;

namespace Steamworks {
    public static class SteamRemoteStorage {
        private const int k_unMaxCloudFileChunkSize = 100 * 1024 * 1024;
        private const int k_cchFilenameMax = 260;
        private static readonly object s_Lock = new object();

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData) {
            string path = PathOf(pchFile);
            if (path == null || pvData == null || cubData < 0 || cubData > pvData.Length || cubData > k_unMaxCloudFileChunkSize) {
                return false;
            }
            lock (s_Lock) {
                try {
                    long old = File.Exists(path) ? new FileInfo(path).Length : 0L;
                    if ((ulong)(UsedBytes() - old + cubData) > SteamworksHost.RemoteStorageQuota) {
                        return false;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write)) {
                        stream.Write(pvData, 0, cubData);
                    }
                    return true;
                } catch (IOException) {
                    return false;
                } catch (UnauthorizedAccessException) {
                    return false;
                }
            }
        }

        // Reads up to cubDataToRead bytes (no more than pvData holds); the count read, 0 for a
        // missing file.
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead) {
            string path = PathOf(pchFile);
            if (path == null || pvData == null || cubDataToRead <= 0) {
                return 0;
            }
            lock (s_Lock) {
                try {
                    if (!File.Exists(path)) {
                        return 0;
                    }
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                        int wanted = Math.Min(cubDataToRead, pvData.Length);
                        int read = 0;
                        int n;
                        while (read < wanted && (n = stream.Read(pvData, read, wanted - read)) > 0) {
                            read += n;
                        }
                        return read;
                    }
                } catch (IOException) {
                    return 0;
                } catch (UnauthorizedAccessException) {
                    return 0;
                }
            }
        }

        public static bool FileExists(string pchFile) {
            string path = PathOf(pchFile);
            lock (s_Lock) {
                return path != null && File.Exists(path);
            }
        }

        public static int GetFileSize(string pchFile) {
            string path = PathOf(pchFile);
            lock (s_Lock) {
                return path != null && File.Exists(path) ? (int)new FileInfo(path).Length : 0;
            }
        }

        public static bool GetQuota(out ulong pnTotalBytes, out ulong puAvailableBytes) {
            lock (s_Lock) {
                pnTotalBytes = SteamworksHost.RemoteStorageQuota;
                ulong used = (ulong)UsedBytes();
                puAvailableBytes = used >= pnTotalBytes ? 0UL : pnTotalBytes - used;
                return true;
            }
        }

        private static long UsedBytes() {
            string folder = SteamworksHost.RemoteStorageFolder;
            if (!Directory.Exists(folder)) {
                return 0L;
            }
            long used = 0L;
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories)) {
                used += new FileInfo(file).Length;
            }
            return used;
        }

        // The file's place in the folder, or null for a name that is empty, too long or would
        // leave the folder.
        private static string PathOf(string name) {
            if (string.IsNullOrEmpty(name) || name.Length >= k_cchFilenameMax || name.IndexOf('\0') >= 0) {
                return null;
            }
            string folder = SteamworksHost.RemoteStorageFolder;
            string path;
            try {
                path = Path.GetFullPath(Path.Combine(folder, name.Replace('\\', '/').ToLowerInvariant()));
            } catch (ArgumentException) {
                return null;
            } catch (NotSupportedException) {
                return null;
            }
            string root = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return path.StartsWith(root, StringComparison.Ordinal) ? path : null;
        }
    }
}
