// Stand-in for the SNMP#NET library (SnmpSharpNet), which no registry here serves: SNMPv1 Get and
// GetNext over UDP with BER encoding, holding only the members that DalvaRix calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SnmpSharpNet
{
    /// <summary>
    /// Only SNMPv1 is declared in this stub; SnmpSharpNet also has Ver2 and Ver3.
    /// </summary>
    public enum SnmpVersion
    {
        Ver1 = 0
    }

    /// <summary>
    /// The BER tags of the PDUs.
    /// </summary>
    public enum PduType : byte
    {
        /// <summary>
        /// SnmpSharpNet also defines Set, GetBulk and trap PDU types, which this stub lacks.
        /// </summary>
        Get = 0xA0,
        GetNext = 0xA1,
        Response = 0xA2
    }

    public class SnmpException : Exception
    {
        public SnmpException(string message) : base(message)
        {
        }
    }

    public static class SnmpConstants
    {
        /// <summary>
        /// Names the BER tag of a value.
        /// </summary>
        public static string GetTypeName(byte type)
        {
            switch (type)
            {
                case 0x02: return "Integer32";
                case 0x04: return "OctetString";
                case 0x05: return "Null";
                case 0x06: return "ObjectId";
                case 0x40: return "IPAddress";
                default: return "Unknown";
            }
        }
    }

    /// <summary>
    /// A value of a variable binding; Type is its BER tag and Content its encoded bytes.
    /// </summary>
    public abstract class AsnType
    {
        protected AsnType(byte type)
        {
            Type = type;
        }

        public byte Type { get; private set; }

        internal abstract byte[] Content { get; }

        internal static AsnType Decode(byte type, byte[] content)
        {
            switch (type)
            {
                case 0x02: return new Integer32(BerReader.ToInteger(content));
                case 0x05: return new Null();
                case 0x06: return new Oid(content);
                case 0x40: return new IpAddress(content);
                // Counter32, Gauge32, TimeTicks and any other tag become an OctetString carrying
                // that tag here, whereas SnmpSharpNet decodes each of them to its own class.
                default: return new OctetString(content, type);
            }
        }
    }

    public class Integer32 : AsnType
    {
        private int _Value;

        public Integer32(int value) : base(0x02)
        {
            _Value = value;
        }

        /// <summary>
        /// Two's complement, big-endian, without redundant leading bytes.
        /// </summary>
        internal override byte[] Content
        {
            get
            {
                List<byte> bytes = BitConverter.GetBytes(_Value).Reverse().ToList();
                while (bytes.Count > 1 && ((bytes[0] == 0 && bytes[1] < 0x80) || (bytes[0] == 0xFF && bytes[1] >= 0x80)))
                {
                    bytes.RemoveAt(0);
                }
                return bytes.ToArray();
            }
        }

        public override string ToString()
        {
            return _Value.ToString();
        }
    }

    public class Null : AsnType
    {
        public Null() : base(0x05)
        {
        }

        internal override byte[] Content { get { return new byte[0]; } }

        public override string ToString()
        {
            return "Null";
        }
    }

    public class IpAddress : AsnType
    {
        private byte[] _Address;

        internal IpAddress(byte[] address) : base(0x40)
        {
            _Address = address;
        }

        internal override byte[] Content { get { return _Address; } }

        public override string ToString()
        {
            return string.Join(".", _Address);
        }
    }

    /// <summary>
    /// Also holds, with their own tag, values of types this stand-in does not know.
    /// </summary>
    public class OctetString : AsnType
    {
        private byte[] _Data;

        public OctetString(string value) : this(Encoding.UTF8.GetBytes(value), 0x04)
        {
        }

        internal OctetString(byte[] data, byte type) : base(type)
        {
            _Data = data;
        }

        internal override byte[] Content { get { return _Data; } }

        /// <summary>
        /// The text when every byte is printable, else the bytes as two-digit hex joined by
        /// spaces, e.g. "00 00 01 0F".
        /// </summary>
        public override string ToString()
        {
            if (_Data.All(b => b >= 0x20 && b < 0x7F))
            {
                return Encoding.ASCII.GetString(_Data);
            }
            return string.Join(" ", _Data.Select(b => b.ToString("X2")));
        }
    }

    public class Oid : AsnType
    {
        private uint[] _Parts;

        /// <summary>
        /// Takes the dotted form, with or without a leading dot.
        /// </summary>
        public Oid(string value) : base(0x06)
        {
            _Parts = value.TrimStart('.').Split('.').Select(uint.Parse).ToArray();
        }

        internal Oid(byte[] content) : base(0x06)
        {
            List<uint> parts = new List<uint>();
            uint part = 0;
            foreach (byte b in content)
            {
                part = part << 7 | (uint)(b & 0x7F);
                if (b < 0x80)
                {
                    if (parts.Count == 0)
                    {
                        parts.Add(Math.Min(part / 40, 2));
                        part -= parts[0] * 40;
                    }
                    parts.Add(part);
                    part = 0;
                }
            }
            _Parts = parts.ToArray();
        }

        internal override byte[] Content
        {
            get
            {
                List<byte> bytes = new List<byte>();
                for (int i = 1; i < _Parts.Length; i++)
                {
                    uint part = i == 1 ? _Parts[0] * 40 + _Parts[1] : _Parts[i];
                    List<byte> encoded = new List<byte> { (byte)(part & 0x7F) };
                    for (part >>= 7; part > 0; part >>= 7)
                    {
                        encoded.Insert(0, (byte)(part & 0x7F | 0x80));
                    }
                    bytes.AddRange(encoded);
                }
                return bytes.ToArray();
            }
        }

        public object Clone()
        {
            return new Oid(ToString());
        }

        /// <summary>
        /// True when the other OID lies below this one.
        /// </summary>
        public bool IsRootOf(Oid leaf)
        {
            return leaf._Parts.Length > _Parts.Length && _Parts.SequenceEqual(leaf._Parts.Take(_Parts.Length));
        }

        /// <summary>
        /// Dotted, without a leading dot.
        /// </summary>
        public override string ToString()
        {
            return string.Join(".", _Parts);
        }
    }

    /// <summary>
    /// A variable binding: an OID and its value.
    /// </summary>
    public class Vb
    {
        public Vb(Oid oid, AsnType value)
        {
            Oid = oid;
            Value = value;
        }

        public Oid Oid { get; private set; }

        public AsnType Value { get; private set; }
    }

    public class VbCollection : IEnumerable<Vb>
    {
        private List<Vb> _Vbs = new List<Vb>();

        public Vb this[int index] { get { return _Vbs[index]; } }

        public int Count { get { return _Vbs.Count; } }

        /// <summary>
        /// Adds the OID with a Null value, as a request asks for it.
        /// </summary>
        public void Add(string oid)
        {
            Add(new Oid(oid));
        }

        public void Add(Oid oid)
        {
            _Vbs.Add(new Vb(oid, new Null()));
        }

        internal void Add(Vb vb)
        {
            _Vbs.Add(vb);
        }

        public void Clear()
        {
            _Vbs.Clear();
        }

        public IEnumerator<Vb> GetEnumerator()
        {
            return _Vbs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Pdu
    {
        public Pdu(PduType type)
        {
            Type = type;
            VbList = new VbCollection();
        }

        public PduType Type { get; private set; }

        /// <summary>
        /// 0 until the PDU is sent; UdpTarget then gives it a fresh id.
        /// </summary>
        public int RequestId { get; set; }

        public int ErrorStatus { get; internal set; }

        public int ErrorIndex { get; internal set; }

        public VbCollection VbList { get; private set; }
    }

    public class AgentParameters
    {
        public AgentParameters(SnmpVersion version, OctetString community)
        {
            Version = version;
            Community = community;
        }

        public SnmpVersion Version { get; private set; }

        public OctetString Community { get; private set; }
    }

    public class SnmpV1Packet
    {
        public Pdu Pdu { get; private set; }

        internal static byte[] Encode(AgentParameters param, Pdu pdu)
        {
            MemoryStream vbs = new MemoryStream();
            foreach (Vb vb in pdu.VbList)
            {
                WriteTlv(vbs, 0x30, Tlv(vb.Oid.Type, vb.Oid.Content).Concat(Tlv(vb.Value.Type, vb.Value.Content)).ToArray());
            }
            MemoryStream body = new MemoryStream();
            foreach (int number in new[] { pdu.RequestId, pdu.ErrorStatus, pdu.ErrorIndex })
            {
                WriteTlv(body, 0x02, new Integer32(number).Content);
            }
            WriteTlv(body, 0x30, vbs.ToArray());
            MemoryStream message = new MemoryStream();
            WriteTlv(message, 0x02, new Integer32((int)param.Version).Content);
            WriteTlv(message, 0x04, param.Community.Content);
            WriteTlv(message, (byte)pdu.Type, body.ToArray());
            return Tlv(0x30, message.ToArray());
        }

        internal static SnmpV1Packet Decode(byte[] data)
        {
            BerReader message = new BerReader(new BerReader(data).Read(0x30));
            message.Read(0x02);
            message.Read(0x04);
            byte type;
            BerReader body = new BerReader(message.Read(out type));
            Pdu pdu = new Pdu((PduType)type);
            pdu.RequestId = body.ReadInteger();
            pdu.ErrorStatus = body.ReadInteger();
            pdu.ErrorIndex = body.ReadInteger();
            BerReader vbs = new BerReader(body.Read(0x30));
            while (vbs.More)
            {
                BerReader vb = new BerReader(vbs.Read(0x30));
                Oid oid = new Oid(vb.Read(0x06));
                byte valueType;
                byte[] value = vb.Read(out valueType);
                pdu.VbList.Add(new Vb(oid, AsnType.Decode(valueType, value)));
            }
            SnmpV1Packet packet = new SnmpV1Packet();
            packet.Pdu = pdu;
            return packet;
        }

        static byte[] Tlv(byte type, byte[] content)
        {
            MemoryStream stream = new MemoryStream();
            WriteTlv(stream, type, content);
            return stream.ToArray();
        }

        static void WriteTlv(MemoryStream stream, byte type, byte[] content)
        {
            stream.WriteByte(type);
            if (content.Length < 0x80)
            {
                stream.WriteByte((byte)content.Length);
            }
            else
            {
                byte[] length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                stream.WriteByte((byte)(0x80 | length.Length));
                stream.Write(length, 0, length.Length);
            }
            stream.Write(content, 0, content.Length);
        }
    }

    /// <summary>
    /// Reads BER type-length-value items one after another.
    /// </summary>
    internal class BerReader
    {
        private byte[] _Data;
        private int _Position;

        public BerReader(byte[] data)
        {
            _Data = data;
        }

        public bool More { get { return _Position < _Data.Length; } }

        public byte[] Read(out byte type)
        {
            type = _Data[_Position++];
            int length = _Data[_Position++];
            if (length >= 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = length << 8 | _Data[_Position++];
                }
            }
            byte[] content = new byte[length];
            Array.Copy(_Data, _Position, content, 0, length);
            _Position += length;
            return content;
        }

        public byte[] Read(byte expected)
        {
            byte type;
            byte[] content = Read(out type);
            if (type != expected)
            {
                throw new SnmpException("Unexpected BER type " + type + ", wanted " + expected);
            }
            return content;
        }

        public int ReadInteger()
        {
            return ToInteger(Read(0x02));
        }

        /// <summary>
        /// Two's complement, big-endian.
        /// </summary>
        public static int ToInteger(byte[] content)
        {
            long value = content.Length > 0 && content[0] >= 0x80 ? -1 : 0;
            foreach (byte b in content)
            {
                value = value << 8 | b;
            }
            return (int)value;
        }
    }

    /// <summary>
    /// An SNMP agent at an address and port, asked over UDP.
    /// </summary>
    public class UdpTarget
    {
        private static Random _Ids = new Random();
        private UdpClient _Socket;
        private IPEndPoint _Agent;
        private int _Timeout;
        private int _Retry;

        /// <summary>
        /// Waits timeout milliseconds for each reply and sends a request up to retry more times.
        /// </summary>
        public UdpTarget(IPAddress peer, int port, int timeout, int retry)
        {
            _Agent = new IPEndPoint(peer, port);
            _Timeout = timeout;
            _Retry = retry;
            _Socket = new UdpClient(peer.AddressFamily);
        }

        /// <summary>
        /// Sends the PDU and returns the reply with the same request id; throws SnmpException when
        /// none comes.
        /// </summary>
        public SnmpV1Packet Request(Pdu pdu, AgentParameters param)
        {
            if (pdu.RequestId == 0)
            {
                pdu.RequestId = _Ids.Next(1, int.MaxValue);
            }
            byte[] request = SnmpV1Packet.Encode(param, pdu);
            for (int attempt = 0; attempt <= _Retry; attempt++)
            {
                _Socket.Send(request, request.Length, _Agent);
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(_Timeout);
                try
                {
                    while (DateTime.UtcNow < deadline)
                    {
                        _Socket.Client.ReceiveTimeout = Math.Max(1, (int)(deadline - DateTime.UtcNow).TotalMilliseconds);
                        IPEndPoint from = null;
                        SnmpV1Packet reply = SnmpV1Packet.Decode(_Socket.Receive(ref from));
                        if (reply.Pdu.RequestId == pdu.RequestId)
                        {
                            return reply;
                        }
                    }
                }
                catch (SocketException)
                {
                }
            }
            throw new SnmpException("Request has reached maximum retries.");
        }

        public void Close()
        {
            _Socket.Close();
        }
    }
}
