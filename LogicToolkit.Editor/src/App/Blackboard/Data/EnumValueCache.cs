/*
 * Builds, once per enum type, three parallel lists for drawing the enum: values, integer codes and
 * localized display names, skipping fields marked Obsolete. Fields are sorted by metadata token
 * where possible. Names come from InspectorName or the nicified field name passed through
 * localization. Codes are the values narrowed to int, with all-bits values of unsigned 8- and
 * 16-bit enums mapped to -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Localization;
using LogicToolkit.UnityEditorBridge;
using UnityEditor;
using UnityEngine;

namespace App.Blackboard.Data
{
    /// <summary>
    /// NOTE: This will change the ordering in the enum
    /// </summary>
    static class EnumValueCache<T> where T : Enum
    {
        public static readonly IReadOnlyList<T> EnumValues;
        public static readonly IReadOnlyList<int> EnumValueCodes;
        public static readonly IReadOnlyList<string> EnumNames;

        static EnumValueCache ()
        {
            var t = typeof(T);
            var underlyingT = Enum.GetUnderlyingType(t);
            // Unsigned underlying types are read through Convert.ToUInt64 later on, since
            // Convert.ToInt64 would throw for ulong values above long.MaxValue.
            var useAllLit = underlyingT == typeof(byte) || underlyingT == typeof(ushort) || underlyingT == typeof(uint) || underlyingT == typeof(ulong);

            var allFields = t.GetFields(BindingFlags.Public | BindingFlags.Static);
            var validFields = new List<FieldInfo>();
            var lenField = allFields.Length;
            for (var iField = 0; iField < lenField; ++iField)
            {
                if (allFields[iField].IsDefined(typeof(ObsoleteAttribute), false))
                    continue;

                validFields.Add(allFields[iField]);
            }

            // With no usable fields, names and codes hold a single placeholder entry while
            // EnumValues stays empty, so the lists differ in length only in this case.
            if (!validFields.Any())
            {
                EnumNames = new string[] { "(Empty)" };
                EnumValueCodes = new int[] { 0 };
                EnumValues = Array.Empty<T>();
                return;
            }

            try
            {
                // Metadata tokens follow declaration order; the sort is skipped when the assembly
                // has no file location, and any exception leaves the GetFields order in place.
                var path = validFields.First().Module.Assembly.Location;
                if (!string.IsNullOrEmpty(path))
                    validFields = validFields.OrderBy(a => a.MetadataToken).ToList();
            }
            catch
            {
                // ignored
            }

            EnumNames = validFields.Select<FieldInfo, string>(a => {
                return L10nBridge.Tr(GetInspectorName(a, ObjectNames.NicifyVariableName), typeof(T).Assembly);
            }).ToArray();

            // Duplicate display names, which can arise after nicifying or translation, only
            // produce a warning; the lists are kept as they are.
            if (EnumNames.Distinct().Count() != EnumNames.Count)
            {
                Debug.LogWarning("There are duplicated names in " + t.Name + StringTable.GetString101());
            }

            EnumValues = validFields.Select(a => (T)a.GetValue(null)).ToArray();
            // get an int[] representation of the bit vals
            var underlyingValues = useAllLit ? EnumValues?.Select(a => (int)Convert.ToUInt64(a)).ToArray() : EnumValues?.Select(a => (int)Convert.ToInt64(a)).ToArray();
            // convert all "all bits" values (255) to be -1, since that is "everything" in any uint bitflag
            if (underlyingT == typeof(ushort))
            {
                // Example: a ushort value 65535 becomes -1 and a byte value 255 becomes -1; a uint
                // value 4294967295 already arrives as -1 from the unchecked int cast.
                for (int i = 0, len = underlyingValues.Length; i < len; i++)
                    if (underlyingValues[i] == UInt16.MaxValue)
                        underlyingValues[i] = -1;
            }
            else if (underlyingT == typeof(byte))
            {
                for (int i = 0, len = underlyingValues.Length; i < len; i++)
                    if (underlyingValues[i] == Byte.MaxValue)
                        underlyingValues[i] = -1;
            }

            EnumValueCodes = underlyingValues;
        }

        static string GetInspectorName (FieldInfo fieldInfo, Func<string, string> nameConvert)
        {
            // A null converter leaves the raw field name; an InspectorName attribute overrides the
            // converted name entirely.
            string name = nameConvert == null ? fieldInfo.Name : nameConvert(fieldInfo.Name);

            var attributes = fieldInfo.GetCustomAttributes(typeof(InspectorNameAttribute), false);
            if (attributes.Length > 0)
            {
                return ((InspectorNameAttribute)attributes.First()).displayName;
            }

            if (fieldInfo.IsDefined(typeof(ObsoleteAttribute), false))
                return name + "(Obsolete)";

            return name;
        }
    }
}
