/*
 * Swaps Unity's active object selector engine to this one on demand and restores the engine it
 * displaced once a selector session ends, or when asked while no session is open. ActivateEngine
 * records the displaced engine and sets a flag, and the revert only acts while that flag is set,
 * so reverting without a prior swap does nothing. The session and swap state is static, so every
 * instance shares it. Selection opens the shared AdvancedObjectSelectorWindow, and filter changes
 * are passed on to that same window.
 */
using Localization;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge.SearchService;
using System;
using UnityEditor.SearchService;
using UnityEngine;

namespace App.Blackboard.Data
{
    [ObjectSelectorEngine]
    internal class ObjectSelectorSearchEngine : IObjectSelectorEngine
    {
        public static readonly string EngineName = StringTable.GetString9();

        private static bool s_ToggledOff = false;
        private static bool s_CurrentlyActive = false;

        private static IObjectSelectorEngine s_PreviousActiveSearchEngine = null;

        public string name
        {
            get
            {
                return EngineName;
            }
        }

        public static void ActivateEngine()
        {
            IObjectSelectorEngine previousControlSearchEngine = ObjectSelectorSearchBridge.GetActiveSearchEngine();
            // Comparing by name makes a second ActivateEngine call record nothing, so the engine
            // active before the first call is still the one restored.
            bool engineChanged = EngineName != previousControlSearchEngine.name;
            if (engineChanged)
            {
                s_ToggledOff = true;
                s_PreviousActiveSearchEngine = previousControlSearchEngine;

                ObjectSelectorSearchBridge.SetActiveSearchEngine(EngineName);
            }
        }

        public static void RestoreEngineIfIdle()
        {
            // While a session is open the revert is left to EndSession, so the selector is not
            // switched away mid-use.
            if (!s_CurrentlyActive)
            {
                RevertToPreviousActiveSearchEngine();
            }
        }

        private static void RevertToPreviousActiveSearchEngine()
        {
            if (s_ToggledOff == true)
            {
                ObjectSelectorSearchBridge.SetActiveSearchEngine(s_PreviousActiveSearchEngine.name);
                s_PreviousActiveSearchEngine = null;
                s_ToggledOff = false;
            }
        }

        public virtual void BeginSession(ISearchContext context)
        {
            s_CurrentlyActive = true;
        }

        public virtual void EndSession(ISearchContext context)
        {
            s_CurrentlyActive = false;
            // Ending the session undoes the swap, so one ActivateEngine call covers a single
            // selector session.
            RevertToPreviousActiveSearchEngine();
        }

        public virtual void BeginSearch(ISearchContext context, string query) { }

        public virtual void EndSearch(ISearchContext context) { }

        public virtual bool SelectObject(ISearchContext context, Action<UnityEngine.Object, bool> onObjectSelectorClosed, Action<UnityEngine.Object> onObjectSelectedUpdated)
        {
            AdvancedObjectSelectorWindow window = AdvancedObjectSelectorWindow.GetInstance();
            // The context must be an ObjectSelectorSearchContext; any other context type makes
            // this cast throw.
            window.OpenWith((ObjectSelectorSearchContext)context, onObjectSelectedUpdated, onObjectSelectorClosed);
            return true;
        }

        public virtual void SetSearchFilter(ISearchContext context, string searchFilter)
        {
            AdvancedObjectSelectorWindow window = AdvancedObjectSelectorWindow.GetInstance();
            window.SetSearchText(searchFilter);
        }
    }
}
