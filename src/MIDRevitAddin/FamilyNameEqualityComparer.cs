/*
 * Treats two Revit families as equal when their names match, and hashes a null name to zero so
 * such families still share a bucket.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace MIDRevitAddin
{
    internal class FamilyNameEqualityComparer : IEqualityComparer<Family>
    {
        bool IEqualityComparer<Family>.Equals(Family x, Family y)
        {
            return x.Name == y.Name;
        }

        int IEqualityComparer<Family>.GetHashCode(Family obj)
        {
            return obj.Name?.GetHashCode() ?? 0;
        }
    }
}
