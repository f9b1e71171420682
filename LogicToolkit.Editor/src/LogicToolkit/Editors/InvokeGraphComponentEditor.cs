/*
 * Draws a component that calls another graph. When DerivedTypeRegistry gives a config field for
 * the component's runtime type, the config's parameter list and result list are drawn. A graph
 * selector then goes in the header, and the remaining fields are drawn without the config;
 * otherwise the base field drawing runs. Choosing a graph refills both lists from that graph's
 * start and return nodes.
 */
using UnityEditor;
using UnityEngine.UIElements;
using Localization;
using PropertyDrawers;
using Reflection;

namespace LogicToolkit.Editors
{
    internal class InvokeGraphComponentEditor : NodeComponentEditor
    {
        protected override void SetupFields(SerializedProperty property, NodeContentContainer contentContainer)
        {
            bool isConfigType = DerivedTypeRegistry.TryGetTargetField(property.managedReferenceValue.GetType(), out string configPropertyName, out System.Type configType);
            if (!isConfigType)
            {
                base.SetupFields(property, contentContainer);
                return;
            }

            SerializedProperty functionConfigProperty = property.FindPropertyRelative(configPropertyName);

            SerializedProperty parametersProperty = functionConfigProperty.FindPropertyRelative(StringTable.GetString544());
            OutputFieldList inputTerminalCollection = new OutputFieldList(parametersProperty);
            contentContainer.AddField(parametersProperty, inputTerminalCollection);

            SerializedProperty resultsProperty = functionConfigProperty.FindPropertyRelative(StringTable.GetString545());
            InputPortList resultMap = new InputPortList(resultsProperty);
            contentContainer.AddField(resultsProperty, resultMap);

            SerializedProperty refProperty = functionConfigProperty.FindPropertyRelative(StringTable.GetString557());
            GraphAssetField functionGraphSelector = new GraphAssetField(StringTable.GetString0(), refProperty)
            {
                ManagedReferenceProperty = property
            };
            if (configType != null)
            {
                // With a null config type no droppable type is registered.
                functionGraphSelector.DroppableTypes.Add(configType);
            }

            functionGraphSelector.AddSelectionListener(OnValueChanged);

            GetContentView().HeaderElement.GetContentContainer().Add(functionGraphSelector);

            // Draw remaining type fields
            contentContainer.AddPropertyFields(property, false, functionConfigProperty.propertyPath);

            void OnValueChanged(FunctionGraphAssetBase asset, long instanceId, bool stackCallback)
            {
                NodeGraph nodeGraph = null;
                if (asset != null)
                {
                    // A chosen asset supplies its own graph. With no asset, the id is looked up
                    // among the function graphs of the controller host selected in the editor
                    // window.
                    nodeGraph = asset.GetGraph()?.GetManagedReference();
                }
                else
                {
                    Core.IControllerHost graphAsset = NodeEditor.GraphEditor.GetEditorWindow().GetSelectedTarget() as Core.IControllerHost;
                    graphAsset?.LogicController.TryGetFunctionGraph(instanceId, out nodeGraph);
                }

                // If no graph is found, or it is not a FunctionGraphBase, both nodes are null and
                // both lists receive null.
                FunctionGraphBase graph = nodeGraph as FunctionGraphBase;
                FunctionStartNode startNode = graph?.GetStartNode();
                FunctionReturnNode resultNode = graph?.GetReturnNode();

                inputTerminalCollection.SetItems(startNode?._Parameters, stackCallback);
                resultMap.SetItems(resultNode?._Parameters, stackCallback);
            }
        }
    }
}
