/*
 * Draws a serialized function-graph reference as a labeled field that shows either a graph asset
 * or a graph id resolved against the open editor window's graph list. The value is read and
 * written only through a ForwardingBinding over a GraphReferenceProperty. That binding's callback
 * and the drop manipulator both refresh the icon and label, then notify selection listeners with
 * the asset, graph id and whether a drag was being performed. Attaching to a panel finds the
 * enclosing GraphView and its graph list, which is needed to resolve ids and to navigate on click.
 * A button reveals the referenced graph item in the window.
 */
using System;
using System.Collections.Generic;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using Metadata;
using PropertyDrawers;
using Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;
using DropTargetManipulator = Metadata.DropTargetManipulator;

namespace PropertyDrawers
{
    internal class GraphAssetFieldDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            // The inspector's preferred label becomes the field's label.
            GraphAssetField element = new GraphAssetField(preferredLabel, property);
            return element;
        }
    }
}

namespace Reflection
{
    internal partial class GraphAssetField : LabeledField
    {
        public static readonly string GraphAssetUssClass   = StringTable.GetString571();
        /// <summary>
        /// The content and input classes are built by appending suffixes to the base class name.
        /// </summary>
        public static readonly string ContentUssClass = GraphAssetUssClass + StringTable.GetString56();
        public static readonly string GraphAssetInputUssClass  = GraphAssetUssClass + StringTable.GetString572();

        Image        m_Icon;
        TextElement  m_LabelText;
        VisualElement m_OpenFunctionButton;
        /// <summary>
        /// True only while DragPerform is setting the value; it is passed to selection listeners.
        /// </summary>
        bool m_IsDragPerforming;

        readonly DropTargetManipulator m_DropManipulator;
        
        /// <summary>
        /// When set, OpenFunctionClick uses this property and its managedReferenceId instead of the
        /// graph property and the bound id. The constructor resets it, so callers assign it after
        /// construction.
        /// </summary>
        public SerializedProperty ManagedReferenceProperty = null; // this is optional and could be null

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        Action<FunctionGraphAssetBase, long, bool> m_OnUpdated;

        GraphView m_GraphView;

        /// <summary>
        /// Every read of the current asset and id goes through this binding's Value().
        /// </summary>
        ForwardingBinding<Internal.FunctionGraphReference, GraphReferenceProperty> assetDragHandler;

        /// <summary>
        /// Stays null until the field is attached inside a GraphView.
        /// </summary>
        SerializedList<NameEditor> m_FieldDescriptions;

        public List<Type> DroppableTypes
        {
            // Forwards to the drop manipulator, which starts with an empty type array.
            get => m_DropManipulator.AllowedTypes;
            set => m_DropManipulator.AllowedTypes = value;
        }

        public GraphAssetField(SerializedProperty property) : this(null, property) { }

        public GraphAssetField(string label, SerializedProperty property) : base(label, null)
        {
            m_IsDragPerforming = false;
            this.ManagedReferenceProperty = null;
            
            AddToClassList(GraphAssetUssClass);
            AddToClassList(ObjectField.ussClassName);
            
            GetLabelElement().AddToClassList(ContentUssClass);
            
            GetInputElement().AddToClassList(GraphAssetInputUssClass);
            GetInputElement().AddToClassList(ObjectField.inputUssClassName);

            assetDragHandler = new ForwardingBinding<Internal.FunctionGraphReference, GraphReferenceProperty>(new GraphReferenceProperty(property), DragAndDropFunction);
            this.AddManipulator(assetDragHandler);

            // This inner element hosts the icon and label and is the target for clicks and drops.
            VisualElement createUI = new VisualElement();
            createUI.AddToClassList(StringTable.GetString248());
            createUI.AddToClassList(StringTable.GetString249());
            GetInputElement().Add(createUI);
            createUI.RegisterCallback<MouseDownEvent>(CreateAssetClickEvent);
            
            // Picking is ignored on the icon and label so mouse events fall through to the inner
            // element.
            m_Icon = new Image
            {
                scaleMode     = ScaleMode.ScaleAndCrop,
                pickingMode   = PickingMode.Ignore,
            };
            m_Icon.AddToClassList(StringTable.GetString250());
            createUI.Add(m_Icon);
            
            m_LabelText = new TextElement
            {
                pickingMode = PickingMode.Ignore,
            };
            m_LabelText.AddToClassList(StringTable.GetString251());
            createUI.Add(m_LabelText);
            
            m_OpenFunctionButton = new Button(OpenFunctionClick)
            {
                tooltip = L10n.Tr(StringTable.GetString568()),
            };
            // The default button class is removed so only this field's own classes style the
            // button.
            m_OpenFunctionButton.RemoveFromClassList(Button.ussClassName);
            m_OpenFunctionButton.AddToClassList(StringTable.GetString569());
            m_OpenFunctionButton.AddToClassList(StringTable.GetString570());
            
            GetInputElement().Add(m_OpenFunctionButton);
            
            // Icon and label stay empty until attach, because the graph list is only reachable
            // from the GraphView.
            RegisterCallback<AttachToPanelEvent>(AttachToPanelEvent);
            
            m_DropManipulator = new DropTargetManipulator(DragPerform, Array.Empty<Type>());
            createUI.AddManipulator(m_DropManipulator);

            name = PropertyFieldUtility.BuildPropertyKey(property);
            GetLabelElement().tooltip = property.tooltip;
            InitializeAlignment();
        }
        
