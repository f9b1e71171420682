/*
 * Builds the script generator's detail-view header for a member item. The help box shows a warning
 * or error when the reflected type is obsolete, an error when it cannot be resolved, or the
 * declared and reflected type names when the item asks for info. A separate extension scans a
 * whole serialized object for the property that holds a given managed reference id.
 */
using LogicToolkit.ScriptGenerator.Core;

namespace Reflection
{
    internal class ScriptGeneratorHelpBox : Controls.DetailViewBase<Connectors.MemberScriptItem>
    {
        public ScriptGeneratorHelpBox(LogicToolkit.Editors.Generator.ScriptGeneratorWindow window, Connectors.MemberScriptItem item)
            : base(window, item)
        {
            TypeIdentifier declaredType = item.DeclaredType;
            ReflectedType reflectedType = item.ReflectedType;
            string message = null;
            UnityEngine.UIElements.HelpBoxMessageType messageType = default;
            if (reflectedType != null)
            {
                string obsoleteMessage;
                bool isError;
                if (Controls.GeneratorHelper.TryGetObsoleteInfo(reflectedType, out obsoleteMessage, out isError))
                {
                    message = Localization.StringTable.GetString343() + UnityEditor.L10n.Tr(Localization.StringTable.GetString513()) + Localization.StringTable.GetString514() + obsoleteMessage;
                    // An obsolete type is shown as an error only when a message came back and
                    // isError is set; otherwise it is shown as a warning.
                    messageType = obsoleteMessage != null && isError ? UnityEngine.UIElements.HelpBoxMessageType.Error : UnityEngine.UIElements.HelpBoxMessageType.Warning;
                }
                else if (item.ShowInfo)
                {
                    message = string.Format(UnityEditor.L10n.Tr(Localization.StringTable.GetString517()), Controls.GeneratorHelper.GetQualifiedTypeName(declaredType), Controls.TypeDisplayUtility.GetTypeName(reflectedType, false));
                    messageType = UnityEngine.UIElements.HelpBoxMessageType.Info;
                }
            }
            else
            {
                // A missing reflected type is always an error, naming the declared type.
                message = Localization.StringTable.GetString343() + UnityEditor.L10n.Tr(Localization.StringTable.GetString122()) + Localization.StringTable.GetString514() + Controls.GeneratorHelper.GetQualifiedTypeName(declaredType);
                messageType = UnityEngine.UIElements.HelpBoxMessageType.Error;
            }
            // When the type resolves, is not obsolete and ShowInfo is off, no message is set and
            // no help box is added.
            if (!string.IsNullOrEmpty(message))
            {
                var helpBox = new Controls.HelpBoxElement();
                helpBox.SetText(message);
                helpBox.SetMessageType(messageType);
                helpBox.AddToClassList(Localization.StringTable.GetString515());
                this.HeaderContainer.Add(helpBox);
            }
        }
    }

    internal static class SerializedObjectExtensions
    {
        /// <summary>
        /// Walks every property of the object, entering children, and returns a copy of the first
        /// managed-reference property with this id, or null. The copy is needed because the
        /// iterator keeps moving.
        /// </summary>
        public static UnityEditor.SerializedProperty GetManagedReferenceProperty(this UnityEditor.SerializedObject serializedObject, long managedReferenceId)
        {
            var property = serializedObject.GetIterator();
            while (property.Next(true))
            {
                if (property.propertyType == UnityEditor.SerializedPropertyType.ManagedReference && property.managedReferenceId == managedReferenceId)
                {
                    return property.Copy();
                }
            }
            return null;
        }
    }
}
