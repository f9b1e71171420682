// Stand-in for Unity's UnityEngine.ColorUtility: colour to and from HTML hex strings.
using System.Globalization;

namespace UnityEngine
{
    public class ColorUtility
    {
        static int ToByte(float f) => (int)System.Math.Round(System.Math.Clamp(f, 0f, 1f) * 255f);

        public static string ToHtmlStringRGBA(Color color) =>
            ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2") + ToByte(color.a).ToString("X2");

        public static string ToHtmlStringRGB(Color color) =>
            ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString))
                return false;
            // Unity reads a string without a leading '#' as a colour name such as red. This stub
            // knows no names and parses such a string as hex as well.
            var s = htmlString.StartsWith("#") ? htmlString.Substring(1) : htmlString;
            if (s.Length == 3 || s.Length == 4)
            {
                var expanded = new System.Text.StringBuilder();
                foreach (var ch in s) expanded.Append(ch).Append(ch);
                s = expanded.ToString();
            }
            if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                return false;
            if (s.Length == 6)
                v = (v << 8) | 0xFF;
            color = new Color(((v >> 24) & 0xFF) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }
}
