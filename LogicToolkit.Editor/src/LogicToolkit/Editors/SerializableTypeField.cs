/*
 * A popup field for choosing a type, stored as a SerializableType made of three strings: assembly,
 * namespace and type name. Three hidden inputs are bound to those strings, so edits that arrive
 * through binding rebuild the value, and SetValueWithoutNotify writes values back to the
 * serialized property. Choosing the field opens one shared tree popup whose items
 * BuildPopupItemsAsync builds from the metadata cache, grouped by assembly and namespace and
 * filtered by base type, assembly source and type kind. Metadata for the current value is loaded
 * asynchronously into meta, which drives the icon and display text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Controls;
using Localization;
using LogicToolkit.UnityEditorBridge.UIElements;
using Metadata;
using Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    /// <summary>
    /// 型情報編集用フィールド
    /// </summary>
    public sealed class SerializableTypeField : BasePopupFieldExt<SerializableType>
    {
        /// <summary>
        /// 表示対象の基底型
        /// </summary>
        public Type BaseType { get => baseType; set => baseType = value; }

        /// <summary>
        /// Noneメニュー項目を表示するかどうか
        /// </summary>
        public bool ShowNoneItem;

        /// <summary>
        /// アセンブリ表示フィルタ
        /// </summary>
        /// <remarks><see cref="AssemblySources.All"/>の場合は、フィルタが設定されていない場合と同じ扱いになる</remarks>
        public AssemblySources AssemblyFilters;

        /// <summary>
        /// 型表示フィルタ
        /// </summary>
        /// <remarks><see cref="LogicToolkit.Editors.TypeFilters.All"/>の場合は、フィルタが設定されていない場合と同じ扱いになる</remarks>
        public TypeFilters TypeFilters;

        /// <summary>
        /// 値変更の原因とみなさない入力欄
        /// </summary>
        private readonly HashSet<VisualElement> ignoredValueChangingSources;

        /// <summary>
        /// 型名の入力欄
        /// </summary>
        private readonly BindableValueField<string> textInput;

        /// <summary>
        /// 名前空間名の入力欄
        /// </summary>
        private readonly BindableValueField<string> namespaceNameInput;

        /// <summary>
        /// アセンブリ名の入力欄
        /// </summary>
        private readonly BindableValueField<string> assemblyNameInput;

        /// <summary>
        /// <see cref="ShowMenu"/>で開いたポップアップ
        /// </summary>
        private static TreeViewPopupWindow treePopup;

        /// <summary>
        /// 表示対象の基底型、<c>null</c>で全ての型を表示する
        /// </summary>
        private Type baseType;

        /// <summary>
        /// 型メタデータ、<c>null</c>で<c>value</c>の情報に基づいて表示する
        /// </summary>
        private ReflectedType meta;

        /// <summary>
        /// メタデータの読み込み中かどうか
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// メニュー選択による値変更中かどうか
        /// </summary>
        private bool valueChanging;

        /// <summary>
        /// メタデータ読み込みのキャンセル用
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// ラベルなしのコンストラクタ
        /// </summary>
        public SerializableTypeField() : this(null) { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="label">ラベル</param>
        public SerializableTypeField(string label) : base(label)
        {
            // With these defaults the None entry is shown and neither filter narrows the list, and
            // because valueChanging starts false the first value that is set triggers a metadata
            // lookup.
            ShowNoneItem = true;
            AssemblyFilters = AssemblySources.All;
            TypeFilters = TypeFilters.All;
            ignoredValueChangingSources = new HashSet<VisualElement>();
            valueChanging = false;

            // The inputs are hidden and exist only for binding: each bindingPath names one
            // serialized string of SerializableType, and every change event from them goes to
            // OnTextChanged.
            assemblyNameInput = new BindableValueField<string> { bindingPath = SerializableType.GetAssemblyNameFieldName() };
            assemblyNameInput.style.display = DisplayStyle.None;
            assemblyNameInput.RegisterValueChangedCallback(OnTextChanged);
            Add(assemblyNameInput);
            namespaceNameInput = new BindableValueField<string> { bindingPath = SerializableType.GetNamespaceFieldName() };
            namespaceNameInput.style.display = DisplayStyle.None;
            namespaceNameInput.RegisterValueChangedCallback(OnTextChanged);
            Add(namespaceNameInput);
            textInput = new BindableValueField<string> { bindingPath = SerializableType.GetTypeNameFieldName() };
            textInput.style.display = DisplayStyle.None;
            textInput.RegisterValueChangedCallback(OnTextChanged);
            Add(textInput);

            // All three inputs start as ignored sources, so the first events from the initial
            // binding do not each rebuild the value from a partly filled set of strings.
            ignoredValueChangingSources.Add(assemblyNameInput);
            ignoredValueChangingSources.Add(namespaceNameInput);
            ignoredValueChangingSources.Add(textInput);

            // Detaching cancels any pending lookup, so a load that completes after removal stops
            // at its cancellation check instead of setting meta.
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void OnTextChanged(ChangeEvent<string> evt)
        {
            var source = evt.target as VisualElement;
            // Each input leaves the ignored set the first time it reports, and its event is
            // skipped while other inputs remain in the set. Example: after binding, the assembly
            // event shrinks the set to 2 and the namespace event shrinks it to 1, both skipped,
            // and the type-name event empties it and builds the value. Once the set is empty,
            // Remove returns false, so every later edit rebuilds the value.
            if (ignoredValueChangingSources.Remove(source) && ignoredValueChangingSources.Count > 0)
                return;

            value = new SerializableType(assemblyNameInput.value, namespaceNameInput.value, textInput.value);
        }

        /// <inheritdoc/>
        internal override Texture2D GetIcon()
        {
            // Priority order: a pending load shows the namespace icon, loaded metadata shows its
            // own type icon, a type name without metadata shows the generic class icon, and an
            // empty value shows the null icon.
            if (isLoading)
                return MemberIcons.NamespaceIcon;

            if (meta != null)
                return MemberIcons.IconForTypeReference(meta);

            if (!string.IsNullOrEmpty(value.TypeNameValue()))
                return MemberIcons.ClassIcon;

            return MemberIcons.NullMemberIcon;
        }

        /// <inheritdoc/>
        internal override string GetDisplayText()
        {
            if (meta != null)
                return TypeDisplayUtility.GetTypeName(meta, false);

            if (!string.IsNullOrEmpty(value.TypeNameValue()))
                return value.TypeNameValue();

            return PlaceholderItem.NoneLabel;
        }

        private void CloseMenu()
        {
            // treePopup is static, so all SerializableTypeField instances share one popup slot,
            // and this also closes a popup opened by another field.
            if (treePopup != null)
            {
                treePopup.Close();
                treePopup = null;
            }
        }

        /// <inheritdoc/>
        protected override void ShowMenu()
        {
            // Only one type popup exists at a time; it gets its items through LoadMenuItems,
            // reports selections to OnMenuChanged, and is placed at the screen rectangle of the
            // input area.
            CloseMenu();

            treePopup = ScriptableObject.CreateInstance<TreeViewPopupWindow>();
            treePopup.dataLoader = LoadMenuItems;
            treePopup.ItemSelected = OnMenuChanged;
            treePopup.ShowAt(GUIUtility.GUIToScreenRect(VisualInput.worldBound));
        }

        /// <summary>
        /// メニューで値が選択された時に呼ばれる
        /// </summary>
        internal event Action<SerializableType> ChangeCallback;

        private void OnMenuChanged(TreeItemModel itemParam)
        {
            // Raised while the value is assigned so that SetValueWithoutNotify, if reached from
            // here, skips the metadata lookup, because meta is already taken from the chosen
            // entry; the finally block lowers it even if a ChangeCallback handler throws.
            valueChanging = true;

            try
            {
                // メニュー選択時の処理
                if (itemParam is TypeEntry entry)
                {
                    // The entry's source type becomes meta directly and the stored value is
                    // derived from it. Items that are neither a TypeEntry nor a PlaceholderItem
                    // change nothing and leave the popup open.
                    meta = entry.SourceType;
                    value = meta.ToSerializableType();
                    ChangeCallback?.Invoke(value);

                    // メニューは次のエディタ更新で閉じる
                    EditorApplication.delayCall += () => CloseMenu();
                }
                else if (itemParam is PlaceholderItem)
                {
                    // The None entry clears meta, stores default(SerializableType), and also
                    // closes the popup on the next editor update.
                    meta = null;
                    value = default(SerializableType);
                    ChangeCallback?.Invoke(value);
                    EditorApplication.delayCall += () => CloseMenu();
                }
            }
            finally
            {
                valueChanging = false;
            }
        }

        /// <inheritdoc/>
        public override void SetValueWithoutNotify(SerializableType value)
        {
            // Values set from outside a menu selection have no matching metadata yet, so a lookup
            // starts.
            if (!valueChanging)
                SetTypeMetadata(value);

            SerializedObject so = null; // ApplyModifiedPropertiesのオーバーヘッドを抑えるためにSerializableObjectを使いまわす

            // Each string goes into its hidden input and, when that input is bound, straight into
            // its SerializedProperty. so keeps the SerializedObject of the last bound one, which
            // relies on all three properties belonging to the same object.
            assemblyNameInput.value = value.AssemblyNameValue();
            if (VisualElementBridge.TryGetBoundProperty(assemblyNameInput, out SerializedProperty assemblyNameProp))
            {
                assemblyNameProp.stringValue = value.AssemblyNameValue();
                so = assemblyNameProp.serializedObject;
            }
            namespaceNameInput.value = value.NamespaceValue();
            if (VisualElementBridge.TryGetBoundProperty(namespaceNameInput, out SerializedProperty namespaceNameProp))
            {
                namespaceNameProp.stringValue = value.NamespaceValue();
                so = namespaceNameProp.serializedObject;
            }
            textInput.value = value.TypeNameValue();
            if (VisualElementBridge.TryGetBoundProperty(textInput, out SerializedProperty typeNameProp))
            {
                typeNameProp.stringValue = value.TypeNameValue();
                so = typeNameProp.serializedObject;
            }

            base.SetValueWithoutNotify(value);

            // Applied only after the base call, and skipped when none of the three inputs is
            // bound.
            if (so != null)
                so.ApplyModifiedProperties(); // ダーティフラグの更新
        }

        /// <summary>
        /// async void: SetValueWithoutNotify returns before this finishes, and meta changes only
        /// once MetadataCache.LoadAsync completes.
        /// </summary>
        private async void SetTypeMetadata(SerializableType type)
        {
            // 再入防止
            if (cancellationTokenSource != null)
            {
                // Cancelling makes the earlier call stop at its token check after the await, so
                // only the latest requested type sets meta.
                cancellationTokenSource.Cancel();
                cancellationTokenSource = null;
            }
            cancellationTokenSource = new CancellationTokenSource();
            // Captured locally because the field may be replaced by a newer call while this one
            // waits.
            var source = cancellationTokenSource;

            try
            {
                var token = source.Token;

                isLoading = true;

                var cache = await MetadataCache.LoadAsync();
                // A superseded call throws here, before touching meta, so it cannot overwrite a
                // newer result.
                token.ThrowIfCancellationRequested();

                // The lookup uses the type passed in, but the refresh below re-applies the field's
                // current value property, so the icon and text are recomputed with the new meta.
                meta = cache.FindSerializedType(in type);
                isLoading = false;

                // メタデータ変更を反映する
                base.SetValueWithoutNotify(value);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                // もうキャンセルは必要ないので、解放する
                if (source != null)
                {
                    source.Dispose();
                    // This call always disposes its own source, but it clears the field only if
                    // the field still points to that source, so a newer call keeps its own.
                    if (source == cancellationTokenSource)
                        cancellationTokenSource = null;
                }
            }
        }

        private void OnDetachFromPanel(DetachFromPanelEvent _)
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource = null;
            }
        }

        private Task<TreeViewDataSource> LoadMenuItems(CancellationToken token)
        {
            return BuildPopupItemsAsync(meta, BaseType, ShowNoneItem, AssemblyFilters, TypeFilters, token);
        }

        private static void SortTree(List<TreeViewItemData<TreeItemModel>> items)
        {
            // Sorted depth-first: children at every level are ordered before their siblings, all
            // by Name with string.CompareTo, which is culture-sensitive.
            foreach (var item in items)
            {
                SortTree(item.data.children);
            }
            items.Sort((a, b) => a.data.Name.CompareTo(b.data.Name));
        }

        internal static async Task<TreeViewDataSource> BuildPopupItemsAsync(ReflectedType current, Type baseType, bool showNoneItem, AssemblySources assemblyFilters = AssemblySources.All, TypeFilters typeFilters = TypeFilters.All, CancellationToken token = default)
        {
            // wholeFilters and wholeTypeFilters gather only the assembly sources and type kinds
            // that produced items. Ids start at 1 because 0 is kept for the None item, and
            // selectId stays -1 until the current type is found.
            AssemblySources wholeFilters = AssemblySources.None;
            TypeFilters wholeTypeFilters = TypeFilters.None;
            List<TreeViewItemData<TreeItemModel>> treeItems = new List<TreeViewItemData<TreeItemModel>>();
            int nextId = 1;
            int selectId = -1;
            // rootItems holds the assembly nodes of one run of consecutive assemblies sharing a
            // source, and lastAssemblySource records that run's source.
            List<TreeViewItemData<TreeItemModel>> rootItems = null;
            AssemblySources lastAssemblySource = AssemblySources.None;

            // Sorts the pending run and appends it after earlier runs, so ordering applies within
            // a run while the runs keep the cache's assembly order.
            void FlushRootItems()
            {
                if (rootItems == null) return;
                SortTree(rootItems);
                treeItems.AddRange(rootItems);
                rootItems = null;
            }

            void AddTypeItem(TreeItemModel parent, ReflectedType type)
            {
                var entry = new TypeEntry(type);
                // The id is taken before nested types are added, so a type's id is lower than the
                // ids of its nested types.
                var item = new TreeViewItemData<TreeItemModel>(nextId++, entry, entry.children);
                parent.AddChild(item);

                // Child entries come from type.NestedTypes, filtered by the same availability and
                // kind rules as top-level types.
                foreach (var nestType in type.NestedTypes())
                {
                    if (!IsTypeAvailable(nestType, baseType))
                    {
                        continue;
                    }

                    TypeFilters nestFilter = TypeEntry.GetFilterKind(nestType);
                    if ((nestFilter & typeFilters) == 0)
                    {
                        continue;
                    }

                    AddTypeItem(entry, nestType);
                }

                // Every added type, including nested ones, adds its kind to wholeTypeFilters; the
                // one equal to current supplies selectId.
                wholeTypeFilters |= entry.FilterKind;
                if (type.Equals(current))
                {
                    selectId = item.id;
                }
            }

            var cache = await MetadataCache.LoadAsync();

            foreach (var assembly in cache.GetAssemblies())
            {
                // Example: with assemblies A and B of one source followed by C of another, A and B
                // are sorted together as one run, and reaching C flushes them. The check comes
                // before the filter, so an assembly that is filtered out still ends the run.
                if (lastAssemblySource != assembly.GetSources())
                {
                    // アセンブリの種類が変わったら、まとめていた項目を確定する
                    FlushRootItems();
                }
                // The filters are bit flags: an assembly or type is skipped when none of its bits
                // overlap the requested filters.
                if ((assembly.GetSources() & assemblyFilters) == 0)
                {
                    continue;
                }

                AssemblyItem assemblyItem = null;
                Dictionary<string, TreeItemModel> namespaces = null;
                foreach (var type in assembly.GetTypes())
                {
                    if (!IsTypeAvailable(type, baseType))
                    {
                        continue;
                    }

                    TypeFilters typeFilter = TypeEntry.GetFilterKind(type);
                    if ((typeFilter & typeFilters) == 0)
                    {
                        continue;
                    }

                    var ns = type.Namespace();
                    if (string.IsNullOrEmpty(ns))
                        ns = StringTable.GetString633();

                    // Namespace and assembly nodes are created only when the first type passing
                    // both filters reaches them, so assemblies and namespaces with nothing listed
                    // get no node.
                    if (namespaces == null || !namespaces.TryGetValue(ns, out var namespaceElement))
                    {
                        namespaceElement = new CategoryItem(ns);
                        if (namespaces == null)
                            namespaces = new Dictionary<string, TreeItemModel>();
                        namespaces.Add(ns, namespaceElement);
                        if (assemblyItem == null)
                        {
                            assemblyItem = new AssemblyItem(assembly);
                        }

                        assemblyItem.AddChild(new TreeViewItemData<TreeItemModel>(nextId++, namespaceElement, namespaceElement.children));
                    }

                    AddTypeItem(namespaceElement, type);
                }

                if (assemblyItem != null)
                {
                    // Namespaces and their types are sorted here; the assembly nodes themselves
                    // are sorted when the run is flushed.
                    SortTree(assemblyItem.children);
                    // Only the first assembly of a run records its source; any later assembly with
                    // a different source would already have flushed the run.
                    if (rootItems == null)
                    {
                        rootItems = new List<TreeViewItemData<TreeItemModel>>();
                        lastAssemblySource = assembly.GetSources();
                        wholeFilters |= lastAssemblySource;
                    }

                    rootItems.Add(new TreeViewItemData<TreeItemModel>(nextId++, assemblyItem, assemblyItem.children));
                }
            }

            FlushRootItems();
            // The None item takes the reserved id 0 and goes ahead of all runs; it becomes the
            // selection only when the current type was not found.
            if (showNoneItem)
            {
                var noneItem = new PlaceholderItem();
                var noneData = new TreeViewItemData<TreeItemModel>(0, noneItem, noneItem.children);
                treeItems.Insert(0, noneData);
                if (selectId == -1)
                    selectId = noneData.id;
            }

            return new TreeViewDataSource(treeItems, TypeFilterSearchField.Create(wholeTypeFilters, wholeFilters), selectId)
            {
                SearchOptions = StringTable.GetString298()
            };
        }

        internal static CustomAttributeRecord FindTypeWithAttribute<T>(ReflectedType type) where T : Attribute
        {
            // Searches the type itself first, then its interfaces depth-first, and returns the
            // first match.
            CustomAttributeRecord attribute = type.GetCustomAttribute(typeof(T), false);
            if (attribute != null)
            {
                return attribute;
            }

            // Interfaces are searched recursively, so an attribute on an inherited interface is
            // found too; base classes are not searched, since inherit is false.
            foreach (var interfaceType in type.Interfaces())
            {
                attribute = FindTypeWithAttribute<T>(interfaceType);
                if (attribute != null)
                {
                    return attribute;
                }
            }
            return null;
        }

        private static bool IsTypeAvailable(ReflectedType type, Type baseType)
        {
            // Only classes and value types are listed. Interfaces are excluded, and so are generic
            // type definitions.
            if (!type.IsClass() && !type.IsValueType())
            {
                return false;
            }

            if (type.IsGenericTypeDefinition())
            {
                return false;
            }

            if (type.HasCustomAttribute(typeof(HideInTypePopupAttribute), true))
            {
                return false;
            }

            // Without a base type, every type that passed the checks above is listed.
            if (baseType == null)
            {
                return true;
            }

            // Enumは一括で表示する場合
            if (baseType == typeof(Enum))
            {
                // With an Enum base, only types that report IsEnum are accepted.
                if (type.IsEnum())
                {
                    // 64ビットはドロップダウンで設定できないため除外する
                    if (type.HasCustomAttribute(typeof(FlagsAttribute), false))
                    {
                        // Example: a [Flags] enum backed by long or ulong is rejected, while a
                        // [Flags] enum backed by int, or a non-Flags enum backed by long, is
                        // accepted.
                        ReflectedType t = type.EnumUnderlyingType();
                        return !t.Equals(typeof(long)) && !t.Equals(typeof(ulong));
                    }
                    else
                    {
                        return true;
                    }
                }
                return false;
            }

            // An interface base is matched through TypeExtensions.MatchesModel, and any other base
            // requires the type to derive from it.
            if (baseType.IsInterface)
            {
                return baseType != type && TypeExtensions.MatchesModel(baseType, type);
            }
            else
            {
                if (type.IsInterface())
                {
                    // For interfaces, a constraint attribute on the type or one of its interfaces
                    // decides the match by its first argument.
                    var cg = FindTypeWithAttribute<LogicToolkit.ValueTypeAttribute>(type);
                    if (cg != null)
                    {
                        return TypeExtensions.MatchesModel(baseType, cg.GetArguments()[0].GetValue() as ReflectedType);
                    }
                }
                return type.IsDerivedFrom(baseType);
            }
        }
    }
}
