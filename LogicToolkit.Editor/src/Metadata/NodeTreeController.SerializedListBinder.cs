/*
 * One NodeBinder is kept for each element of the node list in the graph's serialized data, and the
 * binders are rebuilt when a watched child of that list changes. The constructor finds the list,
 * adds a watching manipulator to the owner's root element, and builds once right away. Each
 * rebuild sets the owner's building flag, syncs the binders, restores the flag and notifies the
 * owner. Release undoes the watch and unbinds every binder.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using LogicToolkit;
using Localization;
using Controls;
using PropertyDrawers;
using Reflection;
namespace Metadata
{
	internal partial class NodeTreeController
	{
		public partial class SerializedListBinder : NodeTreeItem
		{
			private readonly NameEditor nameEditor;
			private readonly SerializedProperty listProperty;
			private readonly List<NodeBinder> binders = new List<NodeBinder>();
			/// <summary>
			/// This field is not readonly so that OnRelease can set it to null. A null value means
			/// the watch has already been removed.
			/// </summary>
			private PanelAttachManipulator subscription;

			/// <summary>
			/// Binds the node list of the graph that nameEditor holds and watches its size, so the
			/// node binders follow every insert and delete.
			/// </summary>
			public SerializedListBinder(NodeTreeController owner, NameEditor nameEditor, NodeTreeItem parent) : base(nameEditor.Target, owner, parent)
			{
				this.nameEditor = nameEditor;
				listProperty = nameEditor.ReferenceProperty.FindPropertyRelative(NodeGraph.DefaultNodesName).FindPropertyRelative(Internal.IdentifiedList<long, Internal.NodeRecord>.Label());
				// The watched property is a child of the list that is found by a string table key.
				// Its changes call RebuildFromProperty.
				subscription = new PanelAttachManipulator(listProperty.FindPropertyRelative(StringTable.GetString131()), RebuildFromProperty);
				owner.rootElement.AddManipulator(subscription);
				// This first build creates the binders before any change is reported.
				RebuildFromProperty(listProperty);
			}

			public override NameEditor GetGraphObject() => nameEditor;

			public override NameEditor GetActiveGraphObject() => nameEditor;

	        private void RebuildFromProperty(SerializedProperty property)
	        {
	            // Saving the earlier flag and restoring it in finally means a nested rebuild does
	            // not clear an outer building state, even when binding throws.
	            var wasBuilding = owner.isBuilding;
	            try
	            {
	                owner.isBuilding = true;
	                SyncElements();
	            }
	            finally
	            {
	                owner.isBuilding = wasBuilding;
	            }
	            // NotifyChanged runs only after the flag is restored. If SyncElements throws, the
	            // exception skips this call.
	            owner.NotifyChanged();
	        }

	        private void SyncElements()
	        {
	            // The sync has three passes: unbind the surplus binders from the end, rebind the
	            // kept ones, and append binders for new elements. Example: with 5 binders and a
	            // size of 3, binders 4 and 3 are removed and 0 to 2 are rebound. With a size of 7,
	            // binders 0 to 4 are rebound and 5 and 6 are created.
	            var size = listProperty.arraySize;

	            // Counting down means RemoveAt never shifts a binder that has not been visited
	            // yet.
	            for (var index = binders.Count - 1; index >= size; index--)
	            {
	                binders[index].Unbind();
	                binders.RemoveAt(index);
	            }

	            var boundCount = binders.Count;
	            for (var index = 0; index < boundCount; index++)
	            {
	                var element = listProperty.GetArrayElementAtIndex(index);
	                var reference = ManagedReferenceEditor<NodeItem>.FindReferenceProperty(element);
	                // Every kept binder is rebound to the element now at its index, because an
	                // insert or delete shifts the elements.
	                binders[index].Bind(reference);
	            }

	            for (var newIndex = boundCount; newIndex < size; newIndex++)
	            {
	                var newElement = listProperty.GetArrayElementAtIndex(newIndex);
	                var newReference = ManagedReferenceEditor<NodeItem>.FindReferenceProperty(newElement);
	                var binder = new NodeBinder(this);
	                binder.Bind(newReference);
	                binders.Add(binder);
	            }
	        }

	        private void ClearElements()
	        {
	            foreach (var binder in binders)
	            {
	                binder.Unbind();
	            }

	            binders.Clear();
	        }

			/// <summary>
			/// The name editor goes back to its pool, the subscription is cleared once and nulled
			/// so a second release skips it, and then every binder is unbound.
			/// </summary>
			protected override void OnRelease()
			{
				PooledPropertyEditor<NameEditor>.Release(nameEditor);
				if (subscription != null)
				{
					subscription.ClearTarget();
					subscription = null;
				}

				ClearElements();
			}
		}
	}
}
