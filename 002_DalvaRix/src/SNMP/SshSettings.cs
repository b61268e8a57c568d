/*
 * Holds SSH settings: four integers for host key algorithms, DH groups, ciphers and MACs, plus the
 * minimum and maximum host key lengths kept as strings. Every value is set once by the constructor
 * and read through getter-only properties.
 */
namespace DalvaRix.SNMP
{
    public class SshSettings
    {
        /// <summary>
        /// The integers stay at 0 and both lengths stay as empty strings.
        /// </summary>
        public SshSettings()
        {
         
        }

        /// <summary>
        /// The lengths are stored as given, so a null argument replaces the empty-string default.
        /// </summary>
        public SshSettings(int HostkeyAlgorithms, int DhGroups, int Ciphers, int MACs, string MinHostkeyLen, string MaxHostkeyLen)
        {
            _HostkeyAlgorithms = HostkeyAlgorithms;
            _DhGroups = DhGroups;
            _Ciphers = Ciphers;
            _MACs = MACs;
            _MinHostkeyLen = MinHostkeyLen;
            _MaxHostkeyLen = MaxHostkeyLen;
        }

	private string _MinHostkeyLen = string.Empty;
        public string MinHostkeyLen
        {
            get { return _MinHostkeyLen; }
        }

	private string _MaxHostkeyLen = string.Empty;
        /// <summary>
        /// The public name is MaxHostkeyLength, while the field and the constructor parameter use
        /// MaxHostkeyLen.
        /// </summary>
        public string MaxHostkeyLength
        {
            get { return _MaxHostkeyLen; }
        }

	private int _HostkeyAlgorithms;
        public int HostkeyAlgorithms
        {
            get { return _HostkeyAlgorithms; }
        }

	private int _DhGroups;
        public int DhGroups
        {
            get { return _DhGroups; }
        }

	private int _Ciphers;
        public int Ciphers
        {
            get { return _Ciphers; }
        }

        private int _MACs;
        public int MACs
        {
            get { return _MACs; }
        }
    }
}
