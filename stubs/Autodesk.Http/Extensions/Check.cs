// Replacement for Autodesk.Extensions.Check: argument guards.
namespace Autodesk.Extensions;

public static class Check
{
	public static void IsNotNull(object? value, string name)
	{
		if (value is null)
			throw new ArgumentNullException(name);
	}
}
