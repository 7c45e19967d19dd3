/*
 * Plain stand-in for the TALVAVAN contact-center server, which commands other machines and is not
 * rebuilt here. It keeps users, tokens, objects, locks, observers and report runs in memory,
 * serves installer files from a folder and answers the commands that the back end sends.
 *
 * Wire framing, shared with stubs/AsyncSocketEx (the native socket library's stand-in):
 *   frame   = header payload
 *   header  = <payload length in bytes, decimal> TAB <command> { TAB <field> } LF   (UTF-8)
 *   payload = that many raw bytes (0 for a text command)
 * A query is   0 TAB <command> TAB <request id> { TAB <argument> } LF
 * its answer   <n> TAB <command> TAB <request id> { TAB <field> } LF <n bytes>
 * Text that may hold TAB or LF travels safe: each control character c is sent as U+0080 + c.
 * On connect the server greets with  0 TAB STARTS TAB <its time in seconds since 1970> LF.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Force.Crc32;

namespace TalvavanServer
{
    public class Server
    {
        const int SessionSeconds = 3600;

        [DllImport("AsyncSocketEx.dll", EntryPoint = "EncryptString")]
        static extern void _EncryptString([MarshalAs(UnmanagedType.LPWStr)] string inputStr, IntPtr outputStr, Int32 nLengthInBytes);

        /// <summary>
        /// The same transform as the back end applies to passwords, from the same native library.
        /// </summary>
        public static string Encrypt(string text)
        {
            IntPtr buffer = Marshal.AllocHGlobal(256);
            _EncryptString(text ?? "", buffer, 256);
            string result = Marshal.PtrToStringAnsi(buffer);
            Marshal.FreeHGlobal(buffer);
            return result;
        }

        class Run
        {
            public Connection Conn;
            public string Id;
            public bool Stopped;
        }

        class Connection
        {
            public NetworkStream Stream;
            public string Host;
        }

        private TcpListener listener;
        private readonly object state = new object();
        private readonly Dictionary<string, List<XElement>> objects = new Dictionary<string, List<XElement>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, KeyValuePair<string, DateTime>> tokens = new Dictionary<string, KeyValuePair<string, DateTime>>();
        private readonly Dictionary<string, string> locks = new Dictionary<string, string>();
        private readonly Dictionary<string, HashSet<string>> observers = new Dictionary<string, HashSet<string>>();
        private readonly Dictionary<string, Run> runs = new Dictionary<string, Run>();
        private readonly Random random = new Random();
        private long nextId = 1;

        public string InstallerFolder;
        public string ResultFolder;
        public readonly List<string> Messages = new List<string>();
        public int Connections;
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>
        /// users: lines "Id;UserName;Password"; reports: an XML file of &lt;Report&gt; elements
        /// with their &lt;ReportParam&gt; children; installers: a folder of application files.
        /// </summary>
        public static Server Start(int port, string usersFile, string reportsFile, string installerFolder)
        {
            Server server = new Server();
            server.InstallerFolder = installerFolder;
            server.ResultFolder = Path.Combine(Path.GetTempPath(), "talvavan-results-" + Process.GetCurrentProcess().Id + "-" + port);
            Directory.CreateDirectory(server.ResultFolder);
            foreach (string line in File.ReadAllLines(usersFile))
            {
                string[] user = line.Split(';');
                if (user.Length < 3 || line.StartsWith("#"))
                    continue;
                server.Store(new XElement("Agent", new XAttribute("Id", user[0]), new XAttribute("Name", user[1]),
                    new XAttribute("UserName", user[1]), new XAttribute("EncrPwd", Encrypt(user[2]))));
            }
            if (reportsFile != null && File.Exists(reportsFile))
                foreach (XElement report in XDocument.Load(reportsFile).Root.Elements("Report"))
                    server.Store(report);
            server.listener = new TcpListener(IPAddress.Loopback, port);
            server.listener.Start();
            new Thread(server.Accept) { IsBackground = true }.Start();
            return server;
        }

        public static void Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            int port = args.Length > 0 ? Convert.ToInt32(args[0]) : 8700;
            Server server = Start(port,
                args.Length > 1 ? args[1] : Path.Combine(dir, "users.txt"),
                args.Length > 2 ? args[2] : Path.Combine(dir, "reports.xml"),
                args.Length > 3 ? args[3] : Path.Combine(dir, "installers"));
            Console.WriteLine("TALVAVAN stand-in listening on 127.0.0.1:{0}", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Store(XElement obj)
        {
            lock (state)
            {
                List<XElement> list;
                if (!objects.TryGetValue(obj.Name.LocalName, out list))
                    objects[obj.Name.LocalName] = list = new List<XElement>();
                long id = (long?)obj.Attribute("Id") ?? 0;
                if (id <= 0)
                    obj.SetAttributeValue("Id", id = nextId);
                nextId = Math.Max(nextId, id + 1);
                list.Add(obj);
            }
        }

        private List<XElement> Objects(string type)
        {
            lock (state)
            {
                List<XElement> list;
                return objects.TryGetValue(type, out list) ? new List<XElement>(list) : new List<XElement>();
            }
        }

        private XElement Find(string type, string id)
        {
            return Objects(type).FirstOrDefault(o => (string)o.Attribute("Id") == id);
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(Serve) { IsBackground = true }.Start(client);
                }
            }
            catch (Exception)
            {
            }
        }

        private void Serve(object o)
        {
            TcpClient client = (TcpClient)o;
            client.NoDelay = true;
            Interlocked.Increment(ref Connections);
            Connection conn = new Connection() { Stream = client.GetStream(), Host = ((IPEndPoint)client.Client.LocalEndPoint).Address.ToString() };
            try
            {
                Send(conn, "STARTS", new[] { DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() });
                while (true)
                {
                    string[] fields = ReadFrame(conn.Stream);
                    if (fields == null)
                        break;
                    if (fields.Length < 2)
                        continue;
                    string[] args = fields.Skip(2).Select(Unsafe).ToArray();
                    byte[] bytes = null;
                    string[] answer = Answer(conn, fields[0], fields[1], args, ref bytes);
                    if (answer != null)
                        Send(conn, fields[0], new[] { fields[1] }.Concat(answer).ToArray(), bytes);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("connection ended: {0}", e.Message);
            }
            client.Close();
        }

        /// <summary>
        /// Reads one frame and returns its command and fields; null when the peer has gone.
        /// </summary>
        private static string[] ReadFrame(Stream stream)
        {
            List<byte> header = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0)
                    return null;
                header.Add((byte)b);
            }
            string[] fields = Encoding.UTF8.GetString(header.ToArray()).Split('\t');
            int length = Convert.ToInt32(fields[0]);
            byte[] payload = new byte[length];
            for (int read = 0; read < length;)
                read += stream.Read(payload, read, length - read);
            return fields.Skip(1).ToArray();
        }

        private static void Send(Connection conn, string command, string[] fields, byte[] payload = null)
        {
            payload = payload ?? new byte[0];
            string header = payload.Length + "\t" + command + string.Concat(fields.Select(f => "\t" + Safe(f))) + "\n";
            byte[] head = Encoding.UTF8.GetBytes(header);
            lock (conn)
            {
                conn.Stream.Write(head, 0, head.Length);
                conn.Stream.Write(payload, 0, payload.Length);
            }
        }

        private static string Safe(string text)
        {
            return new string((text ?? "").Select(c => c < 0x20 ? (char)(0x80 + c) : c).ToArray());
        }

        private static string Unsafe(string text)
        {
            return new string(text.Select(c => c >= 0x80 && c < 0xA0 ? (char)(c - 0x80) : c).ToArray());
        }

        /// <summary>
        /// The agent id of a token still in its session, or null.
        /// </summary>
        private string Agent(string token)
        {
            lock (state)
            {
                KeyValuePair<string, DateTime> session;
                if (tokens.TryGetValue(token, out session) && session.Value > DateTime.Now)
                    return session.Key;
                return null;
            }
        }

        private string Login(XElement agent, string encPass)
        {
            if (agent == null || (string)agent.Attribute("EncrPwd") != encPass)
                return null;
            string token;
            lock (state)
            {
                token = random.Next().ToString("X8") + random.Next().ToString("X8");
                tokens[token] = new KeyValuePair<string, DateTime>((string)agent.Attribute("Id"), DateTime.Now.AddSeconds(SessionSeconds));
            }
            return token;
        }

        private string[] Answer(Connection conn, string command, string id, string[] a, ref byte[] bytes)
        {
            string token = a.Length > 0 ? a[0] : "";
            switch (command)
            {
                case "ALOGIN":
                case "ULOGIN":
                    {
                        XElement agent = Objects("Agent").FirstOrDefault(o => (string)o.Attribute(command == "ALOGIN" ? "Id" : "UserName") == a[0]);
                        string newToken = Login(agent, a[1]);
                        return newToken == null ? new[] { agent == null ? "-2" : "-22" } : new[] { "0", newToken };
                    }
                case "KALIVE":
                    return new[] { Agent(token) != null ? "0" : "-1" };
                case "ALOGOF":
                    lock (state)
                        return new[] { tokens.Remove(token) ? "0" : "-1" };
                case "SESREM":
                    lock (state)
                    {
                        if (Agent(token) == null)
                            return new[] { "-1" };
                        return new[] { "0", ((long)(tokens[token].Value - DateTime.Now).TotalSeconds).ToString() };
                    }
                case "FILVER":
                    {
                        string file = Installer(a[0], a[1]);
                        return new[] { file == null ? "-19" : FileVersionInfo.GetVersionInfo(file).FileVersion };
                    }
                case "GETAPP":
                    return Part(Installer(a[0], a[1]), a[3], a[4], ref bytes);
                case "LSTOAG":
                    return new[] { "0", List("Agents", Objects("Agent").Select(o => new XElement(o.Name, o.Attributes().Where(t => t.Name != "EncrPwd")))) };
                case "UPDOBJ":
                    return UpdateObject(token, XDocument.Parse(a[1]).Root);
            }

            string agentId = Agent(token);
            if (agentId == null)
                return new[] { "-1" };
            switch (command)
            {
                case "SNDMSG":
                    lock (Messages)
                        Messages.Add(string.Format("from {0} to {1}: {2}", agentId, a[2], a[1]));
                    Console.WriteLine("message from agent {0} to {1}: {2}", agentId, a[2], a[1]);
                    return new[] { "0" };
                case "LISAGE":
                    return new[] { Find("Agent", a[1]) != null ? "0" : "-2" };
                case "SEE-IN":
                    if (Find("Agent", a[1]) == null)
                        return new[] { "-2", a[1], "", "0", "0" };
                    lock (state)
                        return new[] { "0", a[1], conn.Host, (Port + (a[2] == "1" ? 1 : 2)).ToString(), random.Next(100000, 999999).ToString() };
                case "RGOBSV":
                    lock (state)
                    {
                        if (!observers.ContainsKey(token))
                            observers[token] = new HashSet<string>();
                        observers[token].Add(a[1]);
                        return new[] { "0" };
                    }
                case "UNOBSV":
                    lock (state)
                        return new[] { observers.ContainsKey(token) && observers[token].Remove(a[1]) ? "0" : "-2" };
                case "LSTOBJ":
                    return ListObjects(XElement.Parse(a[1]));
                case "RQLOCK":
                case "UNLOCK":
                    return Lock(token, a[1], a[2], command == "RQLOCK");
                case "REPOBJ":
                    return new[] { "0", List("BaseObjects", Objects(a[1]).Select(o => new XElement("BaseObject", o.Attribute("Id"), o.Attribute("Name")))) };
                case "REPPAR":
                    {
                        XElement report = Find("Report", a[2]);
                        return report == null ? new[] { "21" } : new[] { "0", List("Parameters", report.Elements("ReportParam")) };
                    }
                case "REPRUN":
                    {
                        XElement report = Find("Report", a[2]);
                        if (report == null)
                            return new[] { "21", "" };
                        Run run = new Run() { Conn = conn, Id = id };
                        lock (state)
                            runs[id] = run;
                        new Thread(() => Execute(run, report, a[4])) { IsBackground = true }.Start();
                        return null;
                    }
                case "REPSTP":
                    lock (state)
                    {
                        Run run;
                        if (!runs.TryGetValue(a[3], out run))
                            return new[] { "-2" };
                        run.Stopped = true;
                        return new[] { "0" };
                    }
                case "DWNFLE":
                    return Part(Path.GetDirectoryName(Path.GetFullPath(a[1])) == ResultFolder && File.Exists(a[1]) ? a[1] : null, a[2], a[3], ref bytes);
                case "CRESUR":
                    {
                        XElement survey = new XElement("Survey");
                        foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(a[1], "(\\w+) = \"([^\"]*)\""))
                            survey.SetAttributeValue(m.Groups[1].Value, m.Groups[2].Value);
                        survey.SetAttributeValue("Id", null);
                        Store(survey);
                        return new[] { "0", (string)survey.Attribute("Id") };
                    }
            }
            return null;
        }

        /// <summary>
        /// Reads a request such as &lt;Agents ids="1,2"&gt;&lt;Agent Name=""&gt;&lt;Skills /&gt;&lt;/Agent&gt;&lt;/Agents&gt;:
        /// ids "*" is all, no ids none; named properties keep only those attributes and plain fields
        /// (elements without elements) besides Id, and lists come only where a setting names them.
        /// </summary>
        private string[] ListObjects(XElement request)
        {
            string list = request.Name.LocalName;
            string type = list.Substring(0, list.Length - (list.EndsWith("Boxes") ? 2 : 1));
            string ids = (string)request.Attribute("ids");
            XElement asked = request.Elements().FirstOrDefault();
            List<string> wanted = ids == "*" ? null : (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            Func<XName, bool> named = n => asked == null || !asked.Attributes().Any() || n == "Id" || asked.Attribute(n) != null;
            IEnumerable<XElement> found = Objects(type).Where(o => wanted == null || wanted.Contains((string)o.Attribute("Id")))
                .Select(o => new XElement(o.Name, o.Attributes().Where(t => named(t.Name)),
                    o.Elements().Where(e => e.HasElements ? asked != null && asked.Element(e.Name) != null : named(e.Name))));
            return new[] { "0", List(list, found) };
        }

        /// <summary>
        /// Stores a new object (Id 0 or none) under a new id, or updates the attributes and child
        /// elements sent for the object with that id. Answers the id and the code, -1 for an
        /// unknown token.
        /// </summary>
        private string[] UpdateObject(string token, XElement obj)
        {
            obj.Attributes().Where(t => t.IsNamespaceDeclaration).Remove();
            string id = (string)obj.Attribute("Id") ?? "0";
            if (Agent(token) == null)
                return new[] { id, "-1" };
            if (id == "0")
            {
                obj.SetAttributeValue("Id", null);
                Store(obj);
                return new[] { (string)obj.Attribute("Id"), "0" };
            }
            lock (state)
            {
                XElement stored = Find(obj.Name.LocalName, id);
                string holder;
                if (stored == null)
                    return new[] { id, "1" };
                if (locks.TryGetValue(Key(obj.Name.LocalName, id), out holder) && holder != token)
                    return new[] { id, "2" };
                foreach (XAttribute attribute in obj.Attributes())
                    stored.SetAttributeValue(attribute.Name, attribute.Value);
                foreach (XElement child in obj.Elements())
                {
                    stored.Elements(child.Name).Remove();
                    stored.Add(child);
                }
                return new[] { id, "0" };
            }
        }

        /// <summary>
        /// Runs a report for its Seconds, then answers the run's request with the path of the
        /// result: the Source objects, filtered by the object parameters given and, with a date
        /// range, one row per day and object. Output 1, 2, 3: pdf, xls (tab-separated), doc (rtf);
        /// otherwise a DataTable written by BinaryFormatter. A stopped run answers 1 (aborted), a date
        /// it cannot read 23 (invalid filter).
        /// </summary>
        private void Execute(Run run, XElement report, string pl)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string pair in pl.Split(new[] { '\f' }, StringSplitOptions.RemoveEmptyEntries))
                values[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1).Trim('"');
            for (int waited = 0; waited < (int)report.Attribute("Seconds") * 1000 && !run.Stopped; waited += 100)
                Thread.Sleep(100);
            string[] answer = new[] { "1", "" };
            if (!run.Stopped)
            try
            {
                DataTable table = new DataTable((string)report.Attribute("Name"));
                List<DateTime> days = new List<DateTime>();
                IEnumerable<XElement> rows = Objects((string)report.Attribute("Source"));
                foreach (XElement prm in report.Elements("ReportParam"))
                {
                    string value;
                    if (!values.TryGetValue((string)prm.Attribute("Name"), out value) || value == "")
                        continue;
                    if ((string)prm.Attribute("DataType") == "DateRange")
                        for (DateTime day = DateTime.Parse(value.Split(';')[0]); day <= DateTime.Parse(value.Split(';')[1]); day = day.AddDays(1))
                            days.Add(day);
                    else if ((string)prm.Attribute("DataType") != "String")
                        rows = rows.Where(o => value.Split(',', ';').Contains((string)o.Attribute("Id")));
                }
                if (days.Count > 0)
                    table.Columns.Add("Day");
                table.Columns.Add("Id");
                table.Columns.Add("Name");
                foreach (XElement row in rows)
                    foreach (DateTime? day in days.Count > 0 ? days.Select(d => (DateTime?)d) : new DateTime?[] { null })
                        table.Rows.Add(new object[] { day?.ToString("yyyy-MM-dd"), (string)row.Attribute("Id"), (string)row.Attribute("Name") }.Skip(day == null ? 1 : 0).ToArray());

                string output;
                values.TryGetValue("Output", out output);
                string path = Path.Combine(ResultFolder, run.Id + "." + (output == "1" ? "pdf" : output == "2" ? "xls" : output == "3" ? "doc" : "bin"));
                string[] lines = table.Rows.Cast<DataRow>().Select(r => string.Join("\t", r.ItemArray)).ToArray();
                if (output == "1")
                    File.WriteAllBytes(path, Pdf(table.TableName, lines));
                else if (output == "2")
                    File.WriteAllLines(path, new[] { string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) }.Concat(lines));
                else if (output == "3")
                    File.WriteAllText(path, "{\\rtf1\\ansi " + table.TableName + "\\par " + string.Join("\\par ", lines.Select(l => l.Replace("\t", " "))) + "}");
                else
                    using (FileStream stream = File.Create(path))
                    {
                        table.RemotingFormat = SerializationFormat.Binary;
                        new BinaryFormatter().Serialize(stream, table);
                    }
                answer = new[] { "0", path };
            }
            catch (FormatException)
            {
                answer = new[] { "23", "" };
            }
            lock (state)
                runs.Remove(run.Id);
            try
            {
                Send(run.Conn, "REPRUN", new[] { run.Id }.Concat(answer).ToArray());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A one-page PDF with a title and a line of text for each row.
        /// </summary>
        private static byte[] Pdf(string title, string[] lines)
        {
            string text = "BT /F1 12 Tf 50 800 Td 14 TL (" + title + ") Tj" + string.Concat(lines.Select(l => " T* (" + l.Replace("\t", "  ").Replace("(", "\\(").Replace(")", "\\)") + ") Tj")) + " ET";
            string[] objs = {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream" };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objs.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objs.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objs.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static string Key(string type, string id)
        {
            return type.ToUpperInvariant() + ":" + id;
        }

        /// <summary>
        /// A lock is held by one token until that token unlocks it.
        /// </summary>
        private string[] Lock(string token, string type, string id, bool take)
        {
            lock (state)
            {
                string holder;
                if (Find(type, id) == null)
                    return new[] { "1" };
                if (locks.TryGetValue(Key(type, id), out holder) && holder != token)
                    return new[] { "2" };
                if (take)
                    locks[Key(type, id)] = token;
                else
                    locks.Remove(Key(type, id));
                return new[] { "0" };
            }
        }

        /// <summary>
        /// The installer of an application: &lt;name&gt;.exe, or &lt;name&gt;-ClickAndGo.exe.
        /// </summary>
        private string Installer(string name, string clickAndGo)
        {
            string file = Path.Combine(InstallerFolder, Path.GetFileName(name) + (clickAndGo == "1" ? "-ClickAndGo" : "") + ".exe");
            return File.Exists(file) ? file : null;
        }

        /// <summary>
        /// Answers code, total length, part length and the CRC-32 of the part, which follows as
        /// bytes; -19 for a file it does not have.
        /// </summary>
        private static string[] Part(string file, string offset, string size, ref byte[] bytes)
        {
            if (file == null)
                return new[] { "-19" };
            using (FileStream stream = File.OpenRead(file))
            {
                long start = Math.Min(Convert.ToInt64(offset), stream.Length);
                bytes = new byte[Math.Min(Convert.ToInt64(size), stream.Length - start)];
                stream.Seek(start, SeekOrigin.Begin);
                for (int read = 0; read < bytes.Length;)
                    read += stream.Read(bytes, read, bytes.Length - read);
                return new[] { "0", stream.Length.ToString(), bytes.Length.ToString(), Crc32Algorithm.Compute(bytes).ToString() };
            }
        }

        private static string List(string name, IEnumerable<XElement> items)
        {
            return new XElement(name, items).ToString(SaveOptions.DisableFormatting);
        }
    }
}
