/*
 * Builds the list of types offered when creating a blackboard variable, pairing each type with a
 * slash-separated menu label. GetCatalogAsync gives every caller the same cached task, which loads
 * the metadata cache and then runs the constructor. The constructor first collects the types
 * hidden by assembly-level attributes. It then adds fixed primitive and Unity struct lists,
 * GameObject, and the types behind Unity's Object context submenus. Finally it sorts the types
 * scanned from the metadata cache into component, ScriptableObject, Unity object, enum and
 * serializable groups. Entries keeps insertion order, and IsKnownType answers from the set of
 * types that received an entry.
 */
using System;
using System.Reflection;
using Unity.Collections.LowLevel.Unsafe;
using UnityEditor;
using UnityEngine;
using Reflection;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge;
using Controls;
using AssemblyInfo = Reflection.AssemblyInfo;

namespace App.Blackboard.Data
{
    internal class VariableTypeCatalog
    {
        /// <summary>
        /// The task is cached, not its result, so callers that arrive before loading finishes all
        /// await the same construction.
        /// </summary>
        static System.Threading.Tasks.Task<VariableTypeCatalog> s_Instance;
        public static System.Threading.Tasks.Task<VariableTypeCatalog> GetCatalogAsync()
        {
            // _Lock is a static readonly field set during type initialization, so it already
            // exists on the first call even though it is declared at the end of the class.
            lock (_Lock)
            {
                if (s_Instance == null)
                {
                    s_Instance = _CreateInstanceAsync();
                }
            }

            return s_Instance;
        }

        static async System.Threading.Tasks.Task<VariableTypeCatalog> _CreateInstanceAsync()
        {
            var cache = await MetadataCache.LoadAsync();
            return new VariableTypeCatalog(cache);
        }

        /// <summary>
        /// Built-in types labelled through TypeDisplayUtility.GetTypeName under "Primitives/".
        /// </summary>
        static readonly Type[] s_UnityEnginePrimitives = new[]
        {
            typeof(bool),
            typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong),
            typeof(float), typeof(double),
            typeof(char), typeof(string),
        };

        /// <summary>
        /// Unity value and helper types, also filed under "Primitives/" but labelled with their raw
        /// Type.Name.
        /// </summary>
        static readonly Type[] s_UnityEnginePrimitiveStructs = new[]
        {
            typeof(Vector3),
            typeof(Vector2),
            typeof(Vector4),
            typeof(Rect),
            typeof(RectInt),
            typeof(Quaternion),
            typeof(Matrix4x4),
            typeof(Color),
            typeof(Color32),
            typeof(LayerMask),
            typeof(Bounds),
            typeof(BoundsInt),
            typeof(Vector3Int),
            typeof(Vector2Int),
            typeof(AnimationCurve),
            typeof(Gradient),
            typeof(GUIStyle),
            typeof(RectOffset),
        };

        /// <summary>
        /// Computes a simple display name for a type.
        /// Nested classes are separated with dots.
        /// </summary>
        static string _GetSimpleDisplayTypeName(Type type)
        {
            // Example: a type PlayerStats in namespace MyGame becomes "MyGame/Player Stats", and
            // the same type without a namespace becomes just "Player Stats". The slash makes the
            // namespace a submenu level.
            var name = ObjectNames.NicifyVariableName(type.Name.Replace('+', '.'));
            if (string.IsNullOrEmpty(type.Namespace))
                return name;
            return type.Namespace + "/" + name;
        }
        
        /// <summary>
        /// A single menu item. Label is the full slash-separated menu path, and Type is the type a
        /// new variable would hold.
        /// </summary>
        public readonly struct TypeEntry
        {
            public readonly string Label;
            public readonly Type Type;

            public TypeEntry(string label, Type type)
            {
                Label = label;
                Type = type;
            }
        }

        public System.Collections.Generic.IReadOnlyList<TypeEntry> Entries => m_Types;
        readonly System.Collections.Generic.List<TypeEntry> m_Types;
        
        /// <summary>
        /// Only types that received a menu entry. Hidden types are left out of this set, so
        /// IsKnownType returns false for them.
        /// </summary>
        readonly System.Collections.Generic.HashSet<Type> m_SupportedTypes;
        
        public bool IsKnownType(Type type)
        {
            return m_SupportedTypes.Contains(type);
        }

