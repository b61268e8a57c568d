using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Stubs;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Runs the built keycheck.exe under Mono against a lanconf.ini in a temporary home folder.
    /// </summary>
    public class KeycheckTests
    {
        /// <summary>
        /// This is the smallest header keycheck accepts; dropping the CheckByTftp line makes it
        /// report no installation.
        /// </summary>
        const string Settings = "[Settings]\nVersionApplication=10.80\nComProtocolsAllowed=5\nCheckByTftp=1\n[Devices]\n";

        static string[] Run(string ini)
        {
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // keycheck looks under HOME/.config here, as the HOME variable set below points to
            // this temporary folder.
            string folder = Path.Combine(home, ".config", "IXVAZA", "LANconfig");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "lanconf.ini"), ini);

            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "keycheck.exe") + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["HOME"] = home;
            // MONO_IOMAP=all lets Mono map Windows-style paths and ignore case in file names.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // An XDG_CONFIG_HOME inherited from the test process would otherwise take precedence
            // over HOME.
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            using (Process keycheck = Process.Start(start))
            {
                // The output is read to the end before waiting, so a full pipe cannot block the
                // child process.
                string output = keycheck.StandardOutput.ReadToEnd();
                keycheck.WaitForExit();
                Directory.Delete(home, true);
                // CRLF is normalised and the trailing newline dropped, so the last entry is
                // "DONE." rather than an empty string.
                return output.Replace("\r", "").TrimEnd('\n').Split('\n');
            }
        }

        [Fact]
        public void ChecksEachNetworkDeviceOfTheList()
        {
            DeviceHosts.Start();

            string[] output = Run(Settings
                + "Device1_Name=Zentrale\nDevice1_Parameters=1;0;0;127.0.0.1;0;0;0;;\n"
                + "Device2_Name=Modem\nDevice2_Parameters=1;0;0;COM1;0;0;0;;\n"
                + "Device3_Name=Filiale\nDevice3_Parameters=1;0;0;127.0.0.2;0;0;0;;\n"
                + "Device4_Name=Lokal\nDevice4_Parameters=1;0;0;localhost;0;0;0;;\n");

            // Lines are compared with StartsWith because the SSL warning ends in a validity date.
            // The COM1 device gets no line.
            string[] expected =
            {
                "LCSW key check tool (C) 2015 Alex Sample",
                "",
                "Checking 127.0.0.1 (Zentrale)",
                " ERROR: [SSH] could not establish SSH connection to device!",
                " WARNING: [SSL] Default SSL certificate installed (CN=default-device, valid till ",
                "Checking 127.0.0.2 (Filiale)",
                " ERROR: [SSH] could not establish SSH connection to device!",
                " ERROR: [SSL] could not establish SSL connection to device!",
                "Checking localhost (Lokal)",
                " ERROR: [SSH] could not establish SSH connection to device!",
                " WARNING: [SSL] Default SSL certificate installed (CN=default-device, valid till ",
                "DONE."
            };
            Assert.Equal(expected.Length, output.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.StartsWith(expected[i], output[i]);
            }
        }

        [Fact]
        public void ReadsTheDeviceListByLanconfigRules()
        {
            Assert.Equal("No LANconfig installation found!", Run(Settings.Replace("CheckByTftp=1\n", "")).Last());

            // With this list, where Device2 has only three fields, no device is checked at all.
            string[] output = Run(Settings
                + "Device1_Name=Zentrale\nDevice1_Parameters=1;0;0;127.0.0.2\n"
                + "Device2_Parameters=1;0;0\n");
            Assert.Equal("DONE.", output.Last());
            Assert.DoesNotContain(output, line => line.StartsWith("Checking"));

            // The port is dropped, a device without a name takes the previous device's name, and
            // an empty fourth field falls back to the eighth field.
            output = Run(Settings
                + "Device1_Name=Zentrale\nDevice1_Parameters=1;0;0;127.0.0.2:8080\n"
                + "Device2_Parameters=1;0;0;127.0.0.3\n"
                + "Device3_Name=Filiale\nDevice3_Parameters=1;0;0;;0;0;0;127.0.0.4\n");
            Assert.Equal(new[] { "Checking 127.0.0.2 (Zentrale)", "Checking 127.0.0.3 (Zentrale)", "Checking 127.0.0.4 (Filiale)" },
                output.Where(line => line.StartsWith("Checking")));
        }
    }
}
