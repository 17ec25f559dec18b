/*
 * Declares domain lookups in pairs. Each method returning Resultat has an Internal twin that
 * returns the bare string or SecurityIdentifier with no wrapper.
 */
using System.Security.Principal;
using CyteNor.Core.Helpers;

namespace CyteNor.Core.FileAndDirectoryTools
{
    /// <summary>
    /// Nom du domaine et SID des groupes Windows connus.
    /// </summary>
    public interface IDomainToolsService
    {
        /// <summary>
        /// The domain name comes back as a string. The five group or domain SID lookups below come
        /// back as SecurityIdentifier.
        /// </summary>
        Resultat<string> GetCurrentDomainName();

        string GetCurrentDomainNameInternal();

        Resultat<SecurityIdentifier> GetDomainAdminsSid();

        SecurityIdentifier GetDomainAdminsSidInternal();

        Resultat<SecurityIdentifier> GetDomainSid();

        SecurityIdentifier GetDomainSidInternal();

        Resultat<SecurityIdentifier> GetUsersSid();

        SecurityIdentifier GetUsersSidInternal();

        Resultat<SecurityIdentifier> GetEveryoneSid();

        SecurityIdentifier GetEveryoneSidInternal();

        Resultat<SecurityIdentifier> GetLocalAdminsSid();

        SecurityIdentifier GetLocalAdminsSidInternal();
    }
}
