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
	/// The values offered come from a static member of a type in a given assembly. The settings
	/// page offers an enum's own values first, so the stand-in's page never asks the resolver.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AvailableValuesResolverAttribute : Attribute
	{
		public AvailableValuesResolverAttribute(string memberName, string typeName, string assemblyName)
		{
		}
	}

	/// <summary>
	/// Who may change the setting; the stand-in's settings page lets everyone.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AccessLevelAttribute : Attribute
	{
		public AccessLevelAttribute(AccessLevel level)
		{
		}
	}

	/// <summary>
	/// The editor used on the settings page, with its arguments (minimum, maximum, step, ... for a
	/// step view); the stand-in's settings page has one editor a type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ViewAttribute : Attribute
	{
		public ViewAttribute(ViewType viewType, params object[] arguments)
		{
		}
	}
}
