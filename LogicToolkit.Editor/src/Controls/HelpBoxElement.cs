/*
 * Builds a help box that can hold extra content below its message. It also builds read-only text
 * fields showing a type's namespace, assembly and name, joined with table strings. The outer
 * element carries the help box USS class and stacks the message row above a content element, and
 * Add calls land in that content element.
 */
using System;

using Localization;

using LogicToolkit.Editors;

using UnityEditor;

using UnityEngine.Scripting.APIUpdating;
using UnityEngine.UIElements;

namespace Controls
{
    internal class HelpBoxElement : VisualElement
    {
        private HelpBox m_HelpBox;
        private VisualElement m_Content;

        public string Text()
        {
            return this.m_HelpBox.text;
        }

        public void SetText(string value)
        {
            this.m_HelpBox.text = value;
        }

        public HelpBoxMessageType MessageType() => this.m_HelpBox.messageType;

        public void SetMessageType(HelpBoxMessageType value) => this.m_HelpBox.messageType = value;

        /// <summary>
        /// Returning m_Content sends Add calls to the element below the message, while
        /// hierarchy.Add in the constructor places the two parts themselves.
        /// </summary>
        public override VisualElement contentContainer
        {
            get => this.m_Content;
        }

        public HelpBoxElement()
        {
            base.AddToClassList(HelpBox.ussClassName);

            style.flexDirection = FlexDirection.Column;
            style.alignItems = Align.FlexStart;

            this.m_HelpBox = new HelpBox();
            // The inner HelpBox drops the class so the help box styling applies once, to the outer
            // element.
            this.m_HelpBox.RemoveFromClassList(HelpBox.ussClassName);
            this.m_HelpBox.style.flexDirection = FlexDirection.Row;
            this.m_HelpBox.style.alignItems = Align.Center;
            this.m_HelpBox.style.alignSelf = Align.Stretch;
            base.hierarchy.Add(this.m_HelpBox);

            this.m_Content = new VisualElement();
            base.hierarchy.Add(this.m_Content);
        }

        public TextField BuildTypeField(SerializableTypeProperty property)
        {
            // The value joins table strings with the namespace prefix and the property's
            // namespace, assembly and type name, and Add places the field in the content element.
            // BuildMissingTypeField does the same with a missing managed reference's names.
            TextField r = new TextField
            {
                isReadOnly = true,
                selectAllOnFocus = true,
                selectAllOnMouseUp = true,
                multiline = true,
                value = StringTable.GetString343() + NamespaceHelper.NamespacePrefix + StringTable.GetString344() + property.Namespace + StringTable.GetString345() + property.AssemblyName + StringTable.GetString345() + property.TypeName + StringTable.GetString346(),
                style = { whiteSpace = WhiteSpace.Normal }
            };
            Add(r);
            return r;
        }

        public TextField BuildMissingTypeField(ManagedReferenceMissingType property)
        {
            TextField r = new TextField
            {
                isReadOnly = true,
                selectAllOnFocus = true,
                selectAllOnMouseUp = true,
                multiline = true,
                value = StringTable.GetString343() + NamespaceHelper.NamespacePrefix + StringTable.GetString344() + property.namespaceName + StringTable.GetString345() + property.assemblyName + StringTable.GetString345() + property.className + StringTable.GetString346(),
                style = { whiteSpace = WhiteSpace.Normal }
            };
            Add(r);
            return r;
        }

        private static class NamespaceHelper
        {
            static NamespaceHelper()
            {
                // The prefix is MovedFromAttribute's full name cut at the last match of a table
                // string; with no match, the full name is kept.
                NamespacePrefix = typeof(MovedFromAttribute).FullName;
                var i = NamespacePrefix.LastIndexOf(StringTable.GetString536(), StringComparison.Ordinal);
                if (i >= 0)
                {
                    NamespacePrefix = NamespacePrefix.Substring(0, i);
                }
            }

            public static readonly string NamespacePrefix;
        }
    }
}
