using System;
using System.Net.NetworkInformation;
using System.Windows.Controls;

namespace MelbeZa.Helper
{
    public class MacAddress
    {
        /// <summary>
        /// get mac address system 
        /// </summary>
        /// <returns>String</returns>
        public static string GetPCUniqueNo()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            String sMacAddress = string.Empty;
            foreach (NetworkInterface adapter in nics)
            {
                if (sMacAddress == string.Empty)// only return MAC Address from first card  
                {
                    IPInterfaceProperties properties = adapter.GetIPProperties();
                    sMacAddress = adapter.GetPhysicalAddress().ToString();
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        if (sMacAddress != null && sMacAddress.Length > 0)
                            return sMacAddress;
                    }
                }
            }
            return sMacAddress;
        }
    }
}
