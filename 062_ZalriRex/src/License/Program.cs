/*
 * Runs a command-line licence request and returns an exit status. It parses switches and free-text
 * arguments into local state, then reads the request id and expiry from any existing licence file.
 * It then either POSTs a body to a licensing server and saves the response as the licence file,
 * or, when no server is set, writes the request text out. The body is serialized LicenseRequest
 * output, or the raw bytes of the file given with -i. Parsing must finish before the server URL
 * and licence file name are derived. Status codes: 0 success or nothing to do, 1 unexpected error,
 * 8 server refusal, 9 no licence saved, 11 configuration store unreachable, 99 declined by the
 * user.
 */
using Microsoft.JScript;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;

namespace License
{
    class Program
    {
        static internal int LicenceMain(string[] args)
        {
            string msg = "?";
            // Reports the ACD.dll version from the current directory as Major.Minor.MajorRevision,
            // where MajorRevision is the high 16 bits of Revision. If the load fails, "?" is sent
            // instead.
            try { Version v = Assembly.LoadFile(Path.Combine(Directory.GetCurrentDirectory(), "ACD.dll")).GetName().Version; msg = string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.MajorRevision); } catch { }
            bool newlic = false;
            string ServerPath = null;
            string hostname = "licensing.vendor.example";
            string query = null;
            string Customer = "";
            string lFile = null;
            bool Obsolete = false;
            string DistriCode = "";
            string confile = null;
            int MinReq = -1;
            DateTime oldend = DateTime.MinValue;
            int DistriNum = -1;
            string Xml = null;

            // Makes the POST body go out straight away rather than after the server answers an
            // Expect: 100-continue header.
            System.Net.ServicePointManager.Expect100Continue = false;

