/*
 * Asks WMI whether the share with a given name grants Everyone full control. The name is escaped
 * into a WQL query on Win32_LogicalShareSecuritySetting, and exactly one match is required. The
 * match's GetSecurityDescriptor method is invoked and the returned DACL is scanned. The public
 * method runs the check inside Resultat.SafeExecute.
 */
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using CyteNor.Core.Helpers;

namespace CyteNor.Core.FileAndDirectoryTools
{
    public class ShareService : IShareService
    {
        public Resultat<bool> IsEveryoneGivenFullPermissionOnShare(string shareName)
        {
            return Resultat<bool>.SafeExecute(result =>
            {
                result.Valeur = IsEveryoneGivenFullPermissionOnShareInternal(shareName);
            });
        }

        public bool IsEveryoneGivenFullPermissionOnShareInternal(string shareName)
        {
            // Escapes the name for a double-quoted WQL literal, and null becomes empty.
            // Backslashes are doubled first and then quotes get a backslash, so a"b becomes a\"b;
            // the reverse order would double the backslash just added.
            var escapedShareName = (shareName ?? string.Empty).Replace(@"\", @"\\").Replace(@"""", @"\""");

            using (var managementObjectSearcher = new ManagementObjectSearcher(string.Format(@"select * from Win32_LogicalShareSecuritySetting where Name=""{0}""", escapedShareName)))
            {
                var foundManagementObjectCollection = managementObjectSearcher.Get();

                // Zero matches and more than one match both throw, because only the rights of a
                // single share can be checked.
                if (foundManagementObjectCollection.Count == 0)
                {
                    throw new System.InvalidOperationException(string.Format("Le share nommé '{0}' n'a pas été trouvé sur la machine.", shareName));
                }

                if (foundManagementObjectCollection.Count > 1)
                {
                    throw new System.InvalidOperationException(string.Format("Le share avec comme filtre de recherche '{0}' a été trouvé plusieurs fois, impossible de déterminer les droits. Merci de spécifier un nom de share unique.", shareName));
                }

                var managementObject = foundManagementObjectCollection.Cast<ManagementObject>().First();

                var methodInvokeOptions = new InvokeMethodOptions();
                // The descriptor comes back in the Descriptor property of the method's output; a
                // null result, descriptor or DACL falls through to false.
                var securityDescriptorMethodResult = managementObject.InvokeMethod("GetSecurityDescriptor", null, methodInvokeOptions);

                if (securityDescriptorMethodResult != null)
                {
                    var securityDescriptor = securityDescriptorMethodResult["Descriptor"] as ManagementBaseObject;

                    if (securityDescriptor != null)
                    {
                        var dacl = securityDescriptor["DACL"] as ManagementBaseObject[];

                        if (dacl != null)
                        {
                            foreach (var daclItem in dacl)
                            {
                                var trustee = daclItem["Trustee"] as ManagementBaseObject;
                                if (trustee != null)
                                {
                                    string trusteeSidString = trustee["SIDString"].ToString();
                                    if (!string.IsNullOrWhiteSpace(trusteeSidString))
                                    {
                                        var trusteeSid = new SecurityIdentifier(trusteeSidString);

                                        // Only ACEs whose trustee is the Everyone SID are looked
                                        // at; all other trustees are skipped.
                                        if (trusteeSid.CompareTo(new SecurityIdentifier(WellKnownSidType.WorldSid, null)) == 0)
                                        {
                                            var aceType = int.Parse(daclItem["AceType"].ToString());
                                            if (aceType == (int)AceType.AccessAllowed)
                                            {
                                                var accessMask = int.Parse(daclItem["AccessMask"].ToString());

                                                // The mask must equal full control exactly, so an
                                                // ACE with only read or change rights does not
                                                // count. The first such Allow ACE returns true, and
                                                // Deny ACEs are not weighed against it.
                                                if (accessMask == (int)FileSystemRights.FullControl)
                                                {
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
