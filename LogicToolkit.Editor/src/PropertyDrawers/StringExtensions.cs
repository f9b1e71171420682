namespace PropertyDrawers
{
    internal static class StringExtensions
    {
        /// <summary>
        /// The text with its first letter lowered, as a type name turns into its field name:
        /// "DataPort" gives "dataPort". Empty text is returned as it is.
        /// </summary>
        public static string FirstLower(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return char.ToLowerInvariant(text[0]) + text.Substring(1);
        }
    }
}
