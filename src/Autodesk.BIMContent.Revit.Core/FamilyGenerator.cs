/*
 * Turns a zipped package holding a bcd.json file and geometry data into a saved Revit family file.
 * The constructor extracts the package into a fresh temp folder and deserializes the JSON once.
 * CreateFamily then reuses that model and the extracted folder to build a family document in
 * stages, saving between them, and Dispose removes the temp folder. The geometry step produces
 * three maps that later steps consume, so geometry is added before behaviour, bounding box and
 * subcategories. CreateFamily reports most failures by returning an empty string instead of
 * throwing.
 */
using Autodesk.BIMContent.BCD.Common;
using Autodesk.BIMContent.Revit.Core.Analytics;
using Autodesk.BIMContent.Revit.Core.Commands;
using Autodesk.BIMContent.Revit.Core.Subcategories;
using Autodesk.BIMContent.Revit.Core.Utils;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Autodesk.BIMContent.Revit.Core
{
    public class FamilyGenerator : IDisposable
    {
        /// <summary>
        /// Host application used to create the empty family document; the constructor rejects null
        /// with an ArgumentException.
        /// </summary>
        private readonly Application _application;
        /// <summary>
        /// Model read from bcd.json in the constructor and shared by every CreateFamily call on
        /// this instance.
        /// </summary>
        private readonly Autodesk.BIMContent.BCD.Model.Document _bcdDocument;
        /// <summary>
        /// Folder that held bcd.json; it is handed to AddGeometry so geometry data is read from
        /// beside the JSON.
        /// </summary>
        private readonly string _geometryDataDir;
        /// <summary>
        /// Root temp folder owned by this instance; it is deleted when the constructor fails or in
        /// Dispose.
        /// </summary>
        private readonly string _tempDirectory;
        /// <summary>
        /// Passed to both the geometry command and the model parameter step, so both apply the same
        /// setting.
        /// </summary>
        private readonly bool _wrapFamilyParametersInFormula;
        private readonly bool _enableRefPlaneCreation;

        /// <summary>
        /// bcdFilePath is opened as a zip archive, and its file name without extension names the
        /// extraction subfolder; for example, MyFamily.zip extracts to &lt;temp&gt;/MyFamily.
        /// </summary>
        public FamilyGenerator(Application application, string bcdFilePath, bool wrapFamilyParametersInFormula, bool enableRefPlaneCreation)
        {
            _wrapFamilyParametersInFormula = wrapFamilyParametersInFormula;
            _enableRefPlaneCreation = enableRefPlaneCreation;

            _application = application ?? throw new ArgumentException("Application cannot be null.", nameof(application));

            var family = Path.GetFileNameWithoutExtension(bcdFilePath);

            _tempDirectory = FileUtils.CreateTempDirectory();
            var destTempDirName = Path.Combine(_tempDirectory, family);
            try
            {
                // Throws if the archive cannot be read or a target file already exists; the catch
                // below removes the temp folder in either case.
                ZipFile.ExtractToDirectory(bcdFilePath, destTempDirName);

                // Searches every subfolder and takes the first match, so the JSON does not need to
                // sit at the archive root.
                var jsonFile = Directory.GetFiles(destTempDirName, "bcd.json", SearchOption.AllDirectories).FirstOrDefault();
                if (string.IsNullOrEmpty(jsonFile) || !jsonFile.Contains("bcd.json"))
                    throw new FileNotFoundException("No bcd.json file found in '" + destTempDirName + "'");

                _geometryDataDir = Path.GetDirectoryName(jsonFile);

                var jsonContent = File.ReadAllText(jsonFile);
                _bcdDocument = JsonConvert.DeserializeObject<Autodesk.BIMContent.BCD.Model.Document>(jsonContent);
            }
            catch
            {
                // A constructor that throws leaves the caller no instance to dispose, so the temp
                // folder is deleted here before the original exception is rethrown.
                FileUtils.DeleteDirectory(_tempDirectory);
                throw;
            }
        }

        /// <summary>
        /// Returns the saved family's path, or an empty string when the empty document could not be
        /// created or any step failed. The only exception that escapes is a NotSupportedException
        /// rebuilt from an AggregateException; a NotSupportedException thrown directly reaches the
        /// general catch and yields an empty string. A null midParameters skips that step.
        /// </summary>
        public string CreateFamily(IEnumerable<MIDParameter> midParameters)
        {
            Document document = null;
            try
            {
                document = FamilyGeneratorCommand.CreateEmptyFamilyDocument(_application, _bcdDocument.Family);

                if (document == null)
                    return string.Empty;

                // Initialize subcategory resolver if subcategories are present
                SubcategoryResolver subcategoryResolver = null;
                // The resolver stays null when the list is null or empty, and the subcategory step
                // then returns at once.
                if (_bcdDocument.Subcategories != null && _bcdDocument.Subcategories.Count > 0)
                {
                    var mapper = new BuiltInSubcategoryMapper(Logger.Instance);
                    subcategoryResolver = new SubcategoryResolver(_bcdDocument.Subcategories, mapper, Logger.Instance);
                }

                var geometryCommand = new FamilyGeometryCommand(document,
                    _bcdDocument.Family, _bcdDocument.Geometries, _bcdDocument.GeometryAssets, _bcdDocument.Connectors, _wrapFamilyParametersInFormula, _enableRefPlaneCreation, _bcdDocument.Family.UseLegacyTransform);

                // Time the most expensive operation - geometry creation
                var geometryTimer = Stopwatch.StartNew();
                // The first two maps feed SetBehavior, and the third links geometry keys to
                // element ids for subcategory assignment.
                geometryCommand.AddGeometry(_geometryDataDir, out var ownerFamilyIdToElementId, out var elementIdWithElements, out var elementIdWithSubcategories);
                geometryTimer.Stop();
                Logger.Instance.Info($"Geometry import + FreeForm conversion duration: {geometryTimer.ElapsedMilliseconds} ms");

                // Saves the imported geometry before parameters and behaviour modify the document.
                document.Save();

                FamilyGeneratorCommand.SetModelParametersIntoDocument(document, _bcdDocument.Family, _wrapFamilyParametersInFormula);

                geometryCommand.SetBehavior(document, ownerFamilyIdToElementId, elementIdWithElements);
                geometryCommand.SetBoundingBoxAndReferencePlanes();
                document.Save();

                if (midParameters != null)
                    FamilyGeneratorCommand.SetMIDParameters(document, midParameters);

                // Time subcategory creation and assignment
                var subcategoryTimer = Stopwatch.StartNew();
                CreateSubcategoriesAndAssignGeometry(document, subcategoryResolver, elementIdWithSubcategories);
                subcategoryTimer.Stop();

                if (subcategoryResolver != null)
                    Logger.Instance.Info($"Total subcategory creation + assignment duration: {subcategoryTimer.ElapsedMilliseconds} ms");

                // Store analytics data in the document
                StoreAnalyticsInDocument(document);

                // Read before Close, because the closed document can no longer be queried.
                var returnFilePath = document.PathName;
                document.Save();
                document.Close();

                return returnFilePath;
            }
            catch (AggregateException ae)
            {
                // Keeps the message of the last NotSupportedException among the inner exceptions;
                // other exceptions are only logged.
                var thrownNSE = string.Empty;
                foreach (var e in ae.InnerExceptions)
                {
                    var log = string.Format("Error in FamilyGenerator: {0}", e.Message);
                    Logger.Instance.Error(log);

                    if (e is NotSupportedException)
                        thrownNSE = log;
                }

                // Closes without saving, so a half-built family is not written. The null check
                // covers a failure inside document creation.
                document?.Close(false);

                // Example: with inner exceptions {InvalidOperationException,
                // NotSupportedException("x")}, both are logged and a new
                // NotSupportedException("Error in FamilyGenerator: x") is thrown. Without a
                // NotSupportedException the method returns an empty string.
                if(!string.IsNullOrEmpty(thrownNSE))
                    throw new NotSupportedException(thrownNSE);

                return string.Empty;
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace or inner exceptions.
                Logger.Instance.Error("Error in FamilyGenerator: " + ex.Message);
                document?.Close(false);

                return string.Empty;
            }
        }

        /// <summary>
        /// Creates user-defined subcategories and assigns them to the corresponding geometries.
        /// </summary>
        /// <param name="document">The Revit family document</param>
        /// <param name="subcategoryResolver">The subcategory resolver (null if no subcategories defined)</param>
        /// <param name="elementIdWithSubcategories">Mapping from geometry hashcode to Revit element ID</param>
        private void CreateSubcategoriesAndAssignGeometry(
            Document document,
            SubcategoryResolver subcategoryResolver,
            Dictionary<string, ElementId> elementIdWithSubcategories)
        {
            // Skip if no subcategories defined
            if (subcategoryResolver == null)
                return;

            // Creation and assignment share one transaction, so a failure in either rolls back
            // both.
            using (var tx = new Transaction(document, "BCD Subcategories"))
            {
                try
                {
                    tx.Start();

                    // Step 1: Create user-defined subcategories
                    var ownerCategory = document.OwnerFamily?.FamilyCategory;
                    // When there is no owner family category, nothing is created or assigned, and
                    // the empty transaction is still committed.
                    if (ownerCategory != null)
                    {
                        var subcatCreationTimer = Stopwatch.StartNew();
                        subcategoryResolver.CreateUserDefinedSubcategories(document, ownerCategory);
                        subcatCreationTimer.Stop();
                        Logger.Instance.Info($"Subcategory creation duration: {subcatCreationTimer.ElapsedMilliseconds} ms");

                        // Step 2: Assign subcategories to geometry elements
                        var subcatAssignmentTimer = Stopwatch.StartNew();
                        // The lambda returns the Revit element for a BCD geometry. It returns null
                        // when the geometry is null, names no subcategory, or has no entry in the
                        // map filled by AddGeometry.
                        var assignment = new SubcategoryAssignment(
                            subcategoryResolver,
                            Logger.Instance,
                            geom =>
                            {
                                if (geom == null || string.IsNullOrEmpty(geom.SubcategoryId))
                                    return null;

                                // elementIdWithSubcategories is keyed by geometry hashcode (from GetHashCode())
                                if (!elementIdWithSubcategories.TryGetValue(geom.GetHashCode().ToString(), out var elementId))
                                    return null;

                                return document.GetElement(elementId);
                            });

                        assignment.Assign(_bcdDocument.Geometries);
                        subcatAssignmentTimer.Stop();
                        Logger.Instance.Info($"Subcategory assignment duration: {subcatAssignmentTimer.ElapsedMilliseconds} ms");
                    }

                    tx.Commit();
                }
                catch
                {
                    // After the rollback the exception is rethrown. CreateFamily's general catch
                    // then logs it, closes the document unsaved and returns an empty string.
                    if (tx.HasStarted())
                        tx.RollBack();
                    throw;
                }
            }
        }

        /// <summary>
        /// Extracts analytics from BCD JSON and stores it in the Revit document.
        /// </summary>
        private void StoreAnalyticsInDocument(Document document)
        {
            try
            {
                var analyticsTimer = Stopwatch.StartNew();
                // Extraction runs inside the try, so a failure here is also only logged.
                var analyticsData = RFAAnalyticsExtractor.ExtractFromBCD(_bcdDocument);

                using (var transaction = new Transaction(document, "Store RFA Analytics"))
                {
                    transaction.Start();
                    // Commits only if StoreInDocument reports success; a false result rolls back
                    // and logs a warning rather than throwing.
                    var success = RFAAnalyticsSchema.StoreInDocument(document, analyticsData);

                    if (success)
                    {
                        transaction.Commit();
                        Logger.Instance.Info($"RFA analytics stored successfully: {analyticsData}");
                    }
                    else
                    {
                        transaction.RollBack();
                        Logger.Instance.Warning("Failed to store RFA analytics - transaction rolled back");
                    }
                }

                analyticsTimer.Stop();
                Logger.Instance.Debug($"Analytics storage duration: {analyticsTimer.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                // Swallowed so that CreateFamily still saves and returns the family path.
                Logger.Instance.Error("Error storing RFA analytics: " + ex.Message);
                // Don't fail the entire operation for analytics issues
            }
        }

        #region IDisposable

        /// <summary>
        /// Deletes the whole extracted package. A second call finds the folder gone, and
        /// DeleteDirectory then throws DirectoryNotFoundException.
        /// </summary>
        public void Dispose()
        {
            FileUtils.DeleteDirectory(_tempDirectory);
        }

        #endregion IDisposable
    }

    /// <summary>
    /// Name and value pair handed to CreateFamily and applied there through SetMIDParameters.
    /// </summary>
    public class MIDParameter
    {
        /// <summary>
        /// With Required.Always, Json.NET throws during deserialization when "name" or "value" is
        /// missing or null.
        /// </summary>
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("value", Required = Required.Always)]
        public string Value { get; set; }
    }
}
