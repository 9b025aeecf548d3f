/*
 * A command-line SNMP client that reads one value from a device, optionally writing it first, or
 * reads a run of table rows. It works over SNMPv3 with a user and password, or over SNMPv1 with a
 * community string. Main parses flag/value pairs into a case-insensitive dictionary and replaces a
 * known tag given to -oid with its literal OID. For some tags it also sets a flag for table reads
 * or for a suffix looked up from the device. It then calls SNMPfunctions for the chosen protocol
 * and prints the resulting text to the console and the debug output.
 */
using System;
using System.Collections.Generic;

namespace SNMPV3
{
    class Program
    {
        public static void Main(string[] args)
        {
            // With no arguments only the usage text is printed. Any argument at all goes to the
            // parsing branch, even one that is not a recognized flag.
            if (args.Length == 0)
            {
                Console.Write("\r\nUsage for writing a value:\r\nSNMPV3.exe -host <hostname> -user <snmpV3user> -password <snmpv3Pwd> -oid <oid|oid-tag> -value <value>\r\n");
                Console.Write("\r\nUsage for reading a value:\r\nSNMPV3.exe -host <hostname> -user <snmpV3user> -password <snmpv3Pwd> -oid <oid|oid-tag>\r\n");
                Console.Write("\r\noid-tags for Canon MFP:\r\n");
                Console.Write("contactInfo, Location, StatusLine, Alerts, AlertCodes, ErrorCounter, hostname, dnsdynamicupdate, Messageboardmode (value 1=off,2=on), restart (value 4)\r\n");
                Console.Write("\r\nExamples:\r\nSNMPV3.exe -value \"Printer123\" -oid 1.3.6.1.2.1.1.5.0 -host printer123.example -user snmpv3user -password Canon_1234\r\n");
                Console.Write("SNMPV3.exe -value \"Hello World!\" -oid statusLine -host printer123.example -user snmpv3user -password Canon_1234\r\n");
                Console.Write("SNMPV3.exe -value \"R101 / 123\" -oid location -host 192.168.178.20 -user snmpv3user -password Canon_1234\r\n");
                return;
            }
            else
            {
                // Initialize blank Dictionary with OrdinalIgnoreCase comparer 
                Dictionary<string, string> transportList = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Every key read later except oid gets a default here. The value key holds the
                // sentinel EMPTY, which means read only; proto starts as v3; community has a
                // default for v1 use.
                transportList["host"] = "";
                transportList["user"] = "";
                transportList["password"] = "";
                transportList["value"] = "EMPTY";
                transportList["proto"] = "v3";
                transportList["community"] = "canon_admin";
                // tableAccess selects the row loop below. wired makes the single-value path append
                // a suffix read from the device to the OID.
                Boolean tableAccess = false;
                Boolean wired = false;

                // Each argument is tested against every flag, and a matching flag takes the
                // following argument as its value, so the last occurrence of a repeated flag wins.
                // ToLower makes -HOST and -host match alike.
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i].ToLower() == "-host") transportList["host"] = args[i + 1];
                    if (args[i].ToLower() == "-user") transportList["user"] = args[i + 1];
                    if (args[i].ToLower() == "-community") transportList["community"] = args[i + 1];
                    if (args[i].ToLower() == "-password") transportList["password"] = args[i + 1];
                    if (args[i].ToLower() == "-oid") transportList["oid"] = args[i + 1];
                    if (args[i].ToLower() == "-value") transportList["value"] = args[i + 1];
                    if (args[i].ToLower() == "-read") transportList["mode"] = "read";
                    if (args[i].ToLower() == "-v1") transportList["proto"] = "v1"; 
                    if (args[i].ToLower() == "s") transportList["type"] = "string";
                    if (args[i].ToLower() == "i") transportList["type"] = "integer";
                }
                // Tags are compared lowercase, so StatusLine and statusline map the same way. The
                // checks run in sequence on the possibly rewritten value. Once a tag becomes a
                // dotted OID no later check can match it, and an OID already given in dotted form
                // passes through unchanged.
                if (transportList.ContainsKey("oid"))
                { 
                    if (transportList["oid"].ToLower() == "contactinfo") transportList["oid"] = "1.3.6.1.4.1.1602.1.2.1.2.0";
                    if (transportList["oid"].ToLower() == "messageboardmode") transportList["oid"] = "1.3.6.1.4.1.1602.1.4.3.4.3.1.2.1.1";
                    if (transportList["oid"].ToLower() == "location") transportList["oid"] = "1.3.6.1.2.1.1.6.0";
                    if (transportList["oid"].ToLower() == "statusline") transportList["oid"] = "1.3.6.1.4.1.1602.1.4.3.4.2.1.2.1.1";
                    if (transportList["oid"].ToLower() == "restart") transportList["oid"] = "1.3.6.1.4.1.1602.1.3.1.1.1.6.1";
                    if (transportList["oid"].ToLower() == "status") transportList["oid"] = "1.3.6.1.2.1.25.3.5.1.2.1";
                    if (transportList["oid"].ToLower() == "errorcounter") transportList["oid"] = "1.3.6.1.2.1.25.3.2.1.6.1";
                    if (transportList["oid"].ToLower() == "dnsdynamicupdate") transportList["oid"] = "1.3.6.1.4.1.1602.1.3.3.1.12.2.1.6.1";
                    if (transportList["oid"].ToLower() == "dnsdomain") transportList["oid"] = "1.3.6.1.4.1.1602.1.3.3.1.12.3.1.3.1";
                    // These three tags map to OID prefixes ending in a dot, so a row index or a
                    // device-supplied suffix must be appended before any request is sent.
                    if (transportList["oid"].ToLower() == "alertcodes")
                    {
                        transportList["oid"] = "1.3.6.1.2.1.43.18.1.1.7.1.";
                        tableAccess = true;
                    }
                    if (transportList["oid"].ToLower() == "alerts")
                    {
                        transportList["oid"] = "1.3.6.1.4.1.1602.1.5.5.3.1.1.5.1.";
                        tableAccess = true;
                    }
                    if (transportList["oid"].ToLower() == "hostname")
                    {
                        transportList["oid"] = "1.3.6.1.4.1.1602.1.3.3.1.1.2.1.1.";
                        wired = true;
                    }
                }

