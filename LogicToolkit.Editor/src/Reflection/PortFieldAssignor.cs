/*
 * Two menu contexts whose OnCreated runs after a menu item has placed a new component into a
 * managed-reference property. VariableCreationMenuContext finds the serialized blackboard of its
 * scope, appends a new entry with a unique name, and binds the component to it.
 * AssignorMenuContext binds the component to an existing variable with a prebuilt
 * VariableReferenceAssignor. Both read the component's concrete type from managedReferenceValue,
 * so the property must already hold the new object.
 */
using System;
using UnityEditor;
using Object = UnityEngine.Object;
using UnityEngine;
using LogicToolkit;
using LogicToolkit.Editors;
using App.Blackboard.Data;
using Metadata;
using ComponentTypes;

namespace Reflection
{
    internal class VariableCreationMenuContext : ITypeMenuContext
    {
        public GraphEditor graphEditor;
        public string variableName;
        public BlackboardSource blackboardSource;
        /// <summary>
        /// Left empty except for data-link scopes, where it selects which linked asset receives the
        /// variable.
        /// </summary>
        public UniqueId uniqueId = UniqueId.Empty;
        public System.Type variableType;

        public void OnCreated(SerializedProperty property)
        {
            System.Type type = property.managedReferenceValue.GetType();
            SerializedObjectScope scope = null;
            SerializedProperty blackboardProperty = null;
            SerializedObject serializedObject = property.serializedObject;
            Object targetObject = serializedObject.targetObject;

            // For a controller host, the scope decides where the blackboard lives. Other sources,
            // such as External, leave blackboardProperty null, so no variable is created and
            // nothing is bound. Any other target uses the graph's own blackboard whatever the
            // scope.
            if (targetObject is Core.IControllerHost)
            {
                switch (blackboardSource)
                {
                    case BlackboardSource.Root:
                        SerializedProperty controllerProperty = LogicEditorWindow.FindTargetFieldProperty(serializedObject);
                        if (controllerProperty != null)
                        {
                            blackboardProperty = controllerProperty.FindPropertyRelative(LogicController.GetBlackboardPropertyName());
                        }
                        break;
                    case BlackboardSource.Private:
                        SerializedProperty blueprintControllerProperty = LogicEditorWindow.FindTargetFieldProperty(serializedObject);
                        if (blueprintControllerProperty != null)
                        {
                            // The private scope is stored under the controller's backup blackboard
                            // property.
                            blackboardProperty = blueprintControllerProperty.FindPropertyRelative(LogicController.BackupBlackboardPropertyName());
                        }
                        break;
                    case BlackboardSource.Local:
                        blackboardProperty = graphEditor.GetBlackboard().SourceProperty;
                        break;
                    case BlackboardSource.DataLink:
                        SerializedProperty referenceControllerProperty = LogicEditorWindow.FindTargetFieldProperty(serializedObject);
                        if (referenceControllerProperty != null)
                        {
                            SerializedProperty dataLinkProperty = referenceControllerProperty.FindPropertyRelative(LogicController.DataLinkPropertyName());
                            SerializedProperty referencesProperty = dataLinkProperty.FindPropertyRelative(BlackboardDataLink.ReferencesPropertyName());
                            SerializedProperty itemsProperty = referencesProperty.FindPropertyRelative(Internal.IdentifiedList<UniqueId, BlackboardDataLinkReference>.Label());

                            // Looks for the link whose LinkId equals uniqueId. The linked asset is
                            // a separate object, so its SerializedObject is acquired into scope
                            // and must be updated before editing and applied after.
                            for (int index = 0; index < itemsProperty.arraySize; index++)
                            {
                                using (PooledPropertyEditor<DataLinkDrawer>.Get(itemsProperty.GetArrayElementAtIndex(index), out DataLinkDrawer linkDrawer))
                                {
                                    if (linkDrawer.LinkId == uniqueId)
                                    {
                                        BlackboardDataLinkReference reference = linkDrawer.Property.boxedValue as BlackboardDataLinkReference;
                                        BlackboardAsset blackboardAsset = reference.BlackboardAsset;
                                        if (blackboardAsset != null)
                                        {
                                            scope = SerializedObjectCache.Acquire(blackboardAsset);
                                            blackboardProperty = scope.SerializedObject.FindProperty(BlackboardAsset.BlackboardPropertyName());
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            else
            {
                SerializedProperty inputsProperty = LogicEditorWindow.FindTargetAltProperty(serializedObject);
                SerializedProperty graphProperty = ManagedReferenceEditor<NameEditor>.FindReferenceProperty(inputsProperty);
                blackboardProperty = graphProperty.FindPropertyRelative(NodeGraph.BlackboardPropertyName());
            }

            if (blackboardProperty != null)
            {
                if (scope != null)
                {
                    // Refreshes the cached object so that the array size and names reflect the
                    // asset's current state.
                    scope.SerializedObject.Update();
                }

                SerializedProperty variablesProperty = blackboardProperty.FindPropertyRelative(Blackboard.GetVariablesPropertyName());
                SerializedProperty entriesProperty = variablesProperty.FindPropertyRelative(Internal.IdentifiedList<long, Internal.BlackboardEntry>.Label());
                string[] variableNames = BlackboardVariableListView.GetVariableNames(entriesProperty, -1);
                // Avoids duplicate names. For example, if a variable with the suggested name
                // already exists, GetUniqueName returns a numbered variant of it.
                string uniqueName = ObjectNames.GetUniqueName(variableNames, variableName);
                // Post-increment: newIndex is the old size, so it is the index of the appended
                // slot. Example: size 3 gives newIndex 3 and a new size of 4.
                int newIndex = entriesProperty.arraySize++;
                // variableType must derive from Variable and have a parameterless constructor. The
                // menu passes constructed Variable<T> or VariableList<T> types.
                Variable variable = Activator.CreateInstance(variableType) as Variable;
                long variableId;

                using (PooledPropertyEditor<VariableDrawer>.Get(entriesProperty.GetArrayElementAtIndex(newIndex), out VariableDrawer variableDrawer))
                {
                    variableDrawer.Variable = variable;
                    variableDrawer.Name = uniqueName;
                    // The entry's key is read back from the drawer after the variable is set, and
                    // the new assignor then uses it.
                    variableId = variableDrawer.Id;
                }

                // Only the separate asset is applied here. Edits made through property's own
                // serialized object are not applied in this method.
                if (scope != null)
                {
                    scope.SerializedObject.ApplyModifiedProperties();
                }

                VariableReferenceAssignor assignor = new VariableReferenceAssignor()
                {
                    SourceKind = VariableSource.Blackboard,
                    BlackboardKind = blackboardSource,
                    VariableUid = uniqueId,
                    VariableKey = variableId,
                    TargetType = variable.GetValueType()
                };
                // Binds the new component in property to the freshly created entry through its
                // scope, link id and key.
                assignor.Assign(type, property, false, null);
            }

            // Runs only when a linked asset was acquired. blackboardProperty belongs to that
            // scope's object, so it is disposed before the scope.
            if (scope != null)
            {
                blackboardProperty.Dispose();
                blackboardProperty = null;
                scope.Dispose();
            }
        }
    }

    internal class AssignorMenuContext : ITypeMenuContext
    {
        public VariableReferenceAssignor variableAssignor;
        public FieldAssignor fieldAssignor;

        /// <summary>
        /// Binds the new component to the variable chosen in the menu.
        /// </summary>
        public void OnCreated(SerializedProperty property)
        {
            System.Type type = property.managedReferenceValue.GetType();
            variableAssignor.Assign(type, property, false, null);

            // Only external picks made through an object field mark that field as assigned.
            if (variableAssignor.BlackboardKind == BlackboardSource.External && fieldAssignor is ObjectFieldAssignor objectFieldAssignor)
            {
                objectFieldAssignor.MarkAssigned();
            }
        }
    }
}
