/*
 * Three outcomes a dialog can report: success, cancellation or error.
 */
namespace MID.RevitAddin.Common.DTO
{
    public enum DialogStatus
    {
        Success,
        Cancel,
        Error
    }
}
