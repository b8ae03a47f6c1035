using ZalriRex.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace ZalriRex.Admin
{
    public partial class AdminAccess
    {
        /// <summary>
        /// Writes the XML read from stream to strExportFile, picking the format from the
        /// lower-cased extension: .xml copies the bytes unchanged, .csv writes delimited text, and
        /// any other extension builds an Excel sheet. Returns false for a null stream, an empty
        /// path, or an exception in the .xml copy or in creating the reader. Errors raised while
        /// reading the schema or rows are only traced; the method still returns true, and exported
        /// holds the rows written so far.
        /// </summary>
        public static bool ExportDataToFile(Stream stream, string strExportFile, ref int exported)
        {
            try
            {
                // exported is reset before anything else, so every early return, including the
                // false ones, leaves it at 0.
                exported = 0;
                DataSet dsXml = new DataSet();
                if (stream == null || string.IsNullOrEmpty(strExportFile))
                    return false;
                // FileInfo only parses the path here, and Extension includes the leading dot; a
                // path with no dot matches neither .xml nor .csv and takes the Excel branch.
                FileInfo cFileInfo = new FileInfo(strExportFile);
                String strExtension = cFileInfo.Extension.ToLower();

                if (strExtension.Equals(".xml"))
                {
                    // The stream is copied in chunks of up to 10024 bytes until Read returns 0.
                    // Only the count actually read is written, so a short last chunk adds no stale
                    // bytes from the buffer.
                    byte[] data = new byte[10024];
                    // FileMode.Create replaces any existing file, so the output never keeps the
                    // tail of a longer earlier export.
                    using (FileStream fs = System.IO.File.Open(strExportFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        int bytesRead = 0;
                        while ((bytesRead = stream.Read(data, 0, 10024)) > 0)
                        {
                            fs.Write(data, 0, bytesRead);
                        }
                    }
                    // -1 tells the caller that this path copied bytes without parsing or counting
                    // rows.
                    exported = -1;
                }
                else
                {
                    String strValue = null;

                    // IgnoreWhitespace drops the indentation between elements, which lets the row
                    // loop below assume that after a column's content the reader stands directly
                    // on the next column element or on the row's end element.
                    using (XmlReader cReader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true }))
                    {
                        // xsd stays null until the inline schema is found; its state is what
                        // switches the outer loop from setup to row reading.
                        XmlSchema xsd = null;
                        // aTypes and aNames are passed to AddResource and then read as parallel
                        // lists: aTypes[i] is the type name of column aNames[i], and every column
                        // array and parameter list below follows aNames order.
                        List<String> aTypes = new List<String>();
                        List<String> aNames = new List<String>();

                        // Setup sets either outputWriter or cConnection, never both, and the row
                        // code tests which one is non-null to choose the CSV or the Excel path.
                        StreamWriter outputWriter = null;
                        OleDbConnection cConnection = null;
                        OleDbCommand cCommand = null;

                        // Holds the current row's CSV fields in aNames order; used only on the CSV
                        // path.
                        String[] aValues = null;
                        try
                        {
                            // Before the schema is found, this Read just walks the document.
                            // Afterwards it is the first of two Reads per row; see the second one
                            // in the row branch.
                            while (cReader.Read())
                            {
                                // Read the schema
                                if (xsd == null)
                                {
                                    if (cReader.NodeType == XmlNodeType.Element)
                                    {
                                        // Only the first element whose local name is schema, in
                                        // any namespace, is taken as the XSD; elements before it
                                        // are passed over.
                                        if (cReader.LocalName == "schema")
                                        {
                                            // XmlSchema.Read consumes the schema element from the
                                            // reader, and AddResource gets the schema and both
                                            // lists before any output exists, so the column lists
                                            // are ready for the setup that follows on this same
                                            // pass.
                                            xsd = XmlSchema.Read(cReader, null);
                                            AddResource(xsd, aTypes, aNames);
                                        }
                                    }

                                    // Which method of export?
                                    if (xsd != null)
                                    {
                                        // Create the output file
                                        if (strExtension.Equals(".csv"))
                                        {
                                            // Setup runs once, on the pass that reads the schema;
                                            // later passes take the row branch because xsd is no
                                            // longer null. The writer overwrites any existing file
                                            // and uses the platform's default encoding.
                                            outputWriter = new StreamWriter(strExportFile, false, Encoding.Default);
                                            String[] aColNames = new String[aNames.Count];
                                            for (int i = 0; i < aNames.Count; i++)
                                            {
                                                // Header names get the same quoting as values:
                                                // quotes are doubled first, then the name is wrapped
                                                // in quotes if it holds a comma, newline or quote,
                                                // or starts or ends with a space. So Size, cm is
                                                // written as "Size, cm" and 6" pipe as "6"" pipe".
                                                strValue = aNames[i];
                                                strValue = strValue.Replace("\"", "\"\"");
                                                if (strValue.Contains(",") || strValue.Contains("\n") || strValue.Contains("\"") || strValue.StartsWith(" ") || strValue.EndsWith(" "))
                                                {
                                                    aColNames[i] = "\"" + strValue + "\"";
                                                }
                                                else
                                                {
                                                    aColNames[i] = strValue;
                                                }
                                            }
                                            outputWriter.WriteLine(String.Join(",", aColNames));

                                            // One slot per column, reused for every row and
                                            // cleared before each one.
                                            aValues = new String[aNames.Count];
                                        }
                                        else
                                        {
                                            // Windows will yell if you try to delete a file that doesn't exists
                                            try
                                            {
                                                // The old file is removed so that the Data sheet is
                                                // created in a new workbook. If removal fails, the
                                                // IOException is traced, any other error is ignored,
                                                // and setup carries on with the existing file.
                                                if (System.IO.File.Exists(strExportFile))
                                                {
                                                    System.IO.File.Delete(strExportFile);
                                                }
                                            }
                                            catch (IOException)
                                            {
                                                System.Diagnostics.Trace.WriteLine(String.Format("The file {0} is probably in use... cannot delete it", strExportFile));
                                            }
                                            catch { }

                                            OleDbConnection cConnection1 = new OleDbConnection();
                                            cConnection = cConnection1;
                                            // Jet 4.0 with Excel 8.0 opens the path as a workbook,
                                            // and HDR=Yes makes the first row hold the column
                                            // names, so the names in CREATE TABLE become the
                                            // header row. The Jet 4.0 provider is available only
                                            // to 32-bit processes.
                                            cConnection.ConnectionString = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties='Excel 8.0;HDR=Yes'", strExportFile);
                                            cConnection.MonitorConnection();
                                            cConnection.Open();

                                            cCommand = new OleDbCommand();
                                            cCommand.Connection = cConnection;

                                            // Column definitions are built in aNames order. A name
                                            // already used gets the lowest numeric suffix not yet
                                            // taken, so a, a, a become a, a1, a2.
                                            String[] aColumns = new String[aNames.Count];
                                            List<String> aNamesOut = new List<String>();
                                            String strName = null;
                                            for (int i = 0; i < aNames.Count; i++)
                                            {
                                                strName = aNames[i];
                                                int nBump = 1;
                                                String strTry = strName;
                                                while (aNamesOut.Contains(strTry))
                                                {
                                                    strTry = strName + nBump.ToString();
                                                    nBump++;
                                                }
                                                strName = strTry;
                                                aNamesOut.Add(strName);
                                                // The schema type name, compared without regard to
                                                // case, picks the column type. This mapping has to
                                                // stay in step with the parameter DbTypes chosen in
                                                // the INSERT loop and with the typed reads in the
                                                // row loop.
                                                if (aTypes[i].Equals("int", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    strName = String.Format("[{0}] INT", strName);
                                                }
                                                else if (aTypes[i].Equals("double", StringComparison.OrdinalIgnoreCase) ||
                                                    aTypes[i].Equals("float", StringComparison.OrdinalIgnoreCase) ||
                                                    aTypes[i].Equals("long", StringComparison.OrdinalIgnoreCase) ||
                                                    aTypes[i].Equals("uint", StringComparison.OrdinalIgnoreCase) ||
                                                    aTypes[i].Equals("ulong", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    // long, uint and ulong values pass the 32-bit INT, so
                                                    // they take the NUMBER column and the Double parameter.
                                                    strName = String.Format("[{0}] NUMBER", strName);
                                                }
                                                else if (aTypes[i].Equals("string", StringComparison.OrdinalIgnoreCase) ||
                                                    aTypes[i].Equals("char", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    // Text columns are declared 250 characters wide,
                                                    // matching the Size given to string parameters
                                                    // below.
                                                    strName = String.Format("[{0}] TEXT(250)", strName);
                                                }
                                                else if (aTypes[i].Equals("datetime", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    strName = String.Format("[{0}] DATETIME", strName);
                                                }
                                                else if (aTypes[i].Equals("boolean", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    strName = String.Format("[{0}] BIT", strName);
                                                }
                                                aColumns[i] = strName;
                                            }
                                            // The whole sheet is created by one statement; columns
                                            // Id (int) and Name (string) give CREATE TABLE Data
                                            // ([Id] INT,[Name] TEXT(250)).
                                            cCommand.CommandText = String.Format("CREATE TABLE Data ({0})", String.Join(",", aColumns));
                                            int nAffected = cCommand.ExecuteNonQuery();

                                            // Prepare the insert statement
                                            String[] aParmNames = aNames.ToArray();
                                            String[] aParms = new String[aNames.Count];
                                            // The names are numbered again from an empty list with
                                            // the same rule as the CREATE TABLE loop, so the
                                            // INSERT names exactly the columns the sheet was
                                            // created with.
                                            aNamesOut = new List<String>();
                                            for (int i = 0; i < aParmNames.Length; i++)
                                            {
                                                int nBump = 1;
                                                String strTry = aParmNames[i];
                                                while (aNamesOut.Contains(strTry))
                                                {
                                                    strTry = aParmNames[i] + nBump.ToString();
                                                    nBump++;
                                                }
                                                aParmNames[i] = strTry;
                                                aNamesOut.Add(aParmNames[i]);
                                                aParmNames[i] = "[" + aParmNames[i] + "]";
                                                // Placeholders are @Prm0, @Prm1 and so on. OleDb
                                                // binds parameters by position, so the order in
                                                // which they are added must match the VALUES list,
                                                // and parameter i also stands for aNames[i] when
                                                // rows are read.
                                                aParms[i] = String.Format("@Prm{0}", i);
                                                OleDbParameter cParm = cCommand.CreateParameter();
                                                cParm.ParameterName = aParms[i];
                                                // The DbType set here is what the row loop switches
                                                // on to choose the typed read, so each schema type
                                                // maps to the same kind of value in the column, the
                                                // parameter and the read.
                                                if (aTypes[i].Equals("int", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    cParm.DbType = DbType.Int32;
                                                }
                                                else if (aTypes[i].Equals("double", StringComparison.OrdinalIgnoreCase) ||
                                                    aTypes[i].Equals("float", StringComparison.OrdinalIgnoreCase) ||
                                                    aTypes[i].Equals("long", StringComparison.OrdinalIgnoreCase) ||
                                                    aTypes[i].Equals("uint", StringComparison.OrdinalIgnoreCase) ||
                                                    aTypes[i].Equals("ulong", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    cParm.DbType = DbType.Double;
                                                }
                                                else if (aTypes[i].Equals("string", StringComparison.OrdinalIgnoreCase) ||
                                                    aTypes[i].Equals("char", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    cParm.DbType = DbType.String;
                                                    cParm.Size = 250;
                                                }
                                                else if (aTypes[i].Equals("datetime", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    cParm.DbType = DbType.DateTime;
                                                }
                                                else if (aTypes[i].Equals("boolean", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    cParm.DbType = DbType.Boolean;
                                                }
                                                cCommand.Parameters.Add(cParm);
                                            }
                                            // The command keeps this INSERT and its parameters for
                                            // the whole export, e.g. INSERT INTO Data
                                            // ([Id],[Name]) VALUES (@Prm0,@Prm1); each row only
                                            // sets parameter values and executes it again.
                                            cCommand.CommandText = String.Format("INSERT INTO Data ({0}) VALUES ({1})", String.Join(",", aParmNames), String.Join(",", aParms));
                                        }
                                    }
                                }
                                else
                                {
                                    // The row branch reads twice per pass: for a root element
                                    // holding row elements of column elements, the loop's Read
                                    // moves onto the next row element and this one onto its first
                                    // column. After the last row, these two Reads reach the root's
                                    // end and then the end of the document, and EOF ends the loop.
                                    bool bRead = cReader.Read();
                                    if (cReader.EOF)
                                        break;

                                    // Every field is reset before a row is read, so a column
                                    // missing from a row, or marked nil, goes out as DBNull or an
                                    // empty CSV field instead of the previous row's value.
                                    if (cConnection != null)
                                    {
                                        foreach (OleDbParameter cParm in cCommand.Parameters)
                                        {
                                            cParm.Value = DBNull.Value;
                                        }
                                    }
                                    else if (outputWriter != null)
                                    {
                                        Array.Clear(aValues, 0, aValues.Length);
                                    }

                                    // Each pass handles one column element; reading its content
                                    // moves the reader past its end tag onto the next sibling, and
                                    // the row's end element stops the loop.
                                    while (cReader.NodeType == XmlNodeType.Element)
                                    {
                                        if (outputWriter != null)
                                        {
                                            try
                                            {
                                                // GetAttribute matches the qualified name, so the
                                                // nil marker is seen only when written with the xsi
                                                // prefix. An element with xsi:nil="true" is skipped
                                                // and its field stays empty.
                                                String strNull = cReader.GetAttribute("xsi:nil");
                                                bool bNull = false;
                                                if (!String.IsNullOrEmpty(strNull))
                                                {
                                                    bool.TryParse(strNull, out bNull);
                                                    cReader.Skip();
                                                }

                                                // Element names are the XML-escaped form of column
                                                // names; DecodeName turns Unit_x0020_Price back into
                                                // Unit Price before the lookup in aNames.
                                                if (!bNull)
                                                {
                                                    // Decoded as in the Excel branch below.
                                                    int nIdx = aNames.IndexOf(XmlConvert.DecodeName(cReader.Name));
                                                    // The value gets the header's quoting rule: quotes
                                                    // doubled, then wrapped in quotes if it holds a
                                                    // comma, newline or quote or has a space at either
                                                    // end.
                                                    aValues[nIdx] = cReader.ReadElementContentAsString();
                                                    aValues[nIdx] = aValues[nIdx].Replace("\"", "\"\"");
                                                    if (aValues[nIdx].Contains(",") || aValues[nIdx].Contains("\n") || aValues[nIdx].Contains("\"") || aValues[nIdx].StartsWith(" ") || aValues[nIdx].EndsWith(" "))
                                                    {
                                                        aValues[nIdx] = "\"" + aValues[nIdx] + "\"";
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                        else if (cConnection != null)
                                        {
                                            // The parameter is found by the column's position in
                                            // aNames, which holds because parameters were added in
                                            // aNames order. This lookup sits outside the try, so a
                                            // column name that is not in aNames ends the export
                                            // through the outer catch.
                                            OleDbParameter cParm = cCommand.Parameters[aNames.IndexOf(XmlConvert.DecodeName(cReader.Name))];
                                            try
                                            {
                                                String strNull = cReader.GetAttribute("xsi:nil");
                                                bool bNull = false;
                                                if (!String.IsNullOrEmpty(strNull))
                                                {
                                                    bool bIsNull = bool.TryParse(strNull, out bNull);
                                                    cReader.Skip();
                                                }
                                                if (!bNull)
                                                {
                                                    // The typed read matches the DbType set during
                                                    // setup; a value that cannot be converted throws,
                                                    // the exception is swallowed below, and the
                                                    // parameter keeps the DBNull it was reset to.
                                                    switch (cParm.DbType)
                                                    {
                                                        case DbType.Boolean:
                                                            cParm.Value = cReader.ReadElementContentAsBoolean();
                                                            break;
                                                        case DbType.DateTime:
                                                            cParm.Value = cReader.ReadElementContentAsDateTime();
                                                            break;
                                                        case DbType.Double:
                                                            cParm.Value = cReader.ReadElementContentAsDouble();
                                                            break;
                                                        case DbType.Int32:
                                                            cParm.Value = cReader.ReadElementContentAsInt();
                                                            break;
                                                        case DbType.String:
                                                            cParm.Value = cReader.ReadElementContentAsString();
                                                            break;
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                    }

                                    // A row is written only after all of its columns are read;
                                    // String.Join writes a slot left null as an empty field.
                                    if (outputWriter != null)
                                    {
                                        outputWriter.WriteLine(String.Join(",", aValues));
                                        exported++;
                                    }
                                    else if (cConnection != null)
                                    {
                                        // One INSERT runs per row element, and exported counts
                                        // each one executed.
                                        int nAffected = cCommand.ExecuteNonQuery();
                                        exported++;
                                    }
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            // Any failure during setup or row reading stops the export here; it is
                            // traced, and rows already written stay in the output.
                            System.Diagnostics.Trace.WriteLine(x.ToString());
                        }
                        finally
                        {
                            // Both outputs are closed whether or not an error occurred; closing
                            // the writer flushes any buffered CSV lines to the file.
                            if (outputWriter != null)
                            {
                                try
                                {
                                    outputWriter.Close();
                                    outputWriter.Dispose();
                                }
                                catch { }
                            }
                            if (cConnection != null)
                            {
                                try
                                {
                                    cConnection.Close();
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Only failures outside the row reader reach this catch, and they are the only
                // exceptions that make the result false.
                System.Diagnostics.Trace.WriteLine(x.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false whatever it is given.
        /// </summary>
        private bool AddResource(Resource[] aResources, String strFile)
        {
            return false;
        }

        /// <summary>
        /// Lists the subdirectory names of folder by sending LIST and keeping the lines of a
        /// Unix-style long listing that start with d. Returns an empty array if the request or the
        /// parsing fails.
        /// </summary>
        public String[] ListSubDirectories(String ftpUrl, String folder, String user, String password)
        {
            // Should we use passive mode with the control connection or actively establish the control connection
            bool bPassiveMode = false;

            // Transform aftp to ftp
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                bPassiveMode = false;
            }

            // Build the request
            FtpWebResponse cFtpResponse = null;
            Stream cFtpReader = null;
            StreamReader cReader = null;
            try
            {
                FtpWebRequest cFtpRequest = (FtpWebRequest)WebRequest.Create(String.Format("{0}/{1}", ftpUrl, folder));
                if (!bPassiveMode)
                {
                    // With UsePassive false the server opens the data connection back to this
                    // machine.
                    cFtpRequest.UsePassive = bPassiveMode;
                }
                // KeepAlive off closes the control connection after this single request.
                cFtpRequest.KeepAlive = false;
                cFtpRequest.Method = "LIST";
                cFtpRequest.Credentials = new NetworkCredential(user, password);
                cFtpResponse = (FtpWebResponse)cFtpRequest.GetResponse();
                cFtpReader = cFtpResponse.GetResponseStream();
                cReader = new StreamReader(cFtpReader);

                // Both CR and LF split, and empty entries are dropped, so CRLF line endings still
                // give one entry per line.
                String[] aContents = cReader.ReadToEnd().Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                List<String> aDirs = new List<string>();
                for (int i = 0; i < aContents.Length; i++)
                {
                    // In a Unix-style long listing the first character is the entry type; only d
                    // lines, directories, are kept, so files and links are left out.
                    if (aContents[i].StartsWith("d"))
                    {
                        // At most nine fields are taken, so for drwxr-xr-x 2 u g 512 m d t old
                        // logs the ninth piece is old logs.
                        String[] aDetails = aContents[i].Split(new char[] { ' ', '\t' }, 9, StringSplitOptions.RemoveEmptyEntries);
                        // The name is the rest of a long listing line after its eight first fields, spaces included.
                        aDirs.Add(aDetails[aDetails.Length -1]);
                    }
                }

                return aDirs.ToArray();
            }
            catch (Exception x)
            {
                // A failed request or a malformed listing line is only traced; the caller sees the
                // empty array returned after finally.
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }
            finally
            {
                // Resources close in reverse order of opening, reader first and response last.
                if (cReader != null)
                {
                    cReader.Close();
                }
                if (cFtpReader != null)
                {
                    cFtpReader.Close();
                }
                if (cFtpResponse != null)
                {
                    cFtpResponse.Close();
                }
            }
            return new String[] { };
        }

        /// <summary>
        /// Filters on one extension. A null extension still becomes a one-element array, so the
        /// overload's no-filter path is not taken; EndsWith then throws on the null and the call
        /// returns an empty array whenever the listing has entries.
        /// </summary>
        public String[] ListDirectoryContents(String ftpUrl, String folder, String user, String password, String extension, bool removeExtension)
        {
            return ListDirectoryContents(ftpUrl, folder, user, password, new String[] { extension }, removeExtension);
        }

        /// <summary>
        /// Lists the names under folder using NLST, with each entry expected to start with the
        /// folder's last name plus a slash (the request changes to the folder's parent first: a/b
        /// lists b/x). With no extensions, every entry is kept. Otherwise only entries ending in
        /// one of the extensions are kept, matched without regard to case. Returns an empty array
        /// on any failure.
        /// </summary>
        public String[] ListDirectoryContents(String ftpUrl, String folder, String user, String password, String[] extensions, bool removeExtension)
        {
            // Should we use passive mode with the control connection or actively establish the control connection
            bool bPassiveMode = false;

            // Transform aftp to ftp
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                bPassiveMode = false;
            }

            // Build the request
            FtpWebResponse cFtpResponse = null;
            Stream cFtpReader = null;
            StreamReader cReader = null;
            try
            {
                FtpWebRequest cFtpRequest = (FtpWebRequest)WebRequest.Create(String.Format("{0}/{1}", ftpUrl, folder));
                if (!bPassiveMode)
                {
                    cFtpRequest.UsePassive = bPassiveMode;
                }
                cFtpRequest.KeepAlive = false;
                // NLST returns bare names, one per line, instead of a long listing.
                cFtpRequest.Method = "NLST";
                cFtpRequest.Credentials = new NetworkCredential(user, password);
                cFtpResponse = (FtpWebResponse)cFtpRequest.GetResponse();
                cFtpReader = cFtpResponse.GetResponseStream();
                cReader = new StreamReader(cFtpReader);

                List<String> aContents = new List<string>(cReader.ReadToEnd().Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
                for (int i = 0; i < aContents.Count; i++)
                {
                    // The filter is checked per entry, so with no extensions given each entry is
                    // only trimmed and none is removed.
                    if (extensions == null || extensions.Length == 0)
                    {
                        // The cut length is folder.Length - folder.LastIndexOf('/'); for folder
                        // a/b that is 3 - 1 = 2, so entry b/x becomes x. An entry shorter than the
                        // cut makes Substring throw, and the whole call returns an empty array.
                        aContents[i] = aContents[i].Substring(folder.Length - folder.LastIndexOf('/'));
                    }
                    else
                    {
                        bool bFound = false;
                        // Extensions are tried in order and the first match wins; with .gz listed
                        // before .tar.gz, entry x.tar.gz loses only .gz and becomes x.tar when
                        // removeExtension is set.
                        for (int j = 0; j < extensions.Length; j++)
                        {
                            if (aContents[i].EndsWith(extensions[j], StringComparison.OrdinalIgnoreCase))
                            {
                                bFound = true;
                                // Strips the folder's last name and the slash after it, as
                                // above. Folder in and entry in/a.csv give a.csv.
                                aContents[i] = aContents[i].Substring(folder.Length - folder.LastIndexOf('/'));
                                if (removeExtension)
                                {
                                    // The folder is already cut, so only the extension goes.
                                    // The entry a.csv with extension .csv becomes a.
                                    aContents[i] = aContents[i].Substring(0, aContents[i].Length - extensions[j].Length);
                                }
                                break;
                            }
                        }

                        // Not our extension so don't add to the list
                        if (!bFound)
                        {
                            // RemoveAt shifts the next entry into slot i, so i is stepped back and
                            // that entry is tested on the next pass.
                            aContents.RemoveAt(i);
                            i--;
                        }
                    }
                }
                return aContents.ToArray();
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }
            finally
            {
                if (cReader != null)
                {
                    cReader.Close();
                }
                if (cFtpReader != null)
                {
                    cFtpReader.Close();
                }
                if (cFtpResponse != null)
                {
                    cFtpResponse.Close();
                }
            }
            return new String[] { };
        }

        /// <summary>
        /// Copies a file from one FTP address to another, reading it with RETR and writing it with
        /// STOR under the same user and password. Both transfers run in binary mode and are open at
        /// the same time. Errors are only traced, so the caller cannot tell whether the copy
        /// succeeded.
        /// </summary>
        public void CopyFile(String ftpUrl, String destination, String user, String password)
        {
            // Should we use passive mode with the control connection or actively establish the control connection
            bool bPassiveMode = false;

            // Transform aftp to ftp
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                bPassiveMode = false;
            }

            // Build the request
            FtpWebResponse cFtpResponse = null;
            Stream cFtpReader = null;
            BinaryReader cReader = null;
            FtpWebResponse cDestResponse = null;

            Stream cDestStream = null;
            BinaryWriter cDestWriter = null;
            try
            {
                // The download is opened first; its stream is read while the upload stream is
                // being written.
                FtpWebRequest cSource = (FtpWebRequest)WebRequest.Create(ftpUrl);
                if (!bPassiveMode)
                {
                    cSource.UsePassive = bPassiveMode;
                }
                cSource.KeepAlive = false;
                cSource.UseBinary = true;
                cSource.Method = "RETR";
                cSource.Credentials = new NetworkCredential(user, password);
                cFtpResponse = (FtpWebResponse)cSource.GetResponse();
                cFtpReader = cFtpResponse.GetResponseStream();

                // Unlike the source request, this request leaves KeepAlive at its default.
                FtpWebRequest cDest = (FtpWebRequest)WebRequest.Create(destination);
                if (!bPassiveMode)
                {
                    cDest.UsePassive = bPassiveMode;
                }
                cDest.UseBinary = true;
                cDest.Method = "STOR";
                cDest.Credentials = new NetworkCredential(user, password);
                cDestStream = cDest.GetRequestStream();
                cDestWriter = new BinaryWriter(cDestStream);

                cReader = new BinaryReader(cFtpReader);
                Byte[] aBytes = null;
                do
                {
                    // ReadBytes returns fewer than 1000 bytes only at the end of the stream and an
                    // empty array once it is exhausted, so the last pass writes nothing and ends
                    // the loop.
                    aBytes = cReader.ReadBytes(1000);
                    cDestWriter.Write(aBytes);
                } while (aBytes.Length != 0);
                // The upload stream has to be closed before GetResponse, which then waits for the
                // server's reply to the STOR.
                cDestWriter.Close();
                cDestStream.Close();

                /* Resonse gives us upload status and feedback */
                cDestResponse = (FtpWebResponse)cDest.GetResponse();
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }
            finally
            {
                // The closes in finally cover an exception in the middle of the transfer, when the
                // streams and responses would otherwise stay open.
                if (cReader != null)
                {
                    cReader.Close();
                }
                if (cFtpReader != null)
                {
                    cFtpReader.Close();
                }
                if (cFtpResponse != null)
                {
                    cFtpResponse.Close();
                }

                if (cDestStream != null)
                {
                    cDestStream.Close();
                }
                if (cDestWriter != null)
                {
                    cDestWriter.Close();
                }
                if (cDestResponse != null)
                {
                    cDestResponse.Close();
                }
            }
        }

        /// <summary>
        /// Downloads the file at ftpUrl with RETR and returns its contents as text, or null if the
        /// request or the read fails.
        /// </summary>
        public String OpenFile(String ftpUrl, String user, String password)
        {
            // Should we use passive mode with the control connection or actively establish the control connection
            bool bPassiveMode = false;

            // Transform aftp to ftp
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                bPassiveMode = false;
            }

            // Build the request
            FtpWebResponse cFtpResponse = null;
            Stream cFtpReader = null;
            StreamReader cReader = null;
            try
            {

                FtpWebRequest cFtpRequest = (FtpWebRequest)WebRequest.Create(ftpUrl);
                // UseBinary is not set, so the transfer uses FtpWebRequest's default, which is
                // binary.
                cFtpRequest.KeepAlive = false;
                if (!bPassiveMode)
                {
                    cFtpRequest.UsePassive = bPassiveMode;
                }
                cFtpRequest.Method = "RETR";
                cFtpRequest.Credentials = new NetworkCredential(user, password);
                cFtpResponse = (FtpWebResponse)cFtpRequest.GetResponse();
                cFtpReader = cFtpResponse.GetResponseStream();
                // StreamReader decodes as UTF-8 unless a byte order mark at the start names
                // another encoding.
                cReader = new StreamReader(cFtpReader);

                return cReader.ReadToEnd();
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }
            finally
            {
                if (cReader != null)
                {
                    cReader.Close();
                }
                if (cFtpReader != null)
                {
                    cFtpReader.Close();
                }
                if (cFtpResponse != null)
                {
                    cFtpResponse.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Downloads the file at ftpUrl in binary mode and returns all of its bytes, or null on
        /// failure; an empty remote file gives an empty array, not null.
        /// </summary>
        public byte[] OpenBinaryFile(String ftpUrl, String user, String password)
        {
            // Should we use passive mode with the control connection or actively establish the control connection
            bool bPassiveMode = false;

            // Transform aftp to ftp
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                bPassiveMode = false;
            }

            // Build the request
            FtpWebResponse cFtpResponse = null;
            Stream cFtpReader = null;
            BinaryReader cReader = null;
            byte[] aRead = new byte[1024];
            MemoryStream cMemory = null;
            try
            {

                FtpWebRequest cFtpRequest = (FtpWebRequest)WebRequest.Create(ftpUrl);
                cFtpRequest.KeepAlive = false;
                if (!bPassiveMode)
                {
                    cFtpRequest.UsePassive = bPassiveMode;
                }
                cFtpRequest.UseBinary = true;
                cFtpRequest.Method = "RETR";
                cFtpRequest.Credentials = new NetworkCredential(user, password);
                cFtpResponse = (FtpWebResponse)cFtpRequest.GetResponse();
                cFtpReader = cFtpResponse.GetResponseStream();
                cReader = new BinaryReader(cFtpReader);
                cMemory = new MemoryStream();

                int read = 0;

                do
                {
                    // Chunks of up to 1024 bytes are appended to the memory stream until Read
                    // returns 0.
                    read = cReader.Read(aRead, 0, 1024);
                    if (read > 0)
                    {
                        cMemory.Write(aRead, 0, read);
                    }
                } while (read != 0);

                // ToArray already returns a new array of exactly the written length; aResults is a
                // second copy of it, and that copy is what the caller receives.
                byte[] aBuffer = cMemory.ToArray();
                byte[] aResults = new byte[aBuffer.Length];
                aBuffer.CopyTo(aResults, 0);
                return aResults;
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }
            finally
            {
                if (cReader != null)
                {
                    cReader.Close();
                }
                if (cFtpReader != null)
                {
                    cFtpReader.Close();
                }
                if (cFtpResponse != null)
                {
                    cFtpResponse.Close();
                }
                // The memory stream is closed as well; on success the returned array was copied
                // out of it before this point.
                if (cMemory != null)
                {
                    cMemory.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Downloads ftpUrl in binary mode into the local path file, replacing any existing file.
        /// Returns true once every byte is written and the file closed, and false on any failure,
        /// in which case a partly written file may remain.
        /// </summary>
        public bool DownloadFile(String ftpUrl, String file, String user, String password)
        {
            // Should we use passive mode with the control connection or actively establish the control connection
            bool bPassiveMode = false;

            // Transform aftp to ftp
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                bPassiveMode = false;
            }

            // Build the request
            FtpWebResponse cFtpResponse = null;
            Stream cFtpReader = null;
            BinaryReader cReader = null;
            FileStream fs = null;
            byte[] aRead = new byte[1024];
            try
            {
                FtpWebRequest cFtpRequest = (FtpWebRequest)WebRequest.Create(ftpUrl);
                if (!bPassiveMode)
                {
                    cFtpRequest.UsePassive = bPassiveMode;
                }
                cFtpRequest.KeepAlive = false;
                cFtpRequest.UseBinary = true;
                cFtpRequest.Method = "RETR";
                cFtpRequest.Credentials = new NetworkCredential(user, password);
                cFtpResponse = (FtpWebResponse)cFtpRequest.GetResponse();
                cFtpReader = cFtpResponse.GetResponseStream();
                cReader = new BinaryReader(cFtpReader);

                // The local file is created only after the server has answered, so a request that
                // fails before then leaves any existing file untouched.
                fs = System.IO.File.Open(file, System.IO.FileMode.Create);
                int read = 0;

                do
                {
                    read = cReader.Read(aRead, 0, 1024);
                    // Each chunk size is traced, ending with the 0 that marks the end of the
                    // stream.
                    System.Diagnostics.Trace.WriteLine(read.ToString());
                    if (read > 0)
                    {
                        fs.Write(aRead, 0, read);
                    }
                } while (read != 0);
                // Closed here so the data is on disk before true is returned; the second Close in
                // finally does nothing more.
                fs.Close();
                return true;
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }
            finally
            {
                if (cReader != null)
                {
                    cReader.Close();
                }
                if (cFtpReader != null)
                {
                    cFtpReader.Close();
                }
                if (cFtpResponse != null)
                {
                    cFtpResponse.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Uploads content as the text of the file at ftpUrl with STOR. Returns true after the
        /// server answers, and false if any step fails.
        /// </summary>
        public bool UploadFileContent(String ftpUrl, String content, String user, String password)
        {
            // Should we use passive mode with the control connection or actively establish the control connection
            bool bPassiveMode = false;

            // Transform aftp to ftp
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                bPassiveMode = false;
            }

            Stream cClientStream = null;
            StreamWriter cWriter = null;
            FtpWebResponse cFtpResponse = null;
            try
            {
                FtpWebRequest cFtpRequest = (FtpWebRequest)WebRequest.Create(ftpUrl);
                if (!bPassiveMode)
                {
                    cFtpRequest.UsePassive = bPassiveMode;
                }
                cFtpRequest.KeepAlive = false;
                cFtpRequest.Method = "STOR";
                cFtpRequest.Credentials = new NetworkCredential(user, password);
                cClientStream = cFtpRequest.GetRequestStream();
                // A StreamWriter over a stream encodes as UTF-8 without a byte order mark.
                cWriter = new StreamWriter(cClientStream);

                cWriter.Write(content);
                // Closing the writer flushes the text, and closing the request stream ends the
                // upload; only after that can GetResponse read the server's reply.
                cWriter.Close();
                cClientStream.Close();

                // GetResponse throws on an FTP error reply, which sends the call to the catch and
                // a false result.
                cFtpResponse = (FtpWebResponse)cFtpRequest.GetResponse();
                return true;
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }
            finally
            {
                if (cClientStream != null)
                {
                    cClientStream.Close();
                }
                if (cWriter != null)
                {
                    cWriter.Close();
                }
                if (cFtpResponse != null)
                {
                    cFtpResponse.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Uploads the bytes of content in binary mode as the file at ftpUrl; returns true once the
        /// server answers and false on any failure.
        /// </summary>
        public bool UploadFileContent(String ftpUrl, Byte[] content, String user, String password)
        {
            // Should we use passive mode with the control connection or actively establish the control connection
            bool bPassiveMode = false;

            // Transform aftp to ftp
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                bPassiveMode = false;
            }

            Stream cClientStream = null;
            BinaryReader cReader = null;
            BinaryWriter cWriter = null;
            FtpWebResponse cFtpResponse = null;
            byte[] aRead = new byte[1024];
            try
            {
                FtpWebRequest cFtpRequest = (FtpWebRequest)WebRequest.Create(ftpUrl);
                if (!bPassiveMode)
                {
                    cFtpRequest.UsePassive = bPassiveMode;
                }
                cFtpRequest.KeepAlive = false;
                cFtpRequest.Method = "STOR";
                cFtpRequest.UseBinary = true;
                cFtpRequest.Credentials = new NetworkCredential(user, password);
                cClientStream = cFtpRequest.GetRequestStream();
                cWriter = new BinaryWriter(cClientStream);

                // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so the
                // remote file holds exactly content.
                cWriter.Write(content);
                cWriter.Close();
                cClientStream.Close();

                cFtpResponse = (FtpWebResponse)cFtpRequest.GetResponse();
                return true;
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }
            finally
            {
                if (cClientStream != null)
                {
                    cClientStream.Close();
                }
                if (cWriter != null)
                {
                    cWriter.Close();
                }
                if (cFtpResponse != null)
                {
                    cFtpResponse.Close();
                }
                if (cReader != null)
                {
                    cReader.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Uploads the local file to ftpUrl in binary mode, copying it in chunks of up to 1024
        /// bytes; returns true once the server answers and false on any failure.
        /// </summary>
        public bool UploadFile(String ftpUrl, String file, String user, String password)
        {

            // Should we use passive mode with the control connection or actively establish the control connection
            bool bPassiveMode = false;

            // Transform aftp to ftp
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                bPassiveMode = false;
            }

            Stream cClientStream = null;
            BinaryReader cReader = null;
            BinaryWriter cWriter = null;
            FtpWebResponse cFtpResponse = null;
            byte[] aRead = new byte[1024];
            int read;
            Stream cFile = null;
            try
            {
                FtpWebRequest cFtpRequest = (FtpWebRequest)WebRequest.Create(ftpUrl);
                if (!bPassiveMode)
                {
                    cFtpRequest.UsePassive = bPassiveMode;
                }
                cFtpRequest.KeepAlive = false;
                cFtpRequest.Method = "STOR";
                cFtpRequest.UseBinary = true;
                cFtpRequest.Credentials = new NetworkCredential(user, password);
                cClientStream = cFtpRequest.GetRequestStream();
                cWriter = new BinaryWriter(cClientStream);

                // The local file is opened after the upload stream, so a missing or locked file is
                // found only once the STOR request stream is already open.
                cFile = System.IO.File.OpenRead(file);
                cReader = new BinaryReader(cFile);

                do
                {
                    read = cReader.Read(aRead, 0, 1024);
                    if (read > 0)
                    {
                        cWriter.Write(aRead, 0, read);
                    }
                } while (read != 0);
                // Closing the upload stream ends the transfer; only then can GetResponse read the
                // server's reply.
                cWriter.Close();
                cClientStream.Close();

                cFtpResponse = (FtpWebResponse)cFtpRequest.GetResponse();
                return true;
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }
            finally
            {
                if (cClientStream != null)
                {
                    cClientStream.Close();
                }
                if (cWriter != null)
                {
                    cWriter.Close();
                }
                if (cFtpResponse != null)
                {
                    cFtpResponse.Close();
                }
                if (cReader != null)
                {
                    cReader.Close();
                }
                if (cFile != null)
                {
                    cFile.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Creates the directory named by ftpUrl with MKD. An error reply is only traced, so the
        /// caller is not told whether the directory was created.
        /// </summary>
        public void MakeDirectory(String ftpUrl, String user, String password)
        {
            // Should we use passive mode with the control connection or actively establish the control connection
            bool bPassiveMode = false;

            // Transform aftp to ftp
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                bPassiveMode = false;
            }

            FtpWebResponse cFtpResponse = null;
            try
            {

                FtpWebRequest cFtpRequest = (FtpWebRequest)WebRequest.Create(ftpUrl);
                if (!bPassiveMode)
                {
                    cFtpRequest.UsePassive = bPassiveMode;
                }
                cFtpRequest.KeepAlive = false;
                cFtpRequest.Method = "MKD";
                cFtpRequest.Credentials = new NetworkCredential(user, password);
                // GetResponse is what sends the command; nothing is read from the response before
                // finally closes it.
                cFtpResponse = (FtpWebResponse)cFtpRequest.GetResponse();
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }
            finally
            {
                if (cFtpResponse != null)
                {
                    cFtpResponse.Close();
                }
            }
        }

        /// <summary>
        /// Removes the directory at ftpUrl with RMD. An error reply is only traced, and the caller
        /// gets no result.
        /// </summary>
        public void DeleteDirectory(String ftpUrl, String user, String password)
        {
            // Should we use passive mode with the control connection or actively establish the control connection
            bool bPassiveMode = false;

            // Transform aftp to ftp
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                bPassiveMode = false;
            }

            FtpWebResponse cFtpResponse = null;
            try
            {

                FtpWebRequest cFtpRequest = (FtpWebRequest)WebRequest.Create(ftpUrl);
                if (!bPassiveMode)
                {
                    cFtpRequest.UsePassive = bPassiveMode;
                }
                cFtpRequest.KeepAlive = false;
                cFtpRequest.Method = "RMD";
                cFtpRequest.Credentials = new NetworkCredential(user, password);
                // As with MKD, the request runs when GetResponse is called, and a refusal surfaces
                // as an exception that is traced.
                cFtpResponse = (FtpWebResponse)cFtpRequest.GetResponse();
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }
            finally
            {
                if (cFtpResponse != null)
                {
                    cFtpResponse.Close();
                }
            }
        }

        /// <summary>
        /// Deletes the file at ftpUrl with DELE. Failures are traced only, so a missing file and a
        /// successful delete look the same to the caller.
        /// </summary>
        public void DeleteFile(String ftpUrl, String user, String password)
        {
            // Should we use passive mode with the control connection or actively establish the control connection
            bool bPassiveMode = false;

            // Transform aftp to ftp
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                bPassiveMode = false;
            }

            FtpWebResponse cFtpResponse = null;
            try
            {
                FtpWebRequest cFtpRequest = (FtpWebRequest)WebRequest.Create(ftpUrl);
                if (!bPassiveMode)
                {
                    cFtpRequest.UsePassive = bPassiveMode;
                }
                cFtpRequest.KeepAlive = false;
                cFtpRequest.Method = "DELE";
                cFtpRequest.Credentials = new NetworkCredential(user, password);
                // The DELE command goes out during GetResponse, which throws if the server refuses
                // it.
                cFtpResponse = (FtpWebResponse)cFtpRequest.GetResponse();
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }
            finally
            {
                if (cFtpResponse != null)
                {
                    cFtpResponse.Close();
                }
            }
        }
    }
}
