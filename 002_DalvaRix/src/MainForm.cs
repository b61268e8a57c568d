using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DalvaRix.CustomControls;
using DalvaRix.LANconfig;
using DalvaRix.Properties;
using DalvaRix.SNMP;

namespace DalvaRix
{
    /// <summary>
    /// Picks a device, reads its security settings over SNMP and shows them. Nothing is written
    /// back to the device.
    /// </summary>
    class MainForm : Form
    {
        private ComboBox _Address = new ComboBox();
        private TextBox _Community = new TextBox();
        private Button _Read = new Button();
        private List<IndexedComboBox> _Access = new List<IndexedComboBox>();
        private GroupBox _Lancapi = new GroupBox();
        private TextBox _Details = new TextBox();

        public MainForm()
        {
            Text = "DalvaRix";
            ClientSize = new System.Drawing.Size(560, 600);

            AddLabel("Gerät:", 10, 13, 80);
            _Address.SetBounds(90, 10, 150, 21);
            AddLabel("Community:", 255, 13, 80);
            _Community.SetBounds(335, 10, 110, 21);
            // The community from the last read is shown here, because Read_Click stores whatever
            // is typed in this box.
            _Community.Text = Settings.Default.CommunityString;
            _Read.SetBounds(455, 9, 95, 23);
            _Read.Text = "Auslesen";
            _Read.Click += Read_Click;
            Controls.AddRange(new Control[] { _Address, _Community, _Read });

            LanConfig lanConfig = new LanConfig();
            // Without a LANconfig installation the address list stays empty, so an address must be
            // typed in.
            if (lanConfig.GetSettings())
            {
                foreach (Device device in lanConfig.GetDeviceList())
                {
                    _Address.Items.Add(device.IPAddress);
                }
                AddLabel("LANconfig " + lanConfig.Version + ", Prüfung per TFTP: " + (lanConfig.CheckByTftp ? "ja" : "nein"), 10, 48, 300);
                // allowed and names must stay in the same order, because i becomes each box's
                // Index, from SSH 0 to HTTPS 3.
                bool[] allowed = { lanConfig.SSH, lanConfig.TFTP, lanConfig.HTTP, lanConfig.HTTPS };
                string[] names = { "SSH", "TFTP", "HTTP", "HTTPS" };
                for (int i = 0; i < allowed.Length; i++)
                {
                    IndexedCheckBox protocol = new IndexedCheckBox(i);
                    protocol.Group = ControlGroup.LC_Protocol;
                    protocol.Text = names[i];
                    protocol.Checked = allowed[i];
                    // AutoCheck off stops a click from changing the box, since it only mirrors the
                    // LANconfig setting.
                    protocol.AutoCheck = false;
                    // Four boxes 60 wide starting at x 320 end at 560, which is the client width.
                    protocol.SetBounds(320 + i * 60, 45, 60, 21);
                    Controls.Add(protocol);
                }
            }
            else
            {
                AddLabel("Keine LANconfig-Installation gefunden.", 10, 48, 300);
            }

            // One combo box per protocol and interface; its items are the device's access values
            // in the order of SnmpClient's map, so the index read is the one selected.
            ControlGroup[] groups = { ControlGroup.Local_Protocol, ControlGroup.Remote_Protocol, ControlGroup.WLAN_Protocol };
            string[] interfaces = { "LAN", "WAN", "WLAN" };
            for (int column = 0; column < groups.Length; column++)
            {
                AddLabel(interfaces[column], 120 + column * 100, 82, 90);
            }
            foreach (ProtocolSettings protocol in Enum.GetValues(typeof(ProtocolSettings)))
            {
                // Rows assume ProtocolSettings values run from 0 without gaps. With values 0 to 6,
                // the last row sits at 105 + 6 * 27 = 267 and its boxes end at 288, above the
                // LANCAPI box at 300.
                int y = 105 + (int)protocol * 27;
                AddLabel(protocol.ToString(), 10, y + 3, 100);
                for (int column = 0; column < groups.Length; column++)
                {
                    // The protocol value becomes the Index that ShowConfig uses as the position in
                    // each access table.
                    IndexedComboBox access = new IndexedComboBox((int)protocol);
                    access.Group = groups[column];
                    access.DropDownStyle = ComboBoxStyle.DropDownList;
                    // Item order is the index order, so a table value of 3 selects "16".
                    // Reordering or adding items changes what every read value shows.
                    access.Items.AddRange(new object[] { "0", "1", "4", "16" });
                    access.SetBounds(120 + column * 100, y, 90, 21);
                    _Access.Add(access);
                    Controls.Add(access);
                }
            }

            _Lancapi.Text = "LANCAPI";
            _Lancapi.SetBounds(10, 300, 540, 50);
            foreach (LancapiSettings setting in Enum.GetValues(typeof(LancapiSettings)))
            {
                IndexedRadioButton mode = new IndexedRadioButton((int)setting);
                mode.Group = ControlGroup.LANCAPI;
                mode.Text = setting.ToString();
                // Radio buttons are placed 130 apart by enum value, so this layout also relies on
                // consecutive values from 0.
                mode.SetBounds(10 + (int)setting * 130, 20, 120, 21);
                _Lancapi.Controls.Add(mode);
            }
            Controls.Add(_Lancapi);

            _Details.Multiline = true;
            _Details.ReadOnly = true;
            _Details.ScrollBars = ScrollBars.Vertical;
            _Details.SetBounds(10, 360, 540, 230);
            Controls.Add(_Details);
        }

