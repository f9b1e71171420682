/*
 * Lays out a pane with a header label and a content area, each styled with StringTable class
 * names. Text reads and writes the header label.
 */
using Localization;
using UnityEngine.UIElements;

namespace Metadata
{
  internal class TitledPane : VisualElement
  {
    public const string PaneClass = "pane";
    public const string PaneHeaderClass = "pane__header";
    public const string PaneHeaderLabelClass = "pane__header-label";
    public const string PaneContentClass = "pane__content-container";
    private readonly Label _nodeTitle;
    private readonly VisualElement _nodeInspector;

    public string Text
    {
      get => _nodeTitle.text;
      set => _nodeTitle.text = value;
    }

    /// <summary>
    /// Children added through Add go into the content area, so the constructor uses hierarchy.Add
    /// to place the header and the content element themselves.
    /// </summary>
    public override VisualElement contentContainer => _nodeInspector;

    public TitledPane()
      : this(null)
    {
    }

    public TitledPane(string inspectorElementTitle)
    {
      AddToClassList(StringTable.GetString238());

      VisualElement title = new VisualElement();
      title.AddToClassList(StringTable.GetString239());
      hierarchy.Add(title);

      _nodeTitle = new Label(inspectorElementTitle);
      _nodeTitle.AddToClassList(StringTable.GetString240());
      title.Add(_nodeTitle);

      _nodeInspector = new VisualElement();
      _nodeInspector.AddToClassList(StringTable.GetString241());
      hierarchy.Add(_nodeInspector);
    }
  }
}
