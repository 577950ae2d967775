/*
 * Manages calibration case files kept under the configured case folder: it lists them as headers,
 * loads, saves, imports, exports, renames and deletes them. Listing walks every file in the folder
 * tree and reads only metadata through the JSON case provider, which also does the full reads and
 * writes. A header's Bundle, turned into a string, is the file path used by later load, save,
 * rename and delete calls. The async methods push the synchronous file and provider work onto the
 * thread pool with Task.Run or the FileExtensions helpers. Incoming text blocks are written only
 * when their target path stays inside the case folder.
 */
using Calibration.Configuration;
using CalibrationUtilityTool.CommonObject;
using CalibrationUtilityTool.CommonObject.CalibrationCases;
using CalibrationUtilityTool.CommonObject.ConfigurationClasses;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.Config;
using CalibrationUtilityTool.Config.Logging;
using CalibrationUtilityTool.Localization.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalibrationUtilityTool.Common;

namespace CalibrationUtilityTool.Services
{
    public class DeviceCaseManager : ICalibrationCaseManager
    {
        private IConfigurationCaseProvider _dataProvider = new ConfigurationCaseProviderJSON();

        public DeviceCaseManager()
        {
        }
        #region Implementation of ICaseManager (ICalibrationCaseManager)


        public IEnumerable<IConfigurationCaseHeader> GetAllCases()
        {
            return this.FindFileConfigurationCaseHeader();
        }

        public IEnumerable<IConfigurationCaseHeader> GetCasesForDevice(CalibrationEntity entity)
        {
            return this.FindFileConfigurationCaseHeader(new[] { entity });
        }

        public IConfigurationCaseHeader GetLastHopeCaseForDevice(CalibrationEntity entity)
        {
            // Builds a header from the entity alone, without reading any file; its name comes from
            // a localized resource string.
            return new FileConfigurationCaseHeader(100, entity.Protocol, entity.Identity, entity.Title, 
                Resources.CaseManagerLastHoupCaseNameTxt, 
                entity.CalibrationEntityToString(), 
                Calibration.Configuration.DataTypes.TypeScenario.CalibrationCase);
        }

        public async Task ImportCasesAsync(IEnumerable<string> names)
        {
            foreach (string name in names)
            {
                var fi = new FileInfo(name);
                // Each imported file gets a fresh GUID name, so two sources with the same file
                // name never land on the same target.
                var newFileName = Path.Combine(Default.CalibrationCaseConfigurationPath, Guid.NewGuid() + Default.CalibrationCaseConfigurationExt);
                await fi.CopyAsync(newFileName);
            }
        }

        public async Task ExportCasesAsync(string destPath, IEnumerable<IConfigurationCaseHeader> files)
        {
            if (!Directory.Exists(destPath)) Directory.CreateDirectory(destPath);
            foreach (var file in files)
            {
                var fi = new FileInfo(file.Bundle.ToString());
                string newFileName = Path.Combine(destPath, file.Name + Default.CalibrationCaseConfigurationExt);
                // Picks a free name: if Case.ext already exists the copy goes to Case (2).ext,
                // then Case (3).ext, and so on.
                CheckNewFileName(newFileName, out string factFileName, 1);
                await fi.CopyAsync(factFileName);
            }
        }

        /// <summary>
        /// Recurses once per taken name and always builds the candidate from the unsuffixed
        /// newFileName, so suffixes don't stack; cnt 1 means the plain name. The existence check
        /// and the later copy are separate steps, and CopyAsync overwrites, so a file created in
        /// between is replaced.
        /// </summary>
        private void CheckNewFileName(string newFileName, out string factFileName, int cnt = 1)
        {
            string temppath = cnt == 1
            ? newFileName
            : Path.Combine(Path.GetDirectoryName(newFileName),
                Path.GetFileNameWithoutExtension(newFileName) +
                $" ({cnt})" + Default.CalibrationCaseConfigurationExt);
            if (File.Exists(temppath))
            {
                CheckNewFileName(newFileName, out factFileName, cnt + 1);
                return;
            }
            factFileName = temppath;
        }
        public async Task<IEnumerable<IConfigurationCaseHeader>> GetAllCasesAsync()
        {
            return await Task.Run(() => this.FindFileConfigurationCaseHeader());
        }

        public async Task<IEnumerable<IConfigurationCaseHeader>> GetCasesForDeviceAsync(CalibrationEntity[] entities)
        {
            return await Task.Run(() => this.FindFileConfigurationCaseHeader(entities));
        }

        public async Task<ConfigurationCase> LoadCaseDataAsync(IConfigurationCaseHeader config)
        {
            // A header with no Bundle has no file to read, so null is returned instead of a case.
            if (config.Bundle == null)
            {
                return null;
            }
            return await Task.Run(() => _dataProvider.ReadConfiguration(config.Bundle.ToString()));
        }

