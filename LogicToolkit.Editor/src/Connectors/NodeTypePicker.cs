/*
 * Builds the type picker's filtering for script items and a registry that maps graph types to
 * their value-provider types. ScriptTypeItem carries a script kind, a source node and a target
 * member, and works out its icon the first time it is asked. ScriptTypeFilterField adds a
 * script-kind flag filter on top of the base source and type filters, and refreshes the tree data
 * source whenever that selection changes. DerivedTypeRegistry scans once, in its static
 * constructor, for value providers whose target field is tagged with a graph type. It then answers
 * which graph types a given field binding can accept.
 */
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.Editors.Generator;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UIElements;
using UnityEditor;
using System;
using System.Reflection;
using System.Collections.ObjectModel;
using Controls;
using Metadata;
using Reflection;

namespace Connectors
{
    internal class ScriptTypeItem : ScriptGroupItem
    {
        public readonly ScriptType scriptKind;
        public ReflectedType sourceNode;
        public MemberInfoBase targetType;

        public virtual MemberInfoBase GetTargetType() => targetType;

        public override Texture2D Icon
        {
            get
            {
                // The icon is resolved only once: after the first get, base.Icon is non-null and
                // reused, unless a setter puts null back.
                if (base.Icon == null)
                {
                    // Obsolete members take the obsolete icon ahead of their script-kind icon.
                    if (targetType.HasCustomAttribute(typeof(ObsoleteAttribute), false))
                    {
                        base.Icon = MemberIcons.ObsoleteIcon;
                    }
                    else
                    {
                        base.Icon = GeneratorHelper.GetScriptIcon(targetType, scriptKind);
                    }
                }
                return base.Icon;
            }
            set => base.Icon = value;
        }

        public ScriptTypeItem(string path, ScriptType type) : base(path)
        {
            scriptKind = type;
        }
    }

    internal class ScriptTypeFilterField : TypeFilterSearchField
    {
        /// <summary>
        /// Casting -1 sets every flag bit, so both fields start with all kinds allowed and
        /// selected. The constructor then limits allowedFilters to the caller's set, while the
        /// selection stays at all bits.
        /// </summary>
        public readonly ScriptTypeFilters allowedFilters = (ScriptTypeFilters)(-1);
        ScriptTypeFilters _selectedScriptTypeFilters = (ScriptTypeFilters)(-1);

        public ScriptTypeFilters GetFilters() => _selectedScriptTypeFilters;
        private void SetFilters(ScriptTypeFilters filters) => _selectedScriptTypeFilters = filters;

        /// <summary>
        /// Narrowed when the base filters are, or when at least one allowed kind is deselected;
        /// because of the mask, selected bits outside allowedFilters do not count.
        /// </summary>
        public override bool IsNarrowed => base.IsNarrowed || (GetFilters() & allowedFilters) != allowedFilters;

        public ScriptTypeFilterField(TypeFilters initialtypeFilters, AssemblySources assemblySources, ScriptTypeFilters initialScriptTypeFilters) : base(initialtypeFilters, assemblySources)
        {
            allowedFilters = initialScriptTypeFilters;
        }

        protected override void AddExtraControls(VisualElement typeOptions, TreeViewDataSource dataSource)
        {
            async void HandleScriptChanged(ChangeEvent<ScriptTypeFilters> evt)
            {
                // The selection is stored before the refresh so that Matches reads the new flags
                // while the data source reloads.
                SetFilters(evt.newValue);
                await dataSource.RefreshAsync();
            }
            // The toggle is shown only when there is more than one allowed kind to choose between.
            if (Core.EnumHelper.CountFlags(allowedFilters) > 1)
            {
                var enumField = new FlagToggleField<ScriptTypeFilters>(L10n.Tr(Localization.StringTable.GetString701()), allowedFilters);
                enumField.RegisterValueChangedCallback(HandleScriptChanged);
                // Set without notify, so showing the current selection does not start a refresh.
                enumField.SetValueWithoutNotify(GetFilters());
                typeOptions.Add(enumField);
            }
        }

        public override bool Matches(TreeItemModel value)
        {
            if (value is ScriptTypeItem scriptType)
            {
                var valuePort = scriptType.sourceNode;
                // All three tests must pass: the assembly sources overlap, the filter kind
                // overlaps, and the item's kind bit is selected. For example, scriptKind 2 gives
                // mask 4, which matches only if bit 2 is set in GetFilters().
                return (valuePort.Assembly().GetSources() & Sources) != 0 &&
                        (TypeEntry.GetFilterKind(valuePort) & Filters) != 0 &&
                        ((1 << ((int)scriptType.scriptKind)) & (int)GetFilters()) != 0;
            }
            else
            {
                // Items that are not ScriptTypeItem are never filtered out here.
                return true;
            }
        }
    }
}

namespace PropertyDrawers
{
    internal static class DerivedTypeRegistry
    {
        private static readonly Dictionary<Type, ReadOnlyCollection<Type>> _reverseLookup;

        static DerivedTypeRegistry()
        {
            var interim = new Dictionary<Type, List<Type>>();

            var sortedDataPortSerializers = TypeCache.GetTypesDerivedFrom<Internal.IValueProvider>();
            foreach (var serialzier in sortedDataPortSerializers)
            {
                // && binds tighter than ||, so this skips abstract types and closed constructed
                // generics, while generic definitions and non-generic types go on.
                if (serialzier.IsAbstract || serialzier.IsGenericType && !serialzier.IsGenericTypeDefinition)
                {
                    continue;
                }
                if (!TryGetTargetField(serialzier, out _, out Type serializedType))
                {
                    continue;
                }
                // Only providers whose target type is a FunctionGraphBase are kept, grouped under
                // that target type.
                if (!typeof(FunctionGraphBase).IsAssignableFrom(serializedType))
                {
                    continue;
                }
                if (!interim.TryGetValue(serializedType, out var list))
                {
                    list = new List<Type>();
                    interim.Add(serializedType, list);
                }
                list.Add(serialzier);
            }
            // Each list is exposed read-only so callers of the registry cannot change it.
            _reverseLookup = new Dictionary<Type, ReadOnlyCollection<Type>>();
            foreach (var kvp in interim)
            {
                _reverseLookup.Add(kvp.Key, kvp.Value.AsReadOnly());
            }
        }

        public static string GetTargetFieldName(Type type)
        {
            // Falls back to the type name passed through FirstLower when no
            // TargetFieldNameAttribute is present.
            return type.GetCustomAttribute<TargetFieldNameAttribute>()?.FieldName ?? type.Name.FirstLower();
        }

        public static bool TryGetTargetField(Type type, out string fieldName, out Type dataPortType)
        {
            fieldName = GetTargetFieldName(type);
            // A type without that field, or whose field lacks TargetTypeAttribute, is not registered.
            var field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var returnAttribute = field?.GetCustomAttribute<Internal.TargetTypeAttribute>();
            if (returnAttribute is not null)
            {
                dataPortType = returnAttribute.TargetType;
                return true;
            }
            else
            {
                dataPortType = null;
                return false;
            }
        }

        public static HashSet<Type> GetTypesAccepting(global::Reflection.FieldBinding serializedAttribute)
        {
            var filteredList = new HashSet<Type>();
            foreach (var kvp in _reverseLookup)
            {
                foreach (var serialzier in kvp.Value)
                {
                    // Each graph type is added at most once: one supported provider is enough, so
                    // break skips the rest of its list.
                    if (serializedAttribute.IsSupported(serialzier))
                    {
                        filteredList.Add(kvp.Key);
                        break;
                    }
                }
            }
            return filteredList;
        }
    }
}
