/*
 * Lets a UI element accept dropped function graphs. These are either entries dragged inside the
 * graph editor that owns the element, or function graph assets dragged from the project. Attaching
 * caches the enclosing graph editor. Drag enter resolves the dragged reference and its graph type
 * and stores them. Drag updated and drag perform check that type against AllowedTypes, then either
 * mark the drop as allowed or pass it to the callback. The stored reference gates every later
 * handler, so drag enter must run before any of them does anything.
 */
namespace Metadata
{
	using System;
	using System.Collections.Generic;
	using LogicToolkit;
	using LogicToolkit.Editors;
	using UnityEditor;
	using UnityEngine.UIElements;

	/// <summary>
	/// Callback handler for drag-and-drop in the editors.
	/// </summary>
	internal class DropTargetManipulator : Manipulator
	{
		/// <summary>
		/// Raised when drag enter recognizes a droppable payload; Left and Exited fire only while
		/// such a payload is stored.
		/// </summary>
		public event Action Entered;
		public event Action Left;
		public event Action Exited;
		/// <summary>
		/// Null means the current drag carries nothing this manipulator can drop; it is reset and
		/// set again on every drag enter.
		/// </summary>
		private Internal.FunctionGraphReference? _objectsBeingDragged;
		private Type _graphType;
		private readonly Action<DragPerformEvent, Internal.FunctionGraphReference, Type> _onPerformed;

		/// <summary>
		/// Null or empty accepts any graph type; otherwise the dragged graph type must be
		/// assignable to at least one entry.
		/// </summary>
		public List<Type> AllowedTypes;

		public DropTargetManipulator(Action<DragPerformEvent, Internal.FunctionGraphReference, Type> a, params Type[] allowTypes)
		{
			_objectsBeingDragged = null;
			_graphType = null;
			_onPerformed = a;
			AllowedTypes = new List<Type>(allowTypes);
		}

		protected override void RegisterCallbacksOnTarget()
		{
			target.RegisterCallback<AttachToPanelEvent>(OnEvent);
			target.RegisterCallback<DragEnterEvent>(OnEvent);
			target.RegisterCallback<DragUpdatedEvent>(OnEvent);
			target.RegisterCallback<DragPerformEvent>(OnEvent);
			target.RegisterCallback<DragLeaveEvent>(OnEvent);
			target.RegisterCallback<DragExitedEvent>(OnEvent);
		}

		protected override void UnregisterCallbacksFromTarget()
		{
			target.UnregisterCallback<AttachToPanelEvent>(OnEvent);
			target.UnregisterCallback<DragEnterEvent>(OnEvent);
			target.UnregisterCallback<DragUpdatedEvent>(OnEvent);
			target.UnregisterCallback<DragPerformEvent>(OnEvent);
			target.UnregisterCallback<DragLeaveEvent>(OnEvent);
			target.UnregisterCallback<DragExitedEvent>(OnEvent);
		}

		private GraphEditor _graphEditor;

		/// <summary>
		/// Caching at attach time lets drag enter compare a dragged entry with the editor that owns
		/// this element; with no ancestor GraphView it stays null and in-editor drags are ignored.
		/// </summary>
		private void OnEvent(AttachToPanelEvent a)
		{
			//The dragged object must be in the current focused editor.
			var graphView = target.GetFirstOfType<GraphView>(); //Find parent graph view.
			_graphEditor = graphView?.GetGraphEditor();
		}

		private void OnEvent(DragEnterEvent a)
		{
			_objectsBeingDragged = null;
			_graphType = null;
			// In-editor drags carry a pooled entry key; when none is present, the drag is checked
			// for project assets instead.
			var entryKey = DragDataHelper<PooledEntryKey>.GetDragData();
			var source = entryKey?.Entry();
			if (source != null)
			{
				if (source.GetGraphObject() == null)
					return;
				var sourceObject = source.GetGraphObject().Property.serializedObject.targetObject;
				//The dragged object must be in the current target editor.
				var editorObject = _graphEditor?.GetGraphProperty().serializedObject.targetObject;
				// An entry from another serialized object leaves the state cleared, so later drag
				// events on this target do nothing.
				if (sourceObject == null || sourceObject != editorObject)
					return;
				_objectsBeingDragged = new Internal.FunctionGraphReference(source.GetGraphObject().Id);
				_graphType = source.GetGraphObject().ReferenceType;
				Entered?.Invoke();
			}
			else if (DragAndDrop.objectReferences.Length > 0)
			{
				// Only the first dragged object is considered; any other object type leaves the
				// state cleared.
				var functionGraph = DragAndDrop.objectReferences[0] as FunctionGraphAssetBase;
				if (functionGraph != null)
				{
					_objectsBeingDragged = new Internal.FunctionGraphReference(functionGraph);
					_graphType = functionGraph.GetGraph().GetManagedReference()?.GetType();
					Entered?.Invoke();
				}
			}
		}

		/// <summary>
		/// Handles both drag updated and drag perform, since both register against this overload.
		/// </summary>
		private void OnEvent(IDragAndDropEvent a)
		{
			if (_objectsBeingDragged == null)
				return;
			var eventBase = a as EventBase;
			// Events aimed at child elements are skipped, so only drags directly over the target
			// are handled.
			if (eventBase.target != target)
				return;
			//Check if dragging compatible functions or graphs, reject if not
			if (AllowedTypes != null && AllowedTypes.Count > 0)
			{
				bool contains = false;
				// Example: with AllowedTypes holding a base graph class, a derived graph type
				// passes; a null graph type never passes, so it is rejected whenever the list is
				// non-empty.
				foreach (var t in AllowedTypes)
				{
					if (t.IsAssignableFrom(_graphType))
					{
						contains = true;
						break;
					}
				}
				if (!contains)
					return;
			}

			// On perform the callback runs before the drop is accepted; on update only the drag
			// cursor is set to show the drop is allowed.
			if (a is DragPerformEvent e)
			{
				_onPerformed?.Invoke(e, _objectsBeingDragged.Value, _graphType);
				DragAndDrop.AcceptDrag();
			}
			else
			{
				DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
			}

			// Stopping propagation keeps ancestors from also handling a drag this target accepted.
			eventBase.StopPropagation();
		}

		private void OnEvent(DragLeaveEvent a)
		{
			if (_objectsBeingDragged == null)
				return;
			Left?.Invoke();
		}

		private void OnEvent(DragExitedEvent a)
		{
			if (_objectsBeingDragged == null)
				return;
			Exited?.Invoke();
		}
	}
}
