/*
 * Pairs an IP address with a device name, both fixed by the constructor and read through
 * getter-only properties.
 */
namespace DalvaRix.LANconfig
{
    class Device
    {
        /// <summary>
        /// Takes the address first and the name second.
        /// </summary>
        public Device(string IPAddress, string DeviceName)
        {
            _IPAddress = IPAddress;
            _DeviceName = DeviceName;
        }

	private string _DeviceName;
        public string DeviceName
        {
            get { return _DeviceName; }
        }

	private string _IPAddress;

        public string IPAddress
        {
            get { return _IPAddress; }
        }
    }
}
