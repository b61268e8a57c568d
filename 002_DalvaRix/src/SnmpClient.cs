using DalvaRix.SNMP;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using SnmpSharpNet;

namespace DalvaRix
{
    /// <summary>
    /// Reads the router's security settings over SNMPv1 with one community string. GetConfig fills
    /// the fields, and the properties hold their defaults until it has run.
    /// </summary>
    class SnmpClient
    {
        private Dictionary<Int32, int> _Access_Table = new Dictionary<Int32, int>();
        private Dictionary<String, AccessListEntry> _Access_List = new Dictionary<String, AccessListEntry>();
        private Dictionary<String, AccessListEntry> _Lancapi_Access_List = new Dictionary<String, AccessListEntry>();
        private bool _SupportsLancapi = true;
        private bool _SupportsMailEncryption = true;
        private bool _SupportsWlan;
        private String _SnmpReadOnlyCommunity = String.Empty;
        private bool _SnmpPublicCommunityDisabled;
        private AccessListEntry[] _AccessList;
        private AccessListEntry[] _LancapiAccessList;
        private int[] _AccessTable_LAN = new Int32[7];
        private int[] _AccessTable_WAN = new Int32[7];
        private int[] _AccessTable_WLAN = new Int32[7];
        private SshSettings _SshSettings = new SshSettings();
        private IPAddress _IpAddress;
        private OctetString _SnmpCommunity;
        private Int32 _TlsVersions;
        private Int32 _SMTPuseTLS;
        private Int32 _SMTPAuthentication;
        private LancapiSettings _Lancapi;


        public AccessListEntry[] AccessList { get { return _AccessList; } }
        public AccessListEntry[] LancapiAccessList { get { return _LancapiAccessList; } }
        public int[] AccessTable_LAN { get { return _AccessTable_LAN; } }
        public int[] AccessTable_WLAN { get { return _AccessTable_WLAN; } }
        public int[] AccessTable_WAN { get { return _AccessTable_WAN; } }
        public SshSettings Ssh { get { return _SshSettings; } }
        public String SnmpReadOnlyCommunity { get { return _SnmpReadOnlyCommunity; } }
        public bool SnmpPublicCommunityDisabled { get { return _SnmpPublicCommunityDisabled; } }
        public bool SupportsWlan { get { return _SupportsWlan; } }
        public bool SupportsLancapi { get { return _SupportsLancapi; } }
        public bool SupportsMailEncryption { get { return _SupportsMailEncryption; } }
        public Int32 SMTPuseTLS { get { return _SMTPuseTLS; } }
        public Int32 SMTPAuthentication { get { return _SMTPAuthentication; } }
        public Int32 TlsVersions { get { return _TlsVersions; } }
        public LancapiSettings Lancapi { get { return _Lancapi; } }

        /// <summary>
        /// IPAddress.Parse throws FormatException on an unparsable address, so a bad address fails
        /// here rather than in GetConfig.
        /// </summary>
        public SnmpClient(string IP, string Community)
        {
            _IpAddress = IPAddress.Parse(IP);
            _SnmpCommunity = new OctetString(Community);

            // Maps each raw access value read from the device to a small index stored in the
            // per-interface tables. A value not listed here makes the lookup in the access-state
            // walk throw KeyNotFoundException.
            _Access_Table.Add(0, 0);
            _Access_Table.Add(1, 1);
            _Access_Table.Add(4, 2);
            _Access_Table.Add(16, 3);
        }

