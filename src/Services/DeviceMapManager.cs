/*
 * Manages device map files under the configured map folder: it lists them as headers by reading
 * each file's metadata, loads full maps, and stores maps parsed from incoming text. All file
 * access goes through one JSON map provider, and a header's Bundle serves as its file path. Saving
 * a map from text first deletes the map files listed earlier for the same Dev, then writes the new
 * one.
 */
using Calibration.DeviceMap;
using CalibrationUtilityTool.CommonObject.ConfigurationClasses;
using CalibrationUtilityTool.CommonObject.DeviceMap;
using CalibrationUtilityTool.Config;
using CalibrationUtilityTool.Config.Logging;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CalibrationUtilityTool.Services
{
    public class DeviceMapManager : IDeviceMapManager
    {
        private IConfigurationMapProvider _dataProvider = new ConfigurationMapProviderJSON();


        public DeviceMapManager()
        {
        }

        public IEnumerable<IDeviceMapHeader> GetDeviceMappings()
        {
            return FindFileDeviceMapHeader();
        }

        public async Task<IConfigurationMap> LoadMapDataAsync(IDeviceMapHeader config)
        {
            return await Task.Run(() => _dataProvider.ReadConfiguration(config.Bundle.ToString()));
        }

        /// <summary>
        /// Scans for blocks that start with the MapId marker; each block is the marker and the next
        /// two strings. Returns the saved (Dev, map) pairs. Returns null for null input or when no
        /// block was saved, never an empty list.
        /// </summary>
        public async Task<IEnumerable<KeyValuePair<string, IConfigurationMap>>> SaveMapDataAsync(IEnumerable<string> dataStr)
        {
            if (dataStr == null)
            {
                return null;
            }
            return await Task.Run(() =>
            {
                List<KeyValuePair<string, IConfigurationMap>> fileList = new List<KeyValuePair<string, IConfigurationMap>>();
                // The listing of existing maps is taken once before the loop, so maps written
                // during this call are not in it.
                IEnumerable<IDeviceMapHeader> dataOld = GetDeviceMappings();
                List<string> str = dataStr.ToList();
                for (int i = 0; i < str.Count; i++)
                {
                    if (str[i] == Default.CalibConfig.MapId)
                    {
                        var meta = _dataProvider.ReadMetaData(str.Skip(i).Take(3));
                        ConfigurationMap map = _dataProvider.ReadConfiguration(str.Skip(i).Take(3));
                        // The file is named after the metadata's Description, not its Dev. Names
                        // that resolve outside the map folder are skipped.
                        string fileName = Path.Combine(Default.CalibrationDeviceMapPath, meta.Description + Default.CalibrationDeviceMapExt);
                        if (!IsInsideFolder(Default.CalibrationDeviceMapPath, fileName))
                        {
                            continue;
                        }
                        fileList.Add(new KeyValuePair<string, IConfigurationMap>(meta.Dev, map));
                        // Removes each earlier file for this Dev before saving, so the old map is
                        // not listed next to the new one.
                        foreach (IDeviceMapHeader data in dataOld.Where(e => e.Dev == meta.Dev))
                        {
                            DeleteCaseData(data);
                        }
                        _dataProvider.SaveConfiguration(fileName, meta, map);
                    }
                }
                return fileList.Count > 0 ? fileList : null;
            });
        }

        public void DeleteCaseData(IDeviceMapHeader map)
        {
            new FileInfo(map.Bundle.ToString()).Delete();
        }

        /// <summary>
        /// Same containment test as in the case manager: full paths, a single trailing separator on
        /// the root, and a case-insensitive prefix match.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string filePath)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Walks every file under the map folder, including subfolders. A missing folder gives an
        /// empty list, and files whose metadata read throws are logged and skipped.
        /// </summary>
        private IEnumerable<IDeviceMapHeader> FindFileDeviceMapHeader()
        {
            var collection = new List<IDeviceMapHeader>();
            var path = Default.CalibrationDeviceMapPath;
            if (!Directory.Exists(path))
            {
                return collection;
            }
            foreach (string fileName in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
            {
                try
                {
                    var meta = _dataProvider.ReadMetaData(fileName);
                    var answ = new FileDeviceMapHeader(meta.Dev, meta.ProtocolType, fileName, meta.Description);
                    collection.Add(answ);
                }
                catch (Exception exc)
                {
                    JalmenexLogging.LogErrorException(GetType(), "FindFileDeviceMapHeader", fileName, exc);
                }
            }

            return collection;
        }
    }
}
