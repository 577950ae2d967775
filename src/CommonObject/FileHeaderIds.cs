/*
 * Gives each file one number for the life of the process, so that a header listed again keeps its
 * Id, also after the file is renamed. A header without a file gets 0.
 */
using System.Collections.Generic;
using System.IO;

namespace CalibrationUtilityTool.CommonObject
{
    internal static class FileHeaderIds
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static int lastId;

        public static int For(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return 0;
            lock (Ids)
            {
                if (!Ids.TryGetValue(Key(fileName), out var id))
                    Ids[Key(fileName)] = id = ++lastId;
                return id;
            }
        }

        public static void Move(string fileName, string newFileName)
        {
            lock (Ids)
            {
                var id = For(fileName);
                Ids.Remove(Key(fileName));
                Ids[Key(newFileName)] = id;
            }
        }

        private static string Key(string fileName) => Path.GetFullPath(fileName).ToUpperInvariant();
    }
}
