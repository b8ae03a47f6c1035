using System;
using System.Data;
using System.Xml;
using System.Xml.Schema;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using ZalriRex.Rules;
using ZalriRex.ComponentTools;
using ZalriRex.Data;
using ZalriRex.Base;

namespace ZalriRex.Admin
{
    /// <summary>
    /// Provide administrative methods like manipulating file maps, and export some data
    /// </summary>
    public partial class AdminAccess {
        /// <summary>
        /// Copies an XML stream to strExportFile, choosing the output form from the file extension.
        /// The stream is read as an inline xs:schema element followed by record elements whose
        /// child elements are the fields. Returns false for a null stream, an empty path, or an
        /// exception outside the parse loop. Otherwise returns true, with exported holding the
        /// number of rows written, or -1 for the raw .xml copy.
        /// </summary>
        public static bool ExportDataToFile(
            Stream stream,
            string strExportFile,
            ref int exported) {
            try {
                // exported is reset before the argument checks, so a caller sees 0 even when false
                // is returned for bad input.
                exported = 0;
                DataSet ds = new DataSet();
                if(stream == null || String.IsNullOrEmpty(strExportFile))
                    return false;

                // Only the extension decides the output form, and it is compared in lower case.
                // For example, Report.XML takes the raw-copy branch and a.Csv takes the CSV
                // branch.
                FileInfo fiExport = new FileInfo(strExportFile);
                string strLowFileName = fiExport.Extension.ToLower();

                // just directly write away if it is a xml file..
                if(strLowFileName.Equals(".xml")) {
                    // Raw copy: bytes are moved in chunks of up to 10024 bytes until Read returns
                    // 0. The XML is neither parsed nor checked, so no schema is needed on this
                    // path.
                    byte[] buffer = new byte[10024];
                    // FileMode.Create truncates an existing file. FileShare.ReadWrite lets other
                    // handles open the file while it is being written.
                    using(FileStream fout =
                        File.Open(
                            strExportFile,
                            FileMode.Create,
                            FileAccess.ReadWrite,
                            FileShare.ReadWrite)) {
                        int iWrittenByte = 0;
                        while((iWrittenByte = stream.Read(buffer, 0, 10024)) > 0) {
                            fout.Write(buffer, 0, iWrittenByte);
                        }
                    }
                    // -1 tells the caller that the stream was copied as bytes and that no records
                    // were counted.
                    exported = -1;
                } else {
                    #region Parse xml schema and data and write with the direct access
                    // IgnoreWhitespace keeps whitespace-only text between elements out of the
                    // reader, so the NodeType tests below see elements and end tags rather than
                    // indentation.
                    using(XmlReader xr = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true })) {
                        // Stays null until the inline schema element is met. This null test is
                        // what splits the read loop into a schema phase and a record phase.
                        XmlSchema schema = null;
                        // columnTypes and columnNames are parallel lists: entry i of each
                        // describes column i. Every later index, whether a CSV array slot or an
                        // Excel parameter, uses that same i.
                        List<string> columnTypes = new List<string>();
                        List<string> columnNames = new List<string>();

                        // Once the schema is read, exactly one of streamOutput and conOutput is
                        // set, depending on the extension. The record phase tests them in that
                        // order to pick its path.
                        StreamWriter streamOutput = null;
                        System.Data.OleDb.OleDbConnection conOutput = null;
                        System.Data.OleDb.OleDbCommand cmdInsert = null;
                        // Holds one CSV row of already-quoted fields, sized to the column count.
                        // It is cleared and reused for each record.
                        string[] data = null;
                        try {
                            // In the schema phase each pass inspects one node until the schema
                            // element appears. After that, each pass handles one record element
                            // and writes one row.
                            while(xr.Read()) {
                                if(schema == null) {
                                    // Nodes before the schema are skipped. The schema is matched
                                    // by local name only, so any namespace prefix on it is
                                    // accepted.
                                    if(xr.NodeType == XmlNodeType.Element &&
                                        xr.LocalName == "schema") {
                                        // XmlSchema.Read consumes the whole schema element, so the
                                        // next outer Read moves past it toward the first record.
                                        // With a null validation handler, schema errors throw, and
                                        // the catch below traces them and ends the export.
                                        schema =
                                            XmlSchema.Read(xr, null);
                                        // ResolveNested receives the schema and the two empty
                                        // lists. Everything after this reads columnNames and
                                        // columnTypes, so their order sets the column order of the
                                        // header, the table and the parameters.
                                        ResolveNested(schema, columnTypes, columnNames);

                                        #region Write schema information to database or csv file
                                        if(schema != null) {
                                            // CSV branch: the file is overwritten (append false)
                                            // in the system default encoding. The header row is
                                            // written at once so that it comes before every record
                                            // row.
                                            if(strLowFileName.Equals(".csv")) {
                                                // csv
                                                streamOutput = new StreamWriter(strExportFile, false, System.Text.Encoding.Default);
                                                string[] columnNameStrings = new string[columnNames.Count];
                                                for(int i = 0; i < columnNames.Count; i++) {
                                                    string name = columnNames[i];
                                                    // CSV quoting rule, reused for every data field:
                                                    // first double each quote, then wrap the text in
                                                    // quotes if it contains a comma, newline or quote,
                                                    // or starts or ends with a space. Example: a"b
                                                    // becomes a""b, which contains a quote, so it is
                                                    // written as "a""b". A plain Name is written
                                                    // unchanged.
                                                    name = name.Replace("\"", "\"\"");

                                                    if(name.Contains(",") || name.Contains("\n") || name.Contains("\"") ||
                                                        name.StartsWith(" ") || name.EndsWith(" ")) {
                                                        columnNameStrings[i] = "\"" + name + "\"";
                                                    } else {
                                                        columnNameStrings[i] = name;
                                                    }
                                                }
                                                streamOutput.WriteLine(String.Join<string>(",", columnNameStrings));
                                                // Allocated only here, so data is non-null exactly
                                                // when streamOutput is, which the Array.Clear in the
                                                // record phase relies on.
                                                data = new string[columnNames.Count];
                                            } else {
                                                // try to delete file in case...
                                                try {
                                                    // Removes any old file so the workbook is created
                                                    // empty. If the file is in use, the IOException is
                                                    // only traced and the code goes on to open the
                                                    // existing file; any other failure here is ignored.
                                                    if(File.Exists(strExportFile))
                                                        File.Delete(strExportFile);
                                                } catch(System.IO.IOException) {
                                                    Trace.WriteLine(String.Format("The file {0} is probably in use... cannot delete it", strExportFile));
                                                } catch {
                                                }

                                                // all other format is considered an excel and an attempt 
                                                // to write schema is made
                                                conOutput = new System.Data.OleDb.OleDbConnection();
                                                // Data Source is the export path itself. HDR=Yes
                                                // marks the first sheet row as column names, which
                                                // is what lets CREATE TABLE and INSERT address
                                                // columns by name.
                                                conOutput.ConnectionString =
                                                    String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties='Excel 8.0;HDR=Yes'", strExportFile);
                                                // MonitorConnection is an extension from the
                                                // referenced ZalriRex assemblies and is called
                                                // before Open.
                                                conOutput.MonitorConnection();
                                                conOutput.Open();
                                                // One command object serves twice. It first runs
                                                // CREATE TABLE, then is re-targeted as the
                                                // parameterised INSERT that runs once per record.
                                                cmdInsert = new System.Data.OleDb.OleDbCommand();
                                                cmdInsert.Connection = conOutput;
                                                string[] columnCommands = new string[columnNames.Count];
                                                // Duplicate column names get a numeric suffix until
                                                // they are unique. Example: Id, Id, Id become Id,
                                                // Id1, Id2. With Id, Id1, Id, the third becomes Id2
                                                // because Id1 is already taken.
                                                List<string> usedNames = new List<string>();
                                                for(int i = 0; i < columnNames.Count; i++) {
                                                    string name = columnNames[i];
                                                    int iRetry = 1;
                                                    string strRetryColumnName = name;
                                                    while(usedNames.Contains(strRetryColumnName)) {
                                                        strRetryColumnName = name + iRetry.ToString();
                                                        iRetry++;
                                                    }
                                                    name = strRetryColumnName;
                                                    usedNames.Add(name);

                                                    // just create number and strings columns
                                                    if(columnTypes[i].Equals("int",
                                                            StringComparison.OrdinalIgnoreCase) ||
                                                        columnTypes[i].Equals("long",
                                                            StringComparison.OrdinalIgnoreCase) ||
                                                        columnTypes[i].Equals("uint",
                                                            StringComparison.OrdinalIgnoreCase) ||
                                                        columnTypes[i].Equals("ulong",
                                                            StringComparison.OrdinalIgnoreCase)) {
                                                        // Integer kinds, including the unsigned and 64-bit
                                                        // ones, all become INT columns. Type names are
                                                        // compared without regard to case.
                                                        name =
                                                            String.Format("[{0}] INT", name);
                                                    } else if(columnTypes[i].Equals("double",
                                                            StringComparison.OrdinalIgnoreCase) ||
                                                        columnTypes[i].Equals("float",
                                                            StringComparison.OrdinalIgnoreCase)) {
                                                        name =
                                                            String.Format("[{0}] NUMBER", name);
                                                    } else if(columnTypes[i].Equals("string",
                                                            StringComparison.OrdinalIgnoreCase) ||
                                                        columnTypes[i].Equals("char",
                                                            StringComparison.OrdinalIgnoreCase)) {
                                                        // Text columns are capped at 250 characters, the
                                                        // same limit as the parameter Size set for the
                                                        // INSERT below.
                                                        name = String.Format("[{0}] TEXT(250)", name);
                                                    } else if(columnTypes[i].Equals("datetime",
                                                            StringComparison.OrdinalIgnoreCase)) {
                                                        name =
                                                            String.Format("[{0}] DATETIME", name);
                                                    } else if(columnTypes[i].Equals("boolean",
                                                            StringComparison.OrdinalIgnoreCase)) {
                                                        name = String.Format("[{0}] BIT", name);
                                                    }
                                                    // A type outside int, long, uint, ulong, double,
                                                    // float, string, char, datetime and boolean matches
                                                    // no branch. Its entry is then the renamed name
                                                    // alone, with no brackets and no column type.
                                                    columnCommands[i] = name;
                                                }
                                                // Example: columns Id:int and Name:string give
                                                // CREATE TABLE Data ([Id] INT,[Name] TEXT(250)). The
                                                // sheet is named Data, and the INSERT below targets
                                                // that same name.
                                                cmdInsert.CommandText = String.Format("CREATE TABLE Data ({0})", String.Join<string>(",", columnCommands));
                                                // The affected-row count is not used. A failure
                                                // throws and ends the export through the catch
                                                // below.
                                                int iCommandExecution = cmdInsert.ExecuteNonQuery();

                                                // make insert command
                                                string[] columnNameStrings = columnNames.ToArray();
                                                string[] parameterNameStrings = new string[columnNames.Count];
                                                // The renaming loop is repeated with a fresh list so
                                                // that the INSERT column names match the CREATE
                                                // TABLE names one for one. Both loops must rename in
                                                // the same way, or the INSERT would name columns the
                                                // table does not have.
                                                usedNames = new List<string>();
                                                for(int i = 0; i < columnNameStrings.Length; i++) {
                                                    int iRetry = 1;
                                                    string strRetryColumnName = columnNameStrings[i];
                                                    while(usedNames.Contains(strRetryColumnName)) {
                                                        strRetryColumnName = columnNameStrings[i] + iRetry.ToString();
                                                        iRetry++;
                                                    }
                                                    columnNameStrings[i] = strRetryColumnName;
                                                    usedNames.Add(columnNameStrings[i]);

                                                    columnNameStrings[i] = "[" + columnNameStrings[i] + "]";
                                                    // Parameters are added in column order, and OleDb
                                                    // binds parameters by position, so parameter i
                                                    // always carries column i. Example: three columns
                                                    // give @Prm0, @Prm1 and @Prm2.
                                                    parameterNameStrings[i] = String.Format("@Prm{0}", i);
                                                    System.Data.OleDb.OleDbParameter prm =
                                                        cmdInsert.CreateParameter();
                                                    prm.ParameterName = parameterNameStrings[i];

                                                    // just create number and strings columns
                                                    if(columnTypes[i].Equals("int",
                                                            StringComparison.OrdinalIgnoreCase) ||
                                                        columnTypes[i].Equals("long",
                                                            StringComparison.OrdinalIgnoreCase) ||
                                                        columnTypes[i].Equals("uint",
                                                            StringComparison.OrdinalIgnoreCase) ||
                                                        columnTypes[i].Equals("ulong",
                                                            StringComparison.OrdinalIgnoreCase)) {
                                                        // DbType mirrors the column type chosen in the
                                                        // CREATE TABLE loop. The record reader switches on
                                                        // it to pick the typed XML read.
                                                        prm.DbType = System.Data.DbType.Int32;
                                                    } else if(columnTypes[i].Equals("double",
                                                            StringComparison.OrdinalIgnoreCase) ||
                                                        columnTypes[i].Equals("float",
                                                            StringComparison.OrdinalIgnoreCase)) {
                                                        prm.DbType = System.Data.DbType.Double;
                                                    } else if(columnTypes[i].Equals("string",
                                                            StringComparison.OrdinalIgnoreCase) ||
                                                        columnTypes[i].Equals("char",
                                                            StringComparison.OrdinalIgnoreCase)) {
                                                        prm.DbType = System.Data.DbType.String;
                                                        // Matches the TEXT(250) column width.
                                                        prm.Size = 250;
                                                    } else if(columnTypes[i].Equals("datetime",
                                                            StringComparison.OrdinalIgnoreCase)) {
                                                        prm.DbType = System.Data.DbType.DateTime;
                                                    } else if(columnTypes[i].Equals("boolean",
                                                            StringComparison.OrdinalIgnoreCase)) {
                                                        prm.DbType = System.Data.DbType.Boolean;
                                                    }
                                                    cmdInsert.Parameters.Add(prm);
                                                }
                                                // Example: INSERT INTO Data ([Id],[Name]) VALUES
                                                // (@Prm0,@Prm1). The text is built once and reused
                                                // for every record, with only the parameter values
                                                // changing.
                                                cmdInsert.CommandText = String.Format("INSERT INTO Data ({0}) VALUES ({1})", String.Join<string>(",", columnNameStrings), String.Join<string>(",", parameterNameStrings));
                                            }
                                        }
                                        #endregion
                                    }
                                } else {
                                    // Record phase: the outer Read has moved onto a record
                                    // element, and this second Read steps onto its first child, so
                                    // the loop below starts at a field element. Reaching EOF here
                                    // means the document is finished and the loop stops.
                                    xr.Read();
                                    if(xr.EOF)
                                        break;
                                    #region Parse data from the provided xml and write to the output
                                    // Every field is reset before reading, so a field that is
                                    // missing from this record, or skipped as nil, comes out empty
                                    // rather than keeping the previous record's value. The reset
                                    // value is DBNull for Excel and null for CSV, which
                                    // String.Join writes as an empty field.
                                    if(conOutput != null) {
                                        // clear all parameters before I start retrieving individual data
                                        foreach(System.Data.OleDb.OleDbParameter prm in
                                                cmdInsert.Parameters)
                                            prm.Value = DBNull.Value;
                                    } else if(streamOutput != null)
                                        Array.Clear(data, 0, data.Length);
                                    // Loops while the reader sits on a field element.
                                    // ReadElementContentAs and Skip each move the reader past the
                                    // current element, and the record's end tag stops the loop.
                                    while(xr.NodeType == XmlNodeType.Element) {
                                        if(streamOutput != null) {
                                            #region read xml information to stringbuilder for csv output
                                            try {
                                                // GetAttribute takes the qualified name here, so the
                                                // attribute is found only when the document uses the
                                                // xsi prefix.
                                                string attribute =
                                                    xr.GetAttribute("xsi:nil");
                                                bool shouldSkip = false;
                                                // Any non-empty xsi:nil makes the element be skipped
                                                // over. shouldSkip becomes true only when the value
                                                // parses as a Boolean true; Boolean.TryParse accepts
                                                // true in any letter case but not 1. In that case
                                                // nothing is stored for the field.
                                                if(!String.IsNullOrEmpty(attribute)) {
                                                    bool dummy = Boolean.TryParse(attribute, out shouldSkip);
                                                    xr.Skip();
                                                }
                                                if(!shouldSkip) {
                                                    // XmlConvert.DecodeName turns escapes such as
                                                    // _x0020_ back into characters. For example, an
                                                    // element Order_x0020_Id matches the column name
                                                    // Order Id.
                                                    string name = XmlConvert.DecodeName(xr.Name);
                                                    // CSV looks the column up by the XML-decoded element
                                                    // name, as the Excel path does. An index of -1 throws, the empty catch
                                                    // swallows it, and that field is silently left
                                                    // empty.
                                                    int index = columnNames.IndexOf(name);
                                                    // ReadElementContentAsString returns the element's
                                                    // text and leaves the reader after its end tag,
                                                    // ready for the next field.
                                                    data[index] = xr.ReadElementContentAsString();
                                                    // Same quoting rule as the header row, applied to
                                                    // each value.
                                                    data[index] = data[index].Replace("\"", "\"\"");

                                                    if(data[index].Contains(",") || data[index].Contains("\n") || data[index].Contains("\"") ||
                                                        data[index].StartsWith(" ") || data[index].EndsWith(" "))
                                                        data[index] = "\"" + data[index] + "\"";
                                                }
                                            } catch {
                                            }
                                            #endregion
                                        } else if(conOutput != null) {
                                            #region Read xml information into parameters for excel output
                                            string name = XmlConvert.DecodeName(xr.Name);
                                            // IndexOf searches the names as ResolveNested produced
                                            // them, not the renamed ones, so a repeated name
                                            // always resolves to its first column. This lookup and
                                            // the indexer sit outside the inner try, so an unknown
                                            // element name throws here and ends the whole export
                                            // through the outer catch.
                                            int index = columnNames.IndexOf(name);
                                            System.Data.OleDb.OleDbParameter prm =
                                                cmdInsert.Parameters[index];
                                            try {
                                                string attribute =
                                                    xr.GetAttribute("xsi:nil");
                                                bool shouldSkip = false;
                                                if(!String.IsNullOrEmpty(attribute)) {
                                                    bool dummy = Boolean.TryParse(attribute, out shouldSkip);
                                                    xr.Skip();
                                                }
                                                if(!shouldSkip) {
                                                    // depending on the data type serialize the data appropriately
                                                    switch(prm.DbType) {
                                                        // Each typed read parses the text by XML rules and
                                                        // moves past the element. A value that does not
                                                        // parse throws into the empty catch, and that
                                                        // parameter stays DBNull.
                                                        case DbType.Boolean:
                                                            prm.Value = xr.ReadElementContentAsBoolean();
                                                            break;
                                                        case DbType.DateTime:
                                                            prm.Value = xr.ReadElementContentAsDateTime();
                                                            break;
                                                        case DbType.Double:
                                                            prm.Value = xr.ReadElementContentAsDouble();
                                                            break;
                                                        case DbType.Int32:
                                                            // ReadElementContentAsInt yields a 32-bit value,
                                                            // matching DbType.Int32, which is also used for long
                                                            // and ulong columns. A value outside the Int32 range
                                                            // throws, and the field stays DBNull.
                                                            prm.Value = xr.ReadElementContentAsInt();
                                                            break;
                                                        case DbType.String:
                                                            prm.Value = xr.ReadElementContentAsString();
                                                            break;
                                                    }
                                                }
                                            } catch {
                                                // nothing to do really...
                                            }
                                            #endregion
                                        }
                                    }
                                    #region At the end of parsing data, output data into either csv or excel
                                    // One row is written for each record pass, even when every
                                    // field is empty. exported counts the rows actually written.
                                    if(streamOutput != null) {
                                        // csv
                                        streamOutput.WriteLine(String.Join<string>(",", data));
                                        exported++;
                                    } else if(conOutput != null) {
                                        // database
                                        int iCommandExecution = cmdInsert.ExecuteNonQuery();
                                        exported++;
                                    }
                                    #endregion

                                    #endregion
                                }
                            }
                        } catch(Exception e) {
                            // Any error while parsing or writing is traced and stops the export.
                            // The method still returns true afterwards, with exported holding the
                            // rows written so far.
                            Trace.WriteLine(e.ToString());
                        } finally {
                            // Closing the writer flushes the buffered CSV text to disk. Exceptions
                            // from closing are ignored.
                            if(streamOutput != null) {
                                try {
                                    streamOutput.Close();
                                    streamOutput.Dispose();
                                } catch {
                                }
                            }
                            if(conOutput != null) {
                                try {
                                    // Closing the connection releases the workbook file.
                                    // Exceptions from closing are ignored.
                                    conOutput.Close();
                                } catch {
                                }
                            }
                        }
                    }
                    #endregion
                }
                // Also reached after a traced failure in the parse loop, so true means the export
                // ran, not that every record was written.
                return true;
            } catch(Exception argh) {
                // Failures outside the inner try end here and return false. Examples are an error
                // writing the .xml copy or an error creating the XmlReader.
                Trace.WriteLine(argh.ToString());
                return false;
            }
        }

        /// <summary>
        /// Resource data export is not supported.
        /// </summary>
        /// <param name="resources">Resource headers to export</param>
        /// <param name="data">Resource data to export</param>
        /// <returns>Always false.</returns>
        private bool ExportResourceData(Resource[] resources, string data) {
            return false;
        }

        /// <summary>
        /// List sub directories on an ftp url.
        /// </summary>
        /// <param name="ftpUrl">URL of /Folder</param>
        /// <param name="folder">Folder on the remote URL</param>
        /// <param name="user">User name to access</param>
        /// <param name="password">Password to provide</param>
        public string[] ListSubDirectories(
            string ftpUrl,
            string folder,
            string user,
            string password) {
            bool ssl = false;
            if(ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase)) {
                ftpUrl = ftpUrl.Substring(1);
                ssl = false;
            }
            FtpWebResponse response = null;
            Stream responseStream = null;
            StreamReader reader = null;
            try {
                // The listing URL is ftpUrl and folder joined by one slash. A trailing slash on
                // ftpUrl or a leading slash on folder therefore gives a double slash.
                FtpWebRequest request =
                    (FtpWebRequest)FtpWebRequest.Create(string.Format("{0}/{1}",
                        ftpUrl,
                        folder));
                // For ActiveDirect Transfer set UsePassive to false.
                // Note that this breaks NAT unless used in conjunction with an FTP ALG
                if(!ssl) {
                    request.UsePassive = false;
                }

                // KeepAlive false closes the control connection after this single request, so
                // every call logs in again.
                request.KeepAlive = false;
                // LIST returns a Unix-style long listing. Directories are recognised by a leading
                // "d" in the permission field, and the name is the rest of the line after its
                // eight first fields, spaces included.
                request.Method = "LIST";
                request.Credentials = new NetworkCredential(user, password);
                // GetResponse sends LIST and waits for the reply. An FTP error status comes back
                // as a WebException, which the catch turns into an empty result.
                response =
                    request.GetResponse()
                        as FtpWebResponse;
                responseStream = response.GetResponseStream();
                reader = new StreamReader(responseStream);
                // Splitting on both CR and LF with empty entries removed handles CRLF and LF line
                // endings alike, without leaving blank lines.
                string[] results = reader.ReadToEnd()
                    .Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> filteredResult =
                    new List<string>();
                for(int i = 0; i < results.Length; i++) {
                    // Only lines starting with a lowercase d are kept. File lines, which start
                    // with a dash, and links, which start with l, are dropped, as is a summary
                    // line such as one starting with total.
                    if(results[i].StartsWith("d")) {
                        string[] directoryResult = 
                            results[i].Split(new string[] { " ", "\t" }, 9, StringSplitOptions.RemoveEmptyEntries);
                        filteredResult.Add(directoryResult[directoryResult.Length-1]);
                    }
                }
                // Names keep the order the server listed them in.
                return filteredResult.ToArray();
            } catch(Exception argh) {
                // On any failure the error is traced and the empty array below is returned, so a
                // caller cannot tell an empty folder from a failed listing.
                Trace.WriteLine(argh.ToString());
            } finally {
                // The finally block closes the reader, stream and response in that order, on
                // success and failure alike, including after the return above.
                if(reader != null) {
                    reader.Close();
                }
                if(responseStream != null) {
                    responseStream.Close();
                }
                if(response != null) {
                    response.Close();
                }
            }
            return new string[] { };
        }

        /// <summary>
        /// List directory contents.
        /// </summary>
        /// <param name="ftpUrl">URL of /Folder</param>
        /// <param name="folder">Folder on the remote URL</param>
        /// <param name="user">User name to access</param>
        /// <param name="password">Password to provide</param>
        public string[] ListDirectoryContents(
            string ftpUrl,
            string folder,
            string user,
            string password,
            string extension,
            bool removeExtension) {
            // Wraps the single extension in a one-element array. A null extension therefore does
            // not mean no filter: the array is non-empty, EndsWith(null) throws on the first
            // entry, and the overload below returns an empty array.
            return
                ListDirectoryContents(
                    ftpUrl,
                    folder,
                    user,
                    password,
                    new string[] { extension },
                    removeExtension);
        }
        /// <summary>
        /// Lists the names in folder with NLST and strips the folder's last path segment from the
        /// front of each name. When extensions are given, it keeps only names ending in one of
        /// them, optionally cutting that extension off. Returns an empty array on any failure.
        /// </summary>
        public string[] ListDirectoryContents(
            string ftpUrl,
            string folder,
            string user,
            string password,
            string[] extensions,
            bool removeExtension) {
            bool ssl = false;
            if(ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase)) {
                ftpUrl = ftpUrl.Substring(1);
                ssl = false;
            }
            FtpWebResponse response = null;
            Stream responseStream = null;
            StreamReader reader = null;
            try {
                FtpWebRequest request =
                    (FtpWebRequest)FtpWebRequest.Create(string.Format("{0}/{1}",
                        ftpUrl,
                        folder));
                // For ActiveDirect Transfer set UsePassive to false.
                // Note that this breaks NAT unless used in conjunction with an FTP ALG
                if(!ssl) {
                    request.UsePassive = false;
                }

                request.KeepAlive = false;
                // NLST returns names only, one per line, without the permission and size fields
                // that LIST gives.
                request.Method = "NLST";
                request.Credentials = new NetworkCredential(user, password);
                response =
                    request.GetResponse()
                        as FtpWebResponse;
                responseStream = response.GetResponseStream();
                reader = new StreamReader(responseStream);
                List<string> results =
                    new List<string>(reader.ReadToEnd()
                        .Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));

                // results is edited in place while it is being walked. Removals step i back so
                // that no entry is skipped.
                for(int i = 0; i < results.Count; i++) {
                    // With no extensions every entry is kept, and only the folder prefix is cut.
                    if((extensions == null || extensions.Length == 0)) {
                        // Offset used when no filter is given: folder.Length -
                        // folder.LastIndexOf('/'). For example, "a/b" gives 3 - 1 = 2 characters
                        // removed, the "b/" in front of each name that the listing of "b" gives.
                        results[i] =
                            results[i].Substring(folder.Length - folder.LastIndexOf('/'));
                    } else {
                        bool found = false;
                        for(int j = 0; j < extensions.Length; j++) {
                            // Extensions are tested in order, ignoring case, and the first one
                            // that matches the end of the name wins. Example: with extensions .csv
                            // and .txt and removeExtension true, the entry data/x.CSV listed for
                            // folder data becomes x.
                            if(results[i].EndsWith(extensions[j], StringComparison.OrdinalIgnoreCase)) {
                                found = true;
                                // Removes the folder's last name and its slash, as above. For
                                // example, folder "data" and entry "data/x.csv" give "x.csv".
                                results[i] =
                                    results[i].Substring(folder.Length - folder.LastIndexOf('/'));
                                // filter the extension if necessary
                                if(removeExtension)
                                    results[i] =
                                        results[i].Substring(
                                            0,
                                            results[i].Length - extensions[j].Length);
                                // Stopping at the first match means order matters. With .gz listed
                                // before .tar.gz, the entry a.tar.gz loses only .gz when
                                // removeExtension is set, and becomes a.tar.
                                break;
                            }
                        }
                        if(!found)
                            // remove the entry
                        {
                            // RemoveAt shifts later entries down by one, so i is decremented to
                            // test the entry that now sits at the same index.
                            results.RemoveAt(i);
                            i--;
                        }
                    }
                }
                return results.ToArray();
            } catch(Exception argh) {
                // Traced only; the caller receives the empty array below.
                Trace.WriteLine(argh.ToString());
            } finally {
                if(reader != null) {
                    reader.Close();
                }
                if(responseStream != null) {
                    responseStream.Close();
                }
                if(response != null) {
                    response.Close();
                }
            }
            return new string[] { };
        }

        /// <summary>
        /// Copy file.
        /// </summary>
        /// <param name="ftpUrl">URL of /Folder</param>
        /// <param name="destination">URL of the copy</param>
        /// <param name="user">User name to access</param>
        /// <param name="password">Password to provide</param>
        public void CopyFile(
            string ftpUrl,
            string destination,
            string user,
            string password) {
            bool ssl = false;
            if(ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase)) {
                ftpUrl = ftpUrl.Substring(1);
                ssl = false;
            }
            FtpWebResponse response = null,
                responseDst = null;
            Stream responseStream = null,
                destinationStream = null;
            BinaryReader reader = null;
            BinaryWriter writer = null;
            try {
                // Source and destination are separate requests with the same user and password,
                // and both connections are open at once. Bytes flow from the RETR response
                // straight into the STOR request stream without touching local disk.
                FtpWebRequest request =
                    (FtpWebRequest)FtpWebRequest.Create(ftpUrl);
                // For ActiveDirect Transfer set UsePassive to false.
                // Note that this breaks NAT unless used in conjunction with an FTP ALG
                if(!ssl) {
                    request.UsePassive = false;
                }

                request.KeepAlive = false;
                // Binary mode on both sides keeps the bytes unchanged in transit.
                request.UseBinary = true;
                request.Method = "RETR";
                request.Credentials = new NetworkCredential(user, password);
                response =
                    request.GetResponse()
                        as FtpWebResponse;
                responseStream = response.GetResponseStream();
                // initialize destination stream
                FtpWebRequest destrequest =
                    (FtpWebRequest)FtpWebRequest.Create(destination);
                if(!ssl) {
                    destrequest.UsePassive = false;
                }
                destrequest.UseBinary = true;
                destrequest.Method = "STOR";
                destrequest.Credentials = new NetworkCredential(user, password);
                // GetRequestStream connects and starts STOR. The remote file is filled by the loop
                // below.
                destinationStream = destrequest.GetRequestStream();

                // read destination stream until I exhaust source stream...
                writer = new BinaryWriter(destinationStream);
                reader = new BinaryReader(responseStream);
                byte[] buffer = null;
                do {
                    // ReadBytes returns up to 1000 bytes, fewer at the end, and an empty array
                    // once the source is exhausted. That empty array is written, which adds
                    // nothing, and it ends the loop. Example: a 2500-byte file goes over as 1000,
                    // 1000, 500 and 0.
                    buffer = reader.ReadBytes(1000);
                    writer.Write(buffer);
                } while(buffer.Length != 0);

                // The writer and request stream must be closed before GetResponse, because closing
                // completes the upload. GetResponse then returns the server's final status and
                // throws on an error reply.
                writer.Close();
                destinationStream.Close();
                responseDst =
                    destrequest.GetResponse()
                        as FtpWebResponse;
            } catch(Exception argh) {
                // Failures are only traced. CopyFile returns nothing, so a caller cannot see
                // whether the copy happened.
                Trace.WriteLine(argh.ToString());
            } finally {
                // Objects already closed on the success path are closed again here, which has no
                // further effect. The finally matters on failure paths, where they may still be
                // open.
                if(reader != null) {
                    reader.Close();
                }
                if(responseStream != null) {
                    responseStream.Close();
                }
                if(response != null) {
                    response.Close();
                }
                if(destinationStream != null) {
                    destinationStream.Close();
                }
                if(writer != null) {
                    writer.Close();
                }
                if(responseDst != null) {
                    responseDst.Close();
                }
            }
        }

        /// <summary>
        /// Open file.
        /// </summary>
        /// <param name="ftpUrl">URL of /Folder</param>
        /// <param name="user">User name to access</param>
        /// <param name="password">Password to provide</param>
        public string OpenFile(
            string ftpUrl,
            string user,
            string password) {
            bool ssl = false;
            if(ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase)) {
                ftpUrl = ftpUrl.Substring(1);
                ssl = false;
            }
            FtpWebResponse response = null;
            Stream responseStream = null;
            StreamReader reader = null;
            try {
                FtpWebRequest request =
                    (FtpWebRequest)FtpWebRequest.Create(ftpUrl);
                request.KeepAlive = false;
                // For ActiveDirect Transfer set UsePassive to false.
                // Note that this breaks NAT unless used in conjunction with an FTP ALG
                if(!ssl) {
                    request.UsePassive = false;
                }
                // RETR with UseBinary left at its default. The body is decoded as text by
                // StreamReader, which assumes UTF-8 unless a byte-order mark says otherwise.
                request.Method = "RETR";
                request.Credentials = new NetworkCredential(user, password);
                response =
                    request.GetResponse()
                        as FtpWebResponse;
                responseStream = response.GetResponseStream();
                reader = new StreamReader(responseStream);
                // ReadToEnd loads the whole file into one string. The finally still runs after
                // this return and closes everything.
                return reader.ReadToEnd();
            } catch(Exception argh) {
                Trace.WriteLine(argh.ToString());
            } finally {
                if(reader != null) {
                    reader.Close();
                }
                if(responseStream != null) {
                    responseStream.Close();
                }
                if(response != null) {
                    response.Close();
                }
            }
            // null on failure, which callers can tell apart from the empty string an empty file
            // gives.
            return null;
        }

        /// <summary>
        /// Downloads the file at ftpUrl with RETR in binary mode and returns all of its bytes, or
        /// null on any failure.
        /// </summary>
        public byte[] OpenBinaryFile(
            string ftpUrl,
            string user,
            string password) {
            bool ssl = false;
            if(ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase)) {
                ftpUrl = ftpUrl.Substring(1);
                ssl = false;
            }
            FtpWebResponse response = null;
            Stream responseStream = null;
            BinaryReader reader = null;
            // default buffer size...
            byte[] buffer = new byte[1024];
            MemoryStream block = null;
            try {
                FtpWebRequest request =
                    (FtpWebRequest)FtpWebRequest.Create(ftpUrl);
                request.KeepAlive = false;
                // For ActiveDirect Transfer set UsePassive to false.
                // Note that this breaks NAT unless used in conjunction with an FTP ALG
                if(!ssl) {
                    request.UsePassive = false;
                }
                request.UseBinary = true;
                request.Method = "RETR";
                request.Credentials = new NetworkCredential(user, password);
                response =
                    request.GetResponse()
                        as FtpWebResponse;
                responseStream = response.GetResponseStream();
                reader = new BinaryReader(responseStream);
                block = new MemoryStream();
                int read;
                do {
                    // Read returns 0 only at the end of the stream. Shorter reads are appended as
                    // they come, and the loop continues.
                    read = reader.Read(buffer, 0, 1024);
                    if(read > 0)
                        block.Write(buffer, 0, read);
                } while(read != 0);
                byte[] blockArray = block.ToArray();
                // returnArray is a second copy of the collected bytes, exactly blockArray.Length
                // long. An empty remote file gives an empty array, not null.
                byte[] returnArray = new byte[blockArray.Length];
                blockArray.CopyTo(returnArray, 0);
                return returnArray;
            } catch(Exception argh) {
                Trace.WriteLine(argh.ToString());
            } finally {
                if(reader != null) {
                    reader.Close();
                }
                if(responseStream != null) {
                    responseStream.Close();
                }
                if(response != null) {
                    response.Close();
                }
                // The MemoryStream is closed last; the returned array does not depend on it.
                if(block != null) {
                    block.Close();
                }
            }
            return null;
        }
        /// <summary>
        /// Downloads ftpUrl in binary mode into the local path given by file, replacing any
        /// existing file. Returns true only after the whole stream has been written.
        /// </summary>
        public bool DownloadFile(
            string ftpUrl,
            string file,
            string user,
            string password) {
            bool ssl = false;
            if(ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase)) {
                ftpUrl = ftpUrl.Substring(1);
                ssl = false;
            }
            FtpWebResponse response = null;
            Stream responseStream = null;
            BinaryReader reader = null;
            FileStream fileToWrite = null;
            // default buffer size...
            byte[] buffer = new byte[1024];
            try {
                FtpWebRequest request =
                    (FtpWebRequest)FtpWebRequest.Create(ftpUrl);
                if(!ssl) {
                    request.UsePassive = false;
                }
                request.KeepAlive = false;
                request.UseBinary = true;
                request.Method = "RETR";
                request.Credentials = new NetworkCredential(user, password);
                response =
                    request.GetResponse()
                        as FtpWebResponse;
                responseStream = response.GetResponseStream();
                reader = new BinaryReader(responseStream);
                // FileMode.Create creates or truncates the file. It is opened only after the
                // server has answered RETR, so a failed request leaves an existing local file
                // untouched.
                fileToWrite = File.Open(file, FileMode.Create);
                int read;
                do {
                    read = reader.Read(buffer, 0, 1024);
                    // Traces each chunk size, so a large download writes one trace line per read
                    // of at most 1024 bytes.
                    Trace.WriteLine(read.ToString());
                    if(read > 0)
                        fileToWrite.Write(buffer, 0, read);
                } while(read != 0);
                // Closed here so the data is flushed before true is returned. The Close in the
                // finally then has no further effect.
                fileToWrite.Close();
                return true;
            } catch(Exception argh) {
                // A failure in mid-transfer returns false and can leave a partly written local
                // file behind.
                Trace.WriteLine(argh.ToString());
            } finally {
                if(reader != null) {
                    reader.Close();
                }
                if(responseStream != null) {
                    responseStream.Close();
                }
                if(response != null) {
                    response.Close();
                }
                if(fileToWrite != null) {
                    fileToWrite.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Upload file contents.
        /// </summary>
        /// <param name="ftpUrl">URL of /Folder</param>
        /// <param name="content">Content to upload</param>
        /// <param name="user">User name to access</param>
        /// <param name="password">Password to provide</param>
        public bool UploadFileContent(
            string ftpUrl,
            string content,
            string user,
            string password) {
            bool ssl = false;
            if(ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase)) {
                ftpUrl = ftpUrl.Substring(1);
                ssl = false;
            }
            Stream requestStream = null;
            StreamWriter writer = null;
            FtpWebResponse response = null;
            try {
                FtpWebRequest request =
                    (FtpWebRequest)FtpWebRequest.Create(ftpUrl);

                // For ActiveDirect Transfer set UsePassive to false.
                // Note that this breaks NAT unless used in conjunction with an FTP ALG
                if(!ssl) {
                    request.UsePassive = false;
                }

                request.KeepAlive = false;
                request.Method = "STOR";
                request.Credentials = new NetworkCredential(user, password);
                // GetRequestStream opens the data connection for STOR. The text is sent as the
                // writer writes and flushes.
                requestStream = request.GetRequestStream();
                // StreamWriter over a stream encodes text as UTF-8 without a byte-order mark.
                writer = new StreamWriter(requestStream);
                writer.Write(content);
                // Closing the writer flushes it and closes requestStream, which completes the
                // upload. GetResponse then reports the server's status and throws on an error
                // reply, so true is returned only after a successful reply.
                writer.Close();
                requestStream.Close();
                response =
                    request.GetResponse()
                        as FtpWebResponse;
                return true;
            } catch(Exception argh) {
                // Traced only; false is returned below, and the finally closes whatever was
                // opened.
                Trace.WriteLine(argh.ToString());
            } finally {
                if(requestStream != null) {
                    requestStream.Close();
                }
                if(writer != null) {
                    writer.Close();
                }
                if(response != null) {
                    response.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Uploads a byte array to ftpUrl with STOR in binary mode. Returns true once the server
        /// confirms, false on any failure.
        /// </summary>
        public bool UploadFileContent(
            string ftpUrl,
            byte[] content,
            string user,
            string password) {
            bool ssl = false;
            if(ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase)) {
                ftpUrl = ftpUrl.Substring(1);
                ssl = false;
            }
            Stream requestStream = null;
            BinaryReader reader = null;
            BinaryWriter writer = null;
            FtpWebResponse response = null;
            byte[] buffer = new byte[1024];
            try {
                FtpWebRequest request =
                    (FtpWebRequest)FtpWebRequest.Create(ftpUrl);

                if(!ssl) {
                    request.UsePassive = false;
                }

                request.KeepAlive = false;
                request.Method = "STOR";
                request.UseBinary = true;
                request.Credentials = new NetworkCredential(user, password);
                requestStream = request.GetRequestStream();
                writer = new BinaryWriter(requestStream);
                // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so the
                // remote file holds exactly content. A null content throws, and false is returned.
                writer.Write(content);
                // As in the string overload, the upload completes only when the streams are
                // closed, before GetResponse reads the reply.
                writer.Close();
                requestStream.Close();
                response =
                    request.GetResponse()
                        as FtpWebResponse;
                return true;
            } catch(Exception argh) {
                Trace.WriteLine(argh.ToString());
            } finally {
                if(requestStream != null) {
                    requestStream.Close();
                }
                if(writer != null) {
                    writer.Close();
                }
                if(response != null) {
                    response.Close();
                }
                if(reader != null) {
                    reader.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Streams a local file to ftpUrl with STOR in binary mode, 1024 bytes at a time. Returns
        /// true once the server replies with success, false on any failure.
        /// </summary>
        public bool UploadFile(
            string ftpUrl,
            string file,
            string user,
            string password) {
            bool ssl = false;
            if(ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase)) {
                ftpUrl = ftpUrl.Substring(1);
                ssl = false;
            }
            Stream requestStream = null;
            BinaryReader reader = null;
            BinaryWriter writer = null;
            FtpWebResponse response = null;
            byte[] buffer = new byte[1024];
            Stream fileToRead =
                null;
            try {
                FtpWebRequest request =
                    (FtpWebRequest)FtpWebRequest.Create(ftpUrl);
                if(!ssl) {
                    request.UsePassive = false;
                }

                request.KeepAlive = false;
                request.Method = "STOR";
                request.UseBinary = true;
                request.Credentials = new NetworkCredential(user, password);
                requestStream = request.GetRequestStream();
                writer = new BinaryWriter(requestStream);
                // The STOR request stream is opened before the local file. A missing local file
                // therefore fails after the data connection has started; the catch returns false
                // and the finally closes both sides.
                fileToRead =
                    File.OpenRead(file);
                reader = new BinaryReader(fileToRead);
                int read;
                do {
                    // Read returns 0 only at the end of the local file. Each shorter read is
                    // forwarded as it arrives.
                    read = reader.Read(buffer, 0, 1024);
                    if(read > 0) {
                        writer.Write(buffer, 0, read);
                    }
                } while(read != 0);
                // Closing the writer and request stream completes the upload before GetResponse
                // asks for the server's status.
                writer.Close();
                requestStream.Close();
                response =
                    request.GetResponse()
                        as FtpWebResponse;
                return true;
            } catch(Exception argh) {
                Trace.WriteLine(argh.ToString());
            } finally {
                if(requestStream != null) {
                    requestStream.Close();
                }
                if(writer != null) {
                    writer.Close();
                }
                if(response != null) {
                    response.Close();
                }
                // BinaryReader closes fileToRead along with itself. The explicit Close that
                // follows has no further effect.
                if(reader != null) {
                    reader.Close();
                }
                if(fileToRead != null) {
                    fileToRead.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Make new directory.
        /// </summary>
        /// <param name="ftpUrl">URL of /Folder</param>
        /// <param name="user">User name to access</param>
        /// <param name="password">Password to provide</param>
        public void MakeDirectory(
            string ftpUrl,
            string user,
            string password) {
            bool ssl = false;
            if(ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase)) {
                ftpUrl = ftpUrl.Substring(1);
                ssl = false;
            }
            FtpWebResponse response = null;
            try {
                FtpWebRequest request =
                    (FtpWebRequest)FtpWebRequest.Create(ftpUrl);
                // For ActiveDirect Transfer set UsePassive to false.
                // Note that this breaks NAT unless used in conjunction with an FTP ALG
                if(!ssl) {
                    request.UsePassive = false;
                }

                request.KeepAlive = false;
                // MKD creates the directory named by the URL's path. The command is sent when
                // GetResponse runs below.
                request.Method = "MKD";
                request.Credentials = new NetworkCredential(user, password);
                // GetResponse throws on an error reply. The error is only traced, so a caller of
                // this void method cannot tell whether the directory was created.
                response =
                    request.GetResponse()
                        as FtpWebResponse;
                return;
            } catch(Exception argh) {
                Trace.WriteLine(argh.ToString());
            } finally {
                if(response != null) {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Remove directory.
        /// </summary>
        /// <param name="ftpUrl">URL of /Folder</param>
        /// <param name="user">User name to access</param>
        /// <param name="password">Password to provide</param>
        public void DeleteDirectory(
            string ftpUrl,
            string user,
            string password) {
            bool ssl = false;
            if(ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase)) {
                ftpUrl = ftpUrl.Substring(1);
                ssl = false;
            }
            FtpWebResponse response = null;
            try {
                FtpWebRequest request =
                    (FtpWebRequest)FtpWebRequest.Create(ftpUrl);
                // For ActiveDirect Transfer set UsePassive to false.
                // Note that this breaks NAT unless used in conjunction with an FTP ALG
                if(!ssl) {
                    request.UsePassive = false;
                }

                request.KeepAlive = false;
                // RMD removes the directory at the URL's path. As in MakeDirectory, an error reply
                // is only traced.
                request.Method = "RMD";
                request.Credentials = new NetworkCredential(user, password);
                response =
                    request.GetResponse()
                        as FtpWebResponse;
                return;
            } catch(Exception argh) {
                Trace.WriteLine(argh.ToString());
            } finally {
                if(response != null) {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Delete individual file.
        /// </summary>
        /// <param name="ftpUrl">URL of /Folder</param>
        /// <param name="user">User name to access</param>
        /// <param name="password">Password to provide</param>
        public void DeleteFile(
            string ftpUrl,
            string user,
            string password) {
            bool ssl = false;
            if(ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase)) {
                ftpUrl = ftpUrl.Substring(1);
                ssl = false;
            }
            FtpWebResponse response = null;
            try {
                FtpWebRequest request =
                    (FtpWebRequest)FtpWebRequest.Create(ftpUrl);
                // For ActiveDirect Transfer set UsePassive to false.
                // Note that this breaks NAT unless used in conjunction with an FTP ALG
                if(!ssl) {
                    request.UsePassive = false;
                }

                request.KeepAlive = false;
                // DELE deletes the single file at the URL's path. Failures are traced, not
                // returned.
                request.Method = "DELE";
                request.Credentials = new NetworkCredential(user, password);
                response =
                    request.GetResponse()
                        as FtpWebResponse;
                return;
            } catch(Exception argh) {
                Trace.WriteLine(argh.ToString());
            } finally {
                // The response is closed even after the return above, because the finally runs on
                // every path.
                if(response != null) {
                    response.Close();
                }
            }
        }
    }
}
