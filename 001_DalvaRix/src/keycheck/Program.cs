/*
 * A console tool that reads the device list from the local configuration file and, for each
 * device, opens an SSH connection and an HTTPS request only to inspect the key material the device
 * offers. The SSH host key fingerprint and the TLS certificate's public key are compared with
 * fixed default values, and a red warning is printed on a match. Main sets the allowed TLS
 * versions and the process-wide certificate callback before any request is made. It then runs
 * GetSettings before GetDeviceList, and it checks no device unless all three settings were read.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Renci.SshNet;
using Renci.SshNet.Common;
using DalvaRix;
using DalvaRix.LANconfig;

namespace keycheck
{
    class Program
    {
        /// <summary>
        /// Compared with the host key fingerprint written as lowercase two-digit hex bytes joined
        /// by colons.
        /// </summary>
        static string DefaultFingerprint = "03:56:e6:52:ee:d2:da:f0:73:b5:df:3d:09:08:54:b7";
        /// <summary>
        /// Base64 forms of public keys; the certificate callback compares the device certificate's
        /// public key with each one.
        /// </summary>
        static string DefaultSSL_SHA1_PublicKey = "MIIBCgKCAQEA5u0zUg1PBVpmw99HffcEqPaGku2M6r3e8NC/+Ph2dTLL1hkJefZXM9NF0BgzMqkkZk6eLdFXf8uAVttfs72kTT/muwr6dOwFeyltVQ7kk66hFQ33E/YQ1L0s1q80Oqil7esoDXY4prcantOZfkTMpuIeZFraKnyCGfsINJtPtssdXltG1vCgGdU3dTiys85MXoY2SqqQhMMQgjDNwzj+cz0GSgg/FT99/unwmZ4fUScLBXdvEzyckwd+8UCVDgXbZMXtKU+g6+SSv9HkDRTvqqX5jPUMpK6Secr1HNwDg/+5GLhgG532onyFnEZnFvet3meMPRVGw3YfktB928RxFQIDAQAB";
        static string DefaultSSL_SHA2_PublicKey = "MIIBCgKCAQEArYqC3kVLm/TSkmU/DRw7ns4vkT598vQCZjSO4AHKSbnusGEwFik3oPQUGNTrwF/w7orgteAOKkdDlUCIjrPlu3FvjzmxA7K64ZuKRehEhnxgV20SaVkem+bxrp2SGMgfzosDzOYo/LUbrpDx8yxBWA/dCXgh3H4bAJYFdfliUHvvBB/aOl1fANsl0xFV3OpYk2KKwOKG2zucNaQJxXusKnoBg2d/T1sWBNP3uItmrd/xG88rlrBjo4LxwqFlm83MeZT+Ev/Sd5iDOudTtFzZIxdMiHv4wPjATYVRtUfQYT220Gtbg438ZD9zEAuU36vYRPgTp5IUSM6RZZzd04vIiwIDAQAB";

        /// <summary>
        /// Prints the text in red, then restores the console colour that was active before.
        /// </summary>
        static void DisplayErr(string text)
        {
            ConsoleColor orgFGColor = System.Console.ForegroundColor;

            System.Console.ForegroundColor = ConsoleColor.Red;
            System.Console.WriteLine(text);
            System.Console.ForegroundColor = orgFGColor;
        }

        /// <summary>
        /// Runs for every HTTPS request in the process. It only inspects the public key and warns
        /// if it is a default one. Returning false rejects every certificate, so each request that
        /// reaches this point ends in a WebException with status TrustFailure.
        /// </summary>
        private static bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            string publicKey = Convert.ToBase64String(certificate.GetPublicKey());
            
            if ((publicKey.Equals(DefaultSSL_SHA1_PublicKey)) || (publicKey.Equals(DefaultSSL_SHA2_PublicKey)))
            {
                DisplayErr(" WARNING: [SSL] Default SSL certificate installed (" + certificate.Issuer.ToString() + ", valid till " + certificate.GetExpirationDateString());
            }
            
            return false;
        }

        static void SshHostKeyReceived(object sender, HostKeyEventArgs HostKey)
        {
            StringBuilder fingerprint = new StringBuilder();

            // Example: the bytes 0x03 and 0x56 become "03:56:". The trailing colon is cut off
            // before the comparison.
            foreach (byte b in HostKey.FingerPrint)
            {
                fingerprint.AppendFormat("{0:x2}:", b);
            }

            if (fingerprint.ToString().Substring(0, fingerprint.Length - 1) == DefaultFingerprint)
            {
                DisplayErr(" WARNING: [SSH] Default SSH key installed!");
            }
        }

        /// <summary>
        /// Builds an https URL for the address and requests it only so that the certificate
        /// callback sees the device's certificate.
        /// </summary>
        static void CheckSslCertHash(string IP)
        {
            string URL = "https://";

            IPAddress pAddress;

            if (IPAddress.TryParse(IP, out pAddress))
            {
                switch (pAddress.AddressFamily)
                {
                    case System.Net.Sockets.AddressFamily.InterNetwork:
                        URL += IP;
                        break;
                    case System.Net.Sockets.AddressFamily.InterNetworkV6:
                        URL += "[" + IP + "]";
                        break;
                    default:
                        return;
                }
            }
            else
            {
                // A string that is not an IP literal is appended unchanged, as a host name.
                URL += IP;
            }

            try
            {
                WebRequest.Create(URL).GetResponse();
            } 
            catch (WebException e)
            {
                // TrustFailure is the expected outcome, because the callback rejects every
                // certificate. Only other statuses are reported as a connection error.
                if (e.Status != WebExceptionStatus.TrustFailure)
                {
                    System.Console.WriteLine(" ERROR: [SSL] could not establish SSL connection to device!");
                }
            }
        }

        static void CheckSshFingerprint(string IpAddress)
        {

            // Connects as "root" with keyboard-interactive authentication and a 5 second timeout.
            // The host key event fires during the handshake, so the fingerprint is checked whether
            // or not login succeeds.
            KeyboardInteractiveConnectionInfo connectionInfo = new KeyboardInteractiveConnectionInfo(IpAddress, "root");
            connectionInfo.Timeout = TimeSpan.FromSeconds(5);

            SshClient sshclient = new SshClient(connectionInfo);

            sshclient.HostKeyReceived += SshHostKeyReceived;
            // Connection, socket and timeout failures print an error. Any other exception falls to
            // the empty catch below and is ignored.
            try
            {
                sshclient.Connect();
                sshclient.Disconnect();
            }
            catch (Exception e) when (e is SshConnectionException || e is SocketException || e is SshOperationTimeoutException)
            {
                System.Console.WriteLine(" ERROR: [SSH] could not establish SSH connection to device!");
            }
            catch ( Exception )
            {
            }
            sshclient.Dispose();
        }

        static void Main(string[] args)
        {

            // Allows TLS 1.0, 1.1 and 1.2 for the HTTPS checks.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // This must be registered before the first request, because it applies to every
            // WebRequest this process makes.
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ServerCertificateValidationCallback);

            System.Console.WriteLine("LCSW key check tool (C) 2015 Alex Sample\n");

            LanConfig lc = new LanConfig();

            // GetSettings also settles the file location stored in lc, which GetDeviceList then
            // starts from.
            if (lc.GetSettings())
            {
                foreach (Device d in lc.GetDeviceList())
                {
                    // Each device gets the SSH check first and the HTTPS check second, one device
                    // at a time.
                    System.Console.WriteLine("Checking " + d.IPAddress + " (" + d.DeviceName + ")");

                    CheckSshFingerprint(d.IPAddress);

                    CheckSslCertHash(d.IPAddress);
                }

                System.Console.WriteLine("DONE.");
            }
            else
            {
                System.Console.WriteLine("No LANconfig installation found!");
            }
        }
    }
}
