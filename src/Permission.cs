/*
 * Defines named yes/no permissions, each tied to a ProjectProperty<bool> field of ProjectSettings.
 * Init reads the flag from that field and Save writes it back, and the field is found by
 * reflection from the stored name. PermissionExtensions clones arrays of permissions for editing
 * and copies Allow values back by matching names.
 */
using Common;
using System.Collections.Generic;

namespace TELLENOR
{
	public class Permission
	{
		// permissions
		public static readonly Permission ChangeColumnOrder = new Permission("ChangeColumnOrder", "Allow production to change columns order", true, "AllowChangeColumnOrder");
		public static readonly Permission ChangeImportSettings = new Permission("ChangeImportSettings", "Allow production to change import settings", true, "AllowChangeImportSettings");

		string name;
		string displayName;

		bool allow;
		string userSettingsPropertyName;

		public Permission(string name, string displayName, bool allow, string userSettingsPropertyName)
		{
			this.name = name;
			this.displayName = displayName;
			this.allow = allow;
			this.userSettingsPropertyName = userSettingsPropertyName;
		}

		public string Name { get { return name; } }

		public string DisplayName { get { return displayName; } }

		public bool Allow { get { return allow; } set { allow = value; } }

		public void Save(ProjectSettings settings)
		{
			// GetField finds public fields only, not properties; an unknown name gives null, and
			// the next line throws.
			var field = settings.GetType().GetField(userSettingsPropertyName);
			var prop = (ProjectProperty<bool>)field.GetValue(settings);

			prop.Set(Allow);
		}

		public void Init(ProjectSettings settings)
		{
			var field = settings.GetType().GetField(userSettingsPropertyName);
			var prop = (ProjectProperty<bool>)field.GetValue(settings);

			Allow = prop.Get();
		}

		public Permission Clone()
		{
			return new Permission(name, displayName, allow, userSettingsPropertyName);
		}

		/// <summary>
		/// This must stay below the two fields it lists, because static initializers run in order;
		/// declared earlier, it would hold nulls.
		/// </summary>
		public static readonly Permission[] All = new Permission[]
		{
			ChangeColumnOrder,
			ChangeImportSettings
		};

	}

	public static class PermissionExtensions
	{
		public static Permission[] Clone(Permission[] permissions)
		{
			var r = new List<Permission>();
			foreach (var p in permissions)
			{
				r.Add(p.Clone());
			}

			return r.ToArray();
		}

		/// <summary>
		/// Names in source that are missing from target are ignored, and target entries absent from
		/// source keep their value.
		/// </summary>
		public static void Set(Permission[] target, Permission[] source)
		{
			foreach (var p in source)
			{
				var r = Find(target, p.Name);
				if (r != null)
					r.Allow = p.Allow;
			}
		}

		private static Permission Find(Permission[] target, string name)
		{
			foreach (var p in target)
			{
				if (p.Name == name)
					return p;
			}

			return null;
		}
	}
}
