using CyteNor.Core.Helpers;

namespace CyteNor.Core.FileAndDirectoryTools
{
    /// <summary>
    /// Vérifie les droits d'un partage réseau.
    /// </summary>
    public interface IShareService
    {
        Resultat<bool> IsEveryoneGivenFullPermissionOnShare(string shareName);

        bool IsEveryoneGivenFullPermissionOnShareInternal(string shareName);
    }
}
