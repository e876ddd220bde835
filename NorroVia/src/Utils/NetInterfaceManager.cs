/*
 * Lists the IPv4 addresses of network adapters that are up, and keeps the chosen adapter per
 * workspace in a file with the eth extension. Scan fills three lists in step, so one index gives
 * the display text, address and adapter id together; an adapter with several IPv4 addresses
 * appears once per address. CurrentIndex and UseThis mark the chosen entry; Save writes its
 * adapter id, and Load finds it again by that id after scanning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.IO;

namespace NorroVia.Utils
{
    class NetInterfaceManager
    {

        #region properties

        /// <summary>
        /// Display text per address: the address, the adapter name and its description.
        /// </summary>
        private static List<string> netList = new List<string>();
        private static List<IPAddress> addressList = new List<IPAddress>();      //network card address
        private static List<string> nicId = new List<string>();      //network card id
        public static List<String> NetList { get { return netList; } }

        /// <summary>
        /// Only valid while CurrentIndex points inside addressList; at its start value of -1 the
        /// indexer throws.
        /// </summary>
        public static IPAddress CurAddress { get { return addressList[currentIndex]; } }

        private static bool useThis = false;
        public static bool UseThis { get { return useThis; } set { useThis = value; } }

        private static int currentIndex = -1;
        public static int CurrentIndex { get { return currentIndex; } set { currentIndex = value; } }

        #endregion

        #region methods
        public static void Scan()
        {
            // All three lists are rebuilt together so their indexes stay aligned; an earlier
            // CurrentIndex may afterwards point at a different entry or beyond the end.
            netList.Clear();
            addressList.Clear();
            nicId.Clear();

            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            if (adapters.Length < 1 || adapters == null) return;

            foreach (NetworkInterface netif in adapters)
            {
                IPInterfaceProperties properties = netif.GetIPProperties();
                if (netif.OperationalStatus == OperationalStatus.Up) // If network interface is up.
                {
                    UnicastIPAddressInformationCollection unicastAddresses = properties.UnicastAddresses; // Get unicast addresses.
                    if (unicastAddresses.Count > 0)
                    {
                        foreach (UnicastIPAddressInformation unicast in unicastAddresses)
                        {
                            if (unicast.Address.AddressFamily == AddressFamily.InterNetwork) // show  IPV4
                            {
                                DateTime valid = DateTime.UtcNow + TimeSpan.FromSeconds(unicast.AddressValidLifetime);
                                valid = valid.ToLocalTime();
                                DateTime preferred = DateTime.UtcNow + TimeSpan.FromSeconds(unicast.AddressPreferredLifetime);
                                preferred = preferred.ToLocalTime();
                                DateTime dhcpleased = DateTime.UtcNow + TimeSpan.FromSeconds(unicast.DhcpLeaseLifetime);
                                dhcpleased = dhcpleased.ToLocalTime();
                                netList.Add(unicast.Address.ToString() + ": " + netif.Name + ", " + netif.Description);
                                addressList.Add(unicast.Address);
                                nicId.Add(netif.Id);
                            }
                        }
                    }
                }
            }
            IPHostEntry Host = Dns.GetHostEntry(Dns.GetHostName());
        }

        public static void Save(ref string workspaceName)
        {
            // Replaces the workspace extension, and the caller's string is changed too.
            workspaceName = Path.ChangeExtension(workspaceName, ".eth");        //nme of the netcard in the file
            using (StreamWriter f = new StreamWriter(workspaceName))
            {
                // "-" marks no selection: it is written when UseThis is off or the index is
                // outside the scanned list.
                if (UseThis && CurrentIndex > -1 && CurrentIndex < addressList.Count)           //normal use
                    f.WriteLine(nicId[CurrentIndex]);
                else
                    f.WriteLine("-");                            // impossible to start - to go to automatic selecting of preferred
            }     
        }

        public static void Load(ref string workspaceName)
        {
            // Scans only if no address has been collected yet, so a later hardware change needs an
            // explicit Scan.
            if (addressList.Count == 0)             //just loading then scan
                Scan();

            workspaceName = Path.ChangeExtension(workspaceName, ".eth");        //nme of the netcard in the file
            using (StreamReader f = new StreamReader(workspaceName))
	        {
                string s = f.ReadLine();
                UseThis = false;
                // UseThis is set only when the stored id is still present; otherwise it stays
                // false and CurrentIndex keeps its old value. IndexOf returns the first entry for
                // that adapter, so with several addresses the first one scanned is chosen.
                if (s != "-")           //normal use
                {
                    int i = nicId.IndexOf(s);       //index or -1
                    if(i > -1)
                    {
                        UseThis = true;
                        CurrentIndex = i;
                    }
                }
            }
        }
        #endregion
    }
}
