// Replacement for Autodesk.Extensions' enum helpers: EventIdAttribute on enum members, Enum<T>.ToString<TAttribute>, EventIdEnum<T>.
using System.Reflection;

namespace Autodesk.Extensions;

/// <summary>Marks an enum member with a base event id and a name.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class EventIdAttribute : Attribute
{
	public EventIdAttribute(int id, string value)
	{
		Id = id;
		Value = value;
	}

	public int Id { get; }
	public string Value { get; }
}

public static class Enum<TEnum> where TEnum : struct, Enum
{
	/// <summary>The value of the member's <typeparamref name="TAttribute"/>, or the member name when it has none.</summary>
	public static string ToString<TAttribute>(TEnum value) where TAttribute : EventIdAttribute
		=> Attribute<TAttribute>(value)?.Value ?? value.ToString();

	internal static TAttribute? Attribute<TAttribute>(TEnum value) where TAttribute : Attribute
		=> typeof(TEnum).GetField(value.ToString())?.GetCustomAttribute<TAttribute>(inherit: true);
}

public static class EventIdEnum<TEnum> where TEnum : struct, Enum
{
	/// <summary>The attribute's base id plus the member's number, so every member of the enum gets its own id.</summary>
	public static int GetId(TEnum value)
		=> (Enum<TEnum>.Attribute<EventIdAttribute>(value)?.Id ?? 0) + Convert.ToInt32(value);

	public static string GetName(TEnum value)
		=> Enum<TEnum>.ToString<EventIdAttribute>(value);
}
