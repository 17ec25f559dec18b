using System.Security.AccessControl;
using System.Security.Principal;
using CyteNor.Core.Helpers;

namespace CyteNor.Core.FileAndDirectoryTools
{
    /// <summary>
    /// Vérifie les droits NTFS d'un groupe Windows sur un dossier.
    /// </summary>
    public interface IFileSystemRightsService
    {
        Resultat<bool> HasGroupDirectoryRights(string chemin, GroupeWindows groupeWindows, FileSystemRights droitsAVerifier);

        SecurityIdentifier GetGroupeAVerifier(GroupeWindows groupeWindows);

        bool HasGroupDirectoryRightsInternal(string chemin, GroupeWindows groupeWindows, FileSystemRights droitsAVerifier);
    }
}
