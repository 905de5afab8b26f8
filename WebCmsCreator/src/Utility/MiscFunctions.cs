/*
 * Static helpers for joining paths, taking a path relative to a base folder, testing membership in
 * a delimited string and loading an object from an XML file with XmlSerializer.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Utility
{
    public static class MiscFunctions
    {
        public static string PathCombine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        /// <summary>
        /// The part of path below basePath, path itself when basePath is empty, and null when
        /// path is not below basePath.
        /// </summary>
        public static string GetRelativePath(string basePath, string path)
        {
            if (string.IsNullOrEmpty(basePath))
                return path;

            // One trailing separator is trimmed and one added, so a base of "/a/b" or "/a/b/"
            // gives the prefix "/a/b/". Then "/a/b/c.txt" yields "c.txt", while "/a/bc" does not
            // match; the comparison is case-sensitive.
            string prefix = basePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!path.StartsWith(prefix, StringComparison.Ordinal))
                return null;

            return path.Substring(prefix.Length);
        }

        public static bool IsInDelimitedList(string list, string item, char delimiter)
        {
            if (list == null)
                return false;

            // Items are compared whole. For example, item "b" is not found in "a;bc".
            return list.Split(delimiter).Contains(item);
        }

        public static object XmlToObject(Type type, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            using (FileStream stream = File.OpenRead(fileName))
            {
                return serializer.Deserialize(stream);
            }
        }
    }
}
