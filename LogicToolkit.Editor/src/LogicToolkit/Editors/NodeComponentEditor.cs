/*
 * Base editor for one node component. Initialize stores the node editor, the component item and
 * its content view before calling SetupFields, so overrides can use NodeEditor, Component and
 * GetContentView. The default SetupFields draws every property of the component. OnRelease and
 * OnHeaderContextualMenu are empty hooks for subclasses.
 */
using UnityEditor;
using UnityEngine.UIElements;
using PropertyDrawers;
using Metadata;

namespace LogicToolkit.Editors
{
    public partial class NodeComponentEditor
    {
        private NodeEditor _NodeEditor;
        internal NodeComponentElement contentView;
        private ComponentItem _Component;

        public NodeEditor NodeEditor => _NodeEditor;

        internal ComponentItem Component => _Component;

        /// <summary>
        /// Virtual so a wrapper editor can report its inner component instead of the stored one.
        /// </summary>
        internal virtual ComponentItem GetComponent() => _Component;

        internal NodeComponentElement GetContentView() => contentView;

        internal void Initialize(NodeEditor nodeEditor, ComponentItem source, NodeComponentElement contentContainer)
        {
            _NodeEditor = nodeEditor;
            _Component = source;
            contentView = contentContainer;
            SetupFields(source.ReferenceProperty, contentContainer.ContentHolder);
        }

        protected virtual void SetupFields(SerializedProperty property, NodeContentContainer contentContainer)
        {
            contentContainer.AddPropertyFields(property, false);
        }

        public virtual void OnRelease()
        {
        }

        public virtual void OnHeaderContextualMenu(ContextualMenuPopulateEvent e)
        {
        }
    }
}
