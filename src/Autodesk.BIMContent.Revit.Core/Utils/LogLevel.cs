/*
 * Log severity levels; the enum values run from 0 for DEBUG to 4 for FATAL.
 */
namespace Autodesk.BIMContent.Revit.Core.Utils
{
    public enum LogLevel
    {
        DEBUG,
        INFO,
        WARNING,
        ERROR,
        FATAL
    }
}
