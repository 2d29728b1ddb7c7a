// Replacement for Autodesk.Extensions.CallerLocation: the calling member, file and line, taken from the Caller* attributes.
using System.Runtime.CompilerServices;

namespace Autodesk.Extensions;

public sealed class CallerLocation
{
	private readonly string _text;

	private CallerLocation(string text) => _text = text;

	public static CallerLocation Current([CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
		=> new CallerLocation($"{member} ({Path.GetFileName(file)}:{line})");

	public override string ToString() => _text;
}
