/*
 * Exposes app and device identity as static properties that recompute their value on every read
 * rather than caching it. User and Device both come from the same UDID call, so they are always
 * equal. Language and Version come from Lime. Platform is a fixed string.
 */
using System;
using Lime;
using Match.BFGServices;
using Match.Analytics;
using Match.Debug;
using Yuzu;

namespace Match.BFGServices
{
    public static class Identity
    {
        public static string Version => GetVersion();

        public static string User => GetUser();

        public static string Device => GetDevice();

        public static string Language => GetLanguage();

        public static string Platform => GetPlatform();
        
        private static string GetLanguage()
        {
            return Lime.Localization.GetCurrentLanguage();
        }

        private static string GetVersion()
        {
            return Application.GetBuiltInVersion();
        }

        private static string GetUser()
        {
            return GetDevice();
        }

        private static string GetDevice()
        {
            return Com.Dalrivel.Bfglib.Bfgutils.BfgUtils.BfgUDID();
        }

        private static string GetPlatform()
        {
            return "android";
        }
        
        /// <summary>
        /// Appends the physical address of the first network interface reported as Up, then stops.
        /// It returns an empty string when no interface is up.
        /// </summary>
        private static string GetMacAddress()
        {
            string macAddress = String.Empty;
            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    macAddress += nic.GetPhysicalAddress().ToString();
                    break;
                }
            }
            return macAddress;
        }
    }
}
