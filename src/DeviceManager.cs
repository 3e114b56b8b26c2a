/*
 * Drives a command-line device tool stored beside the application, choosing its x64 or x86 build
 * by OS bitness. It lists, installs, removes, enables, disables and queries the devices matched by
 * the pattern *HardwareId*. Every public operation builds an argument string, runs the tool
 * through Execute and judges the outcome only by searching its standard output for fixed phrases
 * or a device count. Find also splits that output into sections and key-value lines to build
 * Driver objects holding DriverNode entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SmartConnection
{
    public class DeviceManager
    {
        /// <summary>
        /// Resolved once per instance against the application base directory. The tool must exist
        /// there under exactly this file name.
        /// </summary>
        private readonly String _devCon = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Environment.Is64BitOperatingSystem ? "OBMENOSigner.Resources.devcon_x64.exe" : "OBMENOSigner.Resources.devcon_x86.exe");

        public DeviceManager(String HardwareId) {
            this.HardwareId = HardwareId;
        }

        public String HardwareId {
            get { return _HardwareId; }
            private set { _HardwareId = value; }
        }

        private String _HardwareId;

        public List<Driver> Find() {
            var DriverList = new List<Driver>();
            // Uninstall, Enable, Disable and CheckStatus build the same wildcard pattern around
            // HardwareId.
            var Arguments = @"driverfiles *" + HardwareId + @"* < ""y""";
            var ExecuteResult = Execute(Arguments);

            if (ExecuteResult.Contains("No matching devices found."))
                return DriverList;

            var TitleRegex = new Regex(@"\s*(\S+.*):"); // Title Regex
            var NoderegEx = new Regex("\\s*(?<Key>[^:\\r\\n]*?)\\s*:\\s*(?<Value>.*)\\r\\n"); // Node Regex
            var separator = new Regex(@"^\s*$", RegexOptions.Multiline); // Divider Regex
            var splitter = new Regex(@"\r*\n\r*\n", RegexOptions.Multiline); // Divider Regex

            // Output is split into sections at blank lines, allowing stray \r around the two \n
            // characters. The first section is treated as a header.
            foreach (String ResultItem in splitter.Split(ExecuteResult).Skip(1)) // skip header
            {
                // Name is the text before the last colon on the first line that contains a colon,
                // or empty when no line does.
                var NewItem = new Driver(HardwareId) {Name = TitleRegex.Match(ResultItem).Groups[1].Value};

                var Values = separator.Split(ResultItem);

                // A section that the blank-line pattern does not split further is skipped, so only
                // sections with at least two parts yield a Driver.
                if (!Values.Any() || Values.Count() == 1)
                    continue;

                foreach (String Node in Values.Skip(1)) // skip header
                {
                    var DriverNode = new DriverNode();

                    // A line matches only when it ends in \r\n, so a final line without one is
                    // ignored. The key is the text before the first colon, trimmed.
                    foreach (Match Match in NoderegEx.Matches(Node))
                    {
                        var Property = Match.Groups["Key"].Value;
                        var Value = Match.Groups["Value"].Value.Trim();

                        // Keys must match exactly, case included. Unknown keys are ignored, and a
                        // repeated key overwrites the earlier value.
                        switch (Property)
                        {
                            case "Inf file":
                                DriverNode.InfFile = Value;
                                break;
                            case "Inf section":
                                DriverNode.InfSection = Value;
                                break;
                            case "Driver description":
                                DriverNode.DriverDescription = Value;
                                break;
                            case "Manufacturer Name":
                                DriverNode.ManufacturerName = Value;
                                break;
                            case "Provider Name":
                                DriverNode.ProviderName = Value;
                                break;
                            case "Driver date and version":
                                DriverNode.DriverDate = Value;
                                break;
                            case "Driver version":
                                // Version.Parse throws on malformed text such as a single number,
                                // and the exception ends Find.
                                DriverNode.DriverVersion = Version.Parse(Value);
                                break;
                            case "Driver node flags":
                                DriverNode.DriverNodeFlags = Value;
                                break;
                        }
                    }

                    NewItem.Nodes.Add(DriverNode);
                }

                DriverList.Add(NewItem);
            }

            return DriverList;
        }

        public Boolean Install(String driverFile) {
            // Surrounding quotes are trimmed and then added again, so an already-quoted path is
            // not double-quoted. A null path becomes an empty quoted argument.
            var Arguments = "install \"" + (driverFile ?? String.Empty).Trim('"') + "\" root\\MTSUSB\\0000 " + HardwareId + " <nul";
            var ExecuteResult = Execute(Arguments);
            return ExecuteResult.Contains("Drivers installed successfully.");
        }

        public Boolean Uninstall() {
            var Arguments = @"remove *" + HardwareId + @"* < ""y""";
            var ExecuteResult = Execute(Arguments);
            // Success means the output reports at least one matching device.
            return MatchedDevice(ExecuteResult) > 0;
        }

        public Boolean Enable() {
            var Arguments = @"enable *" + HardwareId + @"* < ""y""";
            var ExecuteResult = Execute(Arguments);
            return MatchedDevice(ExecuteResult) > 0;
        }

        public Boolean Disable() {
            var Arguments = @"disable *" + HardwareId + @"* < ""y""";
            var ExecuteResult = Execute(Arguments);
            return MatchedDevice(ExecuteResult) > 0;
        }

        public DriverStatus CheckStatus() {
            var Arguments = @"status *" + HardwareId + @"* < ""y""";
            var ExecuteResult = Execute(Arguments);

            // Phrases are checked in order and the first hit wins. The disabled-service problem is
            // therefore tested before "running", and unrecognised output is reported as NotFound,
            // the same as having no device.
            if (ExecuteResult.Contains("No matching devices found."))
                return DriverStatus.NotFound;

            if (ExecuteResult.Contains("Device has a problem: 0x16 :  CM_PROB_DISABLED_SERVICE"))
                return DriverStatus.Stopped;

            if (ExecuteResult.Contains("Driver is running."))
                return DriverStatus.Running;

            if (ExecuteResult.Contains("Device is disabled."))
                return DriverStatus.Disabled;

            return DriverStatus.NotFound;
        }

        private int MatchedDevice(String Result) {
            // Captures the number right before "matching". With no match the count is 0.
            var RegexMatched = new Regex(@"(\d+)\s*matching");
            // For "2 matching device(s) removed." the group captures 2. Only the first occurrence
            // counts, and a number too large for Int32 fails TryParse and gives 0.
            var Matched = RegexMatched.Match(Result);

            if (Matched.Success) {
                var NumberOfDevice = 0;
                if (!Int32.TryParse(Matched.Groups[1].Value, out NumberOfDevice))
                    return 0;

                return NumberOfDevice;
            }

            return 0;
        }

        public String Execute(String arguments) {
            // The tool runs without a shell or window, and the using declaration disposes the
            // process when the method returns.
            using var process = new Process();
            var startInfo = new ProcessStartInfo {
                FileName = _devCon,
                Arguments = arguments,
                RedirectStandardInput = true, // not use
                RedirectStandardOutput = true,
                RedirectStandardError = true, // not use
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
            };
            process.StartInfo = startInfo;
            process.EnableRaisingEvents = true;
            process.Start();
            // ReadToEnd blocks until the tool closes its output. The exit code and standard error
            // are never examined.
            return process.StandardOutput.ReadToEnd();
        }
    }
}
