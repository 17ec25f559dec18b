using System.IO;

namespace CyteNor.Core.FileAndDirectoryTools
{
    public static class PathTools
    {
        /// <summary>
        /// Vérifie que le path est valide
        /// </summary>
        /// <param name="chemin"></param>
        /// <returns></returns>
        public static bool PathIsValid(string chemin)
        {
            try
            {
                // Only the syntax is checked. The path does not have to exist.
                Path.GetFullPath(chemin);
            }
            catch (System.Exception)
            {
                // Any exception, including one for a null or empty path, means the path is not
                // valid.
                return false;
            }
            return true;
        }
    }
}
