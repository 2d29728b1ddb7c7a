using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace MIDRevitAddin
{
    /// <summary>
    ///     The Revit categories an Informed Design product may be placed in: the category's English label
    ///     (as the web app names it) to its built-in category.
    /// </summary>
    public static class CategoryMappings
    {
        /// <summary>
        /// Keys use the default case-sensitive comparer, so the label must match exactly, e.g.
        /// "Generic Models" and not "generic models". "Specialty Equipment" maps to Revit's
        /// OST_SpecialityEquipment member. "Columns" and "Structural Columns" are separate
        /// categories. An unlisted label has no entry: TryGetValue returns false and the indexer
        /// throws.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, BuiltInCategory> CategoryMapping = new Dictionary<string, BuiltInCategory>
        {
            { "Air Terminals", BuiltInCategory.OST_DuctTerminal },
            { "Casework", BuiltInCategory.OST_Casework },
            { "Columns", BuiltInCategory.OST_Columns },
            { "Communication Devices", BuiltInCategory.OST_CommunicationDevices },
            { "Data Devices", BuiltInCategory.OST_DataDevices },
            { "Doors", BuiltInCategory.OST_Doors },
            { "Electrical Equipment", BuiltInCategory.OST_ElectricalEquipment },
            { "Electrical Fixtures", BuiltInCategory.OST_ElectricalFixtures },
            { "Entourage", BuiltInCategory.OST_Entourage },
            { "Fire Alarm Devices", BuiltInCategory.OST_FireAlarmDevices },
            { "Furniture", BuiltInCategory.OST_Furniture },
            { "Furniture Systems", BuiltInCategory.OST_FurnitureSystems },
            { "Generic Models", BuiltInCategory.OST_GenericModel },
            { "Lighting Devices", BuiltInCategory.OST_LightingDevices },
            { "Lighting Fixtures", BuiltInCategory.OST_LightingFixtures },
            { "Mechanical Equipment", BuiltInCategory.OST_MechanicalEquipment },
            { "Parking", BuiltInCategory.OST_Parking },
            { "Pipe Accessories", BuiltInCategory.OST_PipeAccessory },
            { "Planting", BuiltInCategory.OST_Planting },
            { "Plumbing Fixtures", BuiltInCategory.OST_PlumbingFixtures },
            { "Site", BuiltInCategory.OST_Site },
            { "Specialty Equipment", BuiltInCategory.OST_SpecialityEquipment },
            { "Sprinklers", BuiltInCategory.OST_Sprinklers },
            { "Structural Columns", BuiltInCategory.OST_StructuralColumns },
            { "Structural Framing", BuiltInCategory.OST_StructuralFraming },
            { "Windows", BuiltInCategory.OST_Windows },
        };
    }
}
