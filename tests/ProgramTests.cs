/*
 * Runs Program.Main in-process with a command line, as a user would, and compares everything it
 * printed with the expected text. The cases cover usage text, SNMPv3 reads and writes by numeric
 * OID or named tag, tables joined by commas, SNMPv1 community access, and the words printed for
 * each failure. Some tests read back what an earlier call wrote, so they rely on the agent keeping
 * its state between calls.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SNMPV3.Tests
{
    // Each test runs the program as a user would, against the printer stand-in (stubs/printer.sh) on localhost.
    public class ProgramTests
    {
        private static readonly string[] V3 = { "-host", "localhost", "-user", "snmpv3user", "-password", "Canon_1234" };

        /// <summary>
        /// Swaps Console.Out for a StringWriter so that all printed output becomes the return
        /// value, and the finally block puts the real writer back even when Main throws.
        /// </summary>
        private static string Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try { Program.Main(args); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        [Fact]
        public void NoArgumentsPrintsUsage()
        {
            Assert.Contains("Usage for reading a value", Run());
        }

        [Fact]
        public void V3ReadsNumericOid()
        {
            // Equal rather than Contains, so the output must be exactly the machine name, with no
            // newline or label around it.
            Assert.Equal(Environment.MachineName, Run(V3.Concat(new[] { "-oid", "1.3.6.1.2.1.1.5.0" }).ToArray()));
        }

        [Theory]
        [InlineData("location", "R101 / 123")]
        [InlineData("messageboardmode", "2")]
        public void V3WritesTagAndPrintsValueReadBack(string tag, string value)
        {
            // The program prints the value it reads back after the write, so equality shows that
            // the write took effect and that nothing else was printed.
            Assert.Equal(value, Run(V3.Concat(new[] { "-oid", tag, "-value", value }).ToArray()));
        }

        [Fact]
        public void V3ReadsTableWithoutMissingRows()
        {
            // The rows come back joined by a comma in table order, with no empty entries where a
            // row is absent.
            Assert.Equal("Paper jam,Toner low", Run(V3.Concat(new[] { "-oid", "alerts" }).ToArray()));
        }

        [Fact]
        public void V3HostnameGoesThroughInterfaceIndex()
        {
            Assert.Equal("printer-test", Run(V3.Concat(new[] { "-oid", "hostname", "-value", "printer-test" }).ToArray()));
            // This read depends on the write just above, which changes agent state that later runs
            // also see.
            Assert.Equal("printer-test", Run(V3.Concat(new[] { "-oid", "hostname" }).ToArray()));
        }

        [Fact]
        public void V1WritesAndReadsStringTag()
        {
            Assert.Equal("Hello World!", Run("-host", "localhost", "-v1", "-oid", "statusline", "-value", "Hello World!"));
            Assert.Equal("Hello World!", Run("-host", "localhost", "-v1", "-oid", "statusline"));
        }

        [Fact]
        public void V1WritesWholeNumberAsInteger()
        {
            // Writing 2 and then 1 changes the stored value at least once, so a read-back that
            // returned a stale value would fail one of the two asserts.
            foreach (string value in new[] { "2", "1" })
                Assert.Equal(value, Run("-host", "localhost", "-v1", "-oid", "messageboardmode", "-value", value));
        }

        [Fact]
        public void V1ReadsTable()
        {
            Assert.Equal("8,1101", Run("-host", "localhost", "-v1", "-oid", "alertcodes"));
        }

        [Theory]
        [InlineData("localhost", "wrongpass1", "location", "auth-error")]
        [InlineData("localhost", "Canon_1234", "1.3.6.1.4.1.1602.1.5.5.3.1.1.5.1.7", "error")]
        [InlineData("printer.invalid", "Canon_1234", "location", "error")]
        public void V3ErrorPaths(string host, string password, string oid, string expected)
        {
            // The three cases map to two outputs: a wrong password gives auth-error, while an OID
            // the agent refuses and a host under .invalid, which never resolves, both give error.
            Assert.Equal(expected, Run("-host", host, "-user", "snmpv3user", "-password", password, "-oid", oid));
        }
    }
}