        VariableTypeCatalog(MetadataCache metadata)
        {
            m_Types = new System.Collections.Generic.List<TypeEntry>();
            m_SupportedTypes = new System.Collections.Generic.HashSet<Type>();
            // Every type already handled by an earlier section, including hidden ones, so the
            // metadata scan at the end does not add it a second time under another group.
            var allTypes = new System.Collections.Generic.HashSet<Type>();
            var hideTypes = new System.Collections.Generic.HashSet<Type>();
            
            // Get all hidden types first
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var ignore in asm.GetCustomAttributes<HideTypeInVariableMenuAttribute>())
                {
                    // Attributes that name no type are ignored.
                    if(ignore.Type == null)
                        continue;
                    hideTypes.Add(ignore.Type);
                }
            }

            // Unity's direct-serializable primitives
            foreach (var type in s_UnityEnginePrimitives)
            {
                // Added to allTypes before the hide check, so a hidden primitive is also kept out
                // of the later scan.
                allTypes.Add(type);
                if(hideTypes.Contains(type))
                    continue;
                
                m_SupportedTypes.Add(type);
                m_Types.Add(new TypeEntry("Primitives/" + TypeDisplayUtility.GetTypeName(type, false), type));
            }
            
            // Unity's direct-serializable primitives
            foreach (var type in s_UnityEnginePrimitiveStructs)
            {
                allTypes.Add(type);
                if(hideTypes.Contains(type))
                    continue;
                m_SupportedTypes.Add(type);
                m_Types.Add(new TypeEntry("Primitives/" + type.Name, type));
            }
            {
                // GameObject has no entry in the fixed lists, so it is added on its own under
                // "Unity Objects/".
                var type = typeof(GameObject);
                allTypes.Add(type);
                if(!hideTypes.Contains(type))
                {
                    m_SupportedTypes.Add(type);
                    m_Types.Add(new TypeEntry("Unity Objects/GameObject", type));
                }
            }

            #region Unity

            // Add unity component and object types
            var subMenuPaths = Unsupported.GetSubmenus("CONTEXT/Object");
            // The paths and commands arrays run in parallel and are read with the same index i.
            var subMenuCommands = Unsupported.GetSubmenusCommands("CONTEXT/Object");
            for (var i = 0; i < subMenuPaths.Length; i++)
            {
                // The "Type" command is skipped and never reaches the parsing below.
                if (subMenuCommands[i] == "Type")
                    continue;

                // Skip unwanted commands
                var submenuPath = subMenuPaths[i];
                var command = subMenuCommands[i];

                Type type = null;
                // A command such as "script12345" has its first six characters removed, leaving
                // the instance id 12345, which is looked up as a MonoScript. Any other command is
                // parsed whole as a native class id and mapped to a wrapper type name in the
                // UnityEngine assembly.
                if (command.StartsWith("script", System.StringComparison.Ordinal))
                {
                    var scriptId = int.Parse(command.Substring(6));
                    var monoScript = EditorUtility.InstanceIDToObject(scriptId) as MonoScript;
                    type = monoScript.GetClass();
                }
                else
                {
                    var nativeClassId = int.Parse(command);

                    var wrapperTypeName = RuntimeClassMetadataUtilsBridge.ScriptingWrapperTypeNameForNativeID(nativeClassId);
                    // With throwOnError set to false, an unresolved name gives null, and that case
                    // is logged as a warning below instead of adding an entry.
                    type = System.Type.GetType (wrapperTypeName + ", UnityEngine", false);
                }

                if (type != null)
                {
                    allTypes.Add(type);
                    // Types marked with the attribute or hidden at assembly level still stay in
                    // allTypes.
                    if(type.IsDefined(typeof(HideInVariableMenuAttribute)) || hideTypes.Contains(type))
                        continue;
                    
                    m_SupportedTypes.Add(type);
                    m_Types.Add(new TypeEntry(submenuPath, type));
                }
                else
                {
                    Debug.LogWarning(submenuPath + " can't be handled by version extractor code");
                }
            }
            #endregion
            
            // Prefix used below to drop enums and serializable types whose full name starts with
            // it.
            var logicToolkitTypeName = "LogicToolkit.Logic";
            
            foreach (AssemblyInfo assembly in metadata.GetAssemblies())
            {
                foreach (ReflectedType typeModel in assembly.GetTypes())
                {
                    // Skip things we shouldn't use
                    if (typeModel.IsGenericType() ||
                        typeModel.IsInterface() ||
                        typeModel.IsArray() ||
                        typeModel.HasCustomAttribute(typeof(HideInVariableMenuAttribute), true) ||
                        !(typeModel.IsSerializable() || typeModel.IsSerializableVariable()) ||
                        Metadata.TypeExtensions.MatchesModel(typeof(Delegate), typeModel) ||
                        Metadata.TypeExtensions.MatchesModel(typeof(System.Exception), typeModel) ||
                        Metadata.TypeExtensions.MatchesModel(typeof(Attribute), typeModel))
                        continue;

                    // A model that does not resolve to a runtime type is skipped, and so is any
                    // type added or hidden earlier.
                    var type = typeModel.SystemType();
                    if (type == null || allTypes.Contains(type) || hideTypes.Contains(type))
                        continue;

                    // Only form valid menus for certain types of supported objects
                    if (typeof(Component).IsAssignableFrom(type))
                    {
                        // The Component and ScriptableObject tests come before the general
                        // UnityEngine.Object test. Each branch ends with continue, so a component
                        // is filed only under "Component Scripts/" and never again under "Unity
                        // Objects/".
                        var simpleName = _GetSimpleDisplayTypeName(type);
                        m_SupportedTypes.Add(type);
                        m_Types.Add(new TypeEntry("Component Scripts/" + simpleName, type));
                        continue;
                    }

                    if (typeof(ScriptableObject).IsAssignableFrom(type))
                    {
                        // ScriptableObject subclasses go to their own group, ahead of the general
                        // UnityEngine.Object test.
                        var simpleName = _GetSimpleDisplayTypeName(type);
                        m_SupportedTypes.Add(type);
                        m_Types.Add(new TypeEntry("ScriptableObject Scripts/" + simpleName, type));
                        continue;
                    }

                    if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                    {
                        // Any other UnityEngine.Object subclass, such as an asset type, goes to
                        // "Unity Objects/".
                        var simpleName = _GetSimpleDisplayTypeName(type);
                        m_SupportedTypes.Add(type);
                        m_Types.Add(new TypeEntry("Unity Objects/" + simpleName, type));
                        continue;
                    }

                    // We must also properly handle enums and serializable types in order to
                    // support them
                    if (type.IsEnum)
                    {
                        // Enums whose full name begins with the prefix are left out of the menu.
                        if(type.FullName.StartsWith(logicToolkitTypeName, System.StringComparison.Ordinal))
                            continue;
                         
                        // SizeOf gives the size of the underlying type. Enums backed by long or
                        // ulong (8 bytes) are skipped, while byte, short and int enums (1, 2 or 4
                        // bytes) are kept.
                        int iSize = UnsafeUtility.SizeOf(type);
                        // Enums with underlying type not fitting in an int are not supported by Unity.
                        if (iSize > 4)
                            continue;
                        var simpleName = _GetSimpleDisplayTypeName(type);
                        m_SupportedTypes.Add(type);
                        m_Types.Add(new TypeEntry("Enums/" + simpleName, type));
                        continue;
                    }

                    // Only types with Type.IsSerializable get a "Serializable Objects/" entry.
                    // Types that passed the earlier filter through IsSerializableVariable alone,
                    // and are neither Unity objects nor enums, end here without an entry.
                    if (type.IsSerializable)
                    {
                        // Abstract types, any full name starting with "Unity" or the prefix, and
                        // the fixed primitive lists are excluded.
                        if ((type.IsAbstract) ||
                            type.FullName.StartsWith("Unity", System.StringComparison.Ordinal) ||
                            type.FullName.StartsWith(logicToolkitTypeName, System.StringComparison.Ordinal) ||
                            System.Linq.Enumerable.Contains(s_UnityEnginePrimitives, type) ||
                            System.Linq.Enumerable.Contains(s_UnityEnginePrimitiveStructs, type))
                            continue;

                        var simpleName = _GetSimpleDisplayTypeName(type);
                        m_SupportedTypes.Add(type);
                        m_Types.Add(new TypeEntry("Serializable Objects/" + simpleName, type));
                    }
                }
            }
        }
        
        /// <summary>
        /// Guards the one-time creation of s_Instance in GetCatalogAsync.
        /// </summary>
        static readonly object _Lock = new object();
    }
}