        public void AddSelectionListener(Action<FunctionGraphAssetBase, long, bool> listener)
        {
            m_OnUpdated += listener;
        }

        public void RemoveSelectionListener(Action<FunctionGraphAssetBase, long, bool> listener)
        {
            m_OnUpdated -= listener;
        }
        
        void AttachToPanelEvent(AttachToPanelEvent evt)
        {
            // Re-resolved on every attach. Without a GraphView ancestor both fields are null, and
            // any valid id then shows the warning state.
            m_GraphView = GetFirstOfType<GraphView>();
            m_FieldDescriptions = m_GraphView?.GetGraphEditor().GetEditorWindow().GetGraphListItems();
            UpdateAssetContent();
        }
        
        void DragAndDropFunction(Internal.FunctionGraphReference updatedValue)
        {
            // The argument is ignored; the content is re-read from the binding.
            UpdateAssetContent();
            
            // Callback
            InvokeUpdated();
        }

        void InvokeUpdated()
        {
            Internal.FunctionGraphReference value = assetDragHandler.Value();
            // Asset may be null when the reference is a graph id, so listeners should use the id
            // in that case.
            m_OnUpdated?.Invoke(value.Asset, value.GraphId, m_IsDragPerforming);
        }
        
        /// <summary>
        /// Linear search that returns the first entry with the id, or null when the list is missing
        /// or has no match.
        /// </summary>
        NameEditor GetFieldDescriptionFromUID(long uid)
        {
            if (m_FieldDescriptions != null)
            {
                foreach (NameEditor fieldDescription in m_FieldDescriptions)
                {
                    if (fieldDescription.Id == uid)
                    {
                        return fieldDescription;
                    }
                }
            }
            return null;
        }
        
        public static Texture2D GetAssetIcon(FunctionGraphAssetBase asset)
        {
            return MemberIcons.IconForTypeOrMember(asset.GetType());
        }

        public static string GetAssetLabel(FunctionGraphAssetBase asset)
        {
            return string.Concat(asset.GetGraph().GetName(), StringTable.GetString199(), asset.name, StringTable.GetString200());
        }

        void UpdateAssetContent()
        {
            // The asset takes priority over the id. A valid id with a matching entry shows its
            // type icon and name, a valid id with no match shows a warning, and an invalid id
            // shows the empty-reference icon.
            Internal.FunctionGraphReference value = assetDragHandler.Value();
            FunctionGraphAssetBase graphAssetBase = value.Asset;
            
            if (graphAssetBase != null)
            {
                m_Icon.image = GetAssetIcon(graphAssetBase);
                m_LabelText.text = GetAssetLabel(graphAssetBase);
            }
            else
            {
                long uid = value.GraphId;
                if (Core.SerializableTypes.IsValidReferenceId(uid))
                {
                    NameEditor selectedFieldDescription = GetFieldDescriptionFromUID(uid);
                    if (selectedFieldDescription != null)
                    {
                        Type referenceType = selectedFieldDescription.Reference?.GetType();
                        m_Icon.image = MemberIcons.IconForTypeOrMember(referenceType);
                        m_LabelText.text = selectedFieldDescription.Name;
                    }
                    else
                    {
                        m_Icon.image = MemberIcons.WarningIcon;
                        m_LabelText.text = L10n.Tr(StringTable.GetString122());
                    }
                }
                else
                {
                    m_Icon.image = MemberIcons.NullMemberIcon;
                    m_LabelText.text = L10n.Tr(StringTable.GetString13());
                }
            }
        }

