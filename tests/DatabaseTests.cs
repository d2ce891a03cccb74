using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using welviZo;
using Xunit;

namespace Tests
{
    /// <summary>The export and the database XML, through the OleDb stand-in, on a stand-in install.</summary>
    public class DatabaseTests
    {
        static string Export(string install)
        {
            using (querytables qtbls = new querytables())
            {
                qtbls.m_shopid = Helpers.Shop;
                qtbls.m_exepath = install;
                qtbls.m_mdbname = "MMData.mdb";
                qtbls.getTables(true);
            }
            return File.ReadAllText(install + Helpers.Shop + ".xmldb");
        }

        [Fact]
        public void ExportHoldsEveryRowWithEveryColumnAndRecordsTheDate()
        {
            string install = Helpers.MakeInstall();
            string xmldb = Export(install);
            XElement data = XElement.Parse(xmldb);

            var rows = data.Elements("r").ToList();
            Assert.Equal(12, rows.Count);
            Assert.Equal(new[] { "Up18POHeader", "Up18PODetail", "Up18ROHeader", "Up18RODetail", "Up18Product", "Up18Technician" },
                rows.Select(r => (string)r.Attribute("fn")).Distinct());
            XElement ro = rows.Single(r => (string)r.Attribute("fn") == "Up18ROHeader" && (string)r.Attribute("roheaderid") == "RH-0001");
            Assert.Equal("1", (string)ro.Attribute("needsync"));          // the last column
            Assert.Contains("rocomment=\"Rear bumper &amp; quarter panel\"", xmldb);
            Assert.Equal("1", (string)rows.Last().Attribute("isactive")); // Up18Technician's last column
            Assert.Empty(data.Elements("error"));
            Assert.Equal("lastdate:" + DateTime.Today.ToString("yyyy-MM-dd"), File.ReadAllLines(install + "clsmonitor.ini")[0]);
        }

        [Fact]
        public void MissingTableGivesAnErrorElementAndNoDate()
        {
            string install = Helpers.MakeInstall();
            Helpers.Scalar(install + "MMData.mdb", "DROP TABLE Up18Technician");
            XElement data = XElement.Parse(Export(install));

            Assert.Equal("Up18Technician", (string)data.Element("error").Attribute("dataset"));
            Assert.Equal(10, data.Elements("r").Count());
            Assert.False(File.Exists(install + "clsmonitor.ini"));
        }

        [Fact]
        public void Db2XmlWritesEveryTableAndRow()
        {
            string install = Helpers.BehindLicence();
            Helpers.Call("Db2XML");

            var ds = new System.Data.DataSet();
            ds.ReadXmlSchema(install + "MMData.schema.xml");
            ds.ReadXml(install + "MMData.xml");
            Assert.Equal(9, ds.Tables.Count);
            Assert.Equal(2, ds.Tables["Up18ROHeader"].Rows.Count);
            Assert.Equal(3, ds.Tables["Up18RODetail"].Rows.Count);
            Assert.Equal("Pat Painter", ds.Tables["Up18Technician"].Rows[0]["TechName"]);
        }
    }
}
