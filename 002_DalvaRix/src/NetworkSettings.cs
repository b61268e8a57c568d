/*
 * Enums with fixed numeric values: LANCAPI direction modes, and protocols such as Telnet, HTTP and
 * SSH.
 */
namespace DalvaRix
{
    public enum LancapiSettings
    {
        Disabled = 0,
        Both = 1,
        Outgoing = 2,
        Incoming = 3
    }

    public enum ProtocolSettings
    {
        Telnet = 0,
        Tftp = 1,
        Http = 2,
        Snmp = 3,
        Https = 4,
        TelnetSsl = 5,
        Ssh = 6
    }
}
