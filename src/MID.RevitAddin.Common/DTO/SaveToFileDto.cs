/*
 * Holds only the dialog outcome that SaveToFileDialog returns.
 */
using System.Diagnostics.CodeAnalysis;

namespace MID.RevitAddin.Common.DTO
{
    [ExcludeFromCodeCoverage]
    public class SaveToFileDto
    {
        public DialogStatus Status { get; set; }
    }
}
