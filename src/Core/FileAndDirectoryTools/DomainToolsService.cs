/*
 * Finds the machine's domain name and builds Windows security identifiers for the domain, its
 * admins group, the local administrators, the users group and Everyone. Each Get* method runs its
 * *Internal counterpart inside Resultat.SafeExecute and stores the value in Valeur. The *Internal
 * methods are public too, and FileSystemRightsService calls them directly. The domain name, domain
 * SID, domain admins SID and local admins SID are computed once and cached in volatile fields:
 * check, lock on the instance, check again. Building the domain admins SID pulls in the domain
 * SID, which in turn pulls in the domain name.
 */
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using CyteNor.Core.Helpers;
using System.Net.NetworkInformation;

namespace CyteNor.Core.FileAndDirectoryTools
{
    public class DomainToolsService : IDomainToolsService
    {
        private volatile string _currentDomainName;

        private volatile SecurityIdentifier _domainAdminsSid;
        private volatile SecurityIdentifier _domainSid;
        private volatile SecurityIdentifier _localAdminsSid;
        private volatile SecurityIdentifier _domainUsersSid;

        public Resultat<string> GetCurrentDomainName()
        {
            return Resultat<string>.SafeExecute(result =>
            {
                result.Valeur = GetCurrentDomainNameInternal();
            });
        }

        public string GetCurrentDomainNameInternal()
        {
            // An empty or whitespace-only name counts as not cached, so on a machine that reports
            // no domain name the lookup is repeated on each call.
            if (string.IsNullOrWhiteSpace(_currentDomainName))
            {
                // The second check inside the lock stops two threads that both saw an empty field
                // from querying twice; the volatile field makes the stored value visible to other
                // threads.
                lock (this)
                {
                    if (string.IsNullOrWhiteSpace(_currentDomainName))
                    {
                        _currentDomainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                    }
                }
            }

            return _currentDomainName;
        }
        
        public Resultat<SecurityIdentifier> GetDomainAdminsSid()
        {
            return Resultat<SecurityIdentifier>.SafeExecute(result =>
            {
                result.Valeur = GetDomainAdminsSidInternal();
            });
        }

        public SecurityIdentifier GetDomainAdminsSidInternal()
        {
            if (_domainAdminsSid == null)
            {
                lock (this)
                {
                    if (_domainAdminsSid == null)
                    {
                        // Called while this instance's lock is held; GetDomainSidInternal locks
                        // the same object again, which works because a thread can re-enter a
                        // Monitor it already owns.
                        var domainSid = GetDomainSidInternal();
                        _domainAdminsSid = new SecurityIdentifier(WellKnownSidType.AccountDomainAdminsSid, domainSid);
                    }
                }
            }

            return _domainAdminsSid;
        }

        public Resultat<SecurityIdentifier> GetDomainSid()
        {
            return Resultat<SecurityIdentifier>.SafeExecute(result =>
            {
                result.Valeur = GetDomainSidInternal();
            });
        }

        public SecurityIdentifier GetDomainSidInternal()
        {
            if (_domainSid == null)
            {
                lock (this)
                {
                    if (_domainSid == null)
                    {
                        var domainName = GetCurrentDomainNameInternal();
                        // Binds to the domain by the name found above and reads its directory
                        // entry, so a domain controller must be reachable; the entry is disposed
                        // once its objectSid bytes are turned into a SID.
                        var domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName));

                        using (var entry = domain.GetDirectoryEntry())
                        {
                            var sid = (byte[])entry.Properties["objectSid"].Value;
                            _domainSid = new SecurityIdentifier(sid, 0);
                        }
                    }
                }
            }

            return _domainSid;
        }
        
        public Resultat<SecurityIdentifier> GetUsersSid()
        {
            return Resultat<SecurityIdentifier>.SafeExecute(result =>
            {
                result.Valeur = GetUsersSidInternal();
            });
        }

        public SecurityIdentifier GetUsersSidInternal()
        {
            // Unlike the other SIDs, this one is rebuilt on each call, though the domain SID it
            // needs is cached.
            var domainSid = GetDomainSidInternal();
            return new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, domainSid);
        }

        public Resultat<SecurityIdentifier> GetEveryoneSid()
        {
            return Resultat<SecurityIdentifier>.SafeExecute(result =>
            {
                result.Valeur = GetEveryoneSidInternal();
            });
        }

        /// <summary>
        /// Get the SID for "Everyone" or "Tout le monde"
        /// </summary>
        /// <returns></returns>
        public SecurityIdentifier GetEveryoneSidInternal()
        {
            // The world SID has no domain part, so no domain SID is passed and no directory lookup
            // happens.
            return new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        } 

        public Resultat<SecurityIdentifier> GetLocalAdminsSid()
        {
            return Resultat<SecurityIdentifier>.SafeExecute(result =>
            {
                result.Valeur = GetLocalAdminsSidInternal();
            });
        }

        public SecurityIdentifier GetLocalAdminsSidInternal()
        {
            if (_localAdminsSid == null)
            {
                lock (this)
                {
                    if (_localAdminsSid == null)
                    {
                        // Built-in Administrators is a local well-known SID, so it is built
                        // without the domain SID.
                        _localAdminsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    }
                }
            }

            return _localAdminsSid;
        }
    }
}
