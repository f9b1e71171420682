/*
 * A plain container with a label that borrows BaseField USS classes, so a row that is not a field
 * lines up with field labels.
 */
using UnityEngine.UIElements;

namespace Controls
{
    internal class LabelContainer : VisualElement
    {
        private readonly Label m_Label;
        public Label TitleLabel() => this.m_Label;
        public string LabelText() => this.m_Label.text;
        public void SetLabelText(string value) => this.m_Label.text = value;

        public LabelContainer()
        : this(null)
        {
        }

        public LabelContainer(string label)
        {
            // BaseField<int> is used only for its class names, which do not depend on the type
            // argument.
            this.AddToClassList(BaseField<int>.ussClassName);
            this.m_Label = new Label { text = label };
            this.m_Label.AddToClassList(BaseField<int>.labelUssClassName);
            this.Add(this.m_Label);
        }
    }
}
