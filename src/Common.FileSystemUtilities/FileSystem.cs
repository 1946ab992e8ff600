using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Common.FileSystemUtilities
{
    /// <summary>
    /// Directory-tree helpers used by the commands that copy and remove target files.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>
        /// Sets the attributes of the files in the folder at path, and in all its subfolders when
        /// recursive is set.
        /// </summary>
        public static void SetFileAttributes(string path, bool recursive, FileAttributes attributes)
        {
            SearchOption option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (string file in Directory.GetFiles(path, "*", option))
            {
                File.SetAttributes(file, attributes);
            }
        }

        /// <summary>
        /// Copies the tree at source into destination, creating the folders it needs. An existing
        /// file is replaced only when overwrite is set; otherwise the copy fails on it.
        /// </summary>
        public static void CopyDirectory(string source, string destination, bool overwrite)
        {
            Directory.CreateDirectory(destination);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), overwrite);
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyDirectory(folder, Path.Combine(destination, Path.GetFileName(folder)), overwrite);
            }
        }

        /// <summary>
        /// Deletes the folder and everything below it.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            Directory.Delete(path, true);
        }

        /// <summary>
        /// Gives the 8.3 form of an existing path where the file system keeps one (Windows), and
        /// the path unchanged where it has none.
        /// </summary>
        public static string MakeShortPath(string path)
        {
            if (!OperatingSystem.IsWindows())
            {
                return path;
            }
            StringBuilder shortPath = new StringBuilder(1024);
            uint length = GetShortPathName(path, shortPath, (uint)shortPath.Capacity);
            return length == 0 || length > shortPath.Capacity ? path : shortPath.ToString();
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetShortPathName(string longPath, StringBuilder shortPath, uint bufferLength);
    }
}
