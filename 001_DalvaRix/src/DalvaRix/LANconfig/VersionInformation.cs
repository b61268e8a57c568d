/*
 * Parses a version string into integer major and minor parts, each defaulting to 0, and prints
 * them back as "major.minor".
 */
using System;

namespace DalvaRix.LANconfig
{
    class VersionInformation
    {
        int _Major;
        int _Minor;

        public VersionInformation()
        {
            _Major = 0;
            _Minor = 0;
        }

        public VersionInformation(string Version)
        {
            _Major = 0;
            _Minor = 0;

            // Only the first two dot-separated parts are read, so "3.10.2" gives 3 and 10. A part
            // that fails to parse, as in "3." or "x.5", becomes 0 because TryParse writes 0 on
            // failure. Version must not be null, since Contains is called on it.
            if (Version.Contains("."))
            {
                Int32.TryParse(Version.Split('.')[0], out _Major);
                Int32.TryParse(Version.Split('.')[1], out _Minor);
            }
            else
            {
                Int32.TryParse(Version, out _Major);
            }
        }

        public int Minor
        {
            get
            {
                return _Minor;
            }
        }

        public int Major
        {
            get
            {
                return _Major;
            }
        }
  
        public override string ToString()
        {
            return Major.ToString() + "." + Minor.ToString();
        }
    }
}
