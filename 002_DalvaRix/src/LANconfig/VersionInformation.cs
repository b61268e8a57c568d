/*
 * Parses a version string into major and minor integers and prints them back as major.minor, using
 * 0 for any part that is missing or not numeric.
 */
using System;

namespace DalvaRix.LANconfig
{
    class VersionInformation
    {
        public VersionInformation()
        {
            _Major = 0;
            _Minor = 0;
        }

        public VersionInformation(string Version)
        {
            _Major = 0;
            _Minor = 0;

            // For "2.5" this gives Major 2 and Minor 5, and for "1.2.3" it gives 1 and 2. For "7"
            // there is no dot, so the result is 7.0. For "x.3" the result is 0.3, because a failed
            // TryParse sets its out value to 0.
            if (Version.Contains("."))
            {
                int.TryParse(Version.Split('.')[0], out _Major);
                int.TryParse(Version.Split('.')[1], out _Minor);
            }
            else
            {
                int.TryParse(Version, out _Major);
            }
        }

        private int _Major;
        private int _Minor;

        public int Minor 
        {
            get { return _Minor; } 
        }

        public int Major
        {
            get { return _Major; }
        }

	public override string ToString()
        {
            return Major.ToString() + "." + Minor.ToString();
        }
    }
}
