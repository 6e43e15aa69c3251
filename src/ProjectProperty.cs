/*
 * Reads and writes one named value of a ProjectSettings by reflection on its Xml object, where a
 * dotted name walks nested properties. A read tries, in order: a custom getter; the nearest
 * ancestor that has a value, when takeFromParentIfParentNotEmpty is set; an ancestor with a given
 * Type; then its own value. When its own value is null and null is not allowed, the read falls
 * back up the parent chain. A write uses the custom setter if one is given, or else sets the Xml
 * property and marks the settings dirty.
 */
using Common;
using log4net;
using System;
using System.ComponentModel;

namespace TELLENOR
{
	public class ProjectProperty<T>
	{
		string name;
		ProjectSettings settings;

		Common.Func<T> getter;
		Action<T> setter;

		T defaultValue;
		bool allowNull;
		bool canInherit = true;

		bool takeFromParentIfParentNotEmpty = false;

		string takeFromSpecificParent = null;

		public ProjectProperty(ProjectSettings settings, string name, T defaultValue = default(T), Common.Func<T> getter = null, Action<T> setter = null, bool allowNull = false, bool takeFromParentIfParentNotEmpty = false)
		{
			this.name = name;
			this.settings = settings;
			this.getter = getter;
			this.setter = setter;
			this.defaultValue = defaultValue;
			this.takeFromParentIfParentNotEmpty = takeFromParentIfParentNotEmpty;

			this.allowNull = allowNull;
		}

		public T Get()
		{
			return GetPropertyValue(settings, this, false, true);
		}

		/// <summary>
		/// Reads only this level's Xml property: no getter, inheritance, conversion or default, and
		/// no dotted names.
		/// </summary>
		public T GetExact()
		{
			var prop = settings.Xml.GetType().GetProperty(name);
			if (prop == null)
				throw new Exception("Property " + name + " was not found");

			var value = prop.GetValue(settings.Xml);

			return (T)value;
		}

		public void Set(T value)
		{
			if (setter != null)
			{
				setter(value);
			}
			else
			{
				var prop = settings.Xml.GetType().GetProperty(name);
				if (prop == null)
					throw new Exception("Property " + name + " was not found");

				// Only this path calls SetDirty; a custom setter bypasses it.
				prop.SetValue(settings.Xml, value);
				settings.SetDirty();
			}
		}

		public struct PropertyValue
		{
			public bool HasValue;
			public T Value;
		}

		public static PropertyValue GetPropertyValueFromFirstNonEmptyParent(ProjectSettings settings, ProjectProperty<T> prop)
		{
			while (true)
			{
				// With noInheritance set, each level is checked on its own, and the climb stops at
				// the first level that has a value.
				var r = GetPropertyValue(settings, prop, true);

				if (r.HasValue)
					return r;

				settings = settings.Parent;
				if (settings == null)
					break;
			}

			return new PropertyValue() { HasValue = false };
		}

		public static PropertyValue GetPropertyValue(ProjectSettings settings, ProjectProperty<T> prop, bool noInheritance)
		{
			if (prop.getter != null)
				return new PropertyValue() { Value = prop.getter(), HasValue = true };

			if (!noInheritance)
				if (prop.takeFromParentIfParentNotEmpty)
				{
					if (settings.Parent != null)
					{
						var r = GetPropertyValueFromFirstNonEmptyParent(settings.Parent, prop);

						if (r.HasValue)
							return r;
					}
				}

			if (!noInheritance)
				if (prop.takeFromSpecificParent != null)
				{
					var parentSettings = FindByName(settings.Parent, prop.takeFromSpecificParent);
					if (parentSettings != null)
					{
						var r = GetPropertyValue(parentSettings, prop, true);

						if (r.HasValue)
							return r;
					}
				}

			var v = GetPropertyValue(settings.Xml, prop.name);

			// With canInherit, this recurses to the parent with inheritance on, so the search can
			// climb to the root; at the root it reports no value.
			if (v == null && !prop.allowNull)
			{
				// only use parent if parent is defined
				if (prop.canInherit && settings.Parent != null)
					return GetPropertyValue(settings.Parent, prop, false);
				else
					return new PropertyValue() { HasValue = false };
			}

			else if (v == null || v.GetType() == typeof(T))
				return new PropertyValue() { HasValue = true, Value = (T)v };

			// Used when the stored type differs, for example a string "5" for an int property; a
			// value that cannot convert throws.
			var n = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(v);
			return new PropertyValue() { HasValue = true, Value = n };
		}

		/// <summary>
		/// Get passes true for returnDefaultValueIfEmpty, so a missing value gives the default, and
		/// only an unknown property name throws.
		/// </summary>
		public static T GetPropertyValue(ProjectSettings settings, ProjectProperty<T> prop, bool noInheritance, bool returnDefaultValueIfEmpty)
		{
			var r = GetPropertyValue(settings, prop, noInheritance);

			if (r.HasValue)
				return r.Value;
			else if (returnDefaultValueIfEmpty)
				return prop.defaultValue;
			else
				throw new Exception("Value for property " + prop.name + " was not found");
		}

		static object GetPropertyValue(ProjectSettingsXml settings, string propName)
		{
			// For "A.B", this reads A from the Xml object and then returns the value of B on that
			// object; a null A makes the next GetType call throw.
			var propNames = propName.Split('.');

			object currentObject = settings;
			System.Reflection.PropertyInfo prop = null;
			for (int i = 0; i < propNames.Length; i++)
			{
				var name = propNames[i];
				prop = currentObject.GetType().GetProperty(name);
				if (prop == null)
					break;

				if (i + 1 < propNames.Length)
					currentObject = prop.GetValue(currentObject);
			}

			if (prop == null)
				throw new Exception("Property " + propName + " was not found");

			var value = prop.GetValue(currentObject);

			return value;
		}

		/// <summary>
		/// Walks upward from the given settings object and returns the first one whose Type equals
		/// the name.
		/// </summary>
		static ProjectSettings FindByName(ProjectSettings settings, string name)
		{
			if (settings == null)
				return null;

			if (settings.Type == name)
				return settings;

			return FindByName(settings.Parent, name);
		}

	}
}
