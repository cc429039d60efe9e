using System.IO;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// Resolves the game's file paths. Paths are given relative to a location.
    /// </summary>
    public static class FileSystem
    {
        public enum Location
        {
            /// <summary>
            /// The folder kept between runs: Application.persistentDataPath.
            /// </summary>
            Persistent
        }

        /// <summary>
        /// The full path of a path relative to the location. A path that is already rooted is
        /// returned as it is.
        /// </summary>
        public static string GetAbsolutePath(string relativePath, Location location)
        {
            string root = GetLocationRoot(location);
            if (string.IsNullOrEmpty(relativePath))
            {
                return root;
            }
            return Path.Combine(root, relativePath);
        }

        public static bool DoesFileExist(string path, Location location = Location.Persistent)
        {
            return File.Exists(GetAbsolutePath(path, location));
        }

        private static string GetLocationRoot(Location location)
        {
            switch (location)
            {
                case Location.Persistent:
                default:
                    return Application.persistentDataPath;
            }
        }
    }
}
