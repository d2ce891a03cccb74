/*
 * Exports six fixed Access tables into one text file per shop through the Jet OLE DB provider.
 * getTables builds the connection string, can read a last-run date from clsmonitor.ini, and then
 * calls getTable once per table. Each row is written as an <r> element between <data> and </data>.
 * Failures inside a row go to errorlog.txt, while failures for a whole table become <error>
 * elements. The ini date is rewritten only after a run in which no table failed. The three public
 * fields must be set before getTables is called.
 */
using System;
using System.IO;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using System.Text;

namespace welviZo
{    
    public class querytables : IDisposable
    {
        private bool disposedValue;

        /// <summary>
        /// m_shopid names the export file, so shop 42 writes 42.xmldb inside m_exepath, and
        /// m_mdbname is the database file name appended to m_exepath.
        /// </summary>
        public string m_shopid = "";
        public string m_exepath = "";
        public string m_mdbname = "";
            
        public void getTables(bool checklastdate)
        {
            string[] tablenames = new string[] { "Up18POHeader", "Up18PODetail", "Up18ROHeader", "Up18RODetail", "Up18Product", "Up18Technician" };
            // The path is joined without a separator, so m_exepath must end with a directory separator.
            string connstring = @"Provider = Microsoft.Jet.OLEDB.4.0;Data Source =" + this.m_exepath + this.m_mdbname;
            string lastdate = "";
            string monitorini = Path.Combine(this.m_exepath, "clsmonitor.ini");
            if ((checklastdate) && (File.Exists(monitorini)))
            {
                using (StreamReader sr = new StreamReader(monitorini))
                {
                    // Only the first line is read. For a line such as lastdate:X the text after
                    // the first colon becomes lastdate, and a line with no colon leaves it empty.
                    string line = sr.ReadLine();
                    if (line != null && line.Length > 0)
                    {
                        string[] datearray = line.Split(':');
                        if (datearray.Length > 1)
                        {
                            lastdate = datearray[1];
                        }
                    }
                }
            }


            int errcnt = 0;
            // Both writers create or overwrite their files, so each run replaces the previous
            // error log and export.
            using (StreamWriter swerrs = new StreamWriter(this.m_exepath + @"errorlog.txt"))
            {
                using (StreamWriter sw = new StreamWriter(this.m_exepath + this.m_shopid + ".xmldb"))
                {
                    sw.WriteLine("<data>");
                    for (int i = 0; i < tablenames.Count(); i++)
                    {
                        
                        string rt = getTable(connstring, tablenames[i], lastdate, sw, swerrs);
                        // getTable returns exactly OK on success and otherwise the exception
                        // message. That message is escaped here so it cannot break the surrounding
                        // markup.
                        if (!rt.Equals("OK"))
                        {
                            sw.WriteLine("<error dataset=\"" + tablenames[i] + "\">" + System.Security.SecurityElement.Escape(rt) + "</error>");
                            errcnt++;
                        }
                    }
                    sw.WriteLine("</data>");

                    // The date is written only when every table succeeded, so a failed table keeps
                    // the older date for the next run.
                    if ((errcnt == 0) && (checklastdate))
                    {
                        using (StreamWriter swini = new StreamWriter(monitorini))
                        {
                            swini.WriteLine(string.Format("lastdate:{0}", DateTime.Today.ToString("yyyy-MM-dd")));
                            swini.Flush();
                            swini.Close();
                        }
                    }
                }
            }
            
        }
        public string getTable(string connstr, string tablename, string lastdate, StreamWriter sw, StreamWriter swerrs)
        {
            // Both branches build the same full-table select, so every call exports every row
            // whatever lastdate holds.
            string sqlstr = "select * from " + tablename;
            if (lastdate.Length > 0)
                sqlstr = "select * from " + tablename;


            string rtstr = "OK";
            
            // These are declared outside the try so the outer catch can report the last field and
            // value being handled when the failure happened.
            string oldfldnam = "";
            string oldfldval = "";
            string origval = "";
            try
            {
                using (OleDbConnection objConn = new OleDbConnection(connstr))
                using (OleDbCommand objCmd = new OleDbCommand(sqlstr, objConn))
                {
                    objConn.Open();
                    OleDbDataReader objRdr = objCmd.ExecuteReader();
                    DataTable colschema = objRdr.GetSchemaTable();
                    String[] colnames = new String[objRdr.FieldCount];

                    int i = 0;
                    // Each schema row describes one result column, and the first column of the
                    // schema table is ColumnName. So colnames[i] ends up as the lowercased name of
                    // result column i.
                    foreach (DataRow row in colschema.Rows)
                    {
                        int j = 0;
                        foreach (DataColumn column in colschema.Columns)
                        {
                            if (j == 0)
                                colnames[i] = row[column].ToString().ToLower();

                            j++;
                        }
                        i++;
                    }

                    // cnt counts only rows that were written. A row that throws is logged and
                    // skipped without advancing cnt, so the next good row reuses its number.
                    int cnt = 1;
                    while (objRdr.Read())
                    {
                        StringBuilder row = new StringBuilder("<r fn=\"" + tablename + "\" cnt=\"" + cnt + "\" ");
                        try
                        {

                            for (int i2 = 0; i2 < objRdr.FieldCount; i2++)
                            {
                                oldfldnam = colnames[i2];
                                oldfldval = "";

                                // A database null arrives as DBNull, whose text is empty. Null and
                                // empty fields therefore get no attribute at all.
                                if (objRdr.GetValue(i2) != null)
                                {
                                    origval = objRdr.GetValue(i2).ToString();
                                    // The round trip through ASCII turns every non-ASCII character
                                    // into a question mark.
                                    origval = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(origval));

                                    if (origval != null)
                                    {
                                        oldfldval = origval;

                                        if (oldfldval.Length > 0)
                                        {
                                            // Ampersands and angle brackets are escaped and double
                                            // quotes are dropped so the value fits inside a
                                            // double-quoted attribute. For example, A&"B" becomes
                                            // A&amp;B.
                                            oldfldval = origval.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "''").Replace("\"", "");
                                            
                                                row.Append(colnames[i2] + @"=""" + oldfldval + @""" ");


                                        }
                                    }
                                }
                            }
                            row.Append("/>");
                            sw.WriteLine(row.ToString());
                            cnt++;

                        }
                        catch (Exception excr)
                        {
                            swerrs.WriteLine(tablename + ": row=" + cnt + ": " + excr.Message);
                            swerrs.WriteLine(excr.Message + "; fld=" + oldfldnam + "; val=" + oldfldval + "; origval=" + origval);
                        }
                    }
                    objRdr.Close();

                }
            }
            catch (Exception excr)
            {
                // A failure outside a single row, such as opening the connection or reading the
                // schema, ends this table. Its details go into an XML comment in the export, and
                // the message is returned to getTables.
                sw.WriteLine("<!--<error>" + excr.Message + "; fld=" + oldfldnam + "; val=" + oldfldval + "; origval=" + origval + "</error>-->");

                rtstr = excr.Message;
            }
            return rtstr;
        }
        private void runQuery()
        {
            
        }
        /// <summary>
        /// Only records that disposal happened, since the object holds nothing but strings and this
        /// flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
