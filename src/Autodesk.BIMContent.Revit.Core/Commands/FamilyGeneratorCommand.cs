/*
 * Builds a Revit family document from a FamilyElement description, then fills in its category,
 * type and parameter values. CreateEmptyFamilyDocument finds a template, either under Revit's
 * family template folder or in the RFT or SystemRFT folders beside this assembly. It creates a
 * family from that template, switches system-category templates to metric units when asked, saves
 * the result to the temp folder and reopens it. SetModelParametersIntoDocument then sets the
 * category, leaves a single named type and sends each parameter down a thermal,
 * structural-material, built-in or family-manager path. SetMIDParameters and
 * UpdateDataByRevitVersion2026 add further values, and every edit opens its own Transaction, so
 * callers must not hold one open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.BIMContent.BCD.Model;
using Autodesk.BIMContent.Revit.Core.Utils;
using Newtonsoft.Json.Linq;
using Document = Autodesk.Revit.DB.Document;

namespace Autodesk.BIMContent.Revit.Core.Commands
{
	/// <summary>
	/// Stateless static helper; its only shared state is the three read-only type-id and
	/// template-name fields below.
	/// </summary>
	class FamilyGeneratorCommand
	{
		/// <summary>
		/// Parameters of this type id, or the next one, carry the unit choice or template choice,
		/// not a family value, so SetParameters skips them.
		/// </summary>
		static readonly string _unitNameTypeId = "StringModelUnitsParameter-1.0.0";
		static readonly string _templateNameTypeId = "StringModelTemplateParameter-1.0.0";
		/// <summary>
		/// Template file names handled as system-category families; matching uses exact,
		/// case-sensitive List.Contains, and metric output for these names comes from unit
		/// conversion rather than a "Metric " file.
		/// </summary>
		static List<string> SystemCategoryFamilyTemplateFiles =
			new List<string>{"Ceiling Imperial.rft",
            "Floor Imperial.rft",
            "Railing Imperial.rft",
            "Roof Imperial.rft",
            "Stair Imperial.rft",
            "Wall Imperial.rft",
            "Ceiling Imperial.rft"};

		/// <summary>
		/// Returns the document reopened from the saved temp file; all failures are logged, any
		/// created document is closed without saving, and the exception is rethrown.
		/// </summary>
		internal static Document CreateEmptyFamilyDocument(Application app, FamilyElement familyElement)
		{
			Logger.Instance.Debug("START: CreateEmptyFamilyDocument");
            
      if (app == null)
			{
				throw new ArgumentNullException("Application cannot be null. Please provide a valid Revit Application instance.");
			}

			if (familyElement == null)
			{
				throw new ArgumentNullException("FamilyElement cannot be null. Please provide a valid FamilyElement instance.");
			}

			Document doc = null;

			try
			{
				// FamilyName is preferred and FamilyTypeName used when it is empty; e.g. "Desk.v2"
				// becomes "Desk.rfa" because ChangeExtension replaces the last extension.
				string familyFileName = Path.ChangeExtension(string.IsNullOrEmpty(familyElement.FamilyName) ? familyElement.FamilyTypeName : familyElement.FamilyName, "rfa");
				string filePath = Path.Combine(Path.GetTempPath(), familyFileName);
				string templateFilePath = GetTemplatePath(app, familyElement);
				// GetTemplatePath throws itself when nothing is found, so this covers a returned
				// path that is no longer readable.
				if (!File.Exists(templateFilePath))
				{
					var message = $"Unable to find family template or file is not accessible: '{templateFilePath}'";
					Logger.Instance.Error(message);
					throw new FileNotFoundException(message, templateFilePath);
				}
				doc = app.NewFamilyDocument(templateFilePath);
				// Must run before SaveAs so the unit changes are written into the saved file.
				UpdateSystemFamiliesUnits(doc, familyElement);

				SaveAsOptions opts = new SaveAsOptions();
				// A file of the same name left in the temp folder by an earlier run is replaced
				// rather than causing a failure.
				opts.OverwriteExistingFile = true;
				ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(filePath);
				doc.SaveAs(modelPath, opts);
				doc = app.OpenDocumentFile(filePath);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error("Unexpected error while creating new family document: " + ex.Message);
				// If reopening failed, doc still holds the unsaved template document, so that one
				// gets closed.
				doc?.Close(false);
				throw;
			}

			Logger.Instance.Debug("END: CreateEmptyFamilyDocument");

			return doc;
		}

		/// <summary>
		/// Call after CreateEmptyFamilyDocument; the current type created here is required later by
		/// the FamilyParameter setter, which throws without one.
		/// </summary>
		public static void SetModelParametersIntoDocument(Document doc, FamilyElement familyElement, bool wrapParametersIntoFormula = false)
		{
			Logger.Instance.Debug("START: SetModelParametersIntoDocument");

			// Only non-system templates get their category looked up by name; an unknown name only
			// logs a warning.
			if(!SystemCategoryFamilyTemplateFiles.Contains(familyElement.FamilyTemplateName))
			{
				BuiltInCategory categoryId = FindCategoryId(doc, familyElement.CategoryName);
				if (categoryId != BuiltInCategory.INVALID)
                {
                    using (var transaction = new Transaction(doc, "Set family category"))
                    {
                        transaction.Start();
                        doc.OwnerFamily.FamilyCategoryId = new ElementId(categoryId);
                        transaction.Commit();
                    }
				}
				else
				{
					Logger.Instance.Warning("Could not set family category.");
				}
			}
			else
			{
				Logger.Instance.Debug("System Families always has correct category.");
			}
			using (var transaction = new Transaction(doc, "Set family typename"))
			{
				transaction.Start();
				// The new type is created first so that every other type can then be deleted; e.g.
				// template types "A" and "B" plus new "Desk" leave only "Desk".
				var familyType = doc.FamilyManager.NewType(familyElement.FamilyTypeName);
                
				if (doc.FamilyManager.Types.Size > 1)
				{
                    // A type is deleted by making it current first, since DeleteCurrentType takes
                    // no argument; the name test is ordinal and case-sensitive.
                    foreach(FamilyType oldType in doc.FamilyManager.Types)
                    {
                        if(!String.Equals(oldType.Name, familyType.Name))
                        {
                            doc.FamilyManager.CurrentType = oldType;
                            doc.FamilyManager.DeleteCurrentType();
                        }
                    }
                }
                transaction.Commit();
			}

			// Values are set after the type exists, each in its own transaction.
			SetParameters(doc, familyElement, wrapParametersIntoFormula);

			Logger.Instance.Debug("END: SetModelParametersIntoDocument");
		}

		/// <summary>
		/// Every MID value becomes a type parameter in the Data group named "MID/" plus the source
		/// name, with its value stored as a formula; a null sequence throws before anything
		/// changes.
		/// </summary>
		public static void SetMIDParameters(Document doc, IEnumerable<MIDParameter> midParameters)
		{
			Logger.Instance.Debug("START: SetMIDParameters");

			if (midParameters == null)
			{
				throw new ArgumentNullException("midParameters", "MID parameters cannot be null.");
			}

			// One transaction covers all additions, so an exception (e.g. a duplicate name) leaves
			// it uncommitted and disposal rolls every MID parameter back.
			using (var transaction = new Transaction(doc, "Set MID parameters"))
			{
				transaction.Start();

				var familyParameter = doc.FamilyManager.AddParameter("MID/isMIDElement", GroupTypeId.Data, SpecTypeId.Boolean.YesNo, isInstance: false);
				// The constant formula "1 > 0" makes the Yes/No flag always true.
				doc.FamilyManager.SetFormula(familyParameter, "1 > 0");

				foreach (var parameter in midParameters)
				{
					switch(parameter.Name)
					{
						case "metadataVersion":
						case "releaseNumber":
							familyParameter = doc.FamilyManager.AddParameter("MID/" + parameter.Name, GroupTypeId.Data, SpecTypeId.Int.Integer, isInstance: false);
							// The raw value is used as the formula text, so "3" yields the integer
							// 3.
							doc.FamilyManager.SetFormula(familyParameter, parameter.Value);
							Logger.Instance.Debug($"Added MID parameter '{parameter.Name}'.");
							continue;
						case "isConfigurable":
							familyParameter = doc.FamilyManager.AddParameter("MID/" + parameter.Name, GroupTypeId.Data, SpecTypeId.Boolean.YesNo, isInstance: false);
							// Only the exact lowercase string "true" gives yes; "True" or an empty
							// value gives no.
							doc.FamilyManager.SetFormula(familyParameter, parameter.Value == "true" ? "1 > 0" : "1 < 0");
							Logger.Instance.Debug($"Added MID parameter '{parameter.Name}'.");
							continue;
						default:
							break;
					}

					// Any other name becomes a text parameter, skipped when its value is null or
					// empty.
					if (string.IsNullOrEmpty(parameter.Value)) continue;
					familyParameter = doc.FamilyManager.AddParameter("MID/" + parameter.Name, GroupTypeId.Data, SpecTypeId.String.Text, isInstance: false);
					// Text formulas need the value in double quotes, e.g. v1 becomes "v1".
					doc.FamilyManager.SetFormula(familyParameter, "\"" + parameter.Value + "\"");
					Logger.Instance.Debug($"Added MID parameter '{parameter.Name}'.");
				}

				transaction.Commit();
			}

			Logger.Instance.Debug("END: SetMIDParameters");
		}

		/// <summary>
		/// Each parameter takes the first path that applies: skipped unit or template marker,
		/// user-defined parameter, thermal parameter, skipped structural material, writable
		/// owner-family built-in, then writable family-manager parameter.
		/// </summary>
		private static void SetParameters(Document doc, FamilyElement familyElement, bool wrapParametersIntoFormula = false)
		{
			Logger.Instance.Debug("START: SetParameters");
			var familyParameters = familyElement.Parameters.ToList();
			foreach (var element in familyParameters)
			{
				// Matches both with the version ignored and by substring, so other versions of the
				// marker type ids are skipped too.
				if (CoreUtils.CompareTypeIdWithoutVersion(element.TypeId, _unitNameTypeId)
					|| CoreUtils.CompareTypeIdWithoutVersion(element.TypeId, _templateNameTypeId)
					|| element.TypeId.Contains(_unitNameTypeId)
					|| element.TypeId.Contains(_templateNameTypeId))
				{
					continue;
				}

				if (element is Autodesk.BIMContent.BCD.Model.UserDefinedParameter)
				{
					var customParameter = element as UserDefinedParameter;
					if (customParameter == null)
					{
						Logger.Instance.Warning($"Could not set user-defined parameter '{element.TypeId ?? string.Empty}'.");
						continue;
					}
					SetCustomParameter(customParameter, doc, wrapParametersIntoFormula);
					continue;
				}

				// Failures are per parameter: one bad value is logged and the loop goes on to the
				// next.
				try
				{
					var value = element.ParameterValue.Value;
					var builtInParam = ParameterUtils.GetBuiltInParameter(new ForgeTypeId(element.TypeId));
					
					// Thermal parameters are tested first because the heat transfer coefficient
					// needs its own unit handling and must not reach the generic conversion below.
					if (IsThermalParameter(builtInParam, doc))
					{
						if (!AssignThermalParameter(builtInParam, value, doc))
						{
							Logger.Instance.Warning($"Could not set thermal parameter '{element.TypeId ?? string.Empty}'.");
						}
						continue;
					}

					if (IsStructuralMaterialParameter(builtInParam, doc)) continue;
								
					// The owner family's built-in parameter is preferred;
					// wrapParametersIntoFormula applies only to the family-manager path below.
					var docParam = doc.OwnerFamily.get_Parameter(builtInParam);
					if (docParam != null && !docParam.IsReadOnly)
					{
						var preparedValue = PrepareValueBySpec(docParam, value, element);
						ChangeValueByTransaction(docParam, preparedValue, doc);
						continue;
					}

					var docFamilyParam = doc.FamilyManager.get_Parameter(builtInParam);
					// Parameters missing from both places, or read-only in both, are silently
					// skipped.
					if (docFamilyParam == null || docFamilyParam.IsReadOnly) continue;
					var preparedManagerValue = PrepareValueBySpec(docFamilyParam, value, element);
					ChangeValueByTransaction(docFamilyParam, preparedManagerValue, doc, wrapParametersIntoFormula);
				}
				catch (Exception ex)
				{
					Logger.Instance.Warning($"Unexpected exception while trying to set value for parameter '{element.TypeId ?? string.Empty}': {ex.Message}");
				}
			}

			Logger.Instance.Debug("END: SetParameters");
		}

		/// <summary>
		/// Adds the parameter and sets its value in two separate transactions, so a failed value
		/// leaves the added parameter in place.
		/// </summary>
		private static void SetCustomParameter(UserDefinedParameter userDefinedParameter, Document doc, bool wrapParametersIntoFormula = false)
		{
			if (userDefinedParameter == null || string.IsNullOrEmpty(userDefinedParameter.TypeId)) return;

			var name = userDefinedParameter.Name;
			var isInstance = userDefinedParameter.Association == ParameterAssociation.Instance;

			FamilyParameter famParam = null;

			try
			{
				// An empty GroupId puts the parameter in the General group.
				var group = string.IsNullOrEmpty(userDefinedParameter.GroupId) ? GroupTypeId.General : new ForgeTypeId(userDefinedParameter.GroupId);
				var type = GenerateSpecId(userDefinedParameter);

				using (var transaction = new Transaction(doc, "Add custom parameter into document"))
				{
					transaction.Start();
					famParam = doc.FamilyManager.AddParameter(name, group, type, isInstance);
					transaction.Commit();
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Warning($"Could not add user-defined parameter '{userDefinedParameter.TypeId}': {ex.Message}");
			}

			// famParam stays null when adding failed, and then no value is set.
			if (famParam != null)
			{
				try
				{
					ChangeValueByTransaction(famParam, userDefinedParameter.ParameterValue.Value, doc, wrapParametersIntoFormula);
				}
				catch (Exception ex)
				{
					Logger.Instance.Warning($"Unexpected exception while trying to set value for parameter '{userDefinedParameter.TypeId ?? string.Empty}': {ex.Message}");
				}
			}
		}

		/// <summary>
		/// True only when biParam equals the id stored in structural_material_usage_param_val and
		/// the family manager has that parameter; SetParameters then skips it.
		/// </summary>
		private static bool IsStructuralMaterialParameter(BuiltInParameter biParam, Document doc)
		{
			var structural_material_usage_param_val = (BuiltInParameter)(-1005500);
			FamilyParameter docFamilyParam = doc.FamilyManager.get_Parameter(biParam);
			if (biParam != structural_material_usage_param_val || docFamilyParam == null)
			{
				return false;
			}
			Logger.Instance.Warning("Could skip a structural material parameter in a special family category.");
			return true;
		}

		private static BuiltInParameter GetHeatTransferCoefficientParameter()
		{
			return (BuiltInParameter)(-1005430);
		}

		/// <summary>
		/// True only for the U-Value id or the heat transfer coefficient id, and only when the
		/// family manager has that parameter, so AssignThermalParameter can rely on a non-null
		/// parameter.
		/// </summary>
		private static bool IsThermalParameter(BuiltInParameter biParam, Document doc)
		{
			var analytical_heat_transfer_u_value_param = (BuiltInParameter)(-1005431); // U-Value
			var revit_heat_transfer_coefficient_value_param = GetHeatTransferCoefficientParameter();

			FamilyParameter docFamilyParam = doc.FamilyManager.get_Parameter(biParam);

			if (((biParam != analytical_heat_transfer_u_value_param
				&& biParam != revit_heat_transfer_coefficient_value_param)
				|| docFamilyParam == null))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// U-Value is written unchanged; the heat transfer coefficient is treated as W/(m²·K) and
		/// brought into internal units first.
		/// </summary>
		private static bool AssignThermalParameter(BuiltInParameter biParam, dynamic value, Document doc, bool wrapParametersIntoFormula = false)
		{
			var analytical_heat_transfer_u_value_param = (BuiltInParameter)(-1005431); // U-Value
			var revit_heat_transfer_coefficient_value_param = GetHeatTransferCoefficientParameter();

			FamilyParameter docFamilyParam = doc.FamilyManager.get_Parameter(biParam);

			if (biParam == analytical_heat_transfer_u_value_param)
			{
				ChangeValueByTransaction(docFamilyParam, value, doc, wrapParametersIntoFormula);
				return true;
			}
			else if (biParam == revit_heat_transfer_coefficient_value_param)
			{
				ForgeTypeId unit = docFamilyParam.GetUnitTypeId();
				// Two steps: W/(m²·K) to the parameter's display unit, then display unit to
				// internal; when the display unit is W/(m²·K), 2.5 stays 2.5 after the first step.
				dynamic val_in_watts_per_square_meters_kelvin = UnitUtils.Convert(value, UnitTypeId.WattsPerSquareMeterKelvin, unit);
				val_in_watts_per_square_meters_kelvin = UnitUtils.ConvertToInternalUnits(val_in_watts_per_square_meters_kelvin, unit);
				ChangeValueByTransaction(docFamilyParam, val_in_watts_per_square_meters_kelvin, doc, wrapParametersIntoFormula);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns value unchanged when the source parameter has no unit, which covers text and
		/// Yes/No values.
		/// </summary>
		private static object PrepareValueBySpec(dynamic param, dynamic value, Autodesk.BIMContent.BCD.Model.Parameter bcdParameter)
		{
			try
			{
				string unitTypeId = bcdParameter?.ParameterValue?.Unit;
				if (string.IsNullOrEmpty(unitTypeId)) return value;

				var outInternalForgeTypeId = new ForgeTypeId(unitTypeId);
				ForgeTypeId unitType = null;

				if (param is FamilyParameter familyParameter)
				{
					unitType = new ForgeTypeId(familyParameter.GetUnitTypeId().TypeId.ToString());
				}
				else if (param is Autodesk.Revit.DB.Parameter parameter)
				{
					unitType = new ForgeTypeId(parameter.GetUnitTypeId().TypeId.ToString());
				}

				// From the source unit to the parameter's display unit, then to internal units;
				// e.g. 1000 millimetres on a metre-displayed length becomes 1 m, then about 3.2808
				// internal feet.
				value = UnitUtils.Convert(Convert.ToDouble(value), outInternalForgeTypeId, unitType);
				value = UnitUtils.ConvertToInternalUnits(value, unitType);
				return value;
			}
			catch
			{
				// Unknown unit ids, non-numeric values or a parameter of neither type end here;
				// value is then the input unless only the second conversion failed.
				Logger.Instance.Warning($"Unable to set unit or convert value for parameter: '{bcdParameter.TypeId}'.");
			}
			return value;
		}

		/// <summary>
		/// Number and Integer both map to the integer spec and Double maps to the number spec;
		/// Undefined or any unlisted type maps to Custom.
		/// </summary>
		private static ForgeTypeId GenerateSpecId(Autodesk.BIMContent.BCD.Model.Parameter parameter)
		{
			switch (parameter.ParameterValue.DataType)
			{
				case ParameterDataType.Undefined:
					return SpecTypeId.Custom;
				case ParameterDataType.Bool:
					return SpecTypeId.Boolean.YesNo;
				case ParameterDataType.Number:
				case ParameterDataType.Integer:
					return SpecTypeId.Int.Integer;
				case ParameterDataType.Double:
					return SpecTypeId.Number;
				case ParameterDataType.Text:
					return SpecTypeId.String.Text;
				default:
					return SpecTypeId.Custom;
			}
		}

		/// <summary>
		/// Owner-family variant; read-only parameters return without change, and other failures
		/// propagate to the caller.
		/// </summary>
		private static void ChangeValueByTransaction(Autodesk.Revit.DB.Parameter parameter, dynamic value, Document doc)
		{
			if (parameter.IsReadOnly) return;
			try
			{
				using (var transaction = new Transaction(doc, "Add value into parameter"))
				{
					transaction.Start();
					// Booleans are written as 1 or 0 through the integer overload; other values
					// use the Set overload chosen at runtime from their dynamic type.
					if (value is bool)
					{
						var intValue = (bool)value ? 1 : 0;
						parameter.Set(intValue);
					}
					else
					{
						parameter.Set(value);
					}
					transaction.Commit();
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Family-manager variant; the value is turned into a string and parsed again according to
		/// the parameter's storage type.
		/// </summary>
		private static void ChangeValueByTransaction(FamilyParameter param, dynamic value, Document doc, bool wrapParametersIntoFormula = false)
		{
			if (doc.FamilyManager.CurrentType == null)
			{
				throw new ArgumentNullException("Family manager doesn't work without type");
			}

			if (value == null)
			{
				throw new ArgumentNullException("Parameter value is null");
			}

			try
			{
				using (Transaction transaction = new Transaction(doc, "Set parameter value"))
				{
					transaction.Start();

					string valueStr = value.ToString();
					switch (param.StorageType)
					{
						case StorageType.Integer:
							// Fractional text such as "2.5" fails the integer parse and throws
							// FormatException.
							if (!int.TryParse(valueStr, out var intValue))
							{
								throw new FormatException($"Cannot parse '{valueStr}' as integer for parameter '{param.Definition.Name}'");
							}

							if (param.CanAssignFormula && wrapParametersIntoFormula)
							{
								doc.FamilyManager.SetFormula(param, intValue.ToString());
							}
							else
							{
								doc.FamilyManager.Set(param, intValue);
							}
							break;

						case StorageType.Double:
							// Parsing uses the current culture, so the decimal separator in
							// valueStr must match it.
							if (!double.TryParse(valueStr, out var doubleValue))
							{
								throw new FormatException($"Cannot parse '{valueStr}' as double for parameter '{param.Definition.Name}'");
							}

							if (param.CanAssignFormula && wrapParametersIntoFormula)
							{
								// Formulas are read in display units, so the internal value is
								// converted back; about 3.2808 internal feet on a metre parameter
								// becomes a formula near 1.
								doc.FamilyManager.SetFormula(param, UnitUtils.ConvertFromInternalUnits(doubleValue, param.GetUnitTypeId()).ToString());
							}
							else
							{
								doc.FamilyManager.Set(param, doubleValue);
							}
							break;

						case StorageType.String:
							if (param.CanAssignFormula && wrapParametersIntoFormula)
							{
								// String formulas need the text in double quotes.
								doc.FamilyManager.SetFormula(param, "\"" + valueStr + "\"");
							}
							else
							{
								doc.FamilyManager.Set(param, valueStr);
							}
							break;

						default:
							throw new ArgumentException($"Unsupported storage type '{param.StorageType}' for parameter '{param.Definition.Name}'", nameof(param));
					}

					transaction.Commit();
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Returns the first BuiltInCategory whose category name matches case-insensitively, or
		/// INVALID when none does; the three listed values are never looked up and per-value
		/// exceptions are ignored.
		/// </summary>
		private static BuiltInCategory FindCategoryId(Document doc, string categoryName)
		{
			var enumValues = Enum.GetValues(typeof(BuiltInCategory));
			foreach (var item in enumValues)
			{
				try
				{
					var value = (BuiltInCategory)item;
					if (value == (BuiltInCategory)(-2003400) || 
						value == (BuiltInCategory)(-2000952) ||
						value == (BuiltInCategory)(-2000123))
						continue;

					Category category = Category.GetCategory(doc, value);
					if (category != null &&
						string.Equals(category.Name, categoryName, StringComparison.OrdinalIgnoreCase))
					{
						return value;
					}
				}
				catch 
				{
					//ignore
				}
			}
			return BuiltInCategory.INVALID;
		}

		private static string GetTemplatePath(Application app, FamilyElement familyElement)
		{
			// A trailing separator is removed so that Split yields the last folder name.
			var templatesDir = app.FamilyTemplatePath.TrimEnd(Path.DirectorySeparatorChar);
            Logger.Instance.Info($"Revit Family Templates are located at '{templatesDir}'.");
			// If the last folder is not a "Family Templates" folder, its parent is searched
			// instead; e.g. ".../Family Templates/English" becomes ".../Family Templates".
			if (!templatesDir.Split(Path.DirectorySeparatorChar).Last().EndsWith("Family Templates"))
			{
				templatesDir = Directory.GetParent(templatesDir).FullName;
                Logger.Instance.Info($"Will search for templates in parent directory '{templatesDir}'.");
			}

			var templatePath = familyElement.FamilyTemplateName;
			if (SystemCategoryFamilyTemplateFiles.Contains(templatePath))
			{
				Logger.Instance.Info("Will search in System Family templates ...");
				return GetTemplateSystemFamiliesPath(familyElement);
			}
			// Metric files carry a prefix, so "Generic Model.rft" becomes "Metric Generic
			// Model.rft".
			if (familyElement.UnitSystem == Autodesk.BIMContent.BCD.Model.UnitSystem.Metric) templatePath = "Metric " + templatePath;
            
            Logger.Instance.Info($"Searching for family template '{templatePath}' in '{templatesDir}'...");
			// The recursive search returns the first match in enumeration order; with no match,
			// filePath is null and File.Exists returns false.
			var filePath = Directory.EnumerateFiles(templatesDir, templatePath, SearchOption.AllDirectories).FirstOrDefault();
			if (File.Exists(filePath))
			{
                Logger.Instance.Info($"Found family template '{templatePath}'. Full path: '{filePath}'");
				return filePath;
            }
            Logger.Instance.Info("Unable to find family template. Add-in might be running in DA environment.");

            // Fallback: the RFT/2024 folder next to this assembly, searched with the same possibly
            // prefixed name; a missing folder makes EnumerateFiles throw.
            var revitVer = "2024";
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var rftDir = Path.Combine(dir, "RFT", revitVer);

            Logger.Instance.Info($"Searching for family template '{templatePath}' in '{rftDir}'...");
            filePath = Directory.EnumerateFiles(rftDir, templatePath, SearchOption.AllDirectories).FirstOrDefault();
            if (File.Exists(filePath))
            {
                Logger.Instance.Info($"Found family template '{templatePath}'. Full path: '{filePath}'");
                return filePath;
            }
            
            throw new FileNotFoundException("Unable to find family template.", templatePath);
		}

		/// <summary>
		/// System templates come only from SystemRFT/2024 beside the assembly, using the unprefixed
		/// name.
		/// </summary>
		private static string GetTemplateSystemFamiliesPath(FamilyElement familyElement)
		{
			var templateFileName = familyElement.FamilyTemplateName;
			var revitVer = "2024";
			var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var rftDir = Path.Combine(dir, "SystemRFT", revitVer);
            
            Logger.Instance.Info($"Searching for System family template '{templateFileName}' in '{rftDir}'...");
			var filePath = Directory.EnumerateFiles(rftDir, templateFileName, SearchOption.AllDirectories).FirstOrDefault();
			if (File.Exists(filePath))
			{
                Logger.Instance.Info($"Found family template '{templateFileName}'. Full path: '{filePath}'");
				return filePath;
            }
            throw new FileNotFoundException("Unable to find System family template.", templateFileName);
		}

		private static void UpdateSystemFamiliesUnits(Document familyDoc, FamilyElement familyElement)
		{
			// Runs only for system templates with metric requested; all other documents keep their
			// template units.
			if (!SystemCategoryFamilyTemplateFiles.Contains(familyElement.FamilyTemplateName) || familyElement.UnitSystem != Autodesk.BIMContent.BCD.Model.UnitSystem.Metric) return;

			JObject ImperialToMetricMap = null;
			using (var sr = new StreamReader(Utils.FileUtils.GetResStream(Resources.measurableSpecsUnitsMetric_json)))
			{
				// The embedded JSON maps spec type ids to unit type ids; keys must match a spec's
				// TypeId exactly, version suffix included.
				ImperialToMetricMap = JObject.Parse(sr.ReadToEnd());
			}
			using (var transaction = new Transaction(familyDoc, "Change Imperial Units into Metric"))
			{
				string currentSpecTypeId = string.Empty;
				try
				{
					transaction.Start();
					Units currentUnits = familyDoc.GetUnits();
					var supportedRevitMeasureUnits = UnitUtils.GetAllMeasurableSpecs();

					// Specs with no mapping are passed over, and specs whose format options Revit
					// rejects are skipped one at a time.
					foreach (var item in supportedRevitMeasureUnits)
					{
						currentSpecTypeId = item.TypeId;
						try
						{
							if (!ImperialToMetricMap.ContainsKey(currentSpecTypeId)) continue;
							FormatOptions formatOptions = new FormatOptions(new ForgeTypeId(ImperialToMetricMap[currentSpecTypeId].ToString()));
							currentUnits.SetFormatOptions(item, formatOptions);
							familyDoc.SetUnits(currentUnits);
						}
						catch
						{
							//skip not supported
						}
					}
					transaction.Commit();
				}
				catch(Exception)
				{
					// Any other failure rolls back every unit change, and the last spec id tried
					// is logged.
					transaction.RollBack();
					Logger.Instance.Warning($"Failed to translate from Imperial to Metric units for spec id '{currentSpecTypeId}'.");
				}
			}
		}

		/// <summary>
		/// For each old-to-new type id pair, a value given under the old id is written to the
		/// parameter of the new id; only a missing match for all three pairs is logged as a
		/// warning.
		/// </summary>
		public static void UpdateDataByRevitVersion2026(Document doc, FamilyElement familyElement, bool wrapParametersIntoFormula = false)
		{
			Logger.Instance.Debug("START: Update parameters In Revit 2026");

			bool parameterWasFound = false;

			var familyParameters = familyElement.Parameters.ToList();

			// If a given parameter exists for the old type id, set the value to the of a new type id
			// Key is old type id, value is new type id
			var pairs = new Dictionary<string, string>();

			// Changed in version
			pairs.Add("autodesk.revit.parameter:analyticalHeatTransferCoefficient-1.0.0", "autodesk.revit.parameter:analyticalHeatTransferCoefficient-2.0.0");

			// Changed in version
			pairs.Add("autodesk.revit.parameter:functionParam-1.0.0", "autodesk.revit.parameter:functionParam-3.0.0");

			// Schema namespace changed
			pairs.Add("autodesk.revit.parameter:uniformatCode-1.0.0", "autodesk.revit.parameter:assemblyCode-1.0.0");

			foreach(var pair in pairs)
			{
				// Every pair is tried, because the call runs before the result is OR-ed into
				// parameterWasFound.
				var isSet = UpdateParameterPairIfExists(doc, familyParameters, pair.Key, pair.Value, wrapParametersIntoFormula);
				parameterWasFound |= isSet;
			}

			if (!parameterWasFound)
			{
				Logger.Instance.Warning($"Parameters have not been updated in Revit 2026.");
			}

			Logger.Instance.Debug("END: Update parameters In Revit 2026");
		}

		/// <summary>
		/// Returns true only when a value was actually written; the lookup uses exact,
		/// case-sensitive Equals and takes the first match.
		/// </summary>
		private static bool UpdateParameterPairIfExists(Document doc, List<Autodesk.BIMContent.BCD.Model.Parameter> allParameters, string oldTypeId, string newTypeId, bool wrapParametersIntoFormula = false)
		{
			var oldParameter = allParameters.FirstOrDefault(p => p.TypeId.Equals(oldTypeId));
			if (oldParameter == null) return false;

			try
			{
				dynamic value = oldParameter.ParameterValue.Value;
				BuiltInParameter builtInParam = ParameterUtils.GetBuiltInParameter(new ForgeTypeId(newTypeId));

				var docParam = doc.OwnerFamily.get_Parameter(builtInParam);
				if (docParam != null && !docParam.IsReadOnly)
				{
					// Unit conversion uses the old parameter's unit, while the target is the new
					// id's parameter.
					var preparedValue = PrepareValueBySpec(docParam, value, oldParameter);
					ChangeValueByTransaction(docParam, preparedValue, doc);
					return true;
				}

				var docFamilyParam = doc.FamilyManager.get_Parameter(builtInParam);
				if (docFamilyParam != null && !docFamilyParam.IsReadOnly)
				{
					var preparedManagerValue = PrepareValueBySpec(docFamilyParam, value, oldParameter);
					ChangeValueByTransaction(docFamilyParam, preparedManagerValue, doc, wrapParametersIntoFormula);
					return true;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Warning($"Unexpected exception while setting value for parameter '{oldParameter.TypeId ?? string.Empty}': {ex.Message}");
			}

			return false;
		}

	}
}
