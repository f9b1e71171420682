using System;
using System.Collections.Generic;
using LogicToolkit.UnityEditorBridge.SearchService;
using UnityEditor.SearchService;
using Object = UnityEngine.Object;

namespace LogicToolkit.UnityEditorBridge
{
    public static class ObjectSelectorBridge
    {
        /// <summary>
        /// Opens the object selector for requiredType on obj: the active search engine gets the
        /// request, and the default engine takes it when the active one does not. Each pick goes
        /// to onObjectSelectedUpdated, the final object to onObjectSelectorClosed, and the engine's
        /// session ends when the selector closes.
        /// </summary>
        public static void Show(Object obj, Type requiredType, Object objectBeingEdited, bool allowSceneObjects, List<int> allowedInstanceIDs = null, Action<Object> onObjectSelectorClosed = null, Action<Object> onObjectSelectedUpdated = null, bool showNoneItem = true)
        {
            var context = new ObjectSelectorSearchContext
            {
                currentObject = obj,
                requiredTypes = new[] { requiredType },
                requiredTypeNames = new[] { requiredType?.Name },
                visibleObjects = allowSceneObjects ? VisibleObjects.Assets | VisibleObjects.Scene : VisibleObjects.Assets,
            };

            var engine = ObjectSelectorSearchBridge.GetActiveSearchEngine();
            if (Select(engine, context, onObjectSelectorClosed, onObjectSelectedUpdated))
                return;
            Select(ObjectSelectorSearchBridge.DefaultEngine, context, onObjectSelectorClosed, onObjectSelectedUpdated);
        }

        static bool Select(IObjectSelectorEngine engine, ObjectSelectorSearchContext context, Action<Object> onObjectSelectorClosed, Action<Object> onObjectSelectedUpdated)
        {
            engine.BeginSession(context);
            var handled = engine.SelectObject(context, (selected, canceled) =>
            {
                engine.EndSession(context);
                onObjectSelectorClosed?.Invoke(selected);
            }, onObjectSelectedUpdated);
            if (!handled)
                engine.EndSession(context);
            return handled;
        }
    }
}
