/*
 * An access list entry whose IP address is fixed at construction, while code in the same assembly
 * can set Netmask and Tag freely.
 */
namespace DalvaRix.SNMP
{
    public class AccessListEntry
    {
        public AccessListEntry(string IpAddress)
        {
            _IpAddress = IpAddress;
        } 

        private string _IpAddress;

        public string IpAddress
        {
            get { return _IpAddress; }
        }

        internal string Netmask;
        internal int Tag;
    }
}
