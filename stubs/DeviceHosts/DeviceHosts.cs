// Stand-in for a device (router) as keycheck sees it; the device itself is not rebuilt. On
// 127.0.0.1 it shows the default SSL certificate on port 443 and drops SSH connections on port 22.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    public static class DeviceHosts
    {
        /// <summary>
        /// A self-signed certificate that carries keycheck's DefaultSSL_SHA2_PublicKey, made with
        /// "openssl x509 -req -signkey any.key -force_pubkey default.pem". Its private key is not
        /// to be had, so the TLS handshake stops after the certificate.
        /// </summary>
        const string DefaultCertificate = "MIICuzCCAaMCFAQfQ3+kCVaTMFeVJTmeSjXIotniMA0GCSqGSIb3DQEBCwUAMBkxFzAVBgNVBAMMDmRlZmF1bHQtZGV2aWNlMCAXDTI2MTIxMzIyMzUwNFoYDzIxMjYxMTE5MjIzNTA0WjAZMRcwFQYDVQQDDA5kZWZhdWx0LWRldmljZTCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAK2Kgt5FS5v00pJlPw0cO57OL5E+ffL0AmY0juABykm57rBhMBYpN6D0FBjU68Bf8O6K4LXgDipHQ5VAiI6z5btxb485sQOyuuGbikXoRIZ8YFdtEmlZHpvm8a6dkhjIH86LA8zmKPy1G66Q8fMsQVgP3Ql4Idx+GwCWBXX5YlB77wQf2jpdXwDbJdMRVdzqWJNiisDihts7nDWkCcV7rCp6AYNnf09bFgTT97iLZq3f8RvPK5awY6OC8cKhZZvNzHmU/hL/0neYgzrnU7Rc2SMXTIh7+MD4wE2FUbVH0GE9ttBrW4ON/GQ/cxALlN+r2ET4E6eSFEjOkWWc3dOLyIsCAwEAATANBgkqhkiG9w0BAQsFAAOCAQEAL7mJP6K0P1SHUK/+J2hDSYfOlE2Ri5dDv6m7U8Kmg1QFmFT6JOIj0lif33KPwYHHmIf4XeZrakSMNNWRbVKg2iShZVCh0FBiK3H5SJ/T7wd7RscZXExpTUxtVYHJ8MPh0IAm49z9gtgtE5cRzejok+E1Q5ThdB/q7wWXRe7gpoDZskOjWnAu3x54RP9wXSs8X4WyGH+auVHbqTgQIpKdGQIYDZkYMF2idqoliEvv2GcbZvRFaMnyl4p+Uo2LCVqG+FmbOPsxaatk7eSNWIkBxiDhO5bxGTSDXccoJZCBExzJLq0bQGjrkdU+Ki4SaF37+kNEvxX8RM4T8pEF0LDoUA==";

        public static void Start()
        {
            Listen(443, AnswerClientHello);
            Listen(22, stream => { });
        }

        static void Listen(int port, Action<NetworkStream> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        try
                        {
                            serve(client.GetStream());
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Reads the ClientHello and answers with ServerHello (RSA key exchange, so no signed key
        /// exchange follows), Certificate and ServerHelloDone in one record.
        /// </summary>
        static void AnswerClientHello(NetworkStream stream)
        {
            byte[] header = ReadExactly(stream, 5);
            byte[] hello = ReadExactly(stream, header[3] << 8 | header[4]);
            int at = 4 + 2 + 32;
            at += 1 + hello[at];
            int suitesEnd = at + 2 + (hello[at] << 8 | hello[at + 1]);
            int suite = 0x002F;
            for (int i = at + 2; i < suitesEnd; i += 2)
            {
                if ((hello[i] << 8 | hello[i + 1]) == 0x009C)
                {
                    suite = 0x009C;
                }
            }

            byte[] certificate = Convert.FromBase64String(DefaultCertificate);
            MemoryStream handshake = new MemoryStream();
            byte[] serverHello = new byte[2 + 32 + 1 + 2 + 1];
            new Random().NextBytes(serverHello);
            serverHello[0] = 3;
            serverHello[1] = Math.Min(hello[5], (byte)3);
            serverHello[34] = 0;
            serverHello[35] = (byte)(suite >> 8);
            serverHello[36] = (byte)suite;
            serverHello[37] = 0;
            WriteMessage(handshake, 2, serverHello);
            MemoryStream chain = new MemoryStream();
            WriteLength(chain, certificate.Length + 3);
            WriteLength(chain, certificate.Length);
            chain.Write(certificate, 0, certificate.Length);
            WriteMessage(handshake, 11, chain.ToArray());
            WriteMessage(handshake, 14, new byte[0]);

            byte[] body = handshake.ToArray();
            byte[] record = { 22, 3, serverHello[1], (byte)(body.Length >> 8), (byte)body.Length };
            stream.Write(record, 0, record.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
            // Gives the client time to read the answer before the connection closes.
            Thread.Sleep(500);
        }

        static void WriteMessage(MemoryStream handshake, byte type, byte[] body)
        {
            handshake.WriteByte(type);
            WriteLength(handshake, body.Length);
            handshake.Write(body, 0, body.Length);
        }

        static void WriteLength(MemoryStream stream, int length)
        {
            stream.WriteByte((byte)(length >> 16));
            stream.WriteByte((byte)(length >> 8));
            stream.WriteByte((byte)length);
        }

        static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new IOException("connection closed");
                }
                read += n;
            }
            return buffer;
        }
    }
}
