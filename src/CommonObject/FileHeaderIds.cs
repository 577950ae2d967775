/*
 * Gives each file one number for the life of the process, so that a header listed again keeps its
 * Id. A header without a file gets 0.
 */
using System.Collections.Generic;
using System.IO;

namespace CalibrationUtilityTool.CommonObject
{
    internal static class FileHeaderIds
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        public static int For(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return 0;
            var key = Path.GetFullPath(fileName).ToUpperInvariant();
            lock (Ids)
            {
                if (!Ids.TryGetValue(key, out var id))
                    Ids[key] = id = Ids.Count + 1;
                return id;
            }
        }
    }
}
