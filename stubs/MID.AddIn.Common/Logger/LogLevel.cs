// Stand-in for MID.AddIn.Common.Logger.LogLevel (MID.AddIn.Common library): the level of a log line.
namespace MID.AddIn.Common.Logger
{
    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Warn = 2,
        Error = 3
    }
}