                SNMPfunctions SNMP = new SNMPfunctions();
                string resultString = "";
                int maxIndex = 0;
                // Table reads first fetch an integer from a fixed OID and use it as the highest
                // row index. They then read prefix+0 through prefix+maxIndex inclusive and join
                // the results with commas.
                if (tableAccess)
                {
                    if (transportList["proto"] == "v3")
                    {
                        try
                        {
                            // int.Parse throws when V3Read returns non-numeric text such as error
                            // or auth-error. The catch then falls back to 0, so only row 0 is
                            // read.
                            maxIndex = int.Parse(SNMP.V3Read(transportList["host"], transportList["user"], transportList["password"], "1.3.6.1.2.1.25.3.2.1.6.1"));
                        }
                        catch(Exception Ex)
                        {
                            System.Diagnostics.Debug.Write(Ex.Message);
                            maxIndex = 0;
                        }
                        // Example: maxIndex 2 reads rows .0, .1 and .2. If these return A, error
                        // and B, resultString becomes A,B, after the trailing comma is removed
                        // below. Only the exact string error is skipped.
                        for (int x=0; x<= maxIndex; x ++)
                        {
                            string tmpValue = SNMP.V3Read(transportList["host"], transportList["user"], transportList["password"], transportList["oid"] + x.ToString());
                            if (tmpValue != "error")
                                resultString = resultString + tmpValue + ",";

                        }
                        // The guard keeps Remove from running on an empty string when no row was
                        // kept.
                        if (resultString.Length > 0)
                            resultString = resultString.Remove(resultString.Length - 1);



                    }
                    if (transportList["proto"] == "v1")
                    {
                        // TryParse gives the same fallback as the v3 branch without throwing: a
                        // non-numeric reply leaves maxIndex at 0.
                        if (!int.TryParse(SNMP.V1read(transportList["host"], transportList["community"], "1.3.6.1.2.1.25.3.2.1.6.1"), out maxIndex))
                            maxIndex = 0;
                        for (int x = 0; x <= maxIndex; x++)
                        {
                            string tmpValue = SNMP.V1read(transportList["host"], transportList["community"], transportList["oid"] + x.ToString());
                            if (tmpValue != "error")
                                resultString = resultString + tmpValue + ",";
                        }
                        if (resultString.Length > 0)
                            resultString = resultString.Remove(resultString.Length - 1);

                    }

                } else
                {
                    // proto is only ever v3 or v1, so exactly one of the two blocks below runs.
                    if (transportList["proto"] == "v3")
                    {
                        if (wired)
                        {
                             // The value read from this fixed OID is appended to the dot-ended
                             // hostname prefix. This forms the full OID before any write or read.
                             string suffix = SNMP.V3Read(transportList["host"], transportList["user"], transportList["password"], "1.3.6.1.4.1.1602.1.3.3.1.2.1.1.2.1");
                           transportList["oid"] = transportList["oid"] + suffix;


                        }
                        // A write happens only when -value replaced the EMPTY sentinel, so passing
                        // the literal text EMPTY reads without writing. The write's result is not
                        // checked; the read that follows reports what the device holds afterwards.
                        if (transportList["value"] != "EMPTY")
                            SNMP.V3Write(transportList["value"], transportList["host"], transportList["user"], transportList["password"], transportList["oid"]);
                        resultString = SNMP.V3Read(transportList["host"], transportList["user"], transportList["password"], transportList["oid"]);

                    }


                    if (transportList["proto"] == "v1")
                    {
                        if (wired)
                        {
                            string suffix = SNMP.V1read(transportList["host"], transportList["community"], "1.3.6.1.4.1.1602.1.3.3.1.2.1.1.2.1");
                            transportList["oid"] = transportList["oid"] + suffix;


                        }

                        // Same write-then-read order as the v3 branch, using the community string
                        // in place of user and password.
                        if (transportList["value"] != "EMPTY")
                            SNMP.V1write(transportList["value"], transportList["host"], transportList["community"], transportList["oid"]);
                        resultString = SNMP.V1read(transportList["host"], transportList["community"], transportList["oid"]);
                    }








                }
                // The result text is printed with no trailing newline. For a table read with no
                // rows kept, it is an empty string.
                Console.Write(resultString);
                System.Diagnostics.Debug.WriteLine(resultString);
            }
        }
    }
}
