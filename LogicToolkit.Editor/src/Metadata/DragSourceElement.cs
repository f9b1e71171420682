/*
 * Builds the header row for one node component in a graph editor: an expand toggle styled as a
 * foldout, an icon, an enabled toggle, a title label and a row container, with an optional
 * progress bar and status marker. RefreshHeader takes two component items from the host and sets
 * the icon and title from the script item's type. BindNodeComponents then inspects those items'
 * components and subscribes to the progress, evaluator and activation registries. It runs again on
 * panel attach and on play-mode changes, and UnbindNodeComponents runs on detach. Copy, paste and
 * the context menu work on the same two items, moving a component's data and its wires through the
 * shared clipboard singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.Editors.Generator;
using LogicToolkit.UnityEditorBridge;
using LogicToolkit.UnityEditorBridge.UIElements;
using Localization;
using PropertyDrawers;
using Controls;
using Connectors;
using App.Blackboard.Data;
using Object = UnityEngine.Object;

namespace Metadata
{
    partial class DragSourceElement : VisualElement
    {
        /// <summary>
        /// Each derived class name is the root name plus a suffix, so changing the root name
        /// changes every one of them.
        /// </summary>
        public static readonly string RootClassName = StringTable.GetString207();
        public static readonly string ToggleClassName = RootClassName + StringTable.GetString208();
        public static readonly string IconClassName = RootClassName + StringTable.GetString55();
        public static readonly string TitleClassName = RootClassName + StringTable.GetString56();
        public static readonly string ProgressClassName = RootClassName + StringTable.GetString209();

        /// <summary>
        /// The value toggle expands or collapses the host's content; the label toggle is bound to
        /// the component's enabled path.
        /// </summary>
        Toggle valueToggle;
        Toggle labelToggle;
        NodeComponentElement host;
        Image icon;
        Label titleLabel;

        /// <summary>
        /// The progress and status elements are created once, on first need, and reused on every
        /// later bind.
        /// </summary>
        VisualElement progressElement;
        VisualElement statusElement;
        /// <summary>
        /// These three hold the current subscription targets, so unbinding removes exactly the
        /// handlers that binding added.
        /// </summary>
        ProgressPlayer progressPlayer;
        ComponentItem componentItem;
        ComponentItem scriptComponentItem;
        Core.IOperationEvaluator state;
        Internal.IActivatable conditionComponent;
        /// <summary>
        /// Raised with the new expanded state after the host's content display has been updated.
        /// </summary>
        public Action<bool> ExpandedChanged;
        VisualElement contentContainer;

        public VisualElement GetContentContainer() => contentContainer;

        internal bool GetToggleValue() => valueToggle.value;

        internal void SetToggleValue(bool value) => valueToggle.value = value;

        internal DragSourceElement(NodeComponentElement host)
        {
            // The header root takes focus and pointer hits itself, so the drag and context-menu
            // manipulators attached below receive the events.
            focusable = true;
            pickingMode = PickingMode.Position;

            this.host = host;

            AddToClassList(RootClassName);

            // The toggle and its input are not picked themselves, so the drag manipulator on the
            // header gets pointer presses in that area.
            this.valueToggle = new Toggle()
            {
                bindingPath = Internal.NodeComponentData.GetDefaultBindingPath(),
                pickingMode = PickingMode.Ignore,
                focusable = false
            };
            valueToggle.AddToClassList(ToggleClassName);
            // Adding the built-in Foldout USS classes to the toggle, its input and its checkmark
            // gives the toggle the foldout arrow styling.
            valueToggle.AddToClassList(Foldout.toggleUssClassName);
            
            // The input is created inside Toggle, so it is found after construction by class name;
            // Q returns the first descendant with that class.
            VisualElement input = valueToggle.Q(null, Toggle.inputUssClassName);
            input.pickingMode = PickingMode.Ignore;
            input.AddToClassList(Foldout.inputUssClassName);
            input.Q(null, Toggle.checkmarkUssClassName).AddToClassList(Foldout.checkmarkUssClassName);
            
            // Fires on every assignment to value, including SetToggleValue, and also keeps the
            // host's content display in step.
            valueToggle.RegisterValueChangedCallback(OnExpandedToggled);
            
            // Children are added straight to the hierarchy in this order, which is the order they
            // are laid out.
            hierarchy.Add(valueToggle);

            //Icon
            icon = new Image
            {
                scaleMode = ScaleMode.ScaleToFit,
                style =
                {
                    width = 16f,
                    height = 16f,
                    marginRight = 2f,
                    flexShrink = 0f,
                },
            };
            icon.AddToClassList(IconClassName);
            hierarchy.Add(icon);

            this.labelToggle = new Toggle()
            {
                bindingPath = Internal.NodeComponentData.GetEnabledBindingPath(),
                label = StringTable.GetString0(),
            };

            hierarchy.Add(labelToggle);

            this.titleLabel = new Label()
            {
                pickingMode = PickingMode.Ignore,
            };
            titleLabel.AddToClassList(TitleClassName);
            hierarchy.Add(titleLabel);

            // Lays its children out in a row and stretches across the header; flexShrink 0 keeps
            // it from being squeezed.
            this.contentContainer = new VisualElement()
            {
                style =
                {
                    flexShrink = 0,
                    alignSelf = Align.Stretch,
                    flexDirection = FlexDirection.Row,
                }
            };

            hierarchy.Add(contentContainer);

            DragSourceManipulator dragManipulator = new();
            this.AddManipulator(dragManipulator);

            GraphContextMenu contextualMenu = new(this);
            contextualMenu.AddPopulateListener(PopulateContextMenu);
            this.AddManipulator(contextualMenu);

            // Subscriptions exist only while the element is in a panel: attach binds and detach
            // unbinds.
            this.RegisterCallback<AttachToPanelEvent>(OnAttachedToPanel, TrickleDown.NoTrickleDown);
            this.RegisterCallback<DetachFromPanelEvent>(OnDetachedFromPanel, TrickleDown.NoTrickleDown);

            // Play-mode changes rebind, so the subscriptions follow whatever components the items
            // hold after the change.
            this.AddManipulator(new PlayModeListener(OnPlayModeStateChanged));
        }

        private void OnPlayModeStateChanged(PlayModeStateChange _)
        {
            BindNodeComponents();
        }

        /// <summary>
        /// Expects componentItem and scriptComponentItem to be set by RefreshHeader, as both are
        /// dereferenced without a null check.
        /// </summary>
        void BindNodeComponents()
        {
            // Unbinding first keeps repeated calls, such as attach followed by a play-mode change,
            // from subscribing the same handlers twice.
            UnbindNodeComponents();

            NodeComponent editorComponent = componentItem.Component;
            NodeComponent editorScriptComponent = scriptComponentItem.Component;

            // The editor component takes priority for each role; for example, if only the script
            // component implements IProgressComponent, its player is used.
            IProgressComponent progressComponent = editorComponent as IProgressComponent ?? editorScriptComponent as IProgressComponent;
            state = editorComponent as Core.IOperationEvaluator ?? editorScriptComponent as Core.IOperationEvaluator;
            conditionComponent = editorComponent as Internal.IActivatable ?? editorScriptComponent as Internal.IActivatable;

            if (progressComponent is not null)
            {
                progressPlayer = progressComponent.ProgressPlayer;

                if (progressPlayer is not null)
                {
                    ProgressRegistry.SubscribeToProgress(progressPlayer, OnProgressValuesChanged);
                    BoolListenerRegistry.SubscribeToBools(progressPlayer, OnProgressStatesChanged);

                    if (progressElement == null)
                    {
                        progressElement = new VisualElement()
                        {
                            style =
                            {
                                width = Length.Percent(100),
                            },
                        };
                        progressElement.AddToClassList(ProgressClassName);
                    }

                    // Re-added on each bind, because UnbindNodeComponents removes it from the
                    // hierarchy.
                    Add(progressElement);

                    // The current active flag and progress are applied at once, so the bar is
                    // correct before the first registry notification arrives.
                    SetProgressVisible(progressPlayer.IsActive);
                    SetProgressWidth(progressPlayer.CurrentProgress);
                }
            }

            if (this.state is not null)
            {
                // Every evaluator event recolours the marker; the element is created just below,
                // before the first UpdateStatusColor call.
                AssignorEventRegistry.Subscribe(this.state, UpdateStatusColor);

                if (statusElement == null)
                {
                    statusElement = new VisualElement();
                    statusElement.AddToClassList(EvaluatorElement.StatusClassName);
                }

                Add(statusElement);

                UpdateStatusColor();
            }

            if (this.conditionComponent is not null)
            {
                // The condition's bool list goes to the List<bool> overload, which shows or hides
                // the status marker from its last entry.
                BoolListenerRegistry.SubscribeToBools(this.conditionComponent, OnProgressValuesChanged);
                // If there is no evaluator, statusElement may still be null, and SetStatusVisible
                // then does nothing.
                SetStatusVisible(this.conditionComponent.IsActive);
            }
        }

        void OnAttachedToPanel(AttachToPanelEvent evt)
        {
            BindNodeComponents();
        }

        void OnDetachedFromPanel(DetachFromPanelEvent evt)
        {
            UnbindNodeComponents();
        }

        /// <summary>
        /// Each field is cleared after unsubscribing, so a second call is a no-op. Only the
        /// progress element leaves the hierarchy; the status element stays.
        /// </summary>
        void UnbindNodeComponents()
        {
            if (conditionComponent is not null)
            {
                BoolListenerRegistry.UnsubscribeFromBools(conditionComponent, OnProgressValuesChanged);
                this.conditionComponent = null;
            }

            if (progressPlayer is not null)
            {
                // The same method group as in the subscribe call is passed, so the registry can
                // match and remove it.
                ProgressRegistry.UnsubscribeFromProgress(progressPlayer, OnProgressValuesChanged);
                BoolListenerRegistry.UnsubscribeFromBools(progressPlayer, OnProgressStatesChanged);

                progressElement?.RemoveFromHierarchy();

                progressPlayer = null;
            }

            if (this.state is not null)
            {
                AssignorEventRegistry.Unsubscribe(this.state, UpdateStatusColor);
                this.state = null;
            }
        }

        /// <summary>
        /// Only the last entry decides visibility: [false, true] shows the marker. Last throws on
        /// an empty list.
        /// </summary>
        void OnProgressValuesChanged(List<bool> value)
        {
            bool isCompleted = value.Last();
            SetStatusVisible(isCompleted);
        }

        void SetStatusVisible(bool value)
        {
            if (statusElement is not null)
            {
                statusElement.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        private void UpdateStatusColor()
        {
            // Green when the evaluator is satisfied, red otherwise; the caller must have created
            // statusElement and set state first.
            statusElement.style.backgroundColor = state.IsSatisfied() ? Color.green : Color.red;
        }

        void OnProgressValuesChanged(List<float> value)
        {
            float progress = value.Last();
            SetProgressWidth(progress);
        }

        void SetProgressWidth(float value)
        {
            // The fraction becomes a clamped percentage: 0.42 gives 42%, 1.3 gives 100% and -0.1
            // gives 0%.
            progressElement.style.width = Length.Percent(Mathf.Clamp(value * 100, 0.0f, 100.0f));
        }

        void OnProgressStatesChanged(List<bool> value)
        {
            bool isActive = value.Last();
            SetProgressVisible(isActive);
        }

        void SetProgressVisible(bool value)
        {
            if (progressElement is not null)
            {
                progressElement.style.display =
                    value ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        /// <summary>
        /// Caches the host's two proxies for every later method, then builds the title and icon
        /// from the script item's reference type.
        /// </summary>
        internal void RefreshHeader()
        {
            componentItem = host.ComponentProxy;
            scriptComponentItem = host.EditorProxy;

            Type componentType = scriptComponentItem.ReferenceType;

            string displayName = StringTable.GetString0();
            Texture2D iconTexture = null;

            if (componentType is not null)
            {
                TypeMenuInfo info = TypeMenuInfo.Get(componentType);

                displayName = info.DisplayName;
                iconTexture = MemberIcons.IconForMember(componentType);
            }
            else
            {
                // A null reference type means the serialized managed reference could not be
                // resolved. The title is then built from the stored class name, with a localized
                // marker and the warning icon.
                var missingReference = ManagedReferenceEditorUtility.FindMissingReference(scriptComponentItem.Property.serializedObject.targetObject, scriptComponentItem.Id);
                // The title is the nicified stored class name followed by the table strings and
                // the localized marker.
                displayName = $"{ObjectNames.NicifyVariableName(missingReference.className)}{StringTable.GetString199()}{L10n.Tr(StringTable.GetString122())}{StringTable.GetString200()}";
                iconTexture = MemberIcons.WarningIcon;
            }

            this.icon.image = iconTexture;
            this.titleLabel.text = displayName;
        }

        internal void CopyAndRefresh()
        {
            CopyToClipboard();
            RequestRebuild();
        }

        /// <summary>
        /// Resolves the FieldInfo behind the component property and reads the live field value
        /// through reflection, not through serialized fields.
        /// </summary>
        private Internal.NodeComponentData GetComponentData()
        {
            FieldInfo fieldInfo = ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(componentItem.Property, out _);
            Internal.NodeComponentData componentInfo = LogicToolkit.Editors.Extensions.SerializedPropertyExtensions.GetFieldValue<Internal.NodeComponentData>(componentItem.Property, fieldInfo);
            return componentInfo;
        }

        /// <summary>
        /// Bundles the owning object, the component data and every wire the graph editor collects
        /// for the component's reference property. Needs a GraphView ancestor to reach the graph
        /// editor.
        /// </summary>
        internal void CopyToClipboard()
        {
            WireBundle cachedData = new WireBundle();

            cachedData.Obj = (SerializableObjectRef)scriptComponentItem.Property.serializedObject.targetObject;
            cachedData.ComponentData = GetComponentData();

            SerializedProperty property = componentItem.ReferenceProperty;

            // Passed for the collector to fill; it is not read afterwards here.
            HashSet<long> directions = new HashSet<long>();

            GraphView graphView = this.GetFirstAncestorOfType<GraphView>();
            graphView.GetGraphEditor().CollectWires(property, cachedData.Wires, directions);

            ScriptableSingleton<Clipboard>.instance.Copy(cachedData);
        }

        /// <summary>
        /// Pastes into componentItem when its reference type matches the copied type. Otherwise it
        /// pastes into scriptComponentItem and unwraps an ExtendedComponent to its inner component
        /// first.
        /// </summary>
        internal void PasteFromClipboard()
        {
            if (!ScriptableSingleton<Clipboard>.instance.TryGetContext(out WireBundle cachedData))
                return;

            Internal.NodeComponentData info = cachedData.ComponentData;
            NodeComponent copiedComponent = ((Internal.IValueSource<NodeComponent>)info).GetValue();

            if (copiedComponent is null)
                return;

            Type type = copiedComponent.GetType();

            ComponentItem item = componentItem;

            if (item.ReferenceType != type)
            {
                item = scriptComponentItem;

                if(copiedComponent is ExtendedComponent extendedComponent)
                {
                    copiedComponent = extendedComponent.GetComponent();
                    type = copiedComponent.GetType();
                }
            }
            
            SerializedObject serializedObject = item.Property.serializedObject;
            // Syncs the serialized object with the live objects before the wires and the component
            // are changed.
            serializedObject.Update();

            // Needs a public parameterless constructor, since Activator throws without one.
            // Copying serialized fields into a fresh instance keeps the clipboard's component out
            // of the target.
            NodeComponent newComponent = System.Activator.CreateInstance(type) as NodeComponent;
            EditorUtility.CopySerializedManagedFieldsOnly(copiedComponent, newComponent);

            SerializedProperty sourceProperty = item.ReferenceProperty;
            NodeEditor destinationEditor = host.Editor;

            GraphEditor graphEditor = destinationEditor.GraphEditor;
            // Old wires are removed while the property still points at the previous component.
            // After the Component assignment, the reconnect step re-creates the copied wires on the same
            // property.
            graphEditor.DeleteWireFromConnectionProperty(sourceProperty);

            item.Component = newComponent;

            if(newComponent is ExtendedComponent)
            {
                // For an extended component, the serialized references under the property are
                // cleared right after assignment.
                ManagedReferenceEditorUtility.ClearSerializedReferences(item.ReferenceProperty);
            }

            Object linkedObject = (Object)cachedData.Obj;

            graphEditor.ReconnectWiresFromProperty(destinationEditor, sourceProperty, linkedObject, cachedData.Wires);

            // Commits the component and wire changes made above in one apply.
            serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// Only asks the host to run its change handlers; CopyAndRefresh uses it after copying.
        /// </summary>
        internal void RequestRebuild()
        {
            host.InvokeChangeHandlers();
        }

        internal void RequestRefresh()
        {
            host.ShowTypeMenu();
        }

        /// <summary>
        /// True only when both proxies currently hold a component.
        /// </summary>
        internal bool HasBothComponents()
        {
            return componentItem.Component is not null && scriptComponentItem.Component is not null;
        }

        /// <summary>
        /// Unwraps ExtendedComponent on both sides and allows pasting only when the runtime types
        /// match exactly. The check uses componentItem alone.
        /// </summary>
        internal bool CanPasteComponent()
        {
            if (!ScriptableSingleton<Clipboard>.instance.TryGetContext(out WireBundle cachedData))
                return false;
            
            Internal.NodeComponentData info = cachedData.ComponentData;
            NodeComponent copiedComponent = ((Internal.IValueSource<NodeComponent>)info).GetValue();
            if(copiedComponent is ExtendedComponent extendedCopy)
            {
                copiedComponent = extendedCopy.GetComponent();
            }
            
            NodeComponent component = componentItem.Component;
            if(component is ExtendedComponent extendedCurrent)
            {
                component = extendedCurrent.GetComponent();
            }

            if (copiedComponent is null || component is null)
                return false;

            Type copiedType = copiedComponent.GetType();
            Type currentType = component.GetType();

            if (currentType == copiedType)
                return true;

            return false;
        }

        /// <summary>
        /// Editing follows the host's showHeader flag.
        /// </summary>
        internal bool IsEditable()
        {
            return host.showHeader;
        }

        /// <summary>
        /// Script and generator entries exclude each other: a found MonoScript gives open and
        /// select actions, and otherwise a ScriptGeneratedAttribute gives the generator action. The
        /// shared builder still runs when the type is null.
        /// </summary>
        void PopulateContextMenu(ContextualMenuPopulateEvent evt)
        {
            DropdownMenu menu = evt.menu;

            Type type = scriptComponentItem.ReferenceType;

            if (type is not null)
            {
                if(MonoScriptUtility.TryGetScript(type, out MonoScript monoScript))
                {
                    menu.AppendAction(L10n.Tr(StringTable.GetString201()), OpenAsset, DropdownMenuAction.AlwaysEnabled, monoScript);
                    menu.AppendAction(L10n.Tr(StringTable.GetString202()), SelectAsset, DropdownMenuAction.AlwaysEnabled, monoScript);
                }
                else
                {
                    ScriptGeneratedAttribute scriptGeneratedAttribute = Core.AttributeCache.GetAttribute<ScriptGeneratedAttribute>(type);
                    if (scriptGeneratedAttribute is not null)
                    {
                        menu.AppendAction(L10n.Tr(StringTable.GetString203()), OpenScriptGenerator, DropdownMenuAction.AlwaysEnabled, scriptGeneratedAttribute);
                    }
                }

                // Looks up the type marked as the custom editor for this component type and offers
                // its script too, when one is found.
                Type editorType = TypeAttributeCache<CustomNodeComponentEditor, NodeComponentEditor>.GetAttributedType(type);

                if (editorType is not null)
                {
                    if (MonoScriptUtility.TryGetScript(editorType, out MonoScript editorScript))
                    {
                        menu.AppendAction(L10n.Tr(StringTable.GetString204()), OpenAsset, DropdownMenuAction.AlwaysEnabled, editorScript);
                        menu.AppendAction(L10n.Tr(StringTable.GetString205()), SelectAsset, DropdownMenuAction.AlwaysEnabled, editorScript);
                    }
                }

                TypeMenuInfo info = TypeMenuInfo.Get(type);

                // The documentation entry appears only for a non-empty help URL.
                if (!string.IsNullOrEmpty(info.HelpUrl))
                {
                    menu.AppendAction(L10n.Tr(StringTable.GetString206()), PingDocumentation, DropdownMenuAction.AlwaysEnabled, info);
                }
            }

            ContextMenuBuilder.PopulateDropdownMenu(menu, type, scriptComponentItem.Reference, false);
        }

        /// <summary>
        /// Hides or shows the host's content, notifies listeners, then sets the header's checked
        /// state to the same value.
        /// </summary>
        void OnExpandedToggled(ChangeEvent<bool> evt)
        {
            host.contentContainer.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            ExpandedChanged?.Invoke(evt.newValue);
            VisualElementBridge.SetChecked(this, evt.newValue);
        }

        /// <summary>
        /// userData is the MonoScript given when the action was appended, either the component's
        /// script or its editor's script.
        /// </summary>
        void OpenAsset(DropdownMenuAction evt)
        {
            MonoScript monoScript = (MonoScript)evt.userData;
            AssetDatabase.OpenAsset(monoScript);
        }

        void SelectAsset(DropdownMenuAction evt)
        {
            MonoScript monoScript = (MonoScript)evt.userData;
            EditorGUIUtility.PingObject(monoScript);
        }

        /// <summary>
        /// Opens the generator at the path and index recorded on the component type's attribute.
        /// </summary>
        void OpenScriptGenerator(DropdownMenuAction evt)
        {
            ScriptGeneratedAttribute scriptGeneratedAttribute = (ScriptGeneratedAttribute)evt.userData;
            ScriptGeneratorWindow.OpenAtPath(scriptGeneratedAttribute.Path, scriptGeneratedAttribute.Index);
        }

        /// <summary>
        /// Opens the help URL of the TypeMenuInfo stored with the menu action.
        /// </summary>
        void PingDocumentation(DropdownMenuAction evt)
        {
            TypeMenuInfo info = (TypeMenuInfo)evt.userData;
            Help.BrowseURL(info.HelpUrl);
        }
    }
}
