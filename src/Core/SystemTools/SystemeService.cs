/*
 * Static helpers for querying the current process and machine: whether the process runs with
 * administrator rights, and which IPv4 addresses its Ethernet and Wi-Fi adapters carry.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using CyteNor.Core.LogCore;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;

namespace CyteNor.Core.SystemTools
{
    public class SystemeService
    {
        #region Méthodes statiques
        public static Boolean EstUnProcessEleveAvecDroitsAdministrateur()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();

            if (identity == null)
                return false;

            WindowsPrincipal principal = new WindowsPrincipal(identity);

            // Under UAC a non-elevated token of an administrator account is not in the
            // Administrator role, so this returns false until the process is elevated.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static IList<System.Net.IPAddress> GetLocalIpv4Addresses()
        {
            List<System.Net.IPAddress> localIpV4Addresses = new List<System.Net.IPAddress>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only Wi-Fi and Ethernet adapters count, which excludes loopback and tunnel
                // interfaces; adapters are not filtered by operational status, and the list is
                // empty when none match.
                if ((networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) ||
                    (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet) )
                {
                    foreach (UnicastIPAddressInformation ip in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        System.Net.IPAddress ipAddress = ip.Address;
                        if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                        {
                            localIpV4Addresses.Add(ipAddress);
                        }
                    }
                }
            }

            return localIpV4Addresses;
        }
        #endregion
    }
}
