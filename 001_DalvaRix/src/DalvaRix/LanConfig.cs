/*
 * Finds an INI-style lanconf.ini and reads two things from it: program settings (version, a
 * protocol bit mask and a TFTP flag) and a list of devices built from name and parameter lines.
 * Both readers choose the file through the same fallback chain and store the result in _Path, so a
 * later call starts from whatever an earlier one found. GetSettings fills the fields behind the
 * SSH, TFTP, HTTP, HTTPS, Version and CheckByTftp properties. Before it runs, those properties
 * report SSH true, the other protocols false, CheckByTftp false and version 0.0.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using DalvaRix.LANconfig;

namespace DalvaRix
{
    class LanConfig
    {
        /// <summary>
        /// Three candidate locations for the same file: the machine-wide application data folder,
        /// the per-user one, and Program Files (x86).
        /// </summary>
        string _OldPath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\IXVAZA\\LANconfig\\lanconf.ini";
        string _Path = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\IXVAZA\\LANconfig\\lanconf.ini";
        string _ProgramFilesPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86) + "\\IXVAZA\\LANconfig\\lanconf.ini";
        VersionInformation _Version = new VersionInformation();

        /// <summary>
        /// These are bit values that are matched against the ComProtocolsAllowed mask. LcHttp
        /// combines bits 1 and 3, that is 2 | 8 = 10, so it shares bit 3 with LcNoSsh.
        /// </summary>
        private enum LCProtocols
        {
            LcSSh = 0,
            LcTftp = 1 << 0,
            LcHttps = 1 << 2,
            LcNoSsh = 1 << 3,
            LcHttp = 1 << 1 | 1 << 3
        }

        bool _CheckByTftp;
        int _Protocols;

        public bool SSH
        {
            get
            {
                // SSH counts as on unless bit 3 (value 8) is set, and a mask of 0 also counts as
                // on. Example: mask 5 (TFTP plus HTTPS) gives 5 & 8 = 0, so SSH is true; mask 8
                // gives false.
                return ((_Protocols & (int)LCProtocols.LcNoSsh) == 0 || _Protocols == 0) ? true : false;
            }
        }

        public bool TFTP
        {
            get
            {
                return ((_Protocols & (int)LCProtocols.LcTftp) > 0) ? true : false;
            }
        }

        public bool HTTP
        {
            get
            {
                // Any overlap with 10 counts, so a mask of 2 and a mask of 8 both make HTTP true.
                // Mask 8 therefore reports HTTP on and SSH off.
                return ((_Protocols & ((int)LCProtocols.LcHttp)) > 0) ? true : false;
            }
        }

        public bool HTTPS
        {
            get
            {
                return ((_Protocols & (int)LCProtocols.LcHttps) > 0) ? true : false;
            }
        }

        public VersionInformation Version
        {
            get
            {
                return _Version;
            }
        }

        public bool CheckByTftp
        {
            get
            {
                return _CheckByTftp;
            }
        }

        public LanConfig()
        {
        }

        /// <summary>
        /// Returns a Device for every parameter line whose address field does not contain "COM".
        /// Any malformed name or parameter line throws away everything collected so far and returns
        /// an empty list. The list is also empty when no candidate file exists.
        /// </summary>
        public ArrayList GetDeviceList()
        {
            string line;
            ArrayList dlist = new ArrayList();
            string IPAddress = string.Empty;
            string DeviceName = string.Empty;

           // The fallback order is the per-user path, then the machine-wide one, then Program
           // Files. _Path is overwritten, so the chosen location stays on the instance and later
           // calls start from it.
           if (!File.Exists(_Path))
                {
                    _Path = _OldPath;
                }

                if (!File.Exists(_Path))
                {
                    _Path = _ProgramFilesPath;
                }

                if (File.Exists(_Path)) 
                {
                    StreamReader r = new StreamReader(_Path);

                    // Lines are processed in file order. DeviceName carries over from the last
                    // _Name line to every _Parameters line that follows it, and it is empty if no
                    // _Name line came first.
                    while ((line = r.ReadLine()) != null)
                    {
                        if (line.Contains("="))
                        {
                            string[] Splits;

                            if (line.Contains("_Name"))
                            {
                                // Exactly one '=' is required, so a name that itself contains '='
                                // counts as malformed.
                                Splits = line.Split('=');
                                if (Splits.Length == 2)
                                {
                                    DeviceName = Splits[1];
                                }
                                else
                                {
                                    // In case of an error, reset the list
                                    r.Close();
                                    return ( new ArrayList() );
                                }
                            }

                            if (line.Contains("_Parameters"))
                            {
                                Splits = line.Split(';');
                                if (Splits.Length > 3)
                                {
                                    IPAddress = Splits[3];
                                }
                                else
                                {
                                    // In case of an error, reset the list
                                    r.Close();
                                    return (new ArrayList());    
                                }

                                // Entries whose address contains "COM" are skipped: no device is
                                // added, but reading continues.
                                if (!IPAddress.Contains("COM"))
                                {
                                    // trim ports in there *before* having an empty string that could be changed by someone who fabricated LANconfing.ini ;-)
                                    if (IPAddress.Split(':').Length == 2)
                                    {
                                        // Only a single colon marks a port; an IPv6 address has
                                        // more and is kept whole.
                                        IPAddress = IPAddress.Split(':')[0];
                                    }

                                    // LANconfig seems to avoid the line break in one of 3 .ini format variantes
                                    // the first protionn is required for usign LNCoP/... for the LANconfig query of sub devices ...
                                    if (IPAddress == string.Empty)
                                    {
                                        // When field 3 is empty, the address is taken from field 7
                                        // instead and used exactly as it stands.
                                        if (Splits.Length > 7)
                                        {
                                            IPAddress = Splits[7];
                                        }
                                        else
                                        {
                                            // In case of an error, reset the list - older versions seem to output empty lines
                                            r.Close();
                                            return (new ArrayList()); 
                                        }
                                    }

                                    dlist.Add(new Device(IPAddress, DeviceName));
                                }
                            }
                        }
                    }

                    r.Close();
                }

            return (dlist);
        }
        
        /// <summary>
        /// Reads the version, the protocol mask and the TFTP flag, counting each line that parses.
        /// It returns true only when the count is exactly 3, and false when no file exists. The
        /// count is per line, not per key, so a repeated key adds to it again.
        /// </summary>
        public bool GetSettings()
        {
            string line;
            int Settings = 0;

            if (!File.Exists(_Path))
            {
                _Path = _OldPath;
            }

            if (!File.Exists(_Path))
            {
                _Path = _ProgramFilesPath;
            }
            
            if (File.Exists(_Path))
            {
                StreamReader r = new StreamReader(_Path);
                
                while ((line = r.ReadLine()) != null)
                {
                    if (line.Contains("="))
                    {
                        string[] Splits;

                        if (line.Contains("VersionApplication"))
                        {
                            Splits = line.Split('=');
                            if (Splits.Length == 2)
                            {
                                // A later VersionApplication line replaces an earlier one.
                                _Version = new VersionInformation(Splits[1]);
                                Settings++;
                            }
                        }

                        if (line.Contains("ComProtocolsAllowed"))
                        {
                            Splits = line.Split('=');
                            // TryParse writes straight into _Protocols and sets it to 0 on
                            // failure. The properties read a mask of 0 as SSH only.
                            if (Splits.Length == 2 && Int32.TryParse(Splits[1], out _Protocols))
                            {
                                Settings++;
                            }
                        }

                        if (line.Contains("CheckByTftp"))
                        {
                            Splits = line.Split('=');
                            int CheckIniTFtp;
                            if (Splits.Length == 2 && Int32.TryParse(Splits[1], out CheckIniTFtp))
                            {
                                // Any non-zero integer counts as true.
                                _CheckByTftp = ((CheckIniTFtp == 0) ? false : true);
                                Settings++;
                            }
                        }
                    }   
                }
                
                r.Close();
            }

            return (Settings == 3);
        }
    }
}
