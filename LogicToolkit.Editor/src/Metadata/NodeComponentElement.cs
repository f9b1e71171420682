namespace Metadata
{
    using Connectors;
    using Controls;
    using Localization;
    using LogicToolkit;
    using LogicToolkit.Editors;
    using LogicToolkit.ScriptGenerator.Core;
    using PropertyDrawers;
    using Reflection;
    using System;
    using System.Threading.Tasks;
    using UnityEditor;
    using UnityEditor.UIElements;
    using UnityEngine;
    using UnityEngine.UIElements;
    using FieldBinding = Reflection.FieldBinding;
    using AssemblyInfo = Controls.AssemblyInfo;

    /// <summary>
    ///   Line with node component toggle wrapped in node component container.
    /// </summary>
    internal partial class NodeComponentElement : BindableElement
    {
        /// <summary>
        ///   The class name.
        /// </summary>
        public const string ComponentClassName = "node-component-element";

        /// <summary>
        ///   Class name of content container inside node component container
        /// </summary>
        public const string ContentClassName = "node-component-element__content-container";

        /// <summary>
        ///   Get header.
        /// </summary>
        public DragSourceElement HeaderElement => header;

        /// <summary>
        ///   Get the content container.
        /// </summary>
        public override VisualElement contentContainer => root;

        /// <summary>
        ///   Get the component item bound to this element.
        /// </summary>
        internal ComponentItem ComponentProxy => fieldInfoPair;

        /// <summary>
        ///   Get the component item of the component editor.
        /// </summary>
        internal ComponentItem EditorProxy => editor.GetComponent();

        /// <summary>
        ///   Get the container of the component fields.
        /// </summary>
        public NodeContentContainer ContentHolder => contentContainerClazz;

        /// <summary>
        ///   Callback function that will use to customize content container.
        /// </summary>
        public Action<NodeContentContainer> ContentRebuilt;

        /// <summary>
        ///   Editor of graph.
        /// </summary>
        public readonly NodeEditor Editor;

        /// <summary>
        ///   Binding used to find the component types of the node.
        /// </summary>
        readonly FieldBinding fieldBinding;

        DragSourceElement header;

        /// <summary>
        ///   Root of the content.
        /// </summary>
        VisualElement root;

        /// <summary>
        ///   Handlers invoked by <see cref="InvokeChangeHandlers"/>.
        /// </summary>
        Action changeHandlers;

        /// <summary>
        ///   Whether the header is shown.
        /// </summary>
        internal bool showHeader;

        /// <summary>
        ///   Whether this element is attached to a panel.
        /// </summary>
        bool attached = false;

        NodeComponent component;

        /// <summary>
        ///   Component editor.
        /// </summary>
        NodeComponentEditor editor;

        /// <summary>
        ///   Container contains UI specified for this component.
        /// </summary>
        NodeContentContainer contentContainerClazz;

        /// <summary>
        ///   Component item bound to this element.
        /// </summary>
        ComponentItem fieldInfoPair;

        /// <summary>
        ///   Create a new node component element.
        /// </summary>
        internal NodeComponentElement(NodeEditor editor, FieldBinding fieldBinding = null)
        {
            Editor = editor;
            if (fieldBinding == null)
            {
                FieldGroupInfo serializedNodeType = FieldGroupInfo.GetFor(editor.NodeType);
                fieldBinding = FieldBinding.GetBinding(serializedNodeType.Field);
            }
            this.fieldBinding = fieldBinding;

            header = new DragSourceElement(this);
            // For the header, handle contextual menu events manually
            header.AddManipulator(new ContextualMenuManipulator(OnHeaderContextualMenu));
            hierarchy.Add(header);

            root = new VisualElement();
            root.AddToClassList(InspectorElement.uIEInspectorVariantUssClassName);
            root.AddToClassList(StringTable.GetString198());
            hierarchy.Add(root);

            contentContainerClazz = new NodeContentContainer();
            root.Add(contentContainerClazz);

            root.AddManipulator(new ContextualMenuManipulator(OnContentContextualMenu));
            RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        /// <summary>
        ///   Add a handler invoked by <see cref="InvokeChangeHandlers"/>.
        /// </summary>
        internal void AddChangeHandler(Action handler)
        {
            changeHandlers += handler;
        }

        /// <summary>
        ///   Remove a handler added by <see cref="AddChangeHandler"/>.
        /// </summary>
        internal void RemoveChangeHandler(Action handler)
        {
            changeHandlers -= handler;
        }

        void OnAttachToPanel(AttachToPanelEvent evt)
        {
            attached = true;
            NodeElement container = GetFirstOfType<NodeElement>();
            // With no NodeElement ancestor the inspector class is always applied, as if the node
            // were collapsed.
            root.EnableInClassList(InspectorElement.ussClassName, container?.GetEditor().GetCollapsedState() ?? true);
            EditorApplication.update += Update;
            // Removing before adding keeps a single registration when the element is attached
            // again without having been detached.
            Editor.GraphEditor.RemoveNewScriptCacheHandler(AddNewScriptCallback);
            Editor.GraphEditor.AddNewScriptCacheHandler(AddNewScriptCallback);
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            attached = false;
            // This must match the subscription in OnAttachToPanel, or detached elements keep being
            // polled every editor frame.
            EditorApplication.update -= Update;
            Editor.GraphEditor.RemoveNewScriptCacheHandler(AddNewScriptCallback);
        }

        /// <summary>
        ///   New script will be binded with new value, because of assembly changed.
        /// </summary>
        private Task<bool> AddNewScriptCallback(NewScriptCache cache)
        {
            return OnNewScriptButton(cache);
        }

        /// <summary>
        ///   Assign new script to this value.
        /// </summary>
        private async Task<bool> OnNewScriptButton(NewScriptCache cache)
        {
            // The cache is shared, so only the cache made for this exact target object and
            // property path is handled; any other returns false so another element can claim it.
            if (cache.cachedTarget != fieldInfoPair.Property.serializedObject.targetObject ||
                cache.cachedName != fieldInfoPair.Property.propertyPath)
            {
                return false;
            }

            Type type = cache.sourceType.Type;
            var assignor = cache.FieldAssignor;
            if (assignor is IGraphEditorHandler callback)
            {
                // The handler has to finish before the component is assigned, so the graph editor
                // is ready for the new type.
                await callback.HandleAsync(Editor.GraphEditor);
            }

            NewComponentCallback(type, null);
            return true;
        }

        /// <summary>
        /// Polls every editor frame and rebuilds the editor and fields when the stored component is
        /// replaced outside this element, for example by undo or another inspector.
        /// </summary>
        private void Update()
        {
            // The update method keeps invoking after detached from panel
            if (!attached) return;
            // An extended component is unwrapped here just as in BindSerializedProperty, so both
            // compare the same inner component and wrapping alone does not force a rebuild.
            NodeComponent targetComponent = fieldInfoPair.Component;
            if (targetComponent is ExtendedComponent extendedComponent)
            {
                targetComponent = extendedComponent.GetComponent();
            }

            if (component != targetComponent)
            {
                component = targetComponent;
                if (editor != null)
                {
                    editor.OnRelease();
                    editor = null;
                }
                contentContainerClazz.ResetContent();
                header.GetContentContainer().Clear();
                ContentRebuilt?.Invoke(contentContainerClazz);
                Type editorType = fieldInfoPair.ReferenceType;
                // A null reference type gets MissingComponentEditor. Otherwise an editor marked
                // with CustomNodeComponentEditor for the type is used, or the base
                // NodeComponentEditor if there is none.
                Type componentEditorType = editorType != null
                    ? TypeAttributeCache<CustomNodeComponentEditor, NodeComponentEditor>.GetAttributedType(editorType) ?? typeof(NodeComponentEditor)
                    : typeof(MissingComponentEditor);
                // The editor register to custom node component editor.
                editor = Activator.CreateInstance(componentEditorType) as NodeComponentEditor;
                editor.Initialize(Editor, fieldInfoPair, this);
                ContentHolder.BuildFields();
                header.RefreshHeader();
                // Unbinding first stops the old binding from staying active next to the new one.
                this.Unbind();
                this.BindProperty(fieldInfoPair.Property);
            }
        }

        /// <summary>
        ///   Bind the value.
        /// </summary>
        internal void BindSerializedProperty(SerializedProperty property)
        {
            // The old editor is released before the pooled item it was given is disposed.
            if (editor != null)
            {
                editor.OnRelease();
                editor = null;
            }
            if (fieldInfoPair != null)
            {
                // The previous pooled item is returned before a new one is taken, so rebinding
                // does not leak pooled editors.
                fieldInfoPair.Dispose();
                fieldInfoPair = null;
            }

            contentContainerClazz.ResetContent();

            header.GetContentContainer().Clear();
            ContentRebuilt?.Invoke(contentContainerClazz);

            // The copy keeps the stored property fixed even if the caller's property is an
            // iterator that moves on later.
            fieldInfoPair = PooledPropertyEditor<ComponentItem>.Get(property.Copy());
            component = fieldInfoPair.Component;
            // If the current deal with extended component, treat it as it's internal component.
            if (component is ExtendedComponent extendedComponent)
            {
                component = extendedComponent.GetComponent();
            }

            Type editorType = fieldInfoPair.ReferenceType;
            Type componentEditorType = editorType != null
                ? TypeAttributeCache<CustomNodeComponentEditor, NodeComponentEditor>.GetAttributedType(editorType) ?? typeof(NodeComponentEditor)
                : typeof(MissingComponentEditor);
            // The editor register to custom node component editor.
            editor = Activator.CreateInstance(componentEditorType) as NodeComponentEditor;
            editor.Initialize(Editor, fieldInfoPair, this);
            ContentHolder.BuildFields();
            header.RefreshHeader();
            this.Unbind();
            this.BindProperty(property);
        }

        private void OnHeaderContextualMenu(ContextualMenuPopulateEvent evt)
        {
            editor.OnHeaderContextualMenu(evt);
        }

        private void OnContentContextualMenu(ContextualMenuPopulateEvent evt)
        {
            // Stops the event so a right-click inside the content does not open the menus of
            // elements further up.
            evt.StopPropagation();
        }

        /// <summary>
        ///   Invoke the added change handlers.
        /// </summary>
        internal void InvokeChangeHandlers()
        {
            changeHandlers?.Invoke();
        }

        /// <summary>
        ///   Show the menu to select the component type.
        /// </summary>
        internal void ShowTypeMenu()
        {
            // The flag is read once when the menu opens and saved in the script cache as isValid.
            bool allowCreate = ConvertibleTypeRegistry.enabled;
            NodeTypeMenuBuilder provider = new NodeTypeMenuBuilder
            {
                NodeEditor = Editor,
                Validator = fieldBinding
            };
            Rect rect = LogicToolkit.UnityEditorBridge.UIElements.Extensions.PanelExtensions.WorldToScreen(panel, header.worldBound);
            provider.ShowTypeSelector(rect, true, (AdvancedMenuItem item) =>
            {
                if (!(item is TypedMenuItem typedItem))
                {
                    return;
                }
                ITypeMenuContext context = (item as ItemBindingAdapter)?.MenuContext;
                NewComponentCallback(typedItem.ItemType, context);
            }, (AssemblyInfo assembly, ScriptTypeItem scriptItem, SelectScriptWindow window) =>
            {
                // If no assembly was chosen, the default generated assembly is used and marked as
                // new.
                if (assembly == null)
                {
                    string assemblyName = AssemblyInfo.DefaultName;
                    string assemblyPath = GeneratorHelper.GetGeneratedAssemblyName(assemblyName);
                    assembly = new AssemblyInfo(assemblyName, assemblyPath, true);
                }
                if (assembly.IsNew)
                {
                    // A newly created assembly becomes the selected target for later script
                    // generation.
                    UserSettings.instance.SetSelectedGenerateAssembly(assembly.Path);
                }
                MemberInfoBase member = scriptItem.targetType;
                MemberIdentifier identifier = GeneratorHelper.GetMemberIdentifier(member);
                ScriptFile scriptFile = new ScriptFile(assembly);
                ScriptBase script = scriptFile.FindScript(identifier, scriptItem.scriptKind);
                // An existing generated script for this member and kind is reused at once.
                // Otherwise a script is written and the component is assigned later through
                // AddNewScriptCallback, once the new type can be loaded.
                if (script != null)
                {
                    Type assetType = Core.TypeNameResolver.GetType(assembly.Name, ScriptBase.DefaultNamespace, script.ScriptName, out bool _);
                    NewComponentCallback(assetType, null);
                }
                else
                {
                    ScriptBase newScript = GeneratorHelper.CreateScript(member, scriptItem.scriptKind);
                    NewScriptCache newScriptCache = NewScriptCache.GetInstance();
                    // Target and property path let OnNewScriptButton match the cache back to this
                    // element only.
                    newScriptCache.cachedTarget = fieldInfoPair.Property.serializedObject.targetObject;
                    newScriptCache.cachedName = fieldInfoPair.Property.propertyPath;
                    newScriptCache.isValid = allowCreate;
                    newScriptCache.sourceType = new SerializableType(scriptFile.AssemblyName, ScriptBase.DefaultNamespace, newScript.ScriptName);
                    scriptFile.AddScript(newScript);
                    scriptFile.Save();
                }
                window.Close();
            }, null, MenuNameType.Ajustment, null);
        }

        /// <summary>
        /// Replaces the component with a new instance of the given type, then rebuilds the editor
        /// and the binding.
        /// </summary>
        private void NewComponentCallback(Type type, ITypeMenuContext context)
        {
            // Release the old value, it will be assigned with new object.
            if (editor != null)
            {
                editor.OnRelease();
                editor = null;
            }
            contentContainerClazz.ResetContent();
            header.GetContentContainer().Clear();
            // Refreshing first means the edits below start from the current serialized state
            // rather than from stale values.
            fieldInfoPair.Property.serializedObject.Update();

            ComponentItem info = fieldInfoPair;
            ComponentItem oldInfo = info;
            // Wires linked to the old component are removed before the reference is replaced.
            Editor.GraphEditor.DeleteWireFromConnectionProperty(oldInfo.ReferenceProperty);
            // Use existing component.
            Type existingNodeType = fieldBinding.FindComponentType(type);
            // If the node has a component type that wraps the chosen type, the wrapper is kept or
            // created, its Exist flag is set, and the new component goes into the wrapper's field
            // instead of the outer one.
            if (existingNodeType != null)
            {
                // Set class reference.
                if (existingNodeType != oldInfo.Component?.GetType())
                {
                    NodeComponent existComponent = Activator.CreateInstance(existingNodeType) as NodeComponent;
                    oldInfo.Component = existComponent;
                }
                // The wrapper's reference property is read after the Component assignment, so it points to the
                // wrapper that is now stored.
                SerializedProperty newComponentProperty = oldInfo.ReferenceProperty;
                // Set Exist value
                info = PooledPropertyEditor<ComponentItem>.Get(newComponentProperty.FindPropertyRelative(ExtendedComponent.ComponentFieldName()));
                info.IsActive = true;
                info.IsLinked = true;
            }
            // Set new component
            NodeComponent newComponent = Activator.CreateInstance(type) as NodeComponent;
            info.Component = newComponent;

            // The menu context gets the property that holds the new component, which is the inner
            // one when a wrapper is used.
            context?.OnCreated(info.ReferenceProperty);

            // Release the property created by FindPropertyRelative.
            if (info != oldInfo)
            {
                // Only the item taken for the wrapper's field is disposed; fieldInfoPair stays
                // owned by this element.
                info.Dispose();
            }
            // Apply changed
            fieldInfoPair.Property.serializedObject.ApplyModifiedProperties();
            // Storing the new component keeps Update from seeing a change and rebuilding a second
            // time.
            component = newComponent;

            ContentRebuilt?.Invoke(contentContainerClazz);
            Type editorType = fieldInfoPair.ReferenceType;
            Type componentEditorType = editorType != null
                ? TypeAttributeCache<CustomNodeComponentEditor, NodeComponentEditor>.GetAttributedType(editorType) ?? typeof(NodeComponentEditor)
                : typeof(MissingComponentEditor);
            // The editor register to custom node component editor.
            editor = Activator.CreateInstance(componentEditorType) as NodeComponentEditor;
            editor.Initialize(Editor, fieldInfoPair, this);
            ContentHolder.BuildFields();
            header.RefreshHeader();
            this.Unbind();
            this.BindProperty(fieldInfoPair.Property);
        }
    }
}
