/*
 * Pairs a dialog outcome with the text that ReadFromFileDialog returns.
 */
using System.Diagnostics.CodeAnalysis;

namespace MID.RevitAddin.Common.DTO
{
    [ExcludeFromCodeCoverage]
    public class ReadFromFileDto
    {
        public DialogStatus Status { get; set; }
        public string Content { get; set; }
    }
}
