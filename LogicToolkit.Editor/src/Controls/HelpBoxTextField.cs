/*
 * A string field whose value is shown as the message of a help box inside its input area.
 */
using LogicToolkit.Editors;

using UnityEngine.UIElements;

namespace Controls
{
    internal class HelpBoxTextField : BaseFieldExt<string>
    {
        private HelpBox m_HelpBox;

        public HelpBoxMessageType MessageType() => this.m_HelpBox.messageType;

        public void SetMessageType(HelpBoxMessageType value) => this.m_HelpBox.messageType = value;

        public HelpBoxTextField()
        : this(null)
        {
        }

        public HelpBoxTextField(string liveTranslatedLabel)
        : base(liveTranslatedLabel)
        {
            this.m_HelpBox = new HelpBox();
            this.VisualInput.Add(this.m_HelpBox);
        }

        /// <summary>
        /// Mirrors each value set through this method into the help box text, after the base has
        /// stored it.
        /// </summary>
        public override void SetValueWithoutNotify(string newValue)
        {
            base.SetValueWithoutNotify(newValue);
            this.m_HelpBox.text = newValue;
        }
    }
}
