/*
 * Wraps the SnmpSharpNet library with four synchronous calls, a read and a write for each of
 * SNMPv1 and SNMPv3, each building its own SimpleSnmp or UdpTarget for the given host. Reads
 * return the value as text, with sentinel strings such as error and auth-error in place of
 * exceptions. V3 reads turn a No-Such-Instance reply into error so callers can skip missing rows.
 * Writes choose the SNMP type from the text: anything int.TryParse accepts becomes Integer32, and
 * everything else becomes an OctetString. The v3 calls run engine discovery first, then
 * authenticate and encrypt with MD5 and DES, using the one password for both.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SnmpSharpNet;

namespace SNMPV3
{
    public class SNMPfunctions
    {
        public SNMPfunctions()
        {
        }

        /// <summary>
        /// Sends a v1 Get for one OID. A null reply map becomes error. Otherwise the string of the
        /// last returned value is kept, and an empty map gives the empty string.
        /// </summary>
        public string V1read(string IP, string community, string OID)
        {
            string result = "";

            SimpleSnmp snmp = new SimpleSnmp(IP, community);
            Dictionary<Oid, AsnType> snmpData = snmp.Get(SnmpVersion.Ver1, new string[] { OID});
            if (snmpData == null)
                return "error";
            foreach (System.Collections.Generic.KeyValuePair<Oid, AsnType> pair in snmpData)
            {
                result = pair.Value.ToString();
            }

            return (result);

        }

        /// <summary>
        /// Sends a v1 Set and returns the last value in the reply as text. Example: 42 is sent as
        /// Integer32 42, while R101 / 123 goes as an OctetString. Any exception is logged to debug
        /// output and returned as error.
        /// </summary>
        public string V1write(string MyValue, string IP, string community, string OID)
        {
            string result = "";
            try
            {
                Pdu pdu = new Pdu();
                Oid myOid = new Oid(OID);
                int x;
                AsnType typedValue = int.TryParse(MyValue, out x) ? new Integer32(MyValue) : new OctetString(MyValue);
                pdu.VbList.Add(myOid, typedValue);
                pdu.Type = PduType.Set;
                SimpleSnmp snmp = new SimpleSnmp(IP, community);
                Dictionary<Oid, AsnType> snmpData = snmp.Set(SnmpVersion.Ver1, pdu);
                if (snmpData == null)
                    return "error";
                foreach (System.Collections.Generic.KeyValuePair<Oid, AsnType> pair in snmpData)
                {
                    result = pair.Value.ToString();
                }

                return (result);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Print(ex.Message);
                return "error";
            }

        }

        /// <summary>
        /// Returns true only when the agent answers the Set with a non-Report PDU whose ErrorStatus
        /// is 0. A failed discovery, a Request that throws, a Report or an SNMP error all give
        /// false.
        /// </summary>
        public bool V3Write(string MyValue, string IP, string User, string Password, string oid)
        {
            UdpTarget target = null;
            bool success = false;
            try
            {

                IpAddress ipaddress = new IpAddress(IP);
                target = new UdpTarget((System.Net.IPAddress)ipaddress);
                SecureAgentParameters param = new SecureAgentParameters();

                // Discovery must succeed before the Set is sent, because it fills param with the
                // agent's engine data. A failure closes the target and returns false.
                if (!target.Discovery(param)) { System.Diagnostics.Debug.Write("Discovery failed. Unable to continue..."); target.Close(); return false; }

                Pdu pdu = new Pdu();
                pdu.Type = PduType.Set;
                Oid MyOid = new Oid(oid);

                int x;
                // Numeric text goes as Integer32, and all other text as an OctetString of its
                // ASCII bytes. Encoding.ASCII replaces any character outside ASCII with a question
                // mark.
                if (int.TryParse(MyValue, out x))
                {
                    Integer32 MyInteger = new Integer32(MyValue);
                    pdu.VbList.Add(MyOid, MyInteger);
                }
                else
                {
                    OctetString MyString = new OctetString(Encoding.ASCII.GetBytes(MyValue));
                    pdu.VbList.Add(MyOid, MyString);

                }

                // Credentials are set on the same param object after discovery. The password
                // serves as both the authentication secret and the privacy secret.
                param.authPriv(User, AuthenticationDigests.MD5, Password, PrivacyProtocols.DES, Password);

                SnmpV3Packet responsePacket;
                try
                {

                    // A throw from Request is turned into a null response, which leaves success
                    // false.
                    responsePacket = (SnmpV3Packet)target.Request(pdu, param);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.Write("Error: " + ex.Message);
                    responsePacket = null;
                }

                if (responsePacket != null)
                {

                    // A Report PDU is the SNMPv3 way for an agent to signal a security or engine
                    // problem. Its varbinds are only logged, and success stays false.
                    if (responsePacket.ScopedPdu.Type == PduType.Report)
                    {
                        System.Diagnostics.Debug.Write("SNMPv3 report:");

                        foreach (Vb v in responsePacket.ScopedPdu.VbList)
                        {
                            System.Diagnostics.Debug.Write(v.Oid.ToString() + "\r\n" +
                                               SnmpConstants.GetTypeName(v.Value.Type) + "\r\n" +
                                               v.Value.ToString());
                        }
                    }
                    else
                    {
                        // if not REPORT validate what we've received.
                        if (responsePacket.ScopedPdu.ErrorStatus == 0)
                        {
                            success = true;
                            foreach (Vb v in responsePacket.ScopedPdu.VbList)
                            {
                                System.Diagnostics.Debug.Write("\r\n" + v.Oid.ToString() + "\r\n" +
                                                    SnmpConstants.GetTypeName(v.Value.Type) + "\r\n" +
                                                    v.Value.ToString());

                            }

                        }
                        else
                        {
                            System.Diagnostics.Debug.Write("SNMPError: \r\n" +
                                               SnmpError.ErrorMessage(responsePacket.ScopedPdu.ErrorStatus) + "\r\n" +
                                               responsePacket.ScopedPdu.ErrorStatus + "\r\n" +
                                               responsePacket.ScopedPdu.ErrorIndex);

                        }

                    }
                }
                // clean up
                // close SNMP request object
                target.Close();
                return success;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Print(ex.Message);
                // target is still null only if the failure came before it was created, so Close is
                // skipped in that case.
                if (target != null) target.Close();

                return false;

            }
        }

        /// <summary>
        /// Returns the value as text. A failed discovery, an exception or a No-Such-Instance reply
        /// gives error. A missing response gives auth-error. A Report or an SNMP error gives an
        /// empty string, or auth-error if the response was unauthenticated.
        /// </summary>
        public string V3Read(string IP, string User, string Password, string oid)
        {
            UdpTarget target = null;
            try
            {
                string result = "";
                IpAddress ipaddress = new IpAddress(IP);
                target = new UdpTarget((System.Net.IPAddress)ipaddress);
                SecureAgentParameters param = new SecureAgentParameters();

                if (!target.Discovery(param)) { System.Diagnostics.Debug.Write("Discovery failed. Unable to continue..."); target.Close(); return "error"; }
                Pdu pdu = new Pdu();
                pdu.Type = PduType.Get;
                Oid MyOid = new Oid(oid);
                pdu.VbList.Add(MyOid);
                param.authPriv(User, AuthenticationDigests.MD5, Password, PrivacyProtocols.DES, Password);

                SnmpV3Packet responsePacket;
                try
                {

                    responsePacket = (SnmpV3Packet)target.Request(pdu, param);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.Write("Error: " + ex.Message);
                    responsePacket = null;
                }

                if (responsePacket != null)
                {
                    // The auth-error set here survives only for a Report or an SNMP error. A
                    // successful Get below overwrites it with the value.
                    if (!responsePacket.MsgFlags.Authentication)
                        result = "auth-error";
                    if (responsePacket.ScopedPdu.Type == PduType.Report)
                    {
                        System.Diagnostics.Debug.Write("SNMPv3 report:");

                        foreach (Vb v in responsePacket.ScopedPdu.VbList)
                        {
                            System.Diagnostics.Debug.Write("\r\n" + v.Oid.ToString() + "\r\n" +
                                               SnmpConstants.GetTypeName(v.Value.Type) + "\r\n" +
                                               v.Value.ToString());
                        }
                    }
                    else
                    {
                        // if not Report, validate what we've received.
                        if (responsePacket.ScopedPdu.ErrorStatus == 0)
                        {
                            // With several varbinds the last one would win, but only one OID is
                            // requested, so this is its value.
                            foreach (Vb v in responsePacket.ScopedPdu.VbList)
                            {
                                result = v.Value.ToString();
                            }

                        }
                        else
                        {
                            System.Diagnostics.Debug.Write("SNMPError: \r\n" +
                                               SnmpError.ErrorMessage(responsePacket.ScopedPdu.ErrorStatus) + "\r\n" +
                                               responsePacket.ScopedPdu.ErrorStatus + "\r\n" +
                                               responsePacket.ScopedPdu.ErrorIndex);

                        }

                    }
                }
                else
                {
                    // A null response means Request threw. It is reported as auth-error rather
                    // than error, so the table loop in Program does not skip it.
                    result = "auth-error";
                }
                // clean up
                // close SNMP request object
                target.Close();
                // Mapping this reply text to error lets the table loop in Program skip absent
                // rows, and makes int.Parse there fall back to 0.
                if (result == "SNMP No-Such-Instance")
                    result = "error";
                return (result);

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Print(ex.Message);
                if (target != null) target.Close();
                return ("error");
            }
        }
    }
}
