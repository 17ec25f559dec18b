/*
 * Tests whether one of four Windows groups holds a requested set of file system rights on a
 * directory. The group enum is turned into a SID through the injected IDomainToolsService, and the
 * directory's access rules are read with identities as SIDs. The rights of the group's matching
 * rules are OR-ed together after their generic bits are expanded, and the check passes only when
 * every requested bit is in that union. HasGroupDirectoryRights runs the check inside
 * Resultat.SafeExecute, so an unknown group or an unreadable path throws inside that callback.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using CyteNor.Core.Helpers;

namespace CyteNor.Core.FileAndDirectoryTools
{
    public class FileSystemRightsService : IFileSystemRightsService
    {
        public IDomainToolsService DomainToolsService { get; private set; }

        public FileSystemRightsService(IDomainToolsService domainToolsService)
        {
            this.DomainToolsService = domainToolsService;
        }

        public Resultat<bool> HasGroupDirectoryRights(string chemin, GroupeWindows groupeWindows, FileSystemRights droitsAVerifier)
        {
            return Resultat<bool>.SafeExecute(result =>
            {
                result.Valeur = HasGroupDirectoryRightsInternal(chemin, groupeWindows, droitsAVerifier);
            });
        }

        public SecurityIdentifier GetGroupeAVerifier(GroupeWindows groupeWindows)
        {
            switch (groupeWindows)
            {
                case GroupeWindows.AdministrateursDuDomain:
                    return this.DomainToolsService.GetDomainAdminsSidInternal();

                case GroupeWindows.ToutLeMonde:
                    return this.DomainToolsService.GetEveryoneSidInternal();

                case GroupeWindows.Utilisateurs:
                    return this.DomainToolsService.GetUsersSidInternal();

                case GroupeWindows.AdministrateursLocaux:
                    return this.DomainToolsService.GetLocalAdminsSidInternal();

                // Any value outside the four handled groups throws, for example an int cast to the
                // enum that it does not define.
                default:
                    throw new ApplicationException(string.Format("Groupe Windows non reconnu {0}", groupeWindows.ToString()));
            }
        }

        public bool HasGroupDirectoryRightsInternal(string chemin, GroupeWindows groupeWindows, FileSystemRights droitsAVerifier)
        {
            var groupeAVerifier = GetGroupeAVerifier(groupeWindows);

            // Reads only the access section of the directory's security descriptor; a path that is
            // missing or cannot be read makes this constructor throw.
            var droitsAccessDossier = new DirectorySecurity(chemin, AccessControlSections.Access);

            // Both explicit and inherited rules are included, with identities returned as
            // SecurityIdentifier so they compare directly with the group SID.
            var auth = droitsAccessDossier.GetAccessRules(true, true, typeof(SecurityIdentifier));

            var droitsExistants = (FileSystemRights)0;

            foreach (FileSystemAccessRule rule in auth)
            {
                var sid = rule.IdentityReference as SecurityIdentifier;

                if (sid != null)
                {
                    // Only Allow rules that exactly match the group's SID and apply to the folder
                    // itself (not inherit-only) add rights. Deny rules are not subtracted, and
                    // rights the group gets through nested membership are not counted.
                    if (sid.CompareTo(groupeAVerifier) == 0 && rule.AccessControlType == AccessControlType.Allow && (rule.PropagationFlags & PropagationFlags.InheritOnly) == 0)
                    {
                        droitsExistants |= MapGenericRightsToFileSystemRights(rule.FileSystemRights);
                    }
                }
            }

            // Subset test: for a request of ReadData | WriteData with only ReadData granted, the
            // AND yields ReadData, which differs from the request, so the result is false. A
            // request of zero rights always passes.
            if ((droitsAVerifier & droitsExistants) == droitsAVerifier)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Expands the generic read, write, execute and all bits an ACE mask may carry into the
        /// specific file rights they grant, since FileSystemRights names no generic values. When
        /// none of these bits is set the mask is returned unchanged; when any is set, only the
        /// expanded rights are returned and the other bits of the original mask are not carried
        /// over.
        /// </summary>
        private FileSystemRights MapGenericRightsToFileSystemRights(FileSystemRights originalRights)
        {
            var mappedRights = (FileSystemRights)0;
            var hasNeededPackageRights = false;

            // Both enums are converted to long so that bits from two different enum types can be
            // AND-ed.
            if (Convert.ToBoolean(Convert.ToInt64(originalRights) & Convert.ToInt64(GenericRights.GenericExecute)))
            {
                mappedRights = mappedRights | FileSystemRights.ExecuteFile | FileSystemRights.ReadPermissions | FileSystemRights.ReadAttributes | FileSystemRights.Synchronize;
                hasNeededPackageRights = true;
            }
            if (Convert.ToBoolean(Convert.ToInt64(originalRights) & Convert.ToInt64(GenericRights.GenericRead)))
            {
                mappedRights = mappedRights | FileSystemRights.ReadAttributes | FileSystemRights.ReadData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize;
                hasNeededPackageRights = true;
            }
            if (Convert.ToBoolean(Convert.ToInt64(originalRights) & Convert.ToInt64(GenericRights.GenericWrite)))
            {
                mappedRights = mappedRights | FileSystemRights.AppendData | FileSystemRights.WriteAttributes | FileSystemRights.WriteData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize;
                hasNeededPackageRights = true;
            }
            if (Convert.ToBoolean(Convert.ToInt64(originalRights) & Convert.ToInt64(GenericRights.GenericAll)))
            {
                mappedRights |= FileSystemRights.FullControl;
                hasNeededPackageRights = true;
            }

            if (!hasNeededPackageRights)
            {
                mappedRights = originalRights;
            }

            return mappedRights;
        }
    }
}