        private void AddLabel(string text, int x, int y, int width)
        {
            Label label = new Label();
            label.Text = text;
            label.SetBounds(x, y, width, 18);
            Controls.Add(label);
        }

        private void Read_Click(object sender, EventArgs e)
        {
            // The community is saved before the read, so it is kept even when the address is
            // rejected or the read fails.
            Settings.Default.CommunityString = _Community.Text;
            Settings.Default.Save();

            SnmpClient client;
            try
            {
                client = new SnmpClient(_Address.Text, _Community.Text);
            }
            catch (FormatException)
            {
                MessageBox.Show("Ungültige Geräteadresse: " + _Address.Text);
                return;
            }

            // When GetConfig returns false, the controls keep their previous values and no message
            // is shown.
            if (client.GetConfig())
            {
                ShowConfig(client);
            }
        }

        private void ShowConfig(SnmpClient client)
        {
            int[][] tables = { client.AccessTable_LAN, client.AccessTable_WAN, client.AccessTable_WLAN };
            foreach (IndexedComboBox access in _Access)
            {
                // tables is indexed by (int)Group, so Local_Protocol, Remote_Protocol and
                // WLAN_Protocol must map to 0, 1 and 2. A table value outside 0 to 3 makes
                // SelectedIndex throw.
                access.SelectedIndex = tables[(int)access.Group][access.Index];
                // WLAN boxes still receive the read values but are disabled on devices without
                // WLAN.
                access.Enabled = access.Group != ControlGroup.WLAN_Protocol || client.SupportsWlan;
            }

            _Lancapi.Enabled = client.SupportsLancapi;
            // This cast requires _Lancapi to hold only IndexedRadioButtons.
            foreach (IndexedRadioButton mode in _Lancapi.Controls)
            {
                mode.Checked = mode.Index == (int)client.Lancapi;
            }

            SshSettings ssh = client.Ssh;
            List<string> lines = new List<string>();
            // {0:X} prints upper-case hex without a prefix, so 0x10F shows as 10F.
            lines.Add(String.Format("SSH: Hostkey-Algorithmen {0:X}, DH-Gruppen {1:X}, Chiffren {2:X}, MACs {3:X}", ssh.HostkeyAlgorithms, ssh.DhGroups, ssh.Ciphers, ssh.MACs));
            lines.Add("SSH-Hostkey-Länge: " + ssh.MinHostkeyLen + " bis " + ssh.MaxHostkeyLength);
            lines.Add("TLS-Versionen: " + client.TlsVersions);
            lines.Add("SNMP-Read-Only-Community: " + client.SnmpReadOnlyCommunity);
            lines.Add("Public-Community deaktiviert: " + (client.SnmpPublicCommunityDisabled ? "ja" : "nein"));
            if (client.SupportsMailEncryption)
            {
                lines.Add("SMTP mit TLS: " + client.SMTPuseTLS + ", SMTP-Authentifizierung: " + client.SMTPAuthentication);
            }
            else
            {
                lines.Add("Das Gerät unterstützt keine E-Mail-Verschlüsselung.");
            }
            AddAccessList(lines, "Zugangsliste:", client.AccessList);
            AddAccessList(lines, "LANCAPI-Zugangsliste:", client.LancapiAccessList);
            _Details.Lines = lines.ToArray();
        }

        private static void AddAccessList(List<string> lines, string title, AccessListEntry[] entries)
        {
            // An empty list still adds its title line.
            lines.Add(title);
            foreach (AccessListEntry entry in entries)
            {
                lines.Add("  " + entry.IpAddress + " / " + entry.Netmask + " (Tag " + entry.Tag + ")");
            }
        }
    }
}
