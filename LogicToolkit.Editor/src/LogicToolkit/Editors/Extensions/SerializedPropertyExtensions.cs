/*
 * Extension methods that walk, search, read and write Unity serialized property trees from editor
 * code. EnumerateAllProperties is the shared depth-first walker. It visits every descendant of a
 * property and enters each managed reference id at most once. The id lookup, the value lookup and
 * the tree logger all iterate over it. GetFieldValue turns a property path into a chain of
 * reflection reads from the target object. The parent-walking finders climb the tree by trimming
 * the last path segment. SetPropertyValue writes a boxed value into a property by its serialized
 * type, recursing through arrays and, through CopyChildFields, through nested fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Localization;
using LogicToolkit.UnityEditorBridge;
using LogicToolkit.UnityEditorBridge.Extensions;
using Metadata;
using UnityEditor;
using UnityEngine;
using UnityEngine.Pool;

namespace LogicToolkit.Editors.Extensions
{
    /// <summary>
    /// 为 <see cref="SerializedProperty"/> 类提供多种扩展方法，用于增强序列化属性的遍历、查找和操作能力，特别是针对 Unity 序列化系统中复杂结构（如托管引用、数组、子属性等）的处理。
    /// </summary>
    public static class SerializedPropertyExtensions
    {
        /// <summary>
        /// Forwards to the bridge extension of the same name. The call is written with its full
        /// class name so it binds there instead of resolving back to this method.
        /// </summary>
        public static string GetLocalizedDisplayName(this SerializedProperty property)
        {
            return LogicToolkit.UnityEditorBridge.Extensions.SerializedPropertyExtensions.GetLocalizedDisplayName(property);
        }

        #region Iterator All

        /// <summary>
        /// Lazily yields every descendant of the property in depth-first order, stopping at its end
        /// property. The property itself is not yielded, and one with no children yields nothing.
        /// The yielded object is the single live iterator, which moves on when the caller resumes
        /// the loop, so a caller that keeps an item must Copy it.
        /// </summary>
        internal static IEnumerable<SerializedProperty> EnumerateAllProperties(this SerializedProperty property)
        {
            if (!property.hasChildren)
                yield break;

            // Copies leave the caller's property untouched. rootProperty stays fixed so the end
            // marker can be recomputed from it, while iterateProperty is the one advanced.
            var rootProperty = property.Copy();
            var iterateProperty = property.Copy();
            var endProperty = rootProperty.GetEndProperty();
            // Steps onto the first child so the root itself is never yielded.
            iterateProperty.Next(true);
            // Holds the ids of managed references already entered. The pooled set goes back to the
            // pool in the finally block, which also runs when a caller stops the foreach early.
            var managedReferenceIdsPooled = CollectionPool<HashSet<long>, long>.Get(out var managedReferenceIds);
            try
            {
                while (!SerializedProperty.EqualContents(iterateProperty, endProperty))
                {
                    // By default the walk descends whenever the current property has children; the
                    // checks below may turn this off.
                    var nestRecursive = iterateProperty.hasChildren;

                    if (iterateProperty.propertyType == SerializedPropertyType.ManagedReference)
                    {
                        // A reference whose id fails IsValidReferenceId is yielded but not
                        // entered. For a valid id only its first occurrence is entered, so an
                        // object referenced from two places, or from inside itself, is walked once
                        // and a cycle cannot loop forever.
                        if (Core.SerializableTypes.IsValidReferenceId(iterateProperty.managedReferenceId))
                        {
                            if (!managedReferenceIds.Add(iterateProperty.managedReferenceId))
                                nestRecursive = false;
                        }
                        else
                        {
                            nestRecursive = false;
                        }
                    }

                    yield return iterateProperty;

                    // Recomputed after the caller has had the property, so the stop point follows
                    // any change the caller made to the tree, such as resizing an array, before
                    // the walk moves on.
                    endProperty = rootProperty.GetEndProperty();
                    // Next(false) skips the current property's children and moves to its next
                    // sibling. A false result means the serialized object has no more properties.
                    if (!iterateProperty.Next(nestRecursive))
                        yield break;
                }
            }
            finally
            {
                managedReferenceIdsPooled.Dispose();
            }
        }

        /// <summary>
        /// Returns a copy of the first descendant that holds the given id, or null. The flags
        /// choose what counts. InstanceReference matches a managed-reference property whose own id
        /// equals it. WeakReference matches a non-array generic field whose value, read through
        /// reflection, is a Core.ManagedReferenceHolder whose GetRid returns it. Both are checked
        /// by default, and the first match in walk order wins.
        /// </summary>
        internal static SerializedProperty FindByManagedReferenceId(this SerializedProperty property, long managedReferenceId, ManagedReferenceTypes managedReferenceIdCheckType = ManagedReferenceTypes.InstanceReference | ManagedReferenceTypes.WeakReference)
        {
            foreach (var childProperty in property.EnumerateAllProperties())
            {
                if ((managedReferenceIdCheckType & ManagedReferenceTypes.InstanceReference) == ManagedReferenceTypes.InstanceReference && childProperty.propertyType == SerializedPropertyType.ManagedReference && childProperty.managedReferenceId == managedReferenceId)
                {
                    // Copied because the enumerated property is the live iterator. Returning here
                    // also ends the enumeration, which releases the pooled id set.
                    return childProperty.Copy();
                }

                if ((managedReferenceIdCheckType & ManagedReferenceTypes.WeakReference) == ManagedReferenceTypes.WeakReference && childProperty.propertyType == SerializedPropertyType.Generic && !childProperty.isArray)
                {
                    var fieldInfo = ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(childProperty, out _);
                    // If the field does not hold a ManagedReferenceHolder, the cast inside
                    // GetFieldValue fails and is caught, giving null, so the property is skipped.
                    var weakManagedRef = childProperty.GetFieldValue<Core.ManagedReferenceHolder>(fieldInfo);
                    if (weakManagedRef != null && weakManagedRef.GetRid() == managedReferenceId)
                    {
                        return childProperty.Copy();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first descendant whose current value is the very object given, comparing
        /// references. A generic field is read through reflection and a managed reference through
        /// managedReferenceValue; other property types are never compared. A null target returns
        /// null at once.
        /// </summary>
        internal static SerializedProperty FindByManagedReferenceValue(this SerializedProperty property, object targetObject)
        {
            if (targetObject == null)
            {
                return null;
            }

            foreach (var childProperty in property.EnumerateAllProperties())
            {
                switch (childProperty.propertyType)
                {
                    case SerializedPropertyType.Generic:
                        {
                            var fieldInfo = ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(childProperty, out _);
                            var value = childProperty.GetFieldValue<object>(fieldInfo);
                            // Both sides are typed object, so == compares references and not
                            // Equals.
                            if (value == targetObject)
                            {
                                return childProperty;
                            }

                            break;
                        }
                    case SerializedPropertyType.ManagedReference:
                        {
                            if (ReferenceEquals(childProperty.managedReferenceValue, targetObject))
                            {
                                return childProperty;
                            }

                            break;
                        }
                }
            }

            return null;
        }

        /// <summary>
        /// Lazily yields copies of descendants whose type passes TypeUtility.IsImplementedTo
        /// against targetValueType. Generic fields are tested by their declared field type, and
        /// managed references by the runtime type of the value they hold. Arrays themselves are
        /// never tested, but their elements are still visited. A match is not entered unless
        /// recurseIntoMatches is true, so by default only the outermost match on each branch is
        /// yielded.
        /// </summary>
        internal static IEnumerable<SerializedProperty> EnumerateAssignableProperties(this SerializedProperty property, Type targetValueType, bool recurseIntoMatches = false)
        {
            if (!property.hasChildren)
                yield break;

            var rootProperty = property.Copy();
            var iterateProperty = property.Copy();
            var endProperty = rootProperty.GetEndProperty();
            iterateProperty.Next(true);
            // Holds the managed reference ids already seen. As in EnumerateAllProperties, a
            // repeated id and one that fails IsValidReferenceId are neither tested nor entered.
            var managedReferenceIds = new HashSet<long>();
            while (!SerializedProperty.EqualContents(iterateProperty, endProperty))
            {
                var nestRecursive = iterateProperty.hasChildren;
                if (iterateProperty.isArray == false)
                    switch (iterateProperty.propertyType)
                    {
                        case SerializedPropertyType.Generic:
                        {
                            ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(iterateProperty, out var type);
                            if (TypeUtility.IsImplementedTo(targetValueType, type))
                            {
                                yield return iterateProperty.Copy();
                                // The caller may have changed the tree while holding the yielded
                                // copy, so the end marker is refreshed before stepping on.
                                endProperty = rootProperty.GetEndProperty();
                                // Non-short-circuit & of two bools. The walk enters the match only
                                // when it has children and recurseIntoMatches is set.
                                nestRecursive = iterateProperty.hasChildren & recurseIntoMatches;
                            }

                            break;
                        }
                        case SerializedPropertyType.ManagedReference:
                        {
                            if (Core.SerializableTypes.IsValidReferenceId(iterateProperty.managedReferenceId))
                            {
                                if (managedReferenceIds.Add(iterateProperty.managedReferenceId))
                                {
                                    var managedReferenceValue = iterateProperty.managedReferenceValue;
                                    if (TypeUtility.IsImplementedTo(targetValueType, managedReferenceValue.GetType()))
                                    {
                                        yield return iterateProperty.Copy();
                                        endProperty = rootProperty.GetEndProperty();
                                        nestRecursive = iterateProperty.hasChildren & recurseIntoMatches;
                                    }
                                }
                                else
                                {
                                    nestRecursive = false;
                                }
                            }
                            else
                            {
                                nestRecursive = false;
                            }

                            break;
                        }
                    }

                if (!iterateProperty.Next(nestRecursive))
                    yield break;
            }
        }
        
        /// <summary>
        /// Writes one line per descendant, built from a format string in the string table with the
        /// property type, type name, array flag and path. The whole tree goes to the Unity console
        /// as a single log message. The pooled StringBuilder is returned in finally even if
        /// formatting throws.
        /// </summary>
        internal static void LogPropertyTree(this SerializedProperty property)
        {
            var pooled = StringBuilderPool.Get(out var content);
            try
            {
                foreach (var childProperty in property.EnumerateAllProperties())
                    content.AppendLine(string.Format(StringTable.GetString518(),
                        childProperty.propertyType,
                        childProperty.type,
                        childProperty.isArray,
                        childProperty.propertyPath
                    ));

                UnityEngine.Debug.Log(content.ToString());
            }
            finally
            {
                pooled.Dispose();
            }
        }

        /// <summary>
        /// Reads the current C# value behind a property through reflection on the serialized
        /// object's target. At depth 0 the given FieldInfo is read straight from the target. Deeper
        /// properties use it only in the null check and instead resolve the property path segment
        /// by segment in GetValue. Every failure is caught and returns default(T), including a
        /// missing field, a null along the way or a value that is not a T.
        /// </summary>
        internal static T GetFieldValue<T>(this SerializedProperty property, FieldInfo fieldInfo)
        {
            try
            {
                if (property == null || fieldInfo == null)
                    return default;

                var serializedObject = property.serializedObject;
                if (serializedObject == null)
                    return default;

                var targetObject = serializedObject.targetObject;

                if (property.depth > 0)
                {
                    // Each path segment gets a slot in arrayIndexList, with -1 meaning no index. A
                    // segment that carries an array index blanks itself and the segment before it,
                    // and stores the index two slots back, against the segment naming the
                    // collection field.
                    var nameList = property.propertyPath.Split('.').ToList();
                    var arrayIndexList = new List<int>();

                    for (var i = 0; i < nameList.Count; i++)
                    {
                        arrayIndexList.Add(-1);

                        var name = nameList[i];
                        if (name.EndsWith(StringTable.GetString500(), StringComparison.Ordinal))
                        {
                            // Splitting a segment like data[2] on both brackets gives data, 2 and
                            // an empty string, so split[1] is the index text.
                            var split = name.Split('[', ']');
                            if (split.Length >= 2)
                            {
                                arrayIndexList[i - 2] = Convert.ToInt32(split[1]);
                                nameList[i] = string.Empty;
                                // For example, when data[2] passes the suffix test, the segments
                                // items, Array, data[2] become items, empty, empty, with index 2
                                // held in the slot of items.
                                nameList[i - 1] = string.Empty;
                            }
                        }
                    }

                    // Blank trailing segments are dropped so that the last remaining segment is
                    // the one whose value is returned. In the example above only items with index
                    // 2 is left, so GetValue reads items and returns element 2.
                    while (string.IsNullOrEmpty(nameList.Last()))
                    {
                        var lastIndex = nameList.Count - 1;
                        nameList.RemoveAt(lastIndex);
                        arrayIndexList.RemoveAt(lastIndex);
                    }

                    return GetValue<T>(targetObject, nameList, arrayIndexList, 0);
                }

                // A top-level property maps directly to a field of the target object.
                var value = fieldInfo.GetValue(targetObject);
                return (T)value;
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// Recursive step of the path walk. It reads field nameList[index] from source, searching
        /// base classes when the runtime type does not declare it, and skips blank segments. On the
        /// last segment it returns the field value, or its element when an index was stored. On
        /// earlier segments an index is applied only when the value is an IList, and the result
        /// becomes the source for the next segment. Running past the end returns default.
        /// </summary>
        private static T GetValue<T>(object source, List<string> nameList, List<int> arrayIndexList, int index)
        {
            if (index >= nameList.Count)
                return default;

            var name = nameList[index];
            if (string.IsNullOrEmpty(name))
                return GetValue<T>(source, nameList, arrayIndexList, index + 1);

            var arrayIndex = arrayIndexList[index];
            var fieldInfo = source.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (fieldInfo == null)
            {
                // GetField with Instance and NonPublic does not return private fields declared by
                // base classes, so each base type is asked in turn.
                for (var baseType = source.GetType().BaseType; baseType != null && fieldInfo == null; baseType = baseType.BaseType)
                {
                    fieldInfo = baseType.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }
            }

            var value = fieldInfo.GetValue(source);
            if (index == nameList.Count - 1)
            {
                var result = default(T);
                // Only an in-range index is read; an index past the end leaves the result at
                // default(T).
                if (arrayIndex >= 0)
                {
                    // 数组
                    if (value.GetType().IsArray && ((Array)value).Length > arrayIndex)
                        result = (T)((Array)value).GetValue(arrayIndex);
                    // Covers List<T> and other IList collections; an array passes this test as
                    // well.
                    if (value is IList list && list.Count > arrayIndex)
                    {
                        result = (T)list[arrayIndex];
                    }
                }
                else
                {
                    result = (T)value;
                }

                return result;
            }

            if (arrayIndex >= 0)
            {
                switch (value)
                {
                    case IList list:
                        value = list[arrayIndex];
                        break;
                }
            }

            return GetValue<T>(value, nameList, arrayIndexList, index + 1);
        }

        /// <summary>
        /// Returns the property whose path is this one's path up to the last dot; for example,
        /// outer.inner gives outer. A top-level path has no dot and returns null.
        /// </summary>
        internal static SerializedProperty GetParentProperty(this SerializedProperty property)
        {
            var propertyPath = property.propertyPath;
            var lastIndexOfDot = propertyPath.LastIndexOf('.');
            if (lastIndexOfDot >= 0)
            {
                return property.serializedObject.FindProperty(propertyPath.Substring(0, lastIndexOfDot));
            }

            return null;
        }

        /// <summary>
        /// Returns the nearest managed-reference property strictly above this one, or null when
        /// there is none or the property is null. A starting property that is itself a managed
        /// reference is skipped, so the method finds the reference that contains it rather than
        /// itself.
        /// </summary>
        internal static SerializedProperty GetManagedReferenceAncestor(this SerializedProperty property)
        {
            var curProperty = property;
            if (curProperty?.propertyType == SerializedPropertyType.ManagedReference)
            {
                curProperty = GetParentProperty(curProperty);
            }

            for (; curProperty != null; curProperty = GetParentProperty(curProperty))
            {
                if (curProperty.propertyType == SerializedPropertyType.ManagedReference)
                {
                    return curProperty;
                }
            }

            return null;
        }

        /// <summary>
        /// Climbs from the property itself through its parents and returns a copy of the first
        /// non-array level that can hold a valueType. A generic field matches when its declared
        /// type is assignable to valueType, and a managed reference matches when the object it
        /// holds is. A managed reference with no value gives a null type, which IsAssignableFrom
        /// rejects, so the climb continues. Returns null when no level matches.
        /// </summary>
        internal static SerializedProperty FindAssignableProperty(this SerializedProperty property, Type valueType)
        {
            for (var curProperty = property; curProperty != null; curProperty = curProperty.GetParentProperty())
            {
                if (curProperty.isArray) continue;
                switch (curProperty.propertyType)
                {
                    case SerializedPropertyType.Generic:
                        {
                            ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(curProperty, out var fieldType);
                            if (valueType.IsAssignableFrom(fieldType))
                            {
                                return curProperty.Copy();
                            }

                            break;
                        }
                    case SerializedPropertyType.ManagedReference:
                        {
                            if (Core.SerializableTypes.IsValidReferenceId(curProperty.managedReferenceId))
                            {
                                var realType = curProperty.managedReferenceValue?.GetType();
                                if (valueType.IsAssignableFrom(realType))
                                {
                                    return curProperty.Copy();
                                }
                            }

                            break;
                        }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes a boxed value into the property according to its serialized type. Unboxing casts
        /// need the value boxed as the exact type: an Int16 property needs a boxed short, and a
        /// boxed int there throws InvalidCastException. Exposed references and fixed buffer sizes
        /// are left unchanged, and property types without a case are ignored.
        /// </summary>
        internal static void SetPropertyValue(this SerializedProperty property, object value)
        {
            switch (property.propertyType)
            {
                case SerializedPropertyType.ManagedReference:
                    if (value == null)
                    {
                        property.managedReferenceValue = null;
                        break;
                    }

                    var type = value.GetType();
                    // The property receives a fresh instance of the value's runtime type with its
                    // serialized fields copied in, not the caller's object, so later edits to
                    // either side stay apart. Activator.CreateInstance needs the type to have a
                    // parameterless constructor.
                    var instance = Activator.CreateInstance(type);
                    EditorUtility.CopySerializedManagedFieldsOnly(value, instance);
                    property.managedReferenceValue = instance;
                    break;
                case SerializedPropertyType.Integer:
                    // Signed types up to 32 bits go through intValue and unsigned ones through
                    // uintValue; 64-bit values use longValue or ulongValue.
                    switch (property.numericType)
                    {
                        case SerializedPropertyNumericType.Int8:
                            property.intValue = (sbyte)value;
                            break;
                        case SerializedPropertyNumericType.Int16:
                            property.intValue = (short)value;
                            break;
                        case SerializedPropertyNumericType.Int32:
                            property.intValue = (int)value;
                            break;
                        case SerializedPropertyNumericType.Int64:
                            property.longValue = (long)value;
                            break;
                        case SerializedPropertyNumericType.UInt8:
                            property.uintValue = (byte)value;
                            break;
                        case SerializedPropertyNumericType.UInt16:
                            property.uintValue = (ushort)value;
                            break;
                        case SerializedPropertyNumericType.UInt32:
                            property.uintValue = (uint)value;
                            break;
                        case SerializedPropertyNumericType.UInt64:
                            property.ulongValue = (ulong)value;
                            break;
                    }

                    break;
                case SerializedPropertyType.Float:
                    switch (property.numericType)
                    {
                        case SerializedPropertyNumericType.Float:
                            property.floatValue = (float)value;
                            break;
                        case SerializedPropertyNumericType.Double:
                            property.doubleValue = (double)value;
                            break;
                    }

                    break;
                case SerializedPropertyType.AnimationCurve:
                    property.animationCurveValue = (AnimationCurve)value;
                    break;
                case SerializedPropertyType.Boolean:
                    property.boolValue = (bool)value;
                    break;
                case SerializedPropertyType.Bounds:
                    property.boundsValue = (Bounds)value;
                    break;
                case SerializedPropertyType.BoundsInt:
                    property.boundsIntValue = (BoundsInt)value;
                    break;
                case SerializedPropertyType.Character:
                    // A character is stored as its numeric code in intValue.
                    property.intValue = (char)value;
                    break;
                case SerializedPropertyType.Color:
                    property.colorValue = (Color)value;
                    break;
                case SerializedPropertyType.Enum:
                    // For Flags enums, (int)value unboxes directly, which needs an enum whose
                    // underlying type is int. Convert.ToInt32 accepts any integral underlying
                    // type.
                    var valueType = value.GetType();
                    if (valueType.IsDefined(typeof(FlagsAttribute), false))
                    {
                        // Flags enums store the raw bit value; other enums are written as their
                        // numeric value into intValue.
                        property.enumValueFlag = (int)value;
                    }
                    else
                    {
                        property.intValue = Convert.ToInt32(value);
                    }

                    break;
                case SerializedPropertyType.ExposedReference:
                    break;
                case SerializedPropertyType.FixedBufferSize:
                    break;
                case SerializedPropertyType.Generic:
                    if (property.isArray)
                    {
                        // A null value clears the array to size 0; any other value must implement
                        // IList. The array is resized first so that every index written below
                        // exists, and each element is set by recursing with its item.
                        var enumerable = value == null ? Array.Empty<object>() : value as IList;
                        property.arraySize = enumerable.Count;
                        for (var index = 0; index < enumerable.Count; index++)
                        {
                            var item = enumerable[index];
                            var arrayElementProperty = property.GetArrayElementAtIndex(index);
                            SetPropertyValue(arrayElementProperty, item);
                        }
                    }
                    else
                    {
                        // A non-array struct or class field is filled member by member from the
                        // value's fields.
                        property.CopyChildFields(value);
                    }

                    break;
                case SerializedPropertyType.Gradient:
                    property.gradientValue = (Gradient)value;
                    break;
                case SerializedPropertyType.Hash128:
                    property.hash128Value = (Hash128)value;
                    break;
                case SerializedPropertyType.LayerMask:
                    // LayerMask converts implicitly to its int mask.
                    property.intValue = (LayerMask)value;
                    break;
                case SerializedPropertyType.ObjectReference:
                    property.objectReferenceValue = (UnityEngine.Object)value;
                    break;
                case SerializedPropertyType.Quaternion:
                    property.quaternionValue = (Quaternion)value;
                    break;
                case SerializedPropertyType.Rect:
                    property.rectValue = (Rect)value;
                    break;
                case SerializedPropertyType.RectInt:
                    property.rectIntValue = (RectInt)value;
                    break;
                case SerializedPropertyType.String:
                    property.stringValue = (string)value;
                    break;
                case SerializedPropertyType.Vector2:
                    property.vector2Value = (Vector2)value;
                    break;
                case SerializedPropertyType.Vector2Int:
                    property.vector2IntValue = (Vector2Int)value;
                    break;
                case SerializedPropertyType.Vector3:
                    property.vector3Value = (Vector3)value;
                    break;
                case SerializedPropertyType.Vector3Int:
                    property.vector3IntValue = (Vector3Int)value;
                    break;
                case SerializedPropertyType.Vector4:
                    property.vector4Value = (Vector4)value;
                    break;
            }
        }

        /// <summary>
        /// Searches the type and then each base type for an instance field with this name, public
        /// or not. Walking the base types is needed because GetField does not return private fields
        /// of base classes, and FlattenHierarchy affects only static members. Returns null when no
        /// type in the chain declares the field.
        /// </summary>
        private static FieldInfo GetFieldInfo(Type selfType, string fieldName)
        {
            for (var type = selfType; type != null; type = type.BaseType)
            {
                var value = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                if (value != null)
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies the value's fields into the property's direct children. Each child's serialized
        /// name is matched to a field on the value's runtime type and written through
        /// SetPropertyValue, which recurses into nested structures. Each child name must match a
        /// field, because a missing field leaves fieldInfo null and the read throws.
        /// </summary>
        internal static void CopyChildFields(this SerializedProperty property, object value)
        {
            if (!property.hasChildren)
            {
                return;
            }

            var iterateProperty = property.Copy();
            var endProperty = property.GetEndProperty();
            iterateProperty.Next(true);
            var selfType = value.GetType();

            while (!SerializedProperty.EqualContents(iterateProperty, endProperty))
            {
                var fieldName = iterateProperty.name;
                var fieldInfo = GetFieldInfo(selfType, fieldName);
                var fieldValue = fieldInfo.GetValue(value);
                iterateProperty.SetPropertyValue(fieldValue);
                // Next(false) keeps the walk on direct children; nested members are handled by the
                // recursive SetPropertyValue call.
                if (!iterateProperty.Next(false))
                {
                    return;
                }
            }
        }

        #endregion

        /// <summary>
        /// Flags for FindByManagedReferenceId. The values 1 and 2 are separate bits, so the two can
        /// be combined.
        /// </summary>
        [Flags]
        internal enum ManagedReferenceTypes
        {
            InstanceReference = 1,
            WeakReference = 2,
        }
    }
}
