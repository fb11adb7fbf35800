/*
 * Picks one network interface and formats its six-byte physical address as colon-separated
 * uppercase hex, giving "" when none qualifies or reading throws.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Bellario.Clases
{
    public static class Utils
    {
        /// <summary>
        /// The MAC address of the device's network card, as "AA:BB:CC:DD:EE:FF"; "" when none can be read.
        /// </summary>
        public static string GetMACWiffi()
        {
            try
            {
                // Sorting descending on the Up test puts running cards first, so a card that is
                // down is chosen only when none is up.
                var card = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length == 6)
                    .OrderByDescending(n => n.OperationalStatus == OperationalStatus.Up)
                    .FirstOrDefault();
                return card == null ? "" : string.Join(":", card.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
