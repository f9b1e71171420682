/*
 * Provides the filtering controls and entries for a type search tree. TypeFilterSearchField holds
 * the assembly-source and type-kind flags the user picks, builds toggle groups for them and awaits
 * provider.RefreshAsync after each change. Matches then keeps assembly items whose sources overlap
 * Sources and type entries whose kind overlaps Filters. FlagToggleField shows one toggle per shown
 * flag plus all and none buttons. TypeEntry builds each type's tree path and classifies it once
 * through GetFilterKind, and that result is what Matches tests.
 */
using System;
using System.Collections.Generic;
using ComponentTypes;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge;
using Metadata;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
    internal class TypeFilterSearchField : FilterFieldBase
    {
        public readonly AssemblySources AllowedSources = ~default(AssemblySources);
        public readonly TypeFilters AllowedFilters = ~TypeFilters.None;

        /// <summary>
        /// Starts with every bit set, so nothing is filtered out until the user clears a toggle.
        /// Bits outside AllowedSources stay set, and IsNarrowed masks them away.
        /// </summary>
        public AssemblySources Sources { get; private set; } = ~default(AssemblySources);

        public TypeFilters Filters { get; private set; } = ~TypeFilters.None;

        /// <summary>
        /// Only allowed bits count. For example, Allowed = A|B and Sources = A gives A != A|B, so
        /// the view is narrowed. Sources = all bits gives A|B, so it is not narrowed.
        /// </summary>
        public virtual bool IsNarrowed =>
            (Sources & AllowedSources) != AllowedSources ||
            (Filters & AllowedFilters) != AllowedFilters;


        /// <summary>
        /// The only constructor, so the all-bits initializers of AllowedFilters and AllowedSources
        /// are always replaced.
        /// </summary>
        public TypeFilterSearchField(TypeFilters typeFilters, AssemblySources assemblySources)
        {
            AllowedFilters = typeFilters;
            AllowedSources = assemblySources;
        }

        protected virtual void AddExtraControls(VisualElement parent, TreeViewDataSource provider)
        {

        }

        public VisualElement CreateView(TreeViewDataSource provider)
        {
            var asmField = new VisualElement();


            //asm
            if (AllowedSources.GetFlagsCount() > 1)
            {
                var asmSourceField = new FlagToggleField<AssemblySources>(
                    L10n.Tr(L10nLTK.TypePicker_AssemblySources), AllowedSources);
                // The new selection is stored before the refresh is awaited, so Matches sees it
                // during the rebuild.
                asmSourceField.RegisterValueChangedCallback(async evt =>
                {
                    Sources = evt.newValue;
                    await provider.RefreshAsync();
                });
                // Syncs the toggles with the current selection without firing the callback, so
                // building the view does not start a refresh.
                asmSourceField.SetValueWithoutNotify(Sources);
                asmField.Add(asmSourceField);
            }

            //type
            if (AllowedFilters.GetFlagsCount() > 1)
            {
                // The spacer is added only when the assembly group exists above the type group.
                if (asmField.childCount > 0) asmField.Add(new VisualElement
                {
                    style = { height = EditorGUIUtility.standardVerticalSpacing }
                });


                var typeSourceField = new FlagToggleField<TypeFilters>(
                    L10n.Tr(L10nLTK.TypePicker_TypeFilters), AllowedFilters);
                typeSourceField.RegisterValueChangedCallback(async evt =>
                {
                    Filters = evt.newValue;
                    await provider.RefreshAsync();
                });
                typeSourceField.SetValueWithoutNotify(Filters);
                asmField.Add(typeSourceField);
            }

            // Subclasses can append further controls after the built-in groups.
            AddExtraControls(asmField, provider);
            return asmField;
        }

        public virtual bool Matches(TreeItemModel item)
        {
            // Placeholders and unknown item kinds always pass. For example, a delegate entry is
            // hidden once the Delegate flag is cleared, because its FilterKind & Filters is 0.
            if (item is PlaceholderItem) return true;
            if (item is AssemblyItem aa)
                return (aa.Source.GetSources() & Sources) != 0;
            if (item is TypeEntry ta)
                return (ta.FilterKind & Filters) != 0;

            return true;
        }


        public static TypeFilterSearchField Create(TypeFilters typeFilters, AssemblySources assemblySources)
        {
            // Returns null when neither flag set offers more than one choice, so callers must
            // handle having no filter field.
            if (assemblySources.GetFlagsCount() <= 1 && typeFilters.GetFlagsCount() <= 1)
                return null;

            return new TypeFilterSearchField(typeFilters, assemblySources);
        }

        protected class FlagToggleField<T> : VisualElement, INotifyValueChanged<T> where T : struct, Enum
        {
            T currentValue;
            readonly List<Toggle> toggles = new List<Toggle>();

            public T value
            {
                get => currentValue;
                set
                {
                    // Setting an equal value returns early, so no event is sent for a no-op.
                    if (EqualityComparer<T>.Default.Equals(currentValue, value)) return;

                    // When the field is not attached to a panel, the value is stored without
                    // sending a ChangeEvent.
                    if (panel != null)
                    {
                        var previousValue = currentValue;
                        SetValueWithoutNotify(value);
                        // The pooled event is disposed by the using block after dispatch.
                        using (var evt = ChangeEvent<T>.GetPooled(previousValue, value))
                        {
                            evt.target = this;
                            SendEvent(evt);
                        }
                    }
                    else
                    {
                        SetValueWithoutNotify(value);
                    }
                }
            }

            public FlagToggleField() : this(null, default)
            {
            }

            public FlagToggleField(string label, T shownFlags)
            {
                var header = new VisualElement { style = { flexDirection = FlexDirection.Row } };
                Add(header);

                var titleLabel = new Label
                {
                    style =
                    {
                        unityFontStyleAndWeight = FontStyle.Bold,
                        flexGrow = 1f,
                        unityTextAlign = TextAnchor.MiddleLeft
                    },
                    text = label
                };
                header.Add(titleLabel);

                var allButton = new Button(SelectAll) { text = L10n.Tr(StringTable.GetString736()) };
                header.Add(allButton);

                var noneButton = new Button(SelectNone) { text = L10n.Tr(StringTable.GetString13()) };
                header.Add(noneButton);

                var toggleContainer = new VisualElement
                {
                    style = { flexDirection = FlexDirection.Row, flexWrap = Wrap.Wrap }
                };
                Add(toggleContainer);

                // Skips the zero flag and flags absent from shownFlags. HasFlag also accepts
                // composite enum values whose bits all lie in shownFlags, so those get toggles
                // too.
                foreach (T flag in Enum.GetValues(typeof(T)))
                {
                    if (EqualityComparer<T>.Default.Equals(flag, default)) continue;
                    if (!shownFlags.HasFlag(flag)) continue;

                    var toggle = new Toggle(L10nBridge.Tr(ObjectNames.NicifyVariableName(flag.ToString()), typeof(T).Assembly));
                    // value is still default during construction, so every toggle starts off until
                    // the owner calls SetValueWithoutNotify.
                    toggle.SetValueWithoutNotify(value.HasFlag(flag));
                    // Each toggle updates value through the setter, which sends the ChangeEvent to
                    // the owner's callback.
                    toggle.RegisterValueChangedCallback(evt =>
                    {
                        if (evt.newValue)
                            value = value.AddFlag(flag);
                        else
                            value = value.RemoveFlag(flag);
                    });
                    // userData stores the flag so SetValueWithoutNotify can map the combined value
                    // back to each toggle.
                    toggle.userData = flag;
                    toggles.Add(toggle);
                    toggleContainer.Add(toggle);
                }
            }

            public void SetValueWithoutNotify(T newValue)
            {
                currentValue = newValue;
                foreach (var toggle in toggles)
                {
                    toggle.SetValueWithoutNotify(newValue.HasFlag((T)toggle.userData));
                }
            }

            void SelectAll()
            {
                // Converting -1 sets every bit, including bits no toggle shows. IsNarrowed ignores
                // those extra bits.
                value = (T)Enum.ToObject(typeof(T), -1);
                foreach (var toggle in toggles)
                {
                    toggle.SetValueWithoutNotify(true);
                }
            }

            void SelectNone()
            {
                // A zero value clears every flag, so Matches rejects every assembly or type item
                // that this group controls.
                value = default;
                foreach (var toggle in toggles)
                {
                    toggle.SetValueWithoutNotify(false);
                }
            }
        }
    }


    /// <summary>
    /// Tree entry for one type. The path is namespace, then any enclosing types, outermost
    /// first, joined by the localized separator.
    /// </summary>
    internal class TypeEntry : TreeItemModel
    {
        public readonly ReflectedType SourceType;
        public readonly TypeFilters FilterKind;

        public TypeEntry(ReflectedType type)
            : base(TypeDisplayUtility.GetTypeName(type, false))
        {
            SourceType = type;
            FilterKind = GetFilterKind(type);

            string displayName = null;
            // Walks outward through the enclosing types, putting each one in front of the path.
            // For Outer.Mid.Inner, the path is Outer and Mid joined by the separator, and Inner
            // itself stays out of the path because it is the item's name.
            if (type.IsNested())
            {
                var declaringType = type.DeclaringType();
                while (declaringType != null)
                {
                    if (string.IsNullOrEmpty(displayName))
                    {
                        displayName = TypeDisplayUtility.GetTypeName(declaringType, false);
                    }
                    else
                    {
                        displayName = TypeDisplayUtility.GetTypeName(declaringType, false) + L10nLTK.TypeSearchWindow_PathSeparator + displayName;
                    }

                    if (declaringType.IsNested())
                    {
                        declaringType = declaringType.DeclaringType();
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // The namespace is always prefixed last, so it becomes the leftmost path segment; a
            // type with no namespace and no enclosing type gets a null path.
            if (!string.IsNullOrEmpty(type.Namespace()))
            {
                if (string.IsNullOrEmpty(displayName))
                {
                    displayName = type.Namespace();
                }
                else
                {
                    displayName = type.Namespace() + L10nLTK.TypeSearchWindow_PathSeparator + displayName;
                }
            }

            Path = displayName;

            // The declaration text becomes the description shown for the entry.
            Description = TypeDisplayUtility.GetTypeDeclaration(type);

            Icon = MemberIcons.IconForTypeReference(type);
        }


        /// <summary>
        /// Order matters because the first match wins. Abstract sealed classes (how C# emits static
        /// classes) come first. Component and GameObject are tested before UnityEngine.Object,
        /// since both derive from it. Delegates and attributes are tested before the general class
        /// case. Anything unmatched gets None.
        /// </summary>
        internal static TypeFilters GetFilterKind(ReflectedType type)
        {
            if (type.IsClass() && type.IsAbstract() && type.IsSealed())
            {
                //static type
                return TypeFilters.Static;
            }

            if (Metadata.TypeExtensions.MatchesModel(typeof(Component), type) || Metadata.TypeExtensions.MatchesModel(typeof(GameObject), type))
            {
                //scene object
                return TypeFilters.SceneObject;
            }

            if (Metadata.TypeExtensions.MatchesModel(typeof(UnityEngine.Object), type))
            {
                return TypeFilters.AssetObject;
            }

            if (type.IsClass())
            {
                if (Metadata.TypeExtensions.MatchesModel(typeof(Delegate), type))
                    return TypeFilters.Delegate;
                if (Metadata.TypeExtensions.MatchesModel(typeof(Attribute), type))
                    return TypeFilters.Attribute;
                return TypeFilters.Class;
            }

            if (type.IsInterface())
            {
                return TypeFilters.Interface;
            }

            if (type.IsEnum())
            {
                return TypeFilters.Enum;
            }

            if (type.IsPrimitive())
            {
                return TypeFilters.Primitive;
            }

            if (type.IsValueType())
            {
                return TypeFilters.Struct;
            }

            return TypeFilters.None;
        }
    }
}
