/*
 * Turns a path on a mapped network drive into its UNC form. LoadUNCDrives asks WMI's
 * Win32_NetworkConnection for each drive's local name and remote name.
 * ModifyNetworkPathIfNecessary then swaps the path's root for the remote name when that root is
 * mapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace FlowHubGUI.Utilities {
    public static class NetworkUtilities {
        public static Dictionary<string, string> LoadUNCDrives() {
            // find the network drives mapped
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT RemoteName, LocalName FROM Win32_NetworkConnection");
            using ManagementObjectCollection connections = searcher.Get();
            // Drive letters are matched in either case, so "z:" finds the "Z:" mapping.
            Dictionary<string, string> driveMappings = new(StringComparer.OrdinalIgnoreCase);
            foreach (ManagementObject managementObject in connections.OfType<ManagementObject>()) {
                using (managementObject) {
                    object localPathObj = managementObject["LocalName"];

                    // The driver may be mapped to a point in file.
                    if (object.Equals(localPathObj, null)) {
                        continue;
                    }

                    // Connections without a local name were skipped above. Dictionary.Add throws if
                    // the same LocalName appears twice.
                    driveMappings.Add(localPathObj.ToString(), managementObject["RemoteName"].ToString());
                }
            }

            return driveMappings;
        }

        public static string ModifyNetworkPathIfNecessary(string selectedPath) {
            // Trimming the backslash turns "Z:\" into "Z:", which is the form the LocalName keys
            // take.
            string selectedDirectoryRoot = Directory.GetDirectoryRoot(selectedPath).Trim('\\');
            Dictionary<string, string> driveMappings = LoadUNCDrives();

            // Replace with network path if necessary
            if (driveMappings.ContainsKey(selectedDirectoryRoot)) {
                // string.Replace swaps every occurrence of the root text. For example, Z:\data
                // with Z: mapped to \\host\share becomes \\host\share\data.
                selectedPath = selectedPath.Replace(selectedDirectoryRoot, driveMappings[selectedDirectoryRoot]);
            }

            return selectedPath;
        }
    }
}
