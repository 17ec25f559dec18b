namespace CyteNor.Core.FileAndDirectoryTools
{
    /// <summary>
    /// Groupes Windows dont <see cref="FileSystemRightsService"/> vérifie les droits.
    /// </summary>
    public enum GroupeWindows
    {
        AdministrateursDuDomain,
        ToutLeMonde,
        Utilisateurs,
        AdministrateursLocaux
    }
}
