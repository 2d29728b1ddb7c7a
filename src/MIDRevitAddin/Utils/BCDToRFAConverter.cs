using System;
using System.IO;
using System.Linq;
using Autodesk.BIMContent.Revit.Core;
using Autodesk.Revit.UI;
using MID.AddIn.Common.Logger;
using MIDAddins.CacheDBUtils;

namespace MIDRevitAddin.Utils
{
    /// <summary>
    ///     Makes the .rfa of a variant locally from its BCD: downloads the BCD into the Revit cache, generates the
    ///     family from it and keeps the .rfa in the cache under the variant id and model state (entry type "RFA",
    ///     the entry RequestHandler.HandleRFAFilePathChange updates when the file is renamed).
    /// </summary>
    public static class BCDToRFAConverter
    {
        /// <summary>The path of the generated (or already cached) .rfa, or null when it could not be made.</summary>
        public static string GenerateRFAFromBCD(UIApplication uiApp, string variantId, string familyName, string modelState, string signedBCDUrl, DateTime startTime)
        {
            Logger.Info($"Start GenerateRFAFromBCD, variantId: {variantId}, familyName: {familyName}, modelState: {modelState}");
            if (uiApp == null || string.IsNullOrEmpty(variantId) || string.IsNullOrEmpty(familyName))
            {
                Logger.Error("GenerateRFAFromBCD needs the application, a variant id and a family name.");
                return null;
            }

            // A null model state becomes empty so it compares equal to cache entries stored
            // without one.
            modelState ??= string.Empty;
            try
            {
                var cacheDb = CacheFactory.CreateRevitCacheDB(GetVersionNumber(uiApp));
                var cachedEntries = cacheDb.Get(variantId).ToList();
                // A cached entry is used only while its file still exists; a deleted .rfa falls
                // through to regeneration from the BCD.
                var cachedRfa = cachedEntries.FirstOrDefault(x => x.Type == "RFA" && x.Modelstate == modelState);
                if (cachedRfa != null && File.Exists(cachedRfa.FilePath))
                {
                    Logger.Info($"End GenerateRFAFromBCD, the RFA is cached: {cachedRfa.FilePath}");
                    return cachedRfa.FilePath;
                }

                var cachedBcd = cachedEntries.FirstOrDefault(x => x.Type == "BCD" && x.Modelstate == modelState);
                var bcdFilePath = cachedBcd?.FilePath;
                // File.Exists(null) is false, so a BCD with no cache entry also ends up here.
                if (!File.Exists(bcdFilePath))
                {
                    if (string.IsNullOrEmpty(signedBCDUrl))
                    {
                        Logger.Error("GenerateRFAFromBCD: the BCD is not cached and no signed URL was given.");
                        return null;
                    }

                    // The download is stored in the cache as entry type "BCD" under the same model
                    // state, named after the sanitized family name with a .zip extension.
                    bcdFilePath = cacheDb.AddFromUrl(variantId, signedBCDUrl, SafeFileName(familyName) + ".zip", "BCD", modelState);
                }

                string generatedFilePath;
                var midApplication = MidApplication.Instance;
                using (var generator = new FamilyGenerator(uiApp.Application, bcdFilePath,
                           midApplication?.WrapFamilyParametersInFormula ?? false,
                           midApplication?.EnableRefPlaneCreation ?? false))
                {
                    // The MID/* metadata is added by PlaceRFACommand when the family is loaded.
                    generatedFilePath = generator.CreateFamily(null);
                }

                if (string.IsNullOrEmpty(generatedFilePath) || !File.Exists(generatedFilePath))
                {
                    Logger.Error($"GenerateRFAFromBCD: no family was generated from '{bcdFilePath}'.");
                    return null;
                }

                // Revit names a loaded family after its file: keep the .rfa beside the BCD under the family name.
                var rfaFilePath = Path.Combine(Path.GetDirectoryName(bcdFilePath), SafeFileName(familyName) + ".rfa");
                // Full paths are compared ignoring case so a file already at the target is not
                // moved onto itself. The move overwrites an older .rfa of the same name.
                if (!string.Equals(Path.GetFullPath(generatedFilePath), Path.GetFullPath(rfaFilePath), StringComparison.OrdinalIgnoreCase))
                {
                    File.Move(generatedFilePath, rfaFilePath, true);
                }

                // The entry is recorded only after the move, so the cache points at the final
                // path.
                cacheDb.AddMetaInfo(variantId, "RFA", new MetaDataEntry { Modelstate = modelState, FilePath = rfaFilePath });
                Logger.Info($"End GenerateRFAFromBCD, rfaFilePath: {rfaFilePath}, {Elapsed(startTime).TotalMilliseconds:F0} ms since the request");
                return rfaFilePath;
            }
            catch (Exception ex)
            {
                // Every failure, thrown or not, ends as null; callers only test for null.
                Logger.Error($"Error in GenerateRFAFromBCD for variant '{variantId}'", ex);
                return null;
            }
        }

        /// <summary>The Revit version as the add-in keys its cache ("2026"), see MidApplication.GetApplicationVersionNumber.</summary>
        private static string GetVersionNumber(UIApplication uiApp)
        {
            var versionNumber = uiApp.Application.VersionNumber;
            // Longer version strings are cut to four characters, e.g. "2026.1" becomes "2026".
            // Null or short values pass unchanged.
            return !string.IsNullOrEmpty(versionNumber) && versionNumber.Length > 4 ? versionNumber.Remove(4) : versionNumber;
        }

        private static TimeSpan Elapsed(DateTime startTime)
        {
            // "Now" is taken in the same kind as startTime so UTC is never subtracted from local
            // time; Unspecified counts as local.
            return (startTime.Kind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now) - startTime;
        }

        private static string SafeFileName(string name)
        {
            // Each character invalid in a file name becomes '_', e.g. "A/B:C" gives "A_B_C".
            return Path.GetInvalidFileNameChars().Aggregate(name, (current, c) => current.Replace(c, '_'));
        }
    }
}
