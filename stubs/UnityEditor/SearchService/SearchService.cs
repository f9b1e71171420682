// Stand-in for Unity's UnityEditor.SearchService: the interfaces a search engine (here an object
// selector engine) implements, and the context an object selector search is made in.
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace UnityEditor.SearchService
{
    public interface ISearchContext
    {
        Guid guid { get; }
        SearchEngineScope engineScope { get; }
        IEnumerable<Type> requiredTypes { get; }
        IEnumerable<string> requiredTypeNames { get; }
    }

    public enum SearchEngineScope
    {
        Scene,
        Project,
        ObjectSelector,
    }

    public interface ISearchEngineBase
    {
        string name { get; }

        void BeginSession(ISearchContext context);

        void EndSession(ISearchContext context);

        void BeginSearch(ISearchContext context, string query);

        void EndSearch(ISearchContext context);
    }

    public interface ISelectorEngine : ISearchEngineBase
    {
        bool SelectObject(ISearchContext context, Action<Object, bool> onObjectSelectorClosed, Action<Object> onObjectSelectedUpdated);

        void SetSearchFilter(ISearchContext context, string searchFilter);
    }

    public interface IObjectSelectorEngine : ISelectorEngine
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ObjectSelectorEngineAttribute : Attribute
    {
    }

    [Flags]
    public enum VisibleObjects
    {
        None = 0,
        Assets = 1,
        Scene = 2,
        All = Assets | Scene,
    }

    public class ObjectSelectorSearchContext : ISearchContext
    {
        public Guid guid { get; } = Guid.NewGuid();
        public SearchEngineScope engineScope { get; protected set; } = SearchEngineScope.ObjectSelector;
        public Object currentObject { get; set; }
        public Object[] editedObjects { get; set; }
        public IEnumerable<Type> requiredTypes { get; set; }
        public IEnumerable<string> requiredTypeNames { get; set; }
        public VisibleObjects visibleObjects { get; set; }
        public IEnumerable<int> allowedInstanceIds { get; set; }
    }
}