        /// <summary>
        /// Returns false only when the first (sysObjectID) request gets no reply. Every later step
        /// that fails just leaves its fields at their defaults or turns off a Supports flag, and
        /// still returns true.
        /// </summary>
        public bool GetConfig()
        {
            // SNMP community name
            AgentParameters param = new AgentParameters(SnmpVersion.Ver1, _SnmpCommunity);
            // Construct the agent address object
            UdpTarget target = new UdpTarget(_IpAddress, 161, 2000, 1);

            // Pdu class used for all requests
            Pdu pdu = new Pdu(PduType.Get);
            SnmpV1Packet result = null;

            // This OID is replaced by the device's sysObjectID when the agent answers without
            // error. If the agent reports an error, the string stays as this OID. It then contains
            // neither marker below, so the fallback base is used.
            String mibPath = ".1.3.6.1.2.1.1.2.0";
            pdu.VbList.Add(mibPath);
            try
            {
                result = target.Request(pdu, param) as SnmpV1Packet;
            }
            catch (SnmpException ex)
            {
                Console.WriteLine(ex.Message);
            }
            if (result != null)
            {
                if (result.Pdu.ErrorStatus == 0)
                {
                    mibPath = "." + result.Pdu.VbList[0].Value.ToString();
                }
                else
                {
                    MessageBox.Show("Kann die sysOID nicht ermitteln!");
                }
            }
            else
            {
                MessageBox.Show("Keine Antwort vom SNMP Agent erhalten.");
                return false;
            }

            // Later OIDs are built by appending suffixes to mibPath. When the sysObjectID contains
            // neither marker, a fixed base is used instead of the device's own tree.
            if (!mibPath.Contains("2356.500") && !mibPath.Contains("2356.600"))
            {
                mibPath = ".1.3.6.1.4.1.2356.11";
            }

            // SSH
            pdu = new Pdu(PduType.Get);
            // The parsing block reads the bindings by position, so the order of these eight Adds
            // must match the order of the reads below.
            pdu.VbList.Add(mibPath + ".2.9.10.0");
            pdu.VbList.Add(mibPath + ".2.9.15.0");
            pdu.VbList.Add(mibPath + ".2.11.28.4.0");
            pdu.VbList.Add(mibPath + ".2.11.28.7.0");
            pdu.VbList.Add(mibPath + ".2.11.28.1.0");
            pdu.VbList.Add(mibPath + ".2.11.28.2.0");
            pdu.VbList.Add(mibPath + ".2.11.28.5.0");
            pdu.VbList.Add(mibPath + ".2.11.28.6.0");

            try
            {
                result = target.Request(pdu, param) as SnmpV1Packet;
            }
            catch (SnmpException ex)
            {
                Console.WriteLine(ex.Message);
                result = null;
            }
            if (result != null && result.Pdu.ErrorStatus == 0)
            {
                Int32 i = 0;
                // Only the value 1 counts as disabled; any other integer leaves the flag false.
                _SnmpPublicCommunityDisabled = Int32.Parse(result.Pdu.VbList[i].Value.ToString()) == 1;
                i++;
                _SnmpReadOnlyCommunity = result.Pdu.VbList[i].Value.ToString();
                i++;
                // The value arrives as hex byte text with spaces. Once the spaces are removed it
                // is parsed as one hex number. For example, "00 00 01 0F" becomes 0x0000010F,
                // which is 271. More than eight hex digits overflow Int32 and throw.
                Int32 Ssh_Ciphers_Enc = Int32.Parse(result.Pdu.VbList[i].Value.ToString().Replace(" ", String.Empty), System.Globalization.NumberStyles.HexNumber);
                i++;
                Int32 Ssh_Ciphers_Mac = Int32.Parse(result.Pdu.VbList[i].Value.ToString().Replace(" ", String.Empty), System.Globalization.NumberStyles.HexNumber);
                i++;
                Int32 Ssh_Kex = Int32.Parse(result.Pdu.VbList[i].Value.ToString().Replace(" ", String.Empty), System.Globalization.NumberStyles.HexNumber);
                i++;
                Int32 Ssh_Pubkey = Int32.Parse(result.Pdu.VbList[i].Value.ToString().Replace(" ", String.Empty), System.Globalization.NumberStyles.HexNumber);
                i++;
                String Ssh_Hostkey_RSA = result.Pdu.VbList[i].Value.ToString();
                i++;
                String Ssh_Hostkey_DSA = result.Pdu.VbList[i].Value.ToString();
                i++;

                _SshSettings = new SNMP.SshSettings(Ssh_Pubkey, Ssh_Kex, Ssh_Ciphers_Enc, Ssh_Ciphers_Mac, Ssh_Hostkey_RSA, Ssh_Hostkey_DSA);
            }

            // TLS versions
            pdu = new Pdu(PduType.Get);
            // Both this request and the next one write _TlsVersions. When both succeed, the second
            // value is the one kept.
            pdu.VbList.Add(mibPath + ".2.21.18.0");

            try
            {
                result = target.Request(pdu, param) as SnmpV1Packet;
            }
            catch (SnmpException ex)
            {
                Console.WriteLine(ex.Message);
                result = null;
            }
            if (result != null && result.Pdu.ErrorStatus == 0)
            {
                _TlsVersions = Int32.Parse(result.Pdu.VbList[0].Value.ToString());
            }

            pdu = new Pdu(PduType.Get);
            pdu.VbList.Add(mibPath + ".2.21.40.3.0");

            try
            {
                result = target.Request(pdu, param) as SnmpV1Packet;
            }
            catch (SnmpException ex)
            {
                Console.WriteLine(ex.Message);
                result = null;
            }
            if (result != null && result.Pdu.ErrorStatus == 0)
            {
                // Takes the text from character 10 onward. A reply shorter than that makes
                // Substring throw ArgumentOutOfRangeException.
                _TlsVersions = Int32.Parse(result.Pdu.VbList[0].Value.ToString().Substring(10));
            }

            //E-Mail
            pdu = new Pdu(PduType.Get);
            pdu.VbList.Add(mibPath + ".2.27.12.0"); // smtpclient.send.usetls
            pdu.VbList.Add(mibPath + ".2.27.12.0"); // smtpclient.send.authentication

            try
            {
                result = target.Request(pdu, param) as SnmpV1Packet;
            }
            catch (SnmpException ex)
            {
                Console.WriteLine(ex.Message);
                result = null;
            }
            if (result != null)
            {
                if (result.Pdu.ErrorStatus == 0)
                {
                    // Reads the bindings by position: index 0 goes to use-TLS and index 1 to
                    // authentication.
                    _SMTPuseTLS = Int32.Parse(result.Pdu.VbList[0].Value.ToString());
                    _SMTPAuthentication = Int32.Parse(result.Pdu.VbList[1].Value.ToString());
                }
                else
                {
                    // An agent error means the device has no such object, so mail encryption is
                    // treated as unsupported. With no reply at all, the flag stays true.
                    _SupportsMailEncryption = false;
                }
            }

            //Lancapi
            pdu = new Pdu(PduType.Get);
            pdu.VbList.Add(mibPath + ".2.13.6.1.2.1"); // setup.lancapi.connections.instance.admin.transport

            try
            {
                result = target.Request(pdu, param) as SnmpV1Packet;
            }
            catch (SnmpException ex)
            {
                Console.WriteLine(ex.Message);
                result = null;
            }
            if (result != null)
            {
                if (result.Pdu.ErrorStatus == 0)
                {
                    // The raw integer is cast straight to the enum. A value the enum does not
                    // define is still stored, with no error.
                    _Lancapi = (LancapiSettings)Int32.Parse(result.Pdu.VbList[0].Value.ToString());
                }
                else
                {
                    // Same rule as mail. An agent error turns off LANCAPI support, which also
                    // skips the LANCAPI access-list walk below.
                    _SupportsLancapi = false;
                }
            }

            // SNMP Community list
            Oid rootOid = new Oid(mibPath + ".2.7.6.1"); // setup.snmp.community_table
            // lastOid moves forward through the table with GetNext. The walk ends when a returned
            // OID falls outside rootOid, the agent reports an error or no reply is parsed.
            Oid lastOid = (Oid)rootOid.Clone();

            String pre = String.Empty;
            String index_str = String.Empty;

            pdu = new Pdu(PduType.GetNext);
            while (lastOid != null)
            {
                // set up request pdu
                if (pdu.RequestId != 0)
                {
                    // A fresh request id for each GetNext lets the library match the reply to this
                    // request.
                    pdu.RequestId += 1; // increase request Id
                }

                pdu.VbList.Clear(); // Remove all variables in the Pdu
                pdu.VbList.Add(lastOid);

                result = target.Request(pdu, param) as SnmpV1Packet;

                // if result is null then agent didn't reply or we couldn't parse the reply.
                if (result != null)
                {
                    // ErrorStatus other then 0 is an error returned by the Agent - see SnmpConstants for error definitions
                    if (result.Pdu.ErrorStatus != 0)
                    {
                        // agent reported an error with the request
                        Console.WriteLine("Error in SNMP reply. Error {0} index {1}", result.Pdu.ErrorStatus, result.Pdu.ErrorIndex);
                        lastOid = null;
                        break;
                    }
                    else
                    {
                        // Walk through returned variable bindings
                        foreach (Vb v in result.Pdu.VbList)
                        {
                            // Check that retrieved Oid is "child" of the root OID
                            if (rootOid.IsRootOf(v.Oid))
                            {
                                // The offset is tied to the length of the root suffix after
                                // mibPath, so index_str begins with the table column number.
                                // Changing the root means changing this offset too. pre drops the
                                // column digit, so the same row gives the same key in every
                                // column.
                                index_str = v.Oid.ToString().Substring(mibPath.Length + 8);
                                pre = index_str.Substring(1);
                                // GetNext returns rows in OID order, so all column-1 entries are
                                // created before columns 2 and 3 look them up. Column 2 or 3
                                // without a matching column-1 row throws KeyNotFoundException. A
                                // repeated column-1 key throws ArgumentException.
                                if (index_str.StartsWith("1."))
                                {
                                    _Access_List.Add(pre, new AccessListEntry(v.Value.ToString()));
                                }
                                else if (index_str.StartsWith("2."))
                                {
                                    // The netmask is taken only when the value's type is IP
                                    // address, and the tag only when it is a 32-bit integer. Other
                                    // types are skipped, which leaves the entry's default.
                                    if (SnmpConstants.GetTypeName(v.Value.Type) == "IPAddress")
                                    {
                                        _Access_List[pre].Netmask = v.Value.ToString();
                                    }
                                }
                                else if (index_str.StartsWith("3."))
                                {
                                    if (SnmpConstants.GetTypeName(v.Value.Type) == "Integer32")
                                    {
                                        _Access_List[pre].Tag = Int32.Parse(v.Value.ToString());
                                    }
                                }
                                // Saving the last OID is what moves the next GetNext forward.
                                // Without it the walk would request the same OID again.
                                lastOid = v.Oid;
                            }
                            else
                            {
                                // we have reached the end of the requested MIB tree. Set lastOid to null and exit loop
                                lastOid = null;
                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine("No response received from SNMP agent.");
                    lastOid = null;
                }
            }

            if (_SupportsLancapi)
            {
                // The same walk and the same column rules as the community table, applied to the
                // LANCAPI access list.
                rootOid = new Oid(mibPath + ".2.13.1");
                lastOid = (Oid)rootOid.Clone();

                pre = String.Empty;
                index_str = String.Empty;

                pdu = new Pdu(PduType.GetNext);
                while (lastOid != null)
                {
                    // set up request pdu
                    if (pdu.RequestId != 0)
                    {
                        pdu.RequestId += 1; // increase request Id
                    }

                    pdu.VbList.Clear(); // Remove all variables in the Pdu
                    pdu.VbList.Add(lastOid);

                    result = target.Request(pdu, param) as SnmpV1Packet;

                    // if result is null then agent didn't reply or we couldn't parse the reply.
                    if (result != null)
                    {
                        // ErrorStatus other then 0 is an error returned by the Agent - see SnmpConstants for error definitions
                        if (result.Pdu.ErrorStatus != 0)
                        {
                            // agent reported an error with the request
                            Console.WriteLine("Error in SNMP reply. Error {0} index {1}", result.Pdu.ErrorStatus, result.Pdu.ErrorIndex);
                            lastOid = null;
                            break;
                        }
                        else
                        {
                            // Walk through returned variable bindings
                            foreach (Vb v in result.Pdu.VbList)
                            {
                                // Check that retrieved Oid is "child" of the root OID
                                if (rootOid.IsRootOf(v.Oid))
                                {
                                    // This offset is tied to the root suffix just as in the
                                    // community walk, so the two must change together.
                                    index_str = v.Oid.ToString().Substring(mibPath.Length + 9);
                                    pre = index_str.Substring(1);
                                    if (index_str.StartsWith("1."))
                                    {
                                        _Lancapi_Access_List.Add(pre, new AccessListEntry(v.Value.ToString()));
                                    }
                                    else if (index_str.StartsWith("2."))
                                    {
                                        if (SnmpConstants.GetTypeName(v.Value.Type) == "IPAddress")
                                        {
                                            _Lancapi_Access_List[pre].Netmask = v.Value.ToString();
                                        }
                                    }
                                    else if (index_str.StartsWith("3."))
                                    {
                                        if (SnmpConstants.GetTypeName(v.Value.Type) == "Integer32")
                                        {
                                            _Lancapi_Access_List[pre].Tag = Int32.Parse(v.Value.ToString());
                                        }
                                    }
                                    lastOid = v.Oid;
                                }
                                else
                                {
                                    // we have reached the end of the requested MIB tree. Set lastOid to null and exit loop
                                    lastOid = null;
                                }
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine("No response received from SNMP agent.");
                        lastOid = null;
                    }
                }
            }

            // HTTPS/Telnet
            rootOid = new Oid(mibPath + ".2.11.15.1"); // other.accessstate
            lastOid = (Oid)rootOid.Clone();

            pre = String.Empty;
            index_str = String.Empty;

            pdu = new Pdu(PduType.GetNext);
            while (lastOid != null)
            {
                // set up request pdu
                if (pdu.RequestId != 0)
                {
                    pdu.RequestId += 1; // increase request Id
                }

                pdu.VbList.Clear(); // Remove all variables in the Pdu
                pdu.VbList.Add(lastOid);

                result = target.Request(pdu, param) as SnmpV1Packet;

                // if result is null then agent didn't reply or we couldn't parse the reply.
                if (result != null)
                {
                    // ErrorStatus other then 0 is an error returned by the Agent - see SnmpConstants for error definitions
                    if (result.Pdu.ErrorStatus != 0)
                    {
                        // agent reported an error with the request
                        Console.WriteLine("Error in SNMP reply. Error {0} index {1}", result.Pdu.ErrorStatus, result.Pdu.ErrorIndex);
                        lastOid = null;
                        break;
                    }
                    else
                    {
                        // Walk through returned variable bindings
                        foreach (Vb v in result.Pdu.VbList)
                        {
                            // Check that retrieved Oid is "child" of the root OID
                            if (rootOid.IsRootOf(v.Oid))
                            {
                                // index_str is read one character at a time. Character 0 is the
                                // service row and character 2 is the interface column, so both
                                // must be single digits.
                                index_str = v.Oid.ToString().Substring(mibPath.Length + 10);
                                // Rows 0 and 1 are skipped. Rows 2 to 8 map to array slots 0 to 6,
                                // and a higher row would overrun the seven-element arrays.
                                if (Int32.Parse(index_str[0].ToString()) > 1)
                                {
                                    switch (Int32.Parse(index_str[2].ToString()))
                                    {
                                        case 1: //telnet.lan
                                            // The raw access value is turned into its index
                                            // through _Access_Table before it is stored.
                                            _AccessTable_LAN[Int32.Parse(index_str[0].ToString()) - 2] = _Access_Table[Int32.Parse(v.Value.ToString())];
                                            break;
                                        case 2: //telnet.wan
                                            _AccessTable_WAN[Int32.Parse(index_str[0].ToString()) - 2] = _Access_Table[Int32.Parse(v.Value.ToString())];
                                            break;
                                        case 3: //telnet.airlan
                                            _AccessTable_WLAN[Int32.Parse(index_str[0].ToString()) - 2] = _Access_Table[Int32.Parse(v.Value.ToString())];
                                            // Any WLAN column in the table marks the device as
                                            // having wireless, even when its value is 0.
                                            _SupportsWlan = true;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                lastOid = v.Oid;
                            }
                            else
                            {
                                // we have reached the end of the requested MIB tree. Set lastOid to null and exit loop
                                lastOid = null;
                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine("No response received from SNMP agent.");
                    lastOid = null;
                }
            }
            // The dictionaries are copied into arrays so the properties return plain arrays.
            // Dictionary value order is not specified, so callers should not rely on entry order.
            _AccessList = new AccessListEntry[_Access_List.Values.Count];
            _Access_List.Values.CopyTo(_AccessList, 0);

            _LancapiAccessList = new AccessListEntry[_Lancapi_Access_List.Values.Count];
            _Lancapi_Access_List.Values.CopyTo(_LancapiAccessList, 0);
            // Close UDP connection
            target.Close();
            // Reached even if the walks found nothing, so the access arrays may be empty and the
            // tables all zero.
            return true;
        }
    }
}
