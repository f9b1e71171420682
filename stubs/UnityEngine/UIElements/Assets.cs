// Stand-in for Unity's UIElements assets (StyleSheet, ThemeStyleSheet, VisualTreeAsset, TemplateContainer, VectorImage): plain holders;
// style sheets are not parsed and a VisualTreeAsset clones to an empty element.
using System;

namespace UnityEngine.UIElements
{
    [Serializable]
    public class StyleSheet : ScriptableObject
    {
        /// <summary>The sheet's source text, when a host loads one (kept, not parsed).</summary>
        public string text { get; set; }
        public int contentHash { get; set; }
    }

    [Serializable]
    public class ThemeStyleSheet : StyleSheet { }

    [Serializable]
    public class VectorImage : ScriptableObject
    {
        public float width { get; set; }
        public float height { get; set; }
    }

    public class TemplateContainer : BindableElement
    {
        public TemplateContainer() : this(null) { }

        public TemplateContainer(string templateId)
        {
            this.templateId = templateId;
        }

        public string templateId { get; }

        public VisualTreeAsset templateSource { get; internal set; }
    }

    [Serializable]
    public class VisualTreeAsset : ScriptableObject
    {
        public TemplateContainer Instantiate() => CloneTree();

        public TemplateContainer Instantiate(string bindingPath)
        {
            var tc = CloneTree();
            tc.bindingPath = bindingPath;
            return tc;
        }

        /// <summary>Returns an empty container (the stand-in has no UXML).</summary>
        public TemplateContainer CloneTree() => new TemplateContainer(name) { templateSource = this };

        public void CloneTree(VisualElement target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
        }

        public void CloneTree(VisualElement target, out int firstElementIndex, out int elementAddedCount)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            firstElementIndex = target.childCount;
            elementAddedCount = 0;
        }
    }
}
