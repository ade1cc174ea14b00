/* Utils
 * Variety of popular helpers extensions
 */

namespace System
{
    public static class Utils
    {
        /// <summary>
        /// Splits the trimmed text into 48-character pieces joined by line breaks. size comes from
        /// integer division, so a 100-character text gives 2, and texts shorter than 96 characters
        /// are returned trimmed but otherwise unchanged.
        /// </summary>
        public static string AdjustString(this string text)
        {
            text = text.Trim();
            string linhas = string.Empty;
            decimal size = text.Length / 48;
            size = Math.Ceiling(size);

            if (size > 1)
            {
                for (int i = 0; i < size; i++)
                {
                    int startIndex = i * 48;
                    // After the first piece, each start moves back one character, so piece i
                    // begins at index i*48-1.
                    if (startIndex > 0) startIndex--;

                    if (text.Substring(startIndex, text.Length - (i * 48)).Length < 48)
                    {
                        linhas += text.Substring(startIndex, text.Substring(startIndex, text.Length - (i * 48)).Length);
                    }
                    else
                        linhas += text.Substring(startIndex, 48) + "\n";
                }
            }
            else
                linhas = text;

            return linhas;
        }
    }
}
