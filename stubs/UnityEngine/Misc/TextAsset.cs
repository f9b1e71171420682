// Stand-in for Unity's UnityEngine.TextAsset: an asset that holds a text (the base of the editor's MonoScript).
namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string m_Text;

        public TextAsset() : this(string.Empty) { }

        public TextAsset(string text) => m_Text = text ?? string.Empty;

        public string text => m_Text;

        public override string ToString() => m_Text;
    }
}
