using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalvaRix;
using DalvaRix.CustomControls;
using DalvaRix.Properties;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Reads the device stand-in (snmpsimd with stubs/device on 127.0.0.1:161): community "public"
    /// has a plain sysObjectID, "router500" one that holds "2356.500", no mail, LANCAPI or WLAN
    /// objects, and no answer for the TLS mask.
    /// </summary>
    public class DalvaRixTests
    {
        [Fact]
        public void WindowShowsTheDevicePickedFromLanconfig()
        {
            // A known community is set first, so the test can tell that the Read click saves the
            // typed one.
            Settings.Default.CommunityString = "unbekannt";
            Settings.Default.Save();
            string config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(config, "IXVAZA", "LANconfig"));
            File.WriteAllText(Path.Combine(config, "IXVAZA", "LANconfig", "lanconf.ini"),
                "VersionApplication=10.80\nComProtocolsAllowed=5\nCheckByTftp=0\nDevice1_Name=Zentrale\nDevice1_Parameters=1;0;0;127.0.0.1;0;0;0;;\n");
            // MainForm's LanConfig is expected to find the lanconf.ini written under this folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);

            using (MainForm form = new MainForm())
            {
                // Resetting right after construction is enough, because MainForm reads LANconfig
                // only in its constructor.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
                Directory.Delete(config, true);
                // The form must be shown, because PerformClick raises Click only on a selectable,
                // visible button.
                form.Show();
                Assert.Equal(new[] { true, true, false, true }, form.Controls.OfType<IndexedCheckBox>()
                    .Where(box => box.Group == ControlGroup.LC_Protocol).OrderBy(box => box.Index).Select(box => box.Checked));
                // The address box is the only ComboBox that is not an IndexedComboBox.
                ComboBox address = form.Controls.OfType<ComboBox>().First(box => !(box is IndexedComboBox));
                Assert.Equal(new object[] { "127.0.0.1" }, address.Items.Cast<object>());
                address.SelectedIndex = 0;
                // The community box comes first because it is added before the details box.
                TextBox community = form.Controls.OfType<TextBox>().First();
                Assert.Equal("unbekannt", community.Text);
                community.Text = "public";

                // PerformClick runs Read_Click synchronously, so the SNMP read has finished when
                // the next line runs.
                form.Controls.OfType<Button>().Single().PerformClick();

                // Reload reads the stored settings back, which shows that Save ran and not just
                // the in-memory assignment.
                Settings.Default.Reload();
                Assert.Equal("public", Settings.Default.CommunityString);
                // Rows are LAN, WAN and WLAN by (int)Group and columns are protocol indices; the
                // values are combo item strings, not table numbers.
                string[][] device =
                {
                    new[] { "0", "1", "4", "16", "1", "0", "16" },
                    new[] { "0", "0", "0", "1", "4", "0", "16" },
                    new[] { "1", "4", "16", "0", "0", "1", "4" }
                };
                foreach (IndexedComboBox access in form.Controls.OfType<IndexedComboBox>())
                {
                    Assert.Equal(device[(int)access.Group][access.Index], access.SelectedItem);
                    Assert.True(access.Enabled);
                }
                IndexedRadioButton[] lancapi = form.Controls.OfType<GroupBox>().Single().Controls.OfType<IndexedRadioButton>().ToArray();
                Assert.Equal(new[] { (int)LancapiSettings.Outgoing }, lancapi.Where(mode => mode.Checked).Select(mode => mode.Index));
                Assert.All(lancapi, mode => Assert.True(mode.Enabled && mode.Group == ControlGroup.LANCAPI));
            }
        }

        [Fact]
        public void GetConfigReadsTheFixedBaseTree()
        {
            SnmpClient client = new SnmpClient("127.0.0.1", "public");

            Assert.True(client.GetConfig());

            Assert.Equal(new[] { 3, 0xF, 0x10F, 7 }, new[] { client.Ssh.HostkeyAlgorithms, client.Ssh.DhGroups, client.Ssh.Ciphers, client.Ssh.MACs });
            Assert.Equal("2048 1024", client.Ssh.MinHostkeyLen + " " + client.Ssh.MaxHostkeyLength);
            Assert.Equal("lesen", client.SnmpReadOnlyCommunity);
            Assert.True(client.SnmpPublicCommunityDisabled);
            Assert.Equal(14, client.TlsVersions);
            Assert.Equal(new[] { "10.0.0.0 255.0.0.0 0", "172.16.5.1 255.255.255.255 3" },
                client.AccessList.Select(entry => entry.IpAddress + " " + entry.Netmask + " " + entry.Tag).OrderBy(entry => entry));
            Assert.Equal(new[] { "192.168.10.0 255.255.255.0 7" },
                client.LancapiAccessList.Select(entry => entry.IpAddress + " " + entry.Netmask + " " + entry.Tag));
            Assert.True(client.SupportsMailEncryption && client.SupportsLancapi && client.SupportsWlan);
            Assert.Equal(1, client.SMTPuseTLS);
        }

        [Fact]
        public void GetConfigReadsTheSysObjectIdTreeWithoutMailLancapiAndWlanAndSkipsAMissingReply()
        {
            SnmpClient client = new SnmpClient("127.0.0.1", "router500");

            Assert.True(client.GetConfig());

            Assert.Equal(6, client.TlsVersions);

            Assert.Equal(new[] { 3, 2, 1, 0, 3, 2, 1 }, client.AccessTable_LAN);
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 2 }, client.AccessTable_WAN);
            Assert.Equal(new int[7], client.AccessTable_WLAN);
            Assert.False(client.SupportsWlan);
            Assert.False(client.SupportsMailEncryption);
            Assert.False(client.SupportsLancapi);
            Assert.Empty(client.LancapiAccessList);
            Assert.Equal(2, client.AccessList.Length);
        }
    }
}
