/*
 * Supplies BIM parameter definitions for a release by reading a cached bcd.json under the local
 * application data folder, downloading and unpacking it first when needed. A web message gives a
 * release id and optionally a signed URL. The id must resolve inside the cache folder; then an
 * existing json is read, a cached zip is extracted, or the zip is downloaded and extracted.
 * Parameters with no name get a display label from Revit's label utilities. A missing payload,
 * release id or cache file gives an empty list rather than null.
 */
using Autodesk.Revit.DB;
using MIDAddins.CacheDBUtils;
using MID.AddIn.Common.Logger;
using MIDRevitAddin;
using MIDRevitAddinCore.Common.WebMessage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace MIDRevitAddinCore.Common.Utils
{
    public class BIMPropertyService
    {
        private readonly WebFileUtils _webFileUtils;

        public BIMPropertyService()
        {
            _webFileUtils = new WebFileUtils();
        }

        /// <summary>
        /// For release id r1 this gives LocalAppData\Autodesk\MID\Revit\BCD\r1\bcd.json; a null id
        /// maps to bcd.json directly in the BCD folder.
        /// </summary>
        private string GetBCDJsonFilePath(string releaseId)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "MID", "Revit", "BCD", releaseId ?? "", "bcd.json");
        }

        /// <summary>
        /// The zip sits beside the release folders, for example BCD\r1.zip for r1, and is extracted
        /// into BCD\r1, the folder that holds bcd.json.
        /// </summary>
        private string GetBCDCachedZipPath(string releaseId)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "MID", "Revit", "BCD", $"{releaseId}.zip");
        }

        /// <summary>
        /// Checks the release id before it is used in file paths: both the extract folder and the
        /// zip path must resolve under the BCD folder. For example, an id of ..\x resolves to the
        /// Revit\x folder and gives false. Any exception from path resolution also gives false.
        /// </summary>
        private bool IsReleaseIdInsideBCDFolder(string releaseId)
        {
            try
            {
                // The trailing separator stops a sibling folder such as BCDx from passing the
                // prefix test.
                string baseFolder = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "MID", "Revit", "BCD"))
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string extractFolder = Path.GetFullPath(Path.Combine(baseFolder, releaseId));
                string zipPath = Path.GetFullPath(GetBCDCachedZipPath(releaseId));
                return extractFolder.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase)
                    && zipPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty list when the file is absent. Read or JSON errors are not caught here
        /// and reach the caller.
        /// </summary>
        public List<BIMProperty> GetBIMPropertiesFromBCD(string releaseId)
        {
            string jsonFilePath = GetBCDJsonFilePath(releaseId);
            if(File.Exists(jsonFilePath))
            {
                Logger.Info($"BCD JSON file for releaseId {releaseId} exists at {jsonFilePath}. Reading BIM properties.");
                string jsonContent = File.ReadAllText(jsonFilePath);

                var bcdObject = JsonConvert.DeserializeObject<MIDRevitAddin.BCD>(jsonContent);
                // A missing family or parameter list in the JSON gives an empty list instead of
                // null.
                var bimProperties =  (bcdObject?.Family?.Parameters ?? new List<MIDRevitAddin.BIMProperty>());
                bimProperties.ForEach(p =>
                {
                    // Unnamed parameters get a label derived from their TypeId, which changes the
                    // deserialized objects before they are returned.
                    if (string.IsNullOrEmpty(p.Name))
                    {
                        p.Name = GetTypeName(p.TypeId);
                    }
                });

                return bimProperties;
            }
            Logger.Info($"BCD JSON file for releaseId {releaseId} does not exist at {jsonFilePath}.");
            return new List<BIMProperty>();
        }

        public async Task<List<BIMProperty>> GetBIMPropertiesWebMessage(MIDRevitAddinCore.Common.WebMessage.WebMessage webMessage)
        {
            // The payload arrives untyped, so it is serialized to JSON and read back to bind it to
            // GetBIMPropertiesPayload.
            var payload = JsonConvert.DeserializeObject<GetBIMPropertiesPayload>(JsonConvert.SerializeObject(webMessage.Payload));
            if (payload == null)
            {
                Logger.Warn("GetBIMPropertiesWebMessage: payload is null, returning empty list.");
                return new List<BIMProperty>();
            }
            if (!string.IsNullOrEmpty(payload.ReleaseId))
            {
                // check if BCD file already exist or not
                string releaseId = payload.ReleaseId;
                // This check runs before any file is read, written or extracted.
                if (!IsReleaseIdInsideBCDFolder(releaseId))
                {
                    Logger.Warn($"GetBIMPropertiesWebMessage: releaseId {releaseId} does not resolve to a folder inside the BCD cache, returning empty list.");
                    return new List<BIMProperty>();
                }
                // This check may extract a cached zip, so it can change files on disk.
                bool isBCDFileAlreadyExist = IsBCDFileAlreadyExist(releaseId);

                // With no local file and no signed URL, neither branch runs and the method falls
                // through to an empty list. Download errors are not caught here. Extraction errors
                // are only logged, so GetBIMPropertiesFromBCD returns an empty list if bcd.json is
                // still missing.
                if(!isBCDFileAlreadyExist && !string.IsNullOrEmpty(payload.SignedUrl))
                {
                    Logger.Info($"BCD file for releaseId {releaseId} does not exist locally. Downloading from signed URL.");
                    string bcdZipFilePath = GetBCDCachedZipPath(releaseId);
                    await _webFileUtils.DownloadFileFromSignedUrl(payload.SignedUrl, bcdZipFilePath);
                    Logger.Info($"Downloaded BCD zip file to {bcdZipFilePath}. Unzipping to get bcd.json.");
                    ExtractZipFile(bcdZipFilePath, Path.Combine(Path.GetDirectoryName(bcdZipFilePath), releaseId));
                    return GetBIMPropertiesFromBCD(releaseId);
                }
                else if(isBCDFileAlreadyExist)
                {
                    Logger.Info($"BCD file for releaseId {releaseId} already exists locally. Reading BIM properties.");
                    return GetBIMPropertiesFromBCD(releaseId);
                }
            }
            return new List<BIMProperty>();
        }

        /// <summary>
        /// Tries the Revit categories in this order: built-in parameter, spec, unit, then built-in
        /// group, and returns the first matching label. An id that matches none of them is returned
        /// unchanged. Any exception is logged and the original string is returned.
        /// </summary>
        public string GetTypeName(string typeId)
        {
            try
            {
                var forgeTypeId = new ForgeTypeId(typeId);
                // The prefix test sends ids in the autodesk.revit.parameter namespace to the
                // parameter label lookup, even when IsBuiltInParameter does not recognise them.
                if (ParameterUtils.IsBuiltInParameter(forgeTypeId) ||
                    forgeTypeId.TypeId.StartsWith("autodesk.revit.parameter:"))
                {
                    return LabelUtils.GetLabelForBuiltInParameter(forgeTypeId);
                }
                else if (SpecUtils.IsSpec(forgeTypeId))
                {
                    return LabelUtils.GetLabelForSpec(forgeTypeId);
                }
                else if (UnitUtils.IsUnit(forgeTypeId))
                {
                    return LabelUtils.GetLabelForUnit(forgeTypeId);
                }
                else if (ParameterUtils.IsBuiltInGroup(forgeTypeId))
                {
                    return LabelUtils.GetLabelForGroup(forgeTypeId);
                }

                return forgeTypeId.TypeId;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error getting type name for typeId {typeId}: {ex.Message}");
                return typeId;
            }
        }

        /// <summary>
        /// Returns true when bcd.json exists, or when a cached zip exists and extracting it
        /// produces bcd.json.
        /// </summary>
        private bool IsBCDFileAlreadyExist(string releaseId)
        {
            string jsonFilePath = GetBCDJsonFilePath(releaseId);
            if (File.Exists(jsonFilePath))
            {
                return true;
            }
            string bcdZipFilePath = GetBCDCachedZipPath(releaseId);
            if (File.Exists(bcdZipFilePath))
            {
                ExtractZipFile(bcdZipFilePath, Path.GetDirectoryName(jsonFilePath));
                // Checking again after extraction catches a zip that failed to extract or had no
                // bcd.json at its root.
                return File.Exists(jsonFilePath);
            }
            return false;
        }

        private void ExtractZipFile(string zipFilePath, string extractFolderPath)
        {
            try
            {
                // Any previous extraction is deleted first, because ExtractToDirectory throws when
                // a target file already exists.
                if (Directory.Exists(extractFolderPath))
                {
                    Directory.Delete(extractFolderPath, true);
                }
                ZipFile.ExtractToDirectory(zipFilePath, extractFolderPath);
                Logger.Info($"Successfully extracted zip file {zipFilePath} to {extractFolderPath}");
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; callers detect failure by checking whether
                // bcd.json exists afterwards.
                Logger.Error($"Error extracting zip file {zipFilePath}: {ex.Message}");
            }
        }
    }
}
