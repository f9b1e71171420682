/*
 * Drop-down window listing error entries, with at most one such window open at a time. Show closes
 * any previous window, keeps the caller's list by reference and opens a new one; CreateGUI then
 * builds a ListView over that same list, so RemoveItem also shrinks the caller's list. Each row
 * asks its ErrorItem to build the row content, passing the window and row index. The window's size
 * is pinned to its content, capped by a 320 maximum height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controls;
using Localization;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge;
using PropertyDrawers;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace LogicToolkit.Editors
{
    class ErrorWindow : DropDownNonAuxWindow
    {
        /// <summary>
        /// The currently open window; Show closes and replaces it.
        /// </summary>
        static ErrorWindow instance;

        List<ErrorItem> errors;

        VisualElement rootContainer;

        ListView listView;

        public ListView ErrorList => listView;

        internal static void Show(Rect rect, List<ErrorItem> errors)
        {
            if (instance != null)
            {
                instance.Close();
                instance = null;
            }
            instance = CreateInstance<ErrorWindow>();
            instance.errors = errors;

            instance.ShowDropDown(rect, new Vector2(300, 0), null);
        }

        public void CreateGUI()
        {
            StyleSheetLoader.ApplyStyleSheets(rootVisualElement);
            
            rootVisualElement.RegisterCallback<KeyDownEvent>(RootVisualElementOnKeyDown);

            rootContainer = new VisualElement
            {
                style = { flexShrink = 0, maxHeight = 320, },
            };
            rootContainer.AddToClassList(StringTable.GetString629());
            rootContainer.RegisterCallback<GeometryChangedEvent>(ErrorWindowOnGeometryChanged);
            rootVisualElement.Add(rootContainer);
            
            // Dynamic-height virtualization lets each row take the height of the view its
            // ErrorItem builds.
            listView = new ListView(errors, -1, MakeItem, BindItem)
            {
                style = { flexGrow = 1 },
                selectionType = SelectionType.None,
                virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight,
            };

            rootContainer.Add(listView);
        }

        /// <summary>
        /// Removes the given item from the error list
        /// </summary>
        public void RemoveItem(ErrorItem viewItem)
        {
            // Closes the window once the last item is gone; otherwise rebinds the remaining rows
            // so the indices handed to item views stay current.
            errors.Remove(viewItem);
            if (errors.Count == 0)
                Close();
            else
                listView.RefreshItems();
        }

        VisualElement MakeItem()
        {
            return new ErrorItemElement(this);
        }

        void BindItem(VisualElement element, int i)
        {
            var item = (ErrorItemElement)element;
            var errorItem = errors[i];
            item.Bind(errorItem, i);
        }

        void RootVisualElementOnKeyDown(KeyDownEvent evt)
        {
            // Escape closes the window and stops the key event from reaching other handlers.
            if (evt.keyCode == KeyCode.Escape)
            {
                Close();
                evt.StopPropagation();
            }
        }

        void ErrorWindowOnGeometryChanged(GeometryChangedEvent evt)
        {
            var size = evt.newRect.size;
            // Equal minimum and maximum sizes make the window follow its content exactly; the
            // container's maxHeight limits this to 320.
            minSize = size;
            maxSize = size;
        }

        /// <summary>
        /// Row element whose contentContainer points at an inner box with 5-unit margins, so
        /// children added through Add or removed through Clear land inside that box.
        /// </summary>
        class ErrorItemElement : VisualElement
        {
            public readonly ErrorWindow owner;

            public ErrorItem item;
            
            VisualElement contentContainerInner;

            public override VisualElement contentContainer => contentContainerInner;

            public ErrorItemElement(ErrorWindow owner)
            {
                this.owner = owner;
                contentContainerInner = new VisualElement()
                {
                    style =
                    {
                        marginBottom = 5,
                        marginLeft = 5,
                        marginRight = 5,
                        marginTop = 5,
                    },
                };
                contentContainerInner.AddToClassList(StringTable.GetString629());
                hierarchy.Add(contentContainerInner);
            }

            public void Bind(ErrorItem item, int index)
            {
                // The ListView recycles rows, so the previous item's view is cleared before the
                // new one is built.
                contentContainerInner.Clear();
                this.item = item;
                var itemView = item.CreateItemView(owner, index);
                contentContainerInner.Add(itemView);
            }
        }
    }
}