        void CreateAssetClickEvent(MouseDownEvent evt)
        {
            // Only the left button is handled. A single click pings or shows the target unless
            // shift or ctrl is held, and a double click opens or reveals it.
            if (evt.button != 0)
                return;

            FunctionGraphAssetBase graphAssetBase = assetDragHandler.Value().Asset;
            if (graphAssetBase != null)
            {
                if (evt.clickCount == 1)
                {
                    bool appendSelection = evt.shiftKey || evt.ctrlKey;
                    if (!appendSelection)
                    {
                        EditorGUIUtility.PingObject(graphAssetBase);
                    }
                    evt.StopImmediatePropagation();
                }
                else if (evt.clickCount == 2)
                {
                    // The finally block resets selectionLocked even though ExitGUI leaves by
                    // throwing, so the window's selection lock cannot stay stuck on.
                    try
                    {
                        LogicEditorWindow.selectionLocked = true;

                        Selection.activeObject = graphAssetBase;
                        AssetDatabase.OpenAsset(graphAssetBase);
                        GUIUtility.ExitGUI();
                        evt.StopPropagation();
                    }
                    finally
                    {
                        LogicEditorWindow.selectionLocked = false;
                    }
                }
            }
            else
            {
                // A found description implies the list was loaded through m_GraphView, so that
                // view was non-null at the last attach.
                NameEditor fieldDescription = GetFieldDescriptionFromUID(assetDragHandler.Value().GraphId);
                if (fieldDescription != null)
                {
                    if (evt.clickCount == 1)
                    {
                        bool appendSelection = evt.shiftKey || evt.ctrlKey;
                        if (!appendSelection)
                        {
                            GraphEditor graphEditor = m_GraphView.GetGraphEditor();
                            LogicEditorWindow editorWindow = graphEditor.GetEditorWindow();
                            editorWindow.TryShowGraph(fieldDescription.Target);
                        }
                        evt.StopImmediatePropagation();
                    }
                    else if (evt.clickCount == 2)
                    {
                        GraphEditor graphEditor = m_GraphView.GetGraphEditor();
                        LogicEditorWindow editorWindow = graphEditor.GetEditorWindow();
                        editorWindow.TryRevealGraphItem(fieldDescription.Target);
                        evt.StopPropagation();
                    }
                }
            }
        }

        void OpenFunctionClick()
        {
            // Does nothing before attach or outside a GraphView. The InstanceReference pairs the
            // serialized object's instance id with the chosen graph id.
            if (m_GraphView != null)
            {
                GraphEditor graphEditor = m_GraphView.GetGraphEditor();
                LogicEditorWindow editorWindow = graphEditor.GetEditorWindow();
                SerializedProperty property = ManagedReferenceProperty ?? graphEditor.GetGraphProperty();
                long id = ManagedReferenceProperty != null ? ManagedReferenceProperty.managedReferenceId : assetDragHandler.Value().GraphId;
                editorWindow.TryRevealGraphItem(new InstanceReference(property.serializedObject.targetObject.GetInstanceID(), id));
            }
        }

        void DragPerform(DragPerformEvent _, Internal.FunctionGraphReference updatedValue, Type _2)
        {
            // The previous flag is restored rather than set to false, so a nested call keeps the
            // outer state; any listener invoked during SetValue sees true.
            bool originalDragPerform = m_IsDragPerforming;
            try
            {
                m_IsDragPerforming = true;
                assetDragHandler.SetValue(updatedValue);
            }
            finally
            {
                m_IsDragPerforming = originalDragPerform;
            }
        }
    }
}
