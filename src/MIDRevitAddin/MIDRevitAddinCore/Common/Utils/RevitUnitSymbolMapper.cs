/*
 * Turns a Revit unit identifier into a short display symbol through one static lookup table, built
 * when the class is first used. GetUnitSymbol unwraps a ForgeTypeId and hands its TypeId string to
 * GetSymbolFromUnitTypeId, which does the only lookup, so both entry points give the same answer
 * for the same identifier. Both return an empty string, never null, for a missing, empty or
 * unlisted identifier, so callers can append the result without a null check. The table is private
 * and is only read after construction.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace MIDRevitAddinCore.Common.Utils
{
    /// <summary>
    /// Maps Revit ForgeTypeId unit strings to their symbol for display.
    /// </summary>
    public static class RevitUnitSymbolMapper
    {
        /// <summary>
        /// Keys are full identifiers including the version suffix, matched exactly and
        /// case-sensitively by the default string comparer. For example,
        /// "autodesk.unit.unit:meters-1.0.0" finds "m", but the same name ending in "-1.0.1" or
        /// spelled "Meters" finds nothing. Several units share a symbol (feet and usSurveyFeet both
        /// give "ft", and general and fixed both give "ul"), so a symbol cannot be mapped back to
        /// one unit. Each key may appear only once, because the initializer adds entries one by one
        /// and a repeated key throws while the type initializes, which makes every later use of the
        /// class fail. The grouping by physical quantity is only for reading and has no effect on
        /// lookup.
        /// </summary>
        private static readonly Dictionary<string, string> UnitTypeIdToSymbol = new Dictionary<string, string>
        {
            // Length
            { "autodesk.unit.unit:millimeters-1.0.1", "mm" },
            { "autodesk.unit.unit:centimeters-1.0.1", "cm" },
            { "autodesk.unit.unit:decimeters-1.0.1", "dm" },
            { "autodesk.unit.unit:meters-1.0.0", "m" },
            { "autodesk.unit.unit:kilometers-1.0.1", "km" },
            { "autodesk.unit.unit:inches-1.0.1", "in" },
            { "autodesk.unit.unit:feet-1.0.1", "ft" },
            { "autodesk.unit.unit:yards-1.0.1", "yd" },
            { "autodesk.unit.unit:miles-1.0.1", "mi" },
            { "autodesk.unit.unit:microns-1.0.0", "µm" },
            { "autodesk.unit.unit:mils-1.0.0", "mil" },
            { "autodesk.unit.unit:nauticalMiles-1.0.0", "nmi" },
            { "autodesk.unit.unit:usSurveyFeet-1.0.0", "ft" },
            { "autodesk.unit.unit:fractionalInches-1.0.0", "in" },
            { "autodesk.unit.unit:feetFractionalInches-1.0.0", "ft" },
            { "autodesk.unit.unit:metersCentimeters-1.0.0", "m" },

            // Area
            { "autodesk.unit.unit:squareMillimeters-1.0.1", "mm²" },
            { "autodesk.unit.unit:squareCentimeters-1.0.1", "cm²" },
            { "autodesk.unit.unit:squareMeters-1.0.1", "m²" },
            { "autodesk.unit.unit:squareInches-1.0.1", "in²" },
            { "autodesk.unit.unit:squareFeet-1.0.1", "ft²" },
            { "autodesk.unit.unit:squareYards-1.0.1", "yd²" },
            { "autodesk.unit.unit:acres-1.0.1", "ac" },
            { "autodesk.unit.unit:hectares-1.0.1", "ha" },
            { "autodesk.unit.unit:squareMils-1.0.0", "mil²" },
            { "autodesk.unit.unit:circularMils-1.0.0", "cmil" },

            // Volume
            { "autodesk.unit.unit:cubicMillimeters-1.0.1", "mm³" },
            { "autodesk.unit.unit:cubicCentimeters-1.0.1", "cm³" },
            { "autodesk.unit.unit:cubicMeters-1.0.1", "m³" },
            { "autodesk.unit.unit:cubicInches-1.0.1", "in³" },
            { "autodesk.unit.unit:cubicFeet-1.0.1", "ft³" },
            { "autodesk.unit.unit:cubicYards-1.0.1", "yd³" },
            { "autodesk.unit.unit:liters-1.0.1", "L" },
            { "autodesk.unit.unit:usGallons-1.0.1", "gal" },

            // Angle
            { "autodesk.unit.unit:degrees-1.0.1", "°" },
            { "autodesk.unit.unit:radians-1.0.0", "rad" },
            { "autodesk.unit.unit:gradians-1.0.1", "grad" },
            { "autodesk.unit.unit:steradians-1.0.0", "sr" },

            // Mass
            { "autodesk.unit.unit:kilograms-1.0.0", "kg" },
            { "autodesk.unit.unit:grams-1.0.1", "g" },
            { "autodesk.unit.unit:milligrams-1.0.1", "mg" },
            { "autodesk.unit.unit:tonnes-1.0.1", "t" },
            { "autodesk.unit.unit:poundsMass-1.0.1", "lb" },
            { "autodesk.unit.unit:ouncesMass-1.0.0", "oz" },
            { "autodesk.unit.unit:slugs-1.0.0", "slug" },

            // Force
            { "autodesk.unit.unit:newtons-1.0.1", "N" },
            { "autodesk.unit.unit:kilonewtons-1.0.1", "kN" },
            { "autodesk.unit.unit:meganewtons-1.0.1", "MN" },
            { "autodesk.unit.unit:poundsForce-1.0.1", "lbf" },
            { "autodesk.unit.unit:kips-1.0.1", "kip" },
            { "autodesk.unit.unit:kilogramsForce-1.0.1", "kgf" },
            { "autodesk.unit.unit:tonnesForce-1.0.1", "tf" },
            { "autodesk.unit.unit:dynes-1.0.0", "dyn" },
            { "autodesk.unit.unit:ouncesForce-1.0.0", "ozf" },

            // Pressure / Stress
            { "autodesk.unit.unit:pascals-1.0.1", "Pa" },
            { "autodesk.unit.unit:kilopascals-1.0.1", "kPa" },
            { "autodesk.unit.unit:megapascals-1.0.1", "MPa" },
            { "autodesk.unit.unit:poundsForcePerSquareInch-1.0.1", "psi" },
            { "autodesk.unit.unit:kipsPerSquareInch-1.0.1", "ksi" },
            { "autodesk.unit.unit:bars-1.0.1", "bar" },
            { "autodesk.unit.unit:atmospheres-1.0.1", "atm" },

            // Temperature
            { "autodesk.unit.unit:celsius-1.0.1", "°C" },
            { "autodesk.unit.unit:fahrenheit-1.0.1", "°F" },
            { "autodesk.unit.unit:kelvin-1.0.0", "K" },
            { "autodesk.unit.unit:rankine-1.0.1", "°R" },

            // Time
            { "autodesk.unit.unit:seconds-1.0.0", "s" },
            { "autodesk.unit.unit:minutes-1.0.1", "min" },
            { "autodesk.unit.unit:hours-1.0.1", "h" },
            { "autodesk.unit.unit:milliseconds-1.0.1", "ms" },

            // Velocity
            { "autodesk.unit.unit:metersPerSecond-1.0.1", "m/s" },
            { "autodesk.unit.unit:feetPerSecond-1.0.1", "ft/s" },
            { "autodesk.unit.unit:feetPerMinute-1.0.1", "ft/min" },
            { "autodesk.unit.unit:milesPerHour-1.0.1", "mph" },
            { "autodesk.unit.unit:kilometersPerHour-1.0.1", "km/h" },

            // Current
            { "autodesk.unit.unit:amperes-1.0.0", "A" },
            { "autodesk.unit.unit:milliamperes-1.0.1", "mA" },
            { "autodesk.unit.unit:kiloamperes-1.0.1", "kA" },

            // Electric potential
            { "autodesk.unit.unit:volts-1.0.1", "V" },
            { "autodesk.unit.unit:millivolts-1.0.1", "mV" },
            { "autodesk.unit.unit:kilovolts-1.0.1", "kV" },

            // Electric power
            { "autodesk.unit.unit:watts-1.0.1", "W" },
            { "autodesk.unit.unit:kilowatts-1.0.1", "kW" },
            { "autodesk.unit.unit:voltAmperes-1.0.1", "VA" },
            { "autodesk.unit.unit:kilovoltAmperes-1.0.1", "kVA" },
            { "autodesk.unit.unit:ohms-1.0.1", "Ω" },
            { "autodesk.unit.unit:hertz-1.0.1", "Hz" },

            // Electromagnetic
            { "autodesk.unit.unit:farads-1.0.0", "F" },
            { "autodesk.unit.unit:henries-1.0.0", "H" },
            { "autodesk.unit.unit:siemens-1.0.0", "S" },
            { "autodesk.unit.unit:coulombs-1.0.0", "C" },
            { "autodesk.unit.unit:webers-1.0.0", "Wb" },
            { "autodesk.unit.unit:teslas-1.0.0", "T" },
            { "autodesk.unit.unit:gauss-1.0.0", "Gs" },
            { "autodesk.unit.unit:maxwells-1.0.0", "Mx" },
            { "autodesk.unit.unit:oersteds-1.0.0", "Oe" },
            { "autodesk.unit.unit:mhos-1.0.0", "℧" },
            { "autodesk.unit.unit:gammas-1.0.0", "γ" },

            // Energy
            { "autodesk.unit.unit:joules-1.0.1", "J" },
            { "autodesk.unit.unit:kilojoules-1.0.1", "kJ" },
            { "autodesk.unit.unit:kilowattHours-1.0.1", "kWh" },
            { "autodesk.unit.unit:britishThermalUnits-1.0.1", "BTU" },
            { "autodesk.unit.unit:calories-1.0.1", "cal" },
            { "autodesk.unit.unit:therms-1.0.1", "thm" },

            // Power
            { "autodesk.unit.unit:horsepower-1.0.1", "hp" },
            { "autodesk.unit.unit:britishThermalUnitsPerHour-1.0.1", "BTU/h" },
            { "autodesk.unit.unit:tonsOfRefrigeration-1.0.1", "TR" },

            // Flow
            { "autodesk.unit.unit:litersPerSecond-1.0.1", "L/s" },
            { "autodesk.unit.unit:litersPerMinute-1.0.1", "L/min" },
            { "autodesk.unit.unit:cubicMetersPerSecond-1.0.1", "m³/s" },
            { "autodesk.unit.unit:cubicMetersPerHour-1.0.1", "m³/h" },
            { "autodesk.unit.unit:cubicFeetPerMinute-1.0.1", "cfm" },
            { "autodesk.unit.unit:usGallonsPerMinute-1.0.1", "gpm" },
            { "autodesk.unit.unit:usGallonsPerHour-1.0.1", "gph" },

            // Luminous
            { "autodesk.unit.unit:lumens-1.0.1", "lm" },
            { "autodesk.unit.unit:lux-1.0.1", "lx" },
            { "autodesk.unit.unit:candelas-1.0.0", "cd" },
            { "autodesk.unit.unit:footcandles-1.0.1", "fc" },

            // Heat transfer
            { "autodesk.unit.unit:wattsPerSquareMeterKelvin-1.0.1", "W/(m²·K)" },
            { "autodesk.unit.unit:squareMeterKelvinsPerWatt-1.0.1", "m²·K/W" },
            { "autodesk.unit.unit:britishThermalUnitsPerHourSquareFootDegreeFahrenheit-1.0.1", "BTU/(h·ft²·°F)" },
            { "autodesk.unit.unit:hourSquareFootDegreesFahrenheitPerBritishThermalUnit-1.0.1", "h·ft²·°F/BTU" },

            // Rotational speed
            { "autodesk.unit.unit:revolutionsPerMinute-1.0.0", "rpm" },
            { "autodesk.unit.unit:radiansPerSecond-1.0.1", "rad/s" },

            // Percentage
            { "autodesk.unit.unit:percentage-1.0.1", "%" },

            // Custom / no unit
            { "autodesk.unit.unit:general-1.0.1", "ul" },
            { "autodesk.unit.unit:fixed-1.0.1", "ul" },
            { "autodesk.unit.unit:currency-1.0.0", "$" },
        };

        /// <summary>
        /// Gets the unit symbol for a given ForgeTypeId unit type.
        /// </summary>
        public static string GetUnitSymbol(ForgeTypeId unitTypeId, Autodesk.Revit.DB.Units docUnits)
        {
            // The null test must come first because Empty() is an instance call and would throw on
            // a null reference. A null ForgeTypeId and one whose identifier is empty both end here
            // with an empty string, so TypeId is read below only on a populated identifier. This
            // matches what the string overload returns for the same cases.
            if (unitTypeId == null || unitTypeId.Empty())
                return string.Empty;

            // Example: a ForgeTypeId whose TypeId is "autodesk.unit.unit:squareMeters-1.0.1"
            // passes the checks above, the string goes to the table lookup, and the result is
            // "m²". An identifier missing from the table, such as one with a different version
            // suffix, comes back as an empty string rather than null.
            return GetSymbolFromUnitTypeId(unitTypeId.TypeId);
        }

        /// <summary>
        /// Direct lookup from a ForgeTypeId string to its display symbol.
        /// </summary>
        public static string GetSymbolFromUnitTypeId(string unitTypeId)
        {
            // Null and empty strings return early because Dictionary.TryGetValue throws
            // ArgumentNullException on a null key. The empty string would simply miss the table,
            // and the early return gives the same empty result either way.
            if (string.IsNullOrEmpty(unitTypeId))
                return string.Empty;

            // TryGetValue does a single hashed lookup, and a miss yields string.Empty instead of
            // null, so an unknown unit shows no symbol. Example:
            // "autodesk.unit.unit:celsius-1.0.1" returns "°C", while
            // "autodesk.unit.unit:kelvin-1.0.1" misses because the table lists kelvin only under
            // version 1.0.0. The returned symbols include non-ASCII characters such as ², ³, °, µ
            // and Ω, so they stay intact only where the output path carries Unicode text.
            return UnitTypeIdToSymbol.TryGetValue(unitTypeId, out var symbol) ? symbol : string.Empty;
        }
    }
}