        public async Task SaveCaseDataAsync(IConfigurationCaseHeader config, ConfigurationCase data)
        {
            await Task.Run(() =>
            {
                var meta = new ConfigurationCaseMetadata
                {
                    Dev = data.Dev,
                    Description = data.Description,
                    Name = data.Name,
                    ProtocolType = data.ProtocolType,
                    Type = data.Type,
                    Order = data.Order,
                    Tooltip = data.Tooltip
                };
                _dataProvider.WriteConfiguration(config.Bundle.ToString(), meta, data);
            });
        }

        /// <summary>
        /// Expects a flat string sequence in which each block starts with the marker "scenario"
        /// followed by two more strings. The marker plus those two strings are handed to the
        /// provider for both the metadata and the case. Null input does nothing.
        /// </summary>
        public async Task SaveCaseDataAsync(IEnumerable<string> dataStr)
        {
            if (dataStr == null)
            {
                return;
            }
            await Task.Run(() =>
            {
                List<string> str = dataStr.ToList();
                for (int i = 0; i < str.Count; i++)
                {
                    if (str[i] == "scenario")
                    {
                        var meta = _dataProvider.ReadMetaData(str.Skip(i).Take(3));
                        var data = _dataProvider.ReadConfiguration(str.Skip(i).Take(3));
                        // The target name comes from the incoming metadata, so a Name such as ..\x
                        // could resolve outside the case folder; the check below skips such
                        // blocks.
                        string fileName = Path.Combine(Default.CalibrationCaseConfigurationPath, (meta.Name + Default.CalibrationCaseConfigurationExt));
                        if (!IsInsideFolder(Default.CalibrationCaseConfigurationPath, fileName))
                        {
                            continue;
                        }
                        _dataProvider.WriteConfiguration(fileName, meta, data);
                    }
                }
            });
        }

        public async Task DeleteCaseDataAsync(IConfigurationCaseHeader config)
        {
            var fi = new FileInfo(config.Bundle.ToString());
            await fi.DeleteAsync();
        }

        public async Task RenameCaseAsync(IConfigurationCaseHeader config, string newName)
        {
            var fi = new FileInfo(config.Bundle.ToString());
            var newFileName = Path.Combine(fi.DirectoryName, newName + fi.Extension);
            await fi.RenameAsync(newFileName);
            // This runs only after the rename has succeeded and moves the FileHeaderIds entry from
            // the old path to the new one. If MoveTo throws, the entry stays under the old path.
            FileHeaderIds.Move(config.Bundle.ToString(), newFileName);
        }

        public string GetFilePath(string name)
        {
            // ChangeExtension replaces any existing extension with the case extension, so foo.txt
            // and foo both map to the same case file path.
            name = Path.ChangeExtension(name, Default.CalibrationCaseConfigurationExt);
            return Path.Combine(Default.CalibrationCaseConfigurationPath, name);
        }
        #endregion

        /// <summary>
        /// Resolves both paths to full form and compares them case-insensitively. The root gets
        /// exactly one trailing separator, so a sibling such as C:\Cases2\a is not taken to be
        /// inside C:\Cases. An empty base folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string filePath)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null filter returns every readable case. Otherwise a file is kept only if some entity
        /// matches both its protocol and its identity, so an empty array yields nothing. A missing
        /// folder gives an empty list, and a file whose metadata read throws is logged and skipped,
        /// so one bad file doesn't stop the listing.
        /// </summary>
        private IEnumerable<IConfigurationCaseHeader> FindFileConfigurationCaseHeader(CalibrationEntity[] allowCalibrationEntities = null)
        {
            var collection = new List<IConfigurationCaseHeader>();
            var path = Default.CalibrationCaseConfigurationPath;
            if (!Directory.Exists(path))
            {
                return collection;
            }
            foreach (string fileName in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
            {
                try
                {
                    var meta = _dataProvider.ReadMetaData(fileName);
                    // && binds tighter than ||, so this reads as: a filter is given and matched,
                    // or there is no filter at all.
                    if (allowCalibrationEntities != null && allowCalibrationEntities.Any(e => e.Protocol == meta.ProtocolType && e.Identity == meta.Dev) || allowCalibrationEntities == null)
                    {
                        var answ = new FileConfigurationCaseHeader(meta.Name, meta.Order, meta.Tooltip, meta.ProtocolType, meta.Dev, meta.Description, fileName,
                            CalibrationEntityHelper.CreateCalibrationEntity(meta.Dev, meta.ProtocolType, meta.Description).CalibrationEntityToString(), meta.Type);
                        collection.Add(answ);
                    }
                }
                catch (Exception exc)
                {
                    JalmenexLogging.LogErrorException(GetType(), "FindFileConfigurationCaseHeader", fileName, exc);
                }
            }

            return collection;
        }
    }


}
