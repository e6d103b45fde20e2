/*
 * IPv4 helpers that list local adapter addresses, wait for a network to come up, resolve a host to
 * an IPv4 address, ping, and choose which local address to use as the source for a destination. On
 * Windows the adapter data comes from WMI Win32_NetworkAdapterConfiguration. On other platforms it
 * comes from NetworkInterface or from a connected UDP socket. CheckParseIP is the shared filter:
 * only strings with four dot-separated parts pass, so IPv6 entries drop out of every list. Source
 * selection ranks each local address first by how many subnet-mask bits it shares with the
 * destination, then by its summed gateway cost.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Management;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace sollavex.net.hlps
{
    public static class IPV4Helpers
    {
        /// <summary>
        /// Captures four dot-separated groups named num1 to num4, each built from alternatives for
        /// values up to 255. Whitespace is allowed around the whole address.
        /// </summary>
        public static Regex IPValidatorRegex = new Regex(
            @"^\s*(?<num1>0*(25[0-5])|(2[0-4][0-9])|(1[0-9]{2})|([1-9][0-9])|[0-9])\." +
            @"(?<num2>0*(25[0-5])|(2[0-4][0-9])|(1[0-9]{2})|([1-9][0-9])|[0-9])\." +
            @"(?<num3>0*(25[0-5])|(2[0-4][0-9])|(1[0-9]{2})|([1-9][0-9])|[0-9])\." +
            @"(?<num4>0*(25[0-5])|(2[0-4][0-9])|(1[0-9]{2})|([1-9][0-9])|[0-9])\s*$");
        
        public static bool WaitForOneNetworkInterface(int mstimeout)
        {
            //adjust the polling interval; the longer the timeout, the more time we wait between polls
            int msinterval;
            // The polling interval grows with the timeout. For example, 45000 ms polls every 5000
            // ms, while 8000 ms polls every 1000 ms.
            if (mstimeout > 60000)
                msinterval = 10000;
            else if (mstimeout > 30000)
                msinterval = 5000;
            else if (mstimeout > 10000)
                msinterval = 2000;
            else
                msinterval = 1000;

            int mstime = Environment.TickCount + mstimeout;

            // Checks before each sleep, so an interface that is already present returns true with
            // no wait. A last check after the deadline covers an interface that came up during the
            // final sleep.
            do
            {
                if (GetNumInterfaces(true) > 0)
                    return true;    //found network
                System.Threading.Thread.Sleep(msinterval);
            } while (Environment.TickCount < mstime);

            //check again
            if (GetNumInterfaces(true) > 0)
                return true;    //found network
            return false;
        }

        /// <summary>
        /// Returns at most one IPv4 address per adapter. With benabledonly set, Windows keeps only
        /// IP-enabled adapters and other platforms keep only interfaces that are up. The
        /// non-Windows path also drops loopback interfaces.
        /// </summary>
        public static IPAddress[] GetInterfaceAddresses(bool benabledonly)
        {
            var liplist = new List<IPAddress>();
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) // no WMI: the first IPv4 address of each adapter (not loopback) that is up
                return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && (!benabledonly || n.OperationalStatus == OperationalStatus.Up)).SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(u => u.Address).Where(a => a.AddressFamily == AddressFamily.InterNetwork).Take(1)).ToArray();
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.Append("SELECT IPAddress, IPSubnet");
                sb.Append(" FROM Win32_NetworkAdapterConfiguration");
                if (benabledonly)
                    sb.Append(" WHERE IPEnabled = 'TRUE'");
                using var searcher = new ManagementObjectSearcher(sb.ToString());
                using var mobs = searcher.Get();
                // No adapters matching the query gives an empty array, not null.
                if (mobs == null || mobs.Count <= 0)
                    return liplist.ToArray();

                foreach (ManagementObject mob in mobs)
                {
                    string[] saccip, saccsubnet;
                    
                    // If reading an adapter's address properties throws, the error is logged as a
                    // warning and only that adapter is skipped.
                    try
                    {
                        saccip = (string[])mob["IPAddress"];    //all the addresses we're assigned
                        saccsubnet = (string[])mob["IPSubnet"];    //can't just assume there is a 1:1 mapping between addr and subnet
                    }
                    catch (Exception xx)
                    {
                        sollavex.sip.Log.W("{0}: {1}", xx.GetType().Name, xx.Message);
                        continue;
                    }
                    
                    if (saccip != null && saccsubnet != null)
                    {
                        // Addresses are paired with subnets by index, so an adapter whose two
                        // arrays differ in length adds nothing.
                        if (saccip.Length > 0 && saccip.Length == saccsubnet.Length)
                        {
                            //for each IP/Subnet combination
                            for (int i = 0; i < saccip.Length; ++i)
                            {
                                IPAddress ip = CheckParseIP(saccip[i]);
                                IPAddress sub = CheckParseIP(saccsubnet[i]);
                                if (ip != null && sub != null)
                                {
                                    //add the IP addr to our list
                                    liplist.Add(ip);
                                    // Stops at the first pair where both strings are IPv4, so only
                                    // one address is taken per adapter. IPv6 entries fail
                                    // CheckParseIP and are passed over.
                                    break;
                                }

                            }
                        }
                    }
                }
                return liplist.ToArray();
            }
            catch (Exception xx)
            {
                // Any other failure is logged, and the addresses gathered before it are still
                // returned.
                sollavex.sip.Log.E("{0}: {1} - {2}", xx.GetType().Name, xx.Message, xx.StackTrace);
            }
            return liplist.ToArray();
        }

        private static int GetNumInterfaces(bool benabledonly)
        {
            // Since each contributing adapter adds one address, this is the number of adapters
            // that have a usable IPv4 address.
            return GetInterfaceAddresses(benabledonly).Length;
        }
        
        public static PingReply Ping(IPAddress ipaddr, int timeout)
        {
            using Ping pingSender = new Ping();
            // Setting DontFragment means a payload larger than the path allows fails instead of
            // being split.
            PingOptions options = new PingOptions();
            // Use the default Ttl value which is 128,
            // but change the fragmentation behavior.
            options.DontFragment = true;

            // Create a buffer of 32 bytes of data to be transmitted.
            string data = "sollavex.net.hlps.IPV4Helpers.Ping.00";
            // ASCII gives one byte per char, so the payload length equals the string length.
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
            // The timeout is in milliseconds. The reply goes back to the caller, and the Ping
            // object is disposed when the method returns.
            return pingSender.Send(ipaddr, timeout, buffer, options);

        }


        public static IPAddress IPFromHostOrIP(string shostorip)
        {
            IPAddress ipaddr;
            // A literal dotted address is tried first, so DNS is queried only for anything else.
            ipaddr = CheckParseIP(shostorip);
            if (ipaddr == null)
            {
                //must be host name or otherwise unknown - try to see if in a working format and resolve it
                try
                {
                    // Picks the first resolved address that passes CheckParseIP, which means the
                    // first IPv4 one. No results, no IPv4 result, or a resolution error all end in
                    // the catch and return null.
                    IPAddress[] alip = System.Net.Dns.GetHostAddresses(shostorip);
                    if (alip.Length <= 0)
                        throw new Exception();
                    foreach (IPAddress a in alip)
                    {
                        if ((ipaddr = CheckParseIP(a.ToString())) != null)
                            break;

                    }
                    if (ipaddr == null)
                        throw new Exception();
                }
                catch
                {
                    return null;
                }
            }
            return ipaddr;


        }

        public static IPAddress CheckParseIP(string sip)
        {
            string[] sc = sip.Split('.');
            if (sc.Length != 4)
                return null;


            IPAddress ipadd;
            if (!IPAddress.TryParse(sip, out ipadd))
                return null;
            return ipadd;
        }


        #region MaskAndMetrics class
        /// <summary>
        /// Holds the ranking data for one candidate source address: the count of subnet-mask bits
        /// it shares with the destination, and the summed gateway cost of its adapter.
        /// </summary>
        private sealed class MaskAndMetrics
        {
            public int MaskBits;
            public int Metric;

            public MaskAndMetrics(int mb, int mc)
            { MaskBits = mb; Metric = mc; }
        }
        #endregion


        private static int MatchIPWithAddressAndMask(IPAddress ipaddr, IPAddress ipmatchaddr, IPAddress ipmatchmask)
        {
            uint uiip = IPAddressToUInt32(ipaddr);
            uint uiipmatch = IPAddressToUInt32(ipmatchaddr);
            uint uiipmask = IPAddressToUInt32(ipmatchmask);
            int ccount = 0;
            for (uint k = 0x80000000; k > 0; k >>= 1)
            {
                if ((uiipmask & k) == 0)
                    break;
                if ((uiipmatch & k) != (uiip & k))
                    return -1;
                ccount++;
            }
            return ccount;
        }

        private static uint IPAddressToUInt32(IPAddress ipaddr)
        {
            byte[] abip = ipaddr.GetAddressBytes();
            uint uip = 0;
            uip |= abip[0];
            uip <<= 8;
            uip |= abip[1];
            uip <<= 8;
            uip |= abip[2];
            uip <<= 8;
            uip |= abip[3];
            return uip;
        }


        
        public static IPAddress GetBestAddressForDestinationIP(IPAddress ipaddr)
        {
            try
            {
                // Thrown inside the try, so a null argument is logged and returns null instead of
                // reaching the caller.
                if (ipaddr == null)
                    throw new ArgumentNullException("ipaddr");

                //localhost is special case - it is a loopback with no source IP
                if (ipaddr.ToString() == "127.0.0.1")
                    return IPAddress.Loopback;
                if (Environment.OSVersion.Platform != PlatformID.Win32NT) // no WMI: the source address the system routes to ipaddr from (connecting UDP sends nothing)
                    using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) { s.Connect(ipaddr, 9); return ((IPEndPoint)s.LocalEndPoint).Address; }

                using var searcher = new ManagementObjectSearcher(
                    "SELECT IPAddress, IPSubnet, GatewayCostMetric FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'");
                using var mobs = searcher.Get();
                if (mobs == null || mobs.Count <= 0)
                {
                    sollavex.sip.Log.E("No nets found.");
                    return null;
                }

                // Keyed by the source address string, and only the first entry for each address is
                // kept. Iteration later follows the list's key order.
                var htable = new SortedList<string, MaskAndMetrics>();

                foreach (ManagementObject mob in mobs)
                {
                    string[] saccip, saccsubnet;
                    ushort[] usartmetrics;

                    try
                    {
                        saccip = (string[])mob["IPAddress"];    //all the addresses we're assigned
                        saccsubnet = (string[])mob["IPSubnet"];    //can't just assume there is a 1:1 mapping between addr and subnet
                    }
                    catch (Exception xx)
                    {
                        sollavex.sip.Log.W("{0}: {1}", xx.GetType().Name, xx.Message);
                        continue;
                    }
                    try
                    {
                        usartmetrics= (ushort[])mob["GatewayCostMetric"];
                    }
                    catch (Exception xx)
                    {
                        sollavex.sip.Log.W("{0}: {1}", xx.GetType().Name, xx.Message);
                        usartmetrics = null;
                    }

                    if (saccip != null && saccsubnet != null)
                    {
                        // The cost is the sum of the positive gateway metrics. An adapter whose
                        // metrics can't be read gets Int32.MaxValue, so it loses every tie on mask
                        // bits.
                        int gatewaymetric = 0;
                        if (usartmetrics != null)
                        {
                            for (int k = 0; k < usartmetrics.Length; ++k)
                            {
                                //we add up all of the cost metrics, to get the combined cost for this path
                                if (usartmetrics[k] > 0)
                                    gatewaymetric += (int)usartmetrics[k];
                            }
                        }
                        else
                        {
                            gatewaymetric = Int32.MaxValue;  
                        }


                        if (saccip.Length == saccsubnet.Length)
                        {
                            //for each IP/Subnet combination
                            for (int i = 0; i < saccip.Length; ++i)
                            {
                                IPAddress ipsource = CheckParseIP(saccip[i]);
                                IPAddress ipsubnet = CheckParseIP(saccsubnet[i]);
                                if (ipsource != null && ipsubnet != null)
                                {
                                    //match ipaddr with subnet and get the bit count if they match (or negative if no match)
                                    int imaskbits = MatchIPWithAddressAndMask(ipaddr, ipsource, ipsubnet);
                                    // A non-matching address is kept at 0 bits instead of being
                                    // dropped. If nothing matches, the choice falls to the lowest
                                    // gateway cost.
                                    if (imaskbits < 0)
                                        imaskbits = 0;


                                    string sipsource = ipsource.ToString();

                                    if (!htable.ContainsKey(sipsource))
                                        htable.Add(sipsource, new MaskAndMetrics(imaskbits, gatewaymetric));
                                }
                            }
                        }
                    }
                }

                //enumerate our candidates, find the best fit
                {
                    string sbestipsource = null;
                    MaskAndMetrics mmbest = null;
                    foreach (var candidate in htable)
                    {
                        if (mmbest == null)
                        {
                            sbestipsource = candidate.Key;
                            mmbest = candidate.Value;
                        }
                        else
                        {
                            if (candidate.Value.MaskBits > mmbest.MaskBits)
                            {
                                sbestipsource = candidate.Key;
                                mmbest = candidate.Value;
                            }
                            else if (candidate.Value.MaskBits == mmbest.MaskBits)
                            {
                                if (candidate.Value.Metric < mmbest.Metric)
                                {
                                    sbestipsource = candidate.Key;
                                    mmbest = candidate.Value;
                                }

                            }
                        }
                    }
                    // An empty candidate table means no adapter had a usable IPv4 pair, so the
                    // result is null.
                    if (String.IsNullOrEmpty(sbestipsource))
                        return null;
                    return IPAddress.Parse(sbestipsource);
                }
            }
            catch (Exception xx)
            {
                // Any error, including a WMI or socket failure, is logged and returns null.
                sollavex.sip.Log.E("{0}: {1} - {2}", xx.GetType().Name, xx.Message, xx.StackTrace);
                return null;
            }
        }

    }
}
