/*
 * Holds the registry locations, value names, limits and lookup tables that the rest of the Wi-Fi
 * settings code shares. InitRegistryKeys must run before NETWORK_KEYS or NETWORK_FIELDS_NO is
 * read; until then they are null and zero. The EAP and security tables are parallel arrays: a
 * value and its display string share an index. For the EAP tables that index is the matching enum
 * value.
 */
namespace VisionWifi
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Reflection;



    public class Constants
    {
        // ----------------------------------------------------------------
        //Registry keys
        // ----------------------------------------------------------------
        public static int NETWORK_FIELDS_NO;
        /// <summary>
        /// Flat list of per-network value names, grouped by network. Field f of network n sits at n
        /// * NETWORK_FIELDS_NO + f, so NET01_SSID is at index 10.
        /// </summary>
        public static string[] NETWORK_KEYS;
        public static void InitRegistryKeys()
        {
            ArrayList list = new ArrayList();
            string[] values = { "SSID", "TYPE", "ENCRYPTION", "USERNAME", "PASSWORD", "CA_CERT", "CLIENT_CERT", "CLIENT_KEY", "EAP_INNER", "EAP_OUTER" };
            // The stride between networks in NETWORK_KEYS comes from this count, so adding a field
            // name above keeps the indexing consistent.
            NETWORK_FIELDS_NO = values.Length;
            for (int i = 0; i < MAX_WIFI_NETWORKS; i++)
            {
                foreach (string value in values)
                {
                    // D2 zero-pads the network number: i = 5 with "TYPE" gives "NET05_TYPE". The
                    // loop ends at i = 32, so the last key is "NET32_EAP_OUTER".
                    string key = string.Format("NET{0:D2}_{1}", i, value);
                    list.Add(key);
                }
            }
            NETWORK_KEYS = (string[])list.ToArray(typeof(string));
        }


        /// <summary>
        /// Includes the hive prefix, while WIFI_REGISTRY_LOCATION is the same path relative to
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        public const string FULL_REGISTRY_LOCATION = @"HKEY_LOCAL_MACHINE\Software\MIRORIA\Wifi Software\Current Version";
        public const string WIFI_REGISTRY_LOCATION = @"Software\MIRORIA\Wifi Software\Current Version";
        public const string SERVER_NAME = "ServerName";
        public const string LAST_SSID = "LastSSID";
        public const string LAST_ENCRYPTED_SSID = "LastEncrypted";
        public const string NETWORK_TYPE = "NetworkType";
        public const string NETWORK_NAME = "NetworkName";
        public const string PASSPHRASE = "Passphrase";
        public const string ENCRYPTION = "Encryption";
        public const string WEP_KEY_INDEX = "WepKeyIndex";
        public const string AP_ADDRESS = "ApAddress";
        public const string AP_CHANNEL = "ApChannel";
        public const string CA_CERT = "CaCert";
        public const string CLIENT_CERT = "ClientCert";
        public const string CLIENT_KEY = "ClientKey";
        public const string EAP_USERNAME = "EapUserName";
        public const string EAP_INNER = "EapInnerIndex";
        public const string EAP_OUTER = "EapOuterIndex";
        public const string VERSION = "Version";

        /// <summary>
        /// Sets how many NETnn_ groups InitRegistryKeys builds: 33 × 10 = 330 keys.
        /// </summary>
        public const int MAX_WIFI_NETWORKS = 33;
        public const string LAST_NETWORK_INDEX = "LastNetworkIndex";

        public const string NO_ENCRYPTION = "NONE";
        public const string WEP_ENCRYPTION = "WEP";

        public const string CRLF = "\r\n";
        public const char COMMA = ',';
        public static string GetCertsDirectory()
        {
            // CodeBase is the assembly's own location as a file: URI, so the folder sits beside the
            // executable.
            string assemblyPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            // The result is a "Certificates" subfolder beside the executable.
            return Path.Combine(assemblyPath, "Certificates");

        }
        public const float VERSION_NUMBER = 1.07F;


        // Enterprise settings

        public enum EAPOuterType
        {
            NONE = 0,
            EAP_TLS = 1,
            EAP_TTLS = 2,
            PEAP = 3,
            EAP_FAST = 4
        };


        /// <summary>
        /// Indexed by EAPOuterType. PEAP (3) maps to 25 here and to "PEAP" in EAPOuterStrings, so
        /// the enum and both arrays must keep the same order and length.
        /// </summary>
        public static int[] EAPOuterValues = { 0, 13, 21, 25, 43 };
        public static string[] EAPOuterStrings = { "None", "EAP-TLS", "EAP-TTLS", "PEAP", "EAP-FAST" };




        public enum EAPInnerType
        {
            NONE = 0,
            EAP_GTC = 1,
            MS_EAP = 2,

        };

        /// <summary>
        /// Indexed by EAPInnerType. MS_EAP (2) maps to 26 and to "MSCHAP".
        /// </summary>
        public static int[] EAPInnerValues = { 0, 6, 26 };
        public static string[] EAPInnerStrings = { "None", "EAP-GTC", "MSCHAP" };




        public enum NetWorkType
        {
            Infrastructure = 0,
            LimitedAccessPoint = 2
        }
        // Authentication Code Enumeration
        // The following lists the enumerations expressing the possible authentication code values.
        public enum SecurityConfig
        {
            Auto = 0,
            Open = 1,   // Open
            Wep = 2,       // Wired equivalent privacy
            Wpa_psk = 4,    // WPA authentication
            Wpa2_psk = 8,    // WPA2 authentication
            Wpa_Enterprise = 16,     // WPA Enterprise
            Wpa2_Enterprise = 32,      // WPA2 Enterprise
            Wpa2_aes_tkip = 64,       // WPA2 using AES encryption with TKIP
        }

        /// <summary>
        /// Lists the SecurityConfig values in order, but an index is not a value. Index 3 holds 4
        /// (Wpa_psk), labelled "(4) WPA-PSK" in APSecurityStrings.
        /// </summary>
        public static uint[] APSecurityType = { 0, 1, 2, 4, 8, 16, 32, 64 };
        public static string[] APSecurityStrings = { "(0) Auto", "(1) Open", "(2) WEP", "(4) WPA-PSK", "(8) WPA2-PSK", "(16) WPA Enterprise", "(32) WPA2 Enterprise", "(64) WPA2-AES+TKIP" };

        public enum EAPCertType
        {
            CACert = 0,
            ClientCert = 1,
            ClientKey = 2
        }
    }
}
