// Replacement for Autodesk.Extensions.CallerLocation: the calling member, file and line, taken from the Caller* attributes.
using System.Runtime.CompilerServices;

namespace Autodesk.Extensions;

public sealed class CallerLocation
{
	private CallerLocation(string member, string file, int line)
	{
		Member = member;
		File = file;
		Line = line;
	}

	public string Member { get; }
	public string File { get; }
	public int Line { get; }

	public static CallerLocation Current([CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
		=> new CallerLocation(member, file, line);

	public override string ToString() => $"{Member} ({Path.GetFileName(File)}:{Line})";
}
