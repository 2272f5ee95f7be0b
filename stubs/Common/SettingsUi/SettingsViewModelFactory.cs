// Stand-in for the suite's generic settings page (Common.SettingsUi): a page that shows a settings
// object's properties by their attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Common.Config.Attributes;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SettingsUi.ViewModels
{
	public static class SettingsViewModelFactory
	{
		/// <summary>
		/// Where labels are looked up, after the type that a label names.
		/// </summary>
		public static List<ResourceManager> Resources { get; } = new List<ResourceManager> { Localization.Properties.Resources.ResourceManager };

		/// <summary>
		/// The label's text: from the label's resource type, else from Resources, else the key.
		/// </summary>
		public static string GetText(string key, Type resourceType = null)
		{
			var manager = resourceType?.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as ResourceManager;
			return manager?.GetString(key) ?? Resources.Select(r => r.GetString(key)).FirstOrDefault(t => t != null) ?? key;
		}

		public static SettingsPageViewModel Create(object settings, string title) => new SettingsPageViewModel(settings, title);
	}

	/// <summary>
	/// A page with an editor for each shown setting of a plain type, under its group's heading.
	/// </summary>
	public class SettingsPageViewModel : BaseViewModel, ISetup
	{
		public SettingsPageViewModel(object settings, string title)
		{
			Settings = settings;
			Title = title;
		}

		public object Settings { get; }

		public string Title { get; }

		protected override FrameworkElement GenerateView()
		{
			var page = new StackPanel { DataContext = Settings, Margin = new Thickness(8) };
			var shown = Settings.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanRead && p.CanWrite && p.GetCustomAttribute<DoNotShowAttribute>() == null
					&& (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string)));
			foreach (var group in shown.GroupBy(p => p.GetCustomAttribute<GroupAttribute>()?.Name ?? ""))
			{
				page.Children.Add(new TextBlock { Text = SettingsViewModelFactory.GetText(group.Key), FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 4) });
				foreach (var property in group)
				{
					var label = property.GetCustomAttribute<LabelAttribute>();
					var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
					row.Children.Add(new TextBlock { Text = label == null ? property.Name : SettingsViewModelFactory.GetText(label.Key, label.ResourceType), Width = 220 });
					row.Children.Add(Editor(property));
					page.Children.Add(row);
				}
			}
			return page;
		}

		private static FrameworkElement Editor(PropertyInfo property)
		{
			var binding = new Binding(property.Name);
			if (property.PropertyType == typeof(bool))
			{
				var check = new CheckBox();
				check.SetBinding(ToggleButton.IsCheckedProperty, binding);
				return check;
			}
			var values = property.GetCustomAttribute<AvailableValuesListAttribute>()?.Values
				?? (property.PropertyType.IsEnum ? Enum.GetValues(property.PropertyType) : null);
			if (values != null)
			{
				var combo = new ComboBox { ItemsSource = values };
				combo.SetBinding(Selector.SelectedItemProperty, binding);
				return combo;
			}
			var text = new TextBox();
			text.SetBinding(TextBox.TextProperty, binding);
			return text;
		}

	}
}
