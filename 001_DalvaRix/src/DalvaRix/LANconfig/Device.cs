/*
 * Holds one device read from the configuration file: an address and a display name, both set once
 * in the constructor and exposed read-only.
 */
namespace DalvaRix.LANconfig
{
    class Device
    {
        string _IPAddress;
        string _DeviceName;

        public Device(string IPAddress, string DeviceName)
        {
            _IPAddress = IPAddress;
            _DeviceName = DeviceName;
        }

        public string DeviceName
        {
            get
            {
                return _DeviceName;
            }
        }

        public string IPAddress
        {
            get
            {
                return _IPAddress;
            }
        }
    }
}