            // A switch is chosen by the first letter after '-' or '/'. Any argument without such a
            // prefix is appended, after a space, to the customer name, so the arguments a b give "
            // a b".
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Length > 0)
                    if (args[i][0] == '-' || args[i][0] == '/')
                    {
                        if (args[i].Substring(1).StartsWith("r", StringComparison.OrdinalIgnoreCase))
                        {
                            // -r drops the host, server path and licence file, so no request is
                            // sent. The optional following non-switch argument names the file that
                            // receives the request text; otherwise i is stepped back so that
                            // argument is parsed normally.
                            newlic = true; hostname = ServerPath = null; lFile = null;
                            if (++i < args.Length && !(args[i][0] == '-' || args[i][0] == '/'))
                                Xml = args[i];
                            else
                                i--;
                        }
                        if (args[i].Substring(1).StartsWith("n", StringComparison.OrdinalIgnoreCase)) newlic = true;
                        if (args[i].Substring(1).StartsWith("y", StringComparison.OrdinalIgnoreCase)) { Obsolete = true; continue; }
                        if (args[i].Substring(1).StartsWith("f", StringComparison.OrdinalIgnoreCase))
                        {
                            if (++i < args.Length && !(args[i][0] == '-' || args[i][0] == '/'))
                                ServerPath = args[i];
                            else
                            {
                                // -f with no value uses the fixed request URL; stepping i back
                                // lets the next switch be parsed.
                                ServerPath = "http://licensing.vendor.example/Request.ashx";
                                i--;
                            }
                        }
                        else if (args[i].Substring(1).StartsWith("h", StringComparison.OrdinalIgnoreCase))
                        {
                            if (++i < args.Length && !(args[i][0] == '-' || args[i][0] == '/'))
                                hostname = args[i];
                            else
                            {
                                hostname = "";
                                i--;
                            }
                        }
                        else if (args[i].Substring(1).StartsWith("t", StringComparison.OrdinalIgnoreCase))
                        { if (++i >= args.Length) continue; lFile = args[i]; }
                        else if (args[i].Substring(1).StartsWith("d", StringComparison.OrdinalIgnoreCase))
                        { if (++i >= args.Length) continue; DistriCode = args[i]; }
                        else if (args[i].Substring(1).StartsWith("-", StringComparison.OrdinalIgnoreCase))
                        {
                            // Each --key=value is stripped of its dashes and joined into the query
                            // string, so --a=1 --b=2 gives "?a=1&b=2".
                            if (query != null) query += "&"; else query = "?";
                            query += args[i].Substring(2);
                        }
                        else if (args[i].Substring(1).StartsWith("i", StringComparison.OrdinalIgnoreCase))
                        {
                            if (++i >= args.Length || args[i][0] == '-' || args[i][0] == '/') continue;
                            confile = args[i];
                        }
                        else if (!int.TryParse(args[i].Substring(1), out MinReq))
                            MinReq = -1;
                        continue;
                    }
                Customer += " " + args[i];
            }

            int Ret = 9;

            if (ServerPath == null && hostname != null)
                ServerPath = "http://" + hostname + "/Request.ashx";

            string reqid_str = null;

            // The licence file defaults to the -i file's base name plus ".lic", or to the fixed
            // name. It stays null when no server is set, and File.Exists then returns false.
            if (lFile == null && ServerPath != null)
            {
                if (confile != null)
                    lFile = Path.GetFileNameWithoutExtension(confile) + ".lic";
                else
                    lFile = "CrAppServer.exe.lic";
            }

            try
            {

                if (File.Exists(lFile))
                {
                    // Retries up to 100 times, sleeping 10 ms after each failure, because another
                    // process may be writing the file. FileShare.ReadWrite allows reading while it
                    // holds the file open. If every attempt fails, reqid_str stays null.
                    for (int i = 0; i < 100; i++)
                    {
                        try
                        {
                            using (Stream str = File.Open(lFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                XmlDocument doc = new XmlDocument();
                                doc.Load(str);
                                reqid_str = doc.SelectSingleNode("//ReqId").InnerText;
                                try
                                {
                                    string ac = doc.SelectSingleNode("//authorizationCode").Attributes["source"].Value;
                                    // The source attribute encodes the current end date in hex:
                                    // the first three digits are the year, the fourth is the month
                                    // and the rest are the day. Any parse failure is swallowed and
                                    // oldend is left as it was.
                                    oldend = new DateTime(System.Convert.ToInt32(ac.Substring(0, 3), 16), System.Convert.ToInt32(ac.Substring(3, 1), 16), System.Convert.ToInt32(ac.Substring(4), 16));
                                    // A renewal ends early unless the expiry falls within MinReq
                                    // days. For example, with MinReq 30 and the expiry 45 days
                                    // away, now plus 30 days is still earlier, so the method
                                    // returns 0.
                                    if (!newlic && MinReq >= 0)
                                        if (DateTime.Now.AddDays(MinReq) < oldend)
                                        {
                                            Console.WriteLine("Too early to renew");
                                            return 0;
                                        }
                                }
                                catch
                                { }
                                break;
                            }
                        }
                        catch
                        {
                            Thread.Sleep(10);
                        }
                    }
                }
                else
                    newlic = true;
            }
            catch { }

            LicenseRequest lr = null;
            if (confile == null)
            {

                // Tries up to 50 times, 100 ms apart, about five seconds in all, to read the
                // configuration store. The store is only needed when no -i file supplies the body.
                for (int i = 0; i < 50; i++)
                {
                    try
                    {
                        lr = LicenseRequest.NewRequest();
                    }
                    catch { Thread.Sleep(100); continue; }

                    break;
                }
                if (lr == null)
                {
                    Console.WriteLine("Unable to access configuration store");
                    return 11;
                }
            }

            // Asking for a new licence while an id exists needs confirmation, which -y supplies
            // automatically. Clearing reqid_str switches the request from renewal to a new id.
            if (newlic && !string.IsNullOrEmpty(reqid_str))
            {
                Console.Write("Found existing license id {0}, confirm overwrite (Y)? ", reqid_str);
                if (Obsolete)
                    Console.WriteLine("Y");
                else if (!"Y".Equals(Console.ReadLine(), StringComparison.OrdinalIgnoreCase))
                {
                    Console.WriteLine("Request aborted by user");
                    return 99;
                }
                reqid_str = null;
            }

            if (!string.IsNullOrEmpty(ServerPath))
                try
                {

                    string path = ServerPath + query;
                    // A renewal sends only the existing id. The customer and distributor prompts
                    // are needed only for a new id.
                    if (!string.IsNullOrEmpty(reqid_str))
                    {
                        path += (string.IsNullOrEmpty(query) ? "?" : "&") + "__reqid=" + reqid_str;
                        Console.WriteLine("Requesting renewal for license id {0}", reqid_str);
                    }
                    else
                    {
                        while (string.IsNullOrEmpty(Customer))
                        {
                            Console.Write("Please enter the name of the customer: ");
                            Customer = Console.ReadLine();
                            // Console.ReadLine returns null when input has ended, as it does with
                            // no interactive console. The exception is caught below and gives exit
                            // code 1.
                            if (Customer == null) throw new InvalidOperationException("Cannot request new licence in service mode");
                        }

                        // Loops until a positive integer is entered or ENTER is pressed. When the
                        // last digit equals the other digits modulo 7, the code is rewritten as
                        // plain integer text. For example, "0103" gives Quo 10 and Rem 3, 10 % 7
                        // is 3, so it becomes "103".
                        while (DistriNum < 0)
                        {
                            if (!string.IsNullOrEmpty(DistriCode) && int.TryParse(DistriCode, out DistriNum) && DistriNum > 0)
                            {
                                int Quo = DistriNum / 10;
                                int Rem = DistriNum % 10;
                                if (Quo % 7 == Rem)
                                    DistriCode = DistriNum.ToString();
                            }
                            else
                            {
                                DistriCode = "";
                                DistriNum = -1;
                            }

                            if (DistriNum < 0)
                            {
                                Console.Write("Please enter the distributor code or press ENTER: ");
                                DistriCode = Console.ReadLine();
                                if (string.IsNullOrEmpty(DistriCode)) break;
                            }
                        }
                        // The customer text is escaped with the JScript escape function so it can
                        // sit in the query string.
                        path += (string.IsNullOrEmpty(query) ? "?" : "&") + "distri=" + DistriCode + "&description=" + GlobalObject.escape(Customer);
                        Console.WriteLine("Requesting new license id");
                    }
                    // The path always contains "?" by this point, so the version is appended with
                    // "&".
                    path += "&version=" + GlobalObject.escape(msg);
                    HttpWebRequest rq = WebRequest.Create(path) as HttpWebRequest;
                    rq.Method = "POST";
                    // The body is either the serialized LicenseRequest as UTF-8, or the -i file
                    // copied across in 1 KB chunks.
                    using (Stream request = rq.GetRequestStream())
                        if (confile == null)
                        {
                            byte[] b = Encoding.UTF8.GetBytes(lr.ToString());
                            request.Write(b, 0, b.Length);
                        }
                        else
                        {
                            byte[] buf = new byte[1024];
                            int cnt = 0;
                            using (Stream src = File.Open(confile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                while ((cnt = src.Read(buf, 0, buf.Length)) > 0)
                                    request.Write(buf, 0, cnt);
                        }

                    try
                    {
                        // GetResponse throws WebException for error statuses. Any other status
                        // apart from OK leaves Ret at 9.
                        using (HttpWebResponse resp = rq.GetResponse() as HttpWebResponse)
                            if (resp.StatusCode == HttpStatusCode.OK)
                                using (Stream response = resp.GetResponseStream())
                                {
                                    // Up to 10 attempts, 100 ms apart, to create the licence file.
                                    // FileMode.Create truncates any old content, and
                                    // FileShare.Read lets readers in while it is written.
                                    for (int i = 0; i < 10; i++)
                                    {
                                        try
                                        {
                                            using (Stream str = File.Open(lFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                                            {
                                                byte[] b = new byte[1000];
                                                int size;
                                                while ((size = response.Read(b, 0, b.Length)) > 0)
                                                {
                                                    str.Write(b, 0, size);
                                                }
                                                Console.WriteLine("License updated.");
                                                Ret = 0;
                                                break;
                                            }
                                        }
                                        catch
                                        {
                                            Thread.Sleep(100);
                                        }

                                    }
                                }
                    }
                    catch (WebException e)
                    {
                        // The server may put its refusal reason in the X-LicMessage header, and
                        // that is shown in place of the transport message.
                        if (e.Response != null && e.Response.Headers["X-LicMessage"] != null)
                            Console.WriteLine(e.Response.Headers["X-LicMessage"]);
                        else
                            Console.WriteLine(e.Message);
                        return 8;
                    }


                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    return 1;
                }
            else
            {
                // With no server, the serialized request is saved to the -r file when one was
                // named, or printed to the console otherwise.
                Ret = 0;
                if (Xml != null)
                    File.WriteAllText(Xml, lr.ToString());
                else
                    Console.WriteLine(lr.ToString());
            }

            return Ret;
        }
    }
}
