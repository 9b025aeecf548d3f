// Stand-in for the SnmpSharpNet library, which no registry here serves: only the members that src/SNMPfunctions.cs calls.
// It does no protocol work of its own: each request goes to net-snmp's snmpget or snmpset (Debian package snmp),
// and every value it returns is read from what that tool printed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SnmpSharpNet
{
    /// <summary>
    /// Requests are built as a Pdu of Vb entries. UdpTarget (SNMPv3, with the argument list held by
    /// SecureAgentParameters) and SimpleSnmp (community string) pass that Pdu to NetSnmp. NetSnmp
    /// turns the printed answer back into a Response Pdu of AsnType values tagged by type. It maps
    /// a printed reason to ErrorStatus and to an ErrorIndex that counts from one, or is zero when
    /// the failed OID is not in the request.
    /// </summary>
    public enum SnmpVersion { Ver1 }
    public enum PduType { Get, Set, Response, Report }
    public enum AuthenticationDigests { MD5 }
    public enum PrivacyProtocols { DES }

    public class Oid
    {
        private readonly string value;
        public Oid(string value) { this.value = value; }
        public override string ToString() { return value; }
    }

    public class AsnType
    {
        private readonly string text;
        public byte Type { get; }
        internal AsnType(byte type, string text) { Type = type; this.text = text; }
        public override string ToString() { return text; }
    }

    public class OctetString : AsnType
    {
        public OctetString(string value) : base(0x04, value) { }
        public OctetString(byte[] value) : this(Encoding.ASCII.GetString(value)) { }
    }

    public class Integer32 : AsnType
    {
        public Integer32(string value) : base(0x02, value) { }
    }

    public class Vb
    {
        public Oid Oid { get; }
        public AsnType Value { get; }
        public Vb(Oid oid, AsnType value) { Oid = oid; Value = value; }
    }

    public class VbCollection : List<Vb>
    {
        public void Add(Oid oid) { Add(new Vb(oid, null)); }
        public void Add(Oid oid, AsnType value) { Add(new Vb(oid, value)); }
    }

    public class Pdu
    {
        public PduType Type { get; set; }
        public VbCollection VbList { get; } = new VbCollection();
        public int ErrorStatus { get; set; }
        public int ErrorIndex { get; set; }
    }

    public class MsgFlags
    {
        public bool Authentication { get; set; }
    }

    public class SnmpV3Packet
    {
        public Pdu ScopedPdu { get; set; }
        /// <summary>
        /// Authentication is always true here, whatever the agent answered, while the library reads
        /// this flag from the message it received.
        /// </summary>
        public MsgFlags MsgFlags { get; } = new MsgFlags { Authentication = true };
    }

    public class IpAddress
    {
        private readonly IPAddress address;
        public IpAddress(string value) { address = Dns.GetHostAddresses(value).First(a => a.AddressFamily == AddressFamily.InterNetwork); }
        public static explicit operator IPAddress(IpAddress value) { return value.address; }
    }

    public class SecureAgentParameters
    {
        // Until authPriv is called: a noAuthNoPriv probe, which any SNMPv3 agent answers, if only with a report.
        internal string[] Arguments { get; private set; } = { "-v3", "-l", "noAuthNoPriv", "-u", "discovery" };

        public void authPriv(string securityName, AuthenticationDigests authDigest, string authSecret, PrivacyProtocols privProtocol, string privSecret)
        {
            Arguments = new[] { "-v3", "-l", "authPriv", "-u", securityName, "-a", authDigest.ToString(), "-A", authSecret, "-x", privProtocol.ToString(), "-X", privSecret };
        }
    }

    public class UdpTarget
    {
        private readonly string host;
        public UdpTarget(IPAddress address) { host = address.ToString(); }

        public bool Discovery(SecureAgentParameters param)
        {
            Pdu probe = new Pdu { Type = PduType.Get };
            probe.VbList.Add(new Oid("1.3.6.1.2.1.1.1.0"));
            try { NetSnmp.Request(probe, param.Arguments.Append(host)); return true; }
            catch (Exception ex) { return !ex.Message.Contains("Timeout"); } // a report, such as "Unknown user name", is an answer too
        }

        public SnmpV3Packet Request(Pdu pdu, SecureAgentParameters param)
        {
            return new SnmpV3Packet { ScopedPdu = NetSnmp.Request(pdu, param.Arguments.Append(host)) };
        }

        public void Close() { } // each request's tool has ended already
    }

    public class SimpleSnmp
    {
        private readonly string host, community;
        public SimpleSnmp(string host, string community) { this.host = host; this.community = community; }

        /// <summary>
        /// The version argument is ignored here and in Set, so every request is sent as SNMPv1,
        /// whereas the library's SimpleSnmp sends the version it is given.
        /// </summary>
        public Dictionary<Oid, AsnType> Get(SnmpVersion version, string[] oidList)
        {
            Pdu pdu = new Pdu { Type = PduType.Get };
            foreach (string oid in oidList) pdu.VbList.Add(new Oid(oid));
            return Request(pdu);
        }

        public Dictionary<Oid, AsnType> Set(SnmpVersion version, Pdu pdu) { return Request(pdu); }

        // SNMPv1; null when the agent answers with an error status, or not at all.
        private Dictionary<Oid, AsnType> Request(Pdu pdu)
        {
            try
            {
                Pdu response = NetSnmp.Request(pdu, new[] { "-v1", "-c", community, host });
                return response.ErrorStatus == 0 ? response.VbList.ToDictionary(vb => vb.Oid, vb => vb.Value) : null;
            }
            catch (Exception) { return null; }
        }
    }

    public static class SnmpConstants
    {
        public static string GetTypeName(byte type) { return NetSnmp.Types.FirstOrDefault(t => t.Tag == type).Name ?? "Unknown"; }
    }

    public static class SnmpError
    {
        public static string ErrorMessage(int errorStatus) { return errorStatus >= 0 && errorStatus < NetSnmp.ErrorNames.Length ? NetSnmp.ErrorNames[errorStatus] : "Unknown error"; }
    }

    internal static class NetSnmp
    {
        // How snmpget prints each type, its tag, and its name; the last two are the exceptions a v2c/v3 agent answers.
        internal static readonly (string Printed, byte Tag, string Name)[] Types =
        {
            ("INTEGER", 0x02, "Integer32"), ("STRING", 0x04, "OctetString"), ("Hex-STRING", 0x04, "OctetString"),
            ("NULL", 0x05, "Null"), ("OID", 0x06, "ObjectId"), ("IpAddress", 0x40, "IPAddress"), ("Counter32", 0x41, "Counter32"),
            ("Gauge32", 0x42, "Gauge32"), ("Timeticks", 0x43, "TimeTicks"), ("Counter64", 0x46, "Counter64"),
            ("No Such Object available on this agent at this OID", 0x80, "SNMP No-Such-Object"),
            ("No Such Instance currently exists at this OID", 0x81, "SNMP No-Such-Instance"),
        };

        // The error-status names of RFC 3416, by number.
        internal static readonly string[] ErrorNames =
        {
            "noError", "tooBig", "noSuchName", "badValue", "readOnly", "genErr", "noAccess", "wrongType", "wrongLength",
            "wrongEncoding", "wrongValue", "noCreation", "inconsistentValue", "resourceUnavailable", "commitFailed",
            "undoFailed", "authorizationError", "notWritable", "inconsistentName",
        };

        // Runs snmpget (snmpset for a Set pdu) and returns the answer as a Response pdu; throws when nothing valid answered.
        internal static Pdu Request(Pdu pdu, IEnumerable<string> arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(pdu.Type == PduType.Set ? "snmpset" : "snmpget") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string argument in arguments.Prepend("-On")) start.ArgumentList.Add(argument);
            foreach (Vb vb in pdu.VbList)
            {
                start.ArgumentList.Add(vb.Oid.ToString());
                if (pdu.Type != PduType.Set) continue;
                start.ArgumentList.Add(vb.Value.Type == 0x02 ? "i" : "s");
                start.ArgumentList.Add(vb.Value.ToString());
            }
            using Process process = Process.Start(start);
            Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            Pdu response = new Pdu { Type = PduType.Response };
            foreach (Match line in Regex.Matches(output, @"^\.([\d.]+) = (.*?)\n?(?=^\.[\d.]+ = |\z)", RegexOptions.Multiline | RegexOptions.Singleline))
                response.VbList.Add(new Oid(line.Groups[1].Value), Value(line.Groups[2].Value));
            Match reason = Regex.Match(error.Result, @"Reason: \(?(\w+)");
            if (reason.Success)
            {
                response.ErrorStatus = Array.IndexOf(ErrorNames, reason.Groups[1].Value);
                string failed = Regex.Match(error.Result, @"Failed object: \.(\S+)").Groups[1].Value;
                response.ErrorIndex = pdu.VbList.FindIndex(vb => vb.Oid.ToString() == failed) + 1;
            }
            else if (process.ExitCode != 0)
                throw new Exception(error.Result.Trim());
            return response;
        }

        private static AsnType Value(string printed)
        {
            if (printed == "\"\"") return new OctetString("");
            int colon = printed.IndexOf(": ");
            string printedType = colon < 0 ? printed : printed.Substring(0, colon);
            string text = colon < 0 ? "" : printed.Substring(colon + 2);
            var type = Types.First(t => t.Printed == printedType);
            if (type.Tag >= 0x80) text = type.Name;
            if (type.Printed == "STRING" && text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\""))
                text = Regex.Replace(text.Substring(1, text.Length - 2), @"\\(.)", "$1", RegexOptions.Singleline);
            if (type.Tag == 0x43) text = text.Substring(1, text.IndexOf(')') - 1);
            return new AsnType(type.Tag, text);
        }
    }
}
