using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using AppServer.Tests;
using Xunit;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace Admin.Tests
{
	/// <summary>
	/// The FTP server of the file tests: pyftpdlib on a free port of 127.0.0.1 (ftpserver.py), one
	/// account writing to a folder of its own.
	/// </summary>
	public sealed class FtpServer : IDisposable
	{
		public const string User = "belnolia", Password = "Ftp-Pass-1";
		public readonly string Root = Path.Combine(Path.GetTempPath(), "adminftp-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		public readonly string Url;
		readonly ServerProcess m_Process;

		public FtpServer()
		{
			Directory.CreateDirectory(Root);
			int port = ServerProcess.FreePort();
			Url = "ftp://127.0.0.1:" + port;
			string script = Path.Combine(ServerProcess.RepoRoot, "tests", "Admin.Tests", "ftpserver.py");
			m_Process = new ServerProcess("/usr/bin/python3", string.Format("\"{0}\" {1} {2} {3} \"{4}\"", script, port, User, Password, Root), Root);
			Assert.True(m_Process.WaitForOutput("starting FTP server", 20000), "FTP server: " + m_Process.Output);
		}

		public void Dispose()
		{
			m_Process.Dispose();
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}

	public class FilesAndMaintenanceTests : IClassFixture<AdminDatabase>, IClassFixture<FtpServer>, IDisposable
	{
		readonly AdminDatabase m_Db;
		readonly FtpServer m_Ftp;
		readonly string m_Folder = Path.Combine(Path.GetTempPath(), "adminfiles-" + Guid.NewGuid().ToString("N").Substring(0, 8));

		public FilesAndMaintenanceTests(AdminDatabase db, FtpServer ftp)
		{
			m_Db = db;
			m_Ftp = ftp;
			Directory.CreateDirectory(m_Folder);
		}

		public void Dispose()
		{
			try { Directory.Delete(m_Folder, true); } catch (IOException) { }
		}

		/// <summary>
		/// A data stream as the context data application (004) writes a query's rows: the data set
		/// element, its inline schema (a table element of typed columns, names XML-encoded), then
		/// the rows, NULL columns marked xsi:nil, in UTF-16 without indentation.
		/// </summary>
		static byte[] DataStream(string columns, params string[] rows)
		{
			string xml = "<?xml version=\"1.0\" encoding=\"utf-16\" standalone=\"yes\"?><NewDataSet xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">"
				+ "<xs:schema id=\"NewDataSet\" xmlns=\"\" xmlns:msdata=\"urn:schemas-microsoft-com:xml-msdata\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">"
				+ "<xs:element name=\"NewDataSet\" msdata:IsDataSet=\"true\" msdata:UseCurrentLocale=\"true\"><xs:complexType><xs:choice minOccurs=\"0\" maxOccurs=\"unbounded\">"
				+ "<xs:element name=\"Table1\"><xs:complexType><xs:sequence>" + columns + "</xs:sequence></xs:complexType></xs:element>"
				+ "</xs:choice></xs:complexType></xs:element></xs:schema>"
				+ string.Concat(rows.Select(r => "<Table1>" + r + "</Table1>")) + "</NewDataSet>";
			return Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(xml)).ToArray();
		}

		static string Column(string name, string type)
		{
			return "<xs:element name=\"" + name + "\" type=\"xs:" + type + "\" minOccurs=\"0\" />";
		}

		int Export(byte[] data, string file)
		{
			int exported = 99;
			Assert.True(AdminAccess.ExportDataToFile(data == null ? null : new MemoryStream(data), Path.Combine(m_Folder, file), ref exported));
			return exported;
		}

		/// <summary>
		/// E3: a data stream with its schema exports to a .csv file, a header of the schema's
		/// columns and a line a row, and to a .xml file unchanged; a null stream answers false.
		/// </summary>
		[Fact]
		public void ExportDataToFile_WritesCsvRowsOrTheXmlAsItIs()
		{
			byte[] data = DataStream(Column("Id", "int") + Column("Name", "string") + Column("Created", "dateTime"),
				"<Id>1</Id><Name>Ann</Name><Created>2026-12-14T09:30:00</Created>", "<Id>2</Id><Name>Bob</Name><Created>2026-12-15T10:00:00</Created>");

			Assert.Equal(2, Export(data, "rows.csv"));
			Assert.Equal(new[] { "Id,Name,Created", "1,Ann,2026-12-14T09:30:00", "2,Bob,2026-12-15T10:00:00" }, File.ReadAllLines(Path.Combine(m_Folder, "rows.csv")));

			Assert.Equal(-1, Export(data, "rows.XML"));
			Assert.Equal(data, File.ReadAllBytes(Path.Combine(m_Folder, "rows.XML")));

			int exported = 99;
			Assert.False(AdminAccess.ExportDataToFile(null, Path.Combine(m_Folder, "none.csv"), ref exported));
			Assert.Equal(0, exported);
			Assert.False(File.Exists(Path.Combine(m_Folder, "none.csv")));
		}

		/// <summary>
		/// The columns are the schema's elements under the row element, whatever their type, in
		/// the schema's order and under their decoded names; a row's values go to their columns by
		/// name, a nil or missing value leaves its field empty, and a field holding a comma, a quote,
		/// a line break or outer spaces is quoted; indentation between a row's columns is no value. A
		/// stream without a schema exports nothing.
		/// </summary>
		[Fact]
		public void ExportedColumnsFollowTheSchema()
		{
			byte[] data = DataStream(Column("Id", "int") + Column("First_x0020_Name", "string") + Column("Score", "double") + Column("Rate", "float")
					+ Column("Active", "boolean") + Column("Note", "string"),
				"<Note>says \"hi\", twice</Note><Score>1.5</Score><Id>7</Id><First_x0020_Name> Ann</First_x0020_Name><Active>true</Active><Rate>2</Rate>",
				"<Id>8</Id><First_x0020_Name>Bob</First_x0020_Name><Note xsi:nil=\"true\" />");

			Assert.Equal(2, Export(data, "columns.csv"));
			Assert.Equal(new[] { "Id,First Name,Score,Rate,Active,Note", "7,\" Ann\",1.5,2,true,\"says \"\"hi\"\", twice\"", "8,Bob,,,," },
				File.ReadAllLines(Path.Combine(m_Folder, "columns.csv")));
			data = DataStream(Column("Id", "int") + Column("Name", "string"), "\r\n    <Id>1</Id>\r\n    <Name>Ann</Name>\r\n  ");
			Assert.Equal(1, Export(data, "indented.csv"));
			Assert.Equal(new[] { "Id,Name", "1,Ann" }, File.ReadAllLines(Path.Combine(m_Folder, "indented.csv")));

			byte[] plain = Encoding.UTF8.GetBytes("<NewDataSet><Table1><Id>1</Id></Table1></NewDataSet>");
			Assert.Equal(0, Export(plain, "plain.csv"));
			Assert.False(File.Exists(Path.Combine(m_Folder, "plain.csv")));
		}

		/// <summary>
		/// E3: files uploaded through AdminAccess (text, bytes, a local file, an attachment) are
		/// listed (a folder by its whole name, spaces included), read back equal and deleted on the
		/// FTP server; a missing file reads as null and
		/// does not download. (CopyFile and DuplicateFolder keep a download and an upload open at
		/// once in active mode, which Mono's FtpWebRequest does not finish: see the README.)
		/// </summary>
		[Fact]
		public void FtpFilesAreUploadedListedReadBackAndDeleted()
		{
			AdminAccess admin = m_Db.Admin;
			string url = m_Ftp.Url, user = FtpServer.User, password = FtpServer.Password;
			byte[] hello = { 0x52, 0x49, 0x46, 0x46, 0, 1, 2, 0xFF };
			string local = Path.Combine(m_Folder, "busy.wav");
			File.WriteAllBytes(local, Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());

			admin.MakeDirectory(url + "/prompts", user, password);
			Assert.True(admin.UploadFileContent(url + "/prompts/welcome.txt", "Welcome, caller", user, password));
			Assert.True(admin.UploadFileContent(url + "/prompts/hello.wav", hello, user, password));
			Assert.True(admin.UploadFile(url + "/prompts/busy.wav", local, user, password));
			admin.MakeDirectory(url + "/prompts/fr", user, password);
			Assert.True(admin.UploadFileContent(url + "/prompts/fr/bonjour.wav", hello, user, password));
			admin.AttachmentFtpServer = url;
			admin.AttachmentFtpUser = user;
			admin.AttachmentFtpPassword = password;
			Assert.True(admin.UploadAttachmentContent(hello, "contract.pdf", "attachments"));

			Assert.Equal(new[] { "busy", "hello" }, admin.ListDirectoryContents(url, "prompts", user, password, ".WAV", true));
			Assert.Equal(new[] { "busy.wav", "fr", "hello.wav", "welcome.txt" }, admin.ListDirectoryContents(url, "prompts", user, password, (string[])null, false));
			Directory.CreateDirectory(Path.Combine(m_Ftp.Root, "prompts", "en gb"));
			Assert.Equal(new[] { "en gb", "fr" }, admin.ListSubDirectories(url, "prompts", user, password).OrderBy(n => n));
			Directory.Delete(Path.Combine(m_Ftp.Root, "prompts", "en gb"));
			Assert.Equal(new[] { "bonjour" }, admin.ListDirectoryContents(url, "prompts/fr", user, password, ".wav", true));
			Assert.Equal("Welcome, caller", admin.OpenFile(url + "/prompts/welcome.txt", user, password));
			Assert.Equal(hello, admin.OpenBinaryFile(url + "/attachments/contract.pdf", user, password));
			string downloaded = Path.Combine(m_Folder, "downloaded.wav");
			Assert.True(admin.DownloadFile(url + "/prompts/busy.wav", downloaded, user, password));
			Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(downloaded));

			admin.DeleteFile(url + "/prompts/fr/bonjour.wav", user, password);
			admin.DeleteDirectory(url + "/prompts/fr", user, password);
			admin.DeleteFile(url + "/prompts/hello.wav", user, password);
			Assert.Equal(new[] { "busy.wav", "welcome.txt" }, Directory.GetFileSystemEntries(Path.Combine(m_Ftp.Root, "prompts")).Select(Path.GetFileName).OrderBy(n => n));

			Assert.Null(admin.OpenFile(url + "/prompts/hello.wav", user, password));
			Assert.Null(admin.OpenBinaryFile(url + "/prompts/hello.wav", user, password));
			Assert.False(admin.DownloadFile(url + "/prompts/hello.wav", Path.Combine(m_Folder, "missing.wav"), user, password));
			Assert.Empty(admin.ListDirectoryContents(url, "missing", user, password, ".wav", false));
		}

		/// <summary>
		/// E3: the maintenance timer, due at this minute, runs the named procedure of the admin
		/// database with its parameters (the backup path numbered by the run among the backups
		/// kept), then asks the licence server to renew the installation's licence id; the
		/// stand-in refuses and AdminAccess logs its reason and the result.
		/// </summary>
		[Fact]
		public void MaintenanceRunsTheProcedureThenReportsTheRefusedLicenceRenewal()
		{
			m_Db.Execute("create table MaintenanceRuns (BackupPath nvarchar(260), DeleteOldInactiveData int, UnlockDialer bit)");
			m_Db.Execute("create procedure NightlyMaintenance @BackupPath nvarchar(260), @DeleteOldInactiveData int, @UnlockDialer bit as\r\n"
				+ "begin\r\n insert into MaintenanceRuns values (@BackupPath, @DeleteOldInactiveData, @UnlockDialer)\r\n print 'Backup to ' + @BackupPath\r\nend");
			int port = ServerProcess.FreePort();
			string standIn = Path.Combine(ServerProcess.RepoRoot, "stubs", "LicenseServer", "bin", "Debug", "net10.0", "LicenseServer.dll");
			// The licence file of a renewal: only the id of the installation's earlier request.
			string licence = Path.Combine(Directory.GetCurrentDirectory(), "CrAppServer.exe.lic");
			var listener = new Listener();
			var admin = new AdminAccess(new DBConnectionProperties(m_Db.Server + ";Initial Catalog=" + m_Db.Database));
			using (var licenceServer = new ServerProcess("dotnet", "\"" + standIn + "\" " + port, m_Folder))
			{
				Assert.True(licenceServer.WaitForOutput("listening", 120000), licenceServer.Output);
				File.WriteAllText(licence, "<License><ReqId>4242</ReqId></License>");
				Trace.Listeners.Add(listener);
				try
				{
					DateTime now = DateTime.Now, next = now.AddMinutes(1);
					admin.InitMaintenance("127.0.0.1:" + port, "NightlyMaintenance", (now.Hour * 100 + now.Minute) + "," + (next.Hour * 100 + next.Minute),
						(int)now.DayOfWeek + "," + (int)next.DayOfWeek, now.Day + "," + next.Day, @"D:\Backups\Admin{0}.bak", 3, 30, true);
					admin.Start(true, false);
					// AdminAccess logs through the server's monitoring, which writes from a queue of its own.
					Assert.True(ServerProcess.WaitFor(() => listener.Text.Contains("License renewal finished with result"), 180000), listener.Text);
				}
				finally
				{
					admin.Stop();
					Trace.Listeners.Remove(listener);
					File.Delete(licence);
				}
				Assert.Equal(@"D:\Backups\Admin1.bak|30|True", m_Db.Execute("select BackupPath + '|' + cast(DeleteOldInactiveData as nvarchar(10)) + '|' + case when UnlockDialer = 1 then 'True' else 'False' end from MaintenanceRuns"));
				Assert.True(licenceServer.WaitForOutput("POST /Request.ashx?__reqid=4242&version=", 30000), licenceServer.Output);
			}
			string text = listener.Text;
			Assert.Contains(@"Backup to D:\Backups\Admin1.bak", text);
			Assert.Contains("Requesting renewal for license id 4242", text);
			Assert.Contains("Licence request refused", text);
			Assert.Contains("License renewal finished with result 8", text);
		}

		sealed class Listener : TraceListener
		{
			readonly StringBuilder m_Log = new StringBuilder();
			public string Text { get { lock (m_Log) return m_Log.ToString(); } }
			public override void Write(string message) { lock (m_Log) m_Log.Append(message); }
			public override void WriteLine(string message) { lock (m_Log) m_Log.AppendLine(message); }
		}
	}
}
