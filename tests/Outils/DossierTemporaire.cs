using System;
using System.IO;

namespace CyteNor.Tests.Outils
{
    public static class DossierTemporaire
    {
        /// <summary>
        /// Crée un dossier vide, propre au test, sous le dossier temporaire.
        /// </summary>
        public static string Nouveau(string prefixe)
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), prefixe + "-" + Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}
