namespace CyteNor.Core.StringTools
{
    public static class StringExtensions
    {
        /// <summary>
        /// Forme extension de <see cref="string.IsNullOrEmpty(string)"/>.
        /// </summary>
        public static bool IsNullOrEmpty(this string valeur)
        {
            return string.IsNullOrEmpty(valeur);
        }
    }
}
