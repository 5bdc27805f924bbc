/*
 * Checks that XmlSerializer fills HelpXMLAuxiliarTables' pt and en from attributes of the same
 * names, and that a missing pt attribute leaves pt null rather than empty.
 */
using System.IO;
using System.Xml.Serialization;
using time.track;
using Xunit;

namespace track.Tests
{
    public class HelpTests
    {
        private static HelpXMLAuxiliarTables Read(string xml)
        {
            return (HelpXMLAuxiliarTables)new XmlSerializer(typeof(HelpXMLAuxiliarTables)).Deserialize(new StringReader(xml));
        }

        [Fact]
        public void XmlSerializerReadsPtAndEnAttributes()
        {
            var both = Read("<HelpXMLAuxiliarTables pt=\"Tabelas\" en=\"Tables\" />");
            var enOnly = Read("<HelpXMLAuxiliarTables en=\"Tables\" />");

            Assert.Equal("Tabelas", both.pt);
            Assert.Equal("Tables", both.en);
            Assert.Null(enOnly.pt);
            Assert.Equal("Tables", enOnly.en);
        }
    }
}
