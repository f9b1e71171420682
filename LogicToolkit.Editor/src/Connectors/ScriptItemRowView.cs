/*
 * Draws one row of the script tree: a checkbox that enables or disables a script group, plus an
 * optional status icon. Bind unwraps a WrapperItem, points the row at the ScriptGroupItem inside,
 * and reads that item's aggregate enabled and info states. Toggling the checkbox passes the new
 * value to SetEnabled, which recurses for groups, and then refreshes the whole tree so ancestor
 * rows recompute their mixed state.
 */
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Controls;
using Localization;
using Metadata;
using Reflection;
using LogicToolkit.Editors.Generator;

namespace Connectors
{
    class ScriptItemRowView : TreeItemView
    {
        readonly Toggle toggle;
        readonly Image infoIcon;
        ScriptGroupItem item;

        public ScriptItemRowView()
        {
            toggle = new Toggle
            {
                style = { marginTop = 0f, marginBottom = 0f }
            };
            toggle.RegisterValueChangedCallback(OnToggleChanged);
            // Inserted at index 0 so the checkbox sits ahead of whatever the base row already put
            // in Container.
            Container.Insert(0, toggle);

            infoIcon = new Image
            {
                scaleMode = ScaleMode.ScaleToFit,
                style = { flexShrink = 0f, display = DisplayStyle.None }
            };
            Container.Add(infoIcon);
        }

        void OnToggleChanged(ChangeEvent<bool> evt)
        {
            item.SetEnabled(evt.newValue);
            // Refreshing every item, not just this row, lets parent and child rows re-read the
            // enabled state that SetEnabled just changed.
            GetTreeView().RefreshItems();
        }

        public override void Bind(TreeItemModel model)
        {
            base.Bind(model);

            if (model is WrapperItem wrapper)
            {
                model = wrapper.Inner;
            }

            // Bind needs the model, after unwrapping, to be a ScriptGroupItem; any other type
            // leaves item null and the next line throws.
            item = model as ScriptGroupItem;

            var enabledState = item.ComputeEnabledState();
            // Set without notify so that binding a row does not fire OnToggleChanged and overwrite
            // the children's states. A Mixed group shows as unchecked with the mixed-value mark.
            toggle.SetValueWithoutNotify(enabledState == EnabledState.All);
            toggle.showMixedValue = enabledState == EnabledState.Mixed;

            Texture2D icon = null;
            switch (item.ComputeInfoState())
            {
                case InfoState.None:
                    break;
                case InfoState.New:
                    icon = MemberIcons.IconForName(StringTable.GetString685());
                    break;
                case InfoState.Update:
                    icon = MemberIcons.IconForName(StringTable.GetString686());
                    break;
                case InfoState.Info:
                    icon = MemberIcons.ParameterIcon;
                    break;
                case InfoState.Warning:
                    icon = MemberIcons.WarningIcon;
                    break;
                case InfoState.Error:
                    icon = MemberIcons.PropertyIcon;
                    break;
            }

            if (icon != null)
            {
                infoIcon.image = icon;
                // Caps the icon at one line of text; for example, a 32-pixel icon with an 18-pixel
                // line height is drawn 18 pixels tall.
                infoIcon.style.height = Mathf.Min(icon.height, EditorGUIUtility.singleLineHeight);
                infoIcon.style.display = DisplayStyle.Flex;
            }
            else
            {
                infoIcon.style.display = DisplayStyle.None;
            }
        }
    }
}
