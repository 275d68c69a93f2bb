/*
 * Reflection helpers for enums. One helper builds a map from each value to display text for
 * filling pickers, and the other reads a member's ReportLevelAttribute menu level.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace SenseTimeTracker.Misc {
	/// <summary>
	/// Summary description for EnumExtension.
	/// </summary>
	public static class EnumExtension {
		public static Dictionary<object, string> GetValues(this System.Enum enumeration) {
			return GetValues(enumeration.GetType());
		}

		/// <summary>
		/// Display text is the DescriptionAttribute text used as a resource key. It falls back to
		/// the description itself when no such resource exists, and to the field name when the
		/// attribute is absent. Two enum names sharing one value make Add throw.
		/// </summary>
		public static Dictionary<object, string> GetValues(Type type) {
			Dictionary<object, string> map = new Dictionary<object, string>();

			foreach(FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static)) {
				string strValue = field.Name;

				DescriptionAttribute[] descriptionAttributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
				if (descriptionAttributes.Length > 0) {
					strValue = Properties.Resources.ResourceManager.GetString(descriptionAttributes[0].Description);
					if (strValue == null) strValue = descriptionAttributes[0].Description;
				}

				map.Add(field.GetValue(null), strValue);
			}

			return map;
		}

		/// <summary>
		/// Finds the field named by the value's ToString, so the value must equal a declared
		/// member; a member without ReportLevelAttribute gives 0.
		/// </summary>
		public static int Level(object enumeration) {
			FieldInfo field = enumeration.GetType().GetField(enumeration.ToString(), BindingFlags.Public | BindingFlags.Static);

			ReportLevelAttribute[] levelAttributes = (ReportLevelAttribute[])field.GetCustomAttributes(typeof(ReportLevelAttribute), false);
			if (levelAttributes.Length > 0) return levelAttributes[0].MenuLevel;

			return 0;
		}
	}
}
