/*
 * Builds a stable per-user device fingerprint: machine name, user name and the serial numbers of
 * the baseboard, the first disk and the BIOS are read through WMI and joined with "|". The joined
 * text is hashed with SHA-256 and kept for the process as a lowercase 64-character hex string.
 * PersistToRegistry and LoadFromRegistry write and read that value under the current user's key,
 * and they swallow any failures.
 */
using Microsoft.Win32;
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace WelbeLix.VSTO.Core
{
    public static class MachineIdHelper
    {
        private static string _cachedId;
        private const string RegistryKeyPath = @"SOFTWARE\WelbeLix\PowerPoint";
        private const string RegistryValueName = "DeviceFingerprint";

        public static string GetMachineId()
        {
            // The cache has no lock; threads racing on the first call each compute the same hash
            // from the same inputs.
            if (_cachedId != null) return _cachedId;
            string raw = string.Join("|", Environment.MachineName, Environment.UserName, GetWmiValue("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber"), GetWmiValue("SELECT SerialNumber FROM Win32_DiskDrive WHERE Index=0", "SerialNumber"), GetWmiValue("SELECT SerialNumber FROM Win32_BIOS", "SerialNumber"));
            using (var sha = SHA256.Create()) { _cachedId = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(raw))).Replace("-", "").ToLowerInvariant(); }
            return _cachedId;
        }

        public static void PersistToRegistry(string machineId)
        {
            try { using (var key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath)) { key?.SetValue(RegistryValueName, machineId, RegistryValueKind.String); } }
            catch { }
        }

        public static string LoadFromRegistry()
        {
            try { using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath)) { return key?.GetValue(RegistryValueName) as string; } }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns the first non-blank value of the property. If the query fails or yields nothing,
        /// it returns "unknown" so that the hash can still be built.
        /// </summary>
        private static string GetWmiValue(string query, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                using (var results = searcher.Get())
                foreach (ManagementObject obj in results)
                {
                    string val = obj[property]?.ToString();
                    if (!string.IsNullOrWhiteSpace(val)) return val;
                }
            }
            catch { }
            return "unknown";
        }
    }
}
