/*
 * Shows one row of the variable override list: a type icon, the name of the blackboard variable,
 * and an inspector for the override value. Bind resolves the row's stored id against the
 * blackboard of the asset being edited, and then compares the stored value container with the
 * container type that the variable's value type requires. If the container is missing or has a
 * different type, an error box with a button appears, and the button writes a fresh container,
 * applies it and rebinds the row. The ListView recycles rows, so each Bind first resets the error
 * box, and Unbind clears it before the bindings are removed.
 */
using System;
using App.Blackboard.Data;
using Controls;
using Localization;
using LogicToolkit;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{
    internal partial class VariableOverrideList
    {
        private class VariableOverrideItem : BindableElement
        {
            private const string kVariableItemUSSClassName = "variable-override-numeric-value";
            
            /// <summary>
            /// Owning list; supplies the serialized asset whose blackboard resolves ids.
            /// </summary>
            private VariableOverrideList parent;

            private Image image;

            private Label itemLabel;

            private VisualElement inspectorContainer;
            /// <summary>
            /// Bound through a relative binding path, so it only shows data after BindProperty is
            /// called on this row at the end of Bind.
            /// </summary>
            private PropertyField inspector;

            /// <summary>
            /// Hidden unless the override value is missing or has the wrong type; it holds the
            /// message and the repair button.
            /// </summary>
            private HelpBoxElement addOrResetButton;

            public VariableOverrideItem(VariableOverrideList parent)
            {
                this.parent = parent;

                // Uses the standard field classes so the row lines up with other aligned inspector
                // fields.
                AddToClassList(BaseField<int>.ussClassName);
                AddToClassList(BaseField<int>.alignedFieldUssClassName);
                style.flexDirection = FlexDirection.Row;
                style.flexGrow = 1;
                

                image = new Image()
                {
                    scaleMode = ScaleMode.ScaleToFit
                };
                image.AddToClassList(VariableRowElement.IconClass);
                Add(image);

                itemLabel = new Label()
                {
                    focusable = true,
                    tabIndex = -1,
                };
                itemLabel.AddToClassList(BaseField<int>.labelUssClassName);
                Add(itemLabel);

                inspectorContainer = new VisualElement()
                {
                    style = { flexGrow = 1}
                };
                inspectorContainer.AddToClassList(StringTable.GetString546());
                inspectorContainer.AddToClassList(InspectorElement.ussClassName);
                inspectorContainer.AddToClassList(StringTable.GetString58());
                Add(inspectorContainer);

                inspector = new PropertyField(null, StringTable.GetString0())
                {
                    bindingPath = StringTable.GetString607()
                };
                inspectorContainer.Add(inspector);

                addOrResetButton = new HelpBoxElement()
                {
                    style =
                    {
                        display = DisplayStyle.None
                    }
                };
                inspectorContainer.Add(addOrResetButton);
            }

            public void Bind(SerializedProperty serializedProperty)
            {
                Internal.BlackboardEntry variableData = null;

                var asset = parent.SerializedTarget?.targetObject as LogicAsset;

                if (asset != null && asset != null)
                {
                    // Lookup
                    var blackboard = asset.LogicController.Blackboard;
                    var linkIdProperty = serializedProperty.FindPropertyRelative(StringTable.GetString247());
                    long id = linkIdProperty.longValue;

                    // A failed lookup leaves variableData null, which drives the missing-variable
                    // branch below.
                    blackboard.TryGetEntry(id, out variableData);
                }

                // Rows are reused for different indices, so the previous error state is removed
                // before being rebuilt.
                addOrResetButton.style.display = DisplayStyle.None;
                addOrResetButton.Clear();

                if (variableData != null)
                {
                    itemLabel.text = variableData.GetName();

                    var variable = variableData.GetManagedReference();
                    
                    if (variable != null)
                    {
                        var valueType = variable.GetValueType();
                        var containerType = Internal.VariableOverrideEntry.GetContainerType(valueType);

                        image.image = MemberIcons.IconForType(valueType);
                        image.tintColor = TypeDisplayUtility.GetTypeColor(valueType);
                        image.tooltip = TypeDisplayUtility.GetTypeName(valueType, false);

                        var valueProperty = serializedProperty.FindPropertyRelative(StringTable.GetString608());

                        // Captures this row's property, so the repair targets the element bound
                        // when the button was created; the rebind redraws the row from the new
                        // data.
                        void OnButtonClick()
                        {
                            valueProperty.managedReferenceValue = Activator.CreateInstance(containerType);

                            valueProperty.serializedObject.ApplyModifiedProperties();

                            Unbind();

                            Bind(serializedProperty);
                        }

                        var innerValueProperty = valueProperty.FindPropertyRelative(StringTable.GetString59());
                        if (innerValueProperty != null)
                        {
                            // Numeric values get a label and a toggled class, and all other types
                            // get the other label with the class removed.
                            if (innerValueProperty.propertyType == SerializedPropertyType.Integer || innerValueProperty.propertyType == SerializedPropertyType.Float)
                            {
                                inspector.label = StringTable.GetString3();
                                inspector.EnableInClassList(StringTable.GetString609(), true);
                            }
                            else
                            {
                                inspector.EnableInClassList(StringTable.GetString609(), false);
                                inspector.label = StringTable.GetString0();
                            }
                        }

                        // Handle inspector override or error message
                        var variableOverrideAssetValue = (valueProperty.managedReferenceValue as IValueContainer);

                        // The match is exact: a container whose runtime type derives from
                        // containerType still counts as wrong.
                        var found = variableOverrideAssetValue != null && containerType == variableOverrideAssetValue.GetType();

                        if (found == false)
                        {
                            addOrResetButton.SetMessageType(HelpBoxMessageType.Error);
                           
                            // A null container shows one message, and a container of another type
                            // shows a second one; both offer the same reset button.
                            if (variableOverrideAssetValue == null)
                            {
                                addOrResetButton.SetText(L10n.Tr(StringTable.GetString610()));
                            }
                            else
                            {
                                addOrResetButton.SetText(L10n.Tr(StringTable.GetString611()));
                            }
                            
                            addOrResetButton.style.display = DisplayStyle.Flex;
                            Button newButton = new Button(OnButtonClick)
                            {
                                text = L10n.Tr(StringTable.GetString127())
                            };

                            addOrResetButton.Add(newButton);
                        }
                    }
                    else
                    {
                        image.image = MemberIcons.PropertyIcon;
                        image.tintColor = Color.white;
                        image.tooltip = L10n.Tr(StringTable.GetString612());
                    }
                }
                else
                {
                    itemLabel.text = L10n.Tr(StringTable.GetString253());
                    
                    image.image = MemberIcons.PropertyIcon;
                    image.tintColor = Color.white;
                    image.tooltip = L10n.Tr(StringTable.GetString613());
                }

                // Runs in every branch, so even a row for a missing variable keeps its inspector
                // bound to the element.
                this.BindProperty(serializedProperty);
            }

            public void Unbind()
            {
                // Removes the repair button so a recycled row does not keep a closure over an
                // earlier property.
                addOrResetButton.Clear();

                BindingExtensions.Unbind(this);
            }



        }
    }

}
