// Stand-in for the suite's settings attributes (Common.Config.Attributes): they tell the generic
// settings page how to show a setting, and the settings manager where to store it.
using System;

namespace Common.Config.Attributes
{
	public enum AccessLevel
	{
		User,
		Manufacturer
	}

	public enum ViewType
	{
		Default,
		ComboBoxView,
		StepView
	}

	/// <summary>
	/// The settings are stored once per user.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class UserSpecificAttribute : Attribute
	{
	}

	/// <summary>
	/// The setting is not shown on the generic settings page.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class DoNotShowAttribute : Attribute
	{
	}

	/// <summary>
	/// The group heading, a resource key or plain text.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class GroupAttribute : Attribute
	{
		public GroupAttribute(string name) => Name = name;

		public string Name { get; }
	}

	/// <summary>
	/// The label: a key into the resources of ResourceType, or into the suite's resources.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class LabelAttribute : Attribute
	{
		public LabelAttribute(string key, Type resourceType = null)
		{
			Key = key;
			ResourceType = resourceType;
		}

		public string Key { get; }

		public Type ResourceType { get; }
	}

	/// <summary>
	/// The values offered for the setting.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AvailableValuesListAttribute : Attribute
	{
		public AvailableValuesListAttribute(params object[] values) => Values = values;

		public object[] Values { get; }
	}

	/// <summary>
	/// The values offered come from a static member of a type in a given assembly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AvailableValuesResolverAttribute : Attribute
	{
		public AvailableValuesResolverAttribute(string memberName, string typeName, string assemblyName)
		{
			MemberName = memberName;
			TypeName = typeName;
			AssemblyName = assemblyName;
		}

		public string MemberName { get; }

		public string TypeName { get; }

		public string AssemblyName { get; }
	}

	/// <summary>
	/// Who may change the setting.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AccessLevelAttribute : Attribute
	{
		public AccessLevelAttribute(AccessLevel level) => Level = level;

		public AccessLevel Level { get; }
	}

	/// <summary>
	/// The editor used on the settings page, with its arguments (minimum, maximum, step, ... for a
	/// step view).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ViewAttribute : Attribute
	{
		public ViewAttribute(ViewType viewType, params object[] arguments)
		{
			ViewType = viewType;
			Arguments = arguments;
		}

		public ViewType ViewType { get; }

		public object[] Arguments { get; }
	}
}
