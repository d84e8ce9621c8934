// Stand-in for the C-Gate server: the gateway that SharpCGateCommunicator (005) talks to over TCP.
// It serves the C-Gate line protocol on 127.0.0.1, on a plain port and on a TLS port (server.pfx,
// no client certificate asked for). Commands come as "&N[id] command args" lines; every answer
// line is "[id] NNN-text", the last one "[id] NNN text". The data comes from the project folder:
// each <name>.xml there is a project database in the shape "dbgetxml" answers with, and the
// sub-folders hold the project files for "File Dir" and "File Download" (%PROJ% is that folder).
// Changes (dbset, dbadd, pp save, ramp, labels) are kept in memory only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace CGateStandIn
{
    public class CGateServer
    {
        #region Fields

        private readonly object dataLock = new object();
        private readonly Dictionary<string, XElement> projects =
            new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<XElement, int> levels = new Dictionary<XElement, int>();
        private readonly Dictionary<string, string> locks = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, PPProgram> programs =
            new Dictionary<string, PPProgram>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Session> sessions = new List<Session>();
        private TcpListener plainListener;
        private TcpListener tlsListener;
        private X509Certificate2 certificate;
        private string currentProject;
        private int sessionCount;

        private class Session
        {
            public string Id;
            public string Tag;
            public TcpClient Client;
            public Stream Stream;
        }

        // A "pp start" program: parameters loaded from a unit, changed by "pp set", written by "pp save".
        private class PPProgram
        {
            public string Lock;
            public XElement Unit;
            public Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        #endregion

        public CGateServer(string projectFolder)
        {
            ProjectFolder = Path.GetFullPath(projectFolder);
            foreach (string file in Directory.GetFiles(ProjectFolder, "*.xml"))
            {
                XElement root = XElement.Load(file);
                projects[Text(root, "TagName") ?? Path.GetFileNameWithoutExtension(file)] = root;
            }

            currentProject = projects.Keys.FirstOrDefault();
            string exeDir = Path.GetDirectoryName(new Uri(typeof(CGateServer).Assembly.CodeBase).LocalPath);
            CertificatePath = Path.Combine(exeDir, "server.pfx");
            CertificatePassword = "standin";
        }

        #region Public properties

        public string ProjectFolder { get; private set; }

        public string CertificatePath { get; set; }

        public string CertificatePassword { get; set; }

        public int Port { get; private set; }

        public int TlsPort { get; private set; }

        /// <summary>Labels sent by LABEL/UNICODELABEL, by "APP/group/language/Fvariant".</summary>
        public Dictionary<string, string> Labels = new Dictionary<string, string>();

        /// <summary>Gets each line received and sent, when set.</summary>
        public Action<string> Trace { get; set; }

        #endregion

        #region Start and stop

        /// <summary>Listens on 127.0.0.1; a port of 0 takes a free one (see Port and TlsPort).</summary>
        public void Start(int plainPort, int tlsPort)
        {
            certificate = new X509Certificate2(CertificatePath, CertificatePassword);
            plainListener = new TcpListener(IPAddress.Loopback, plainPort);
            plainListener.Start();
            Port = ((IPEndPoint)plainListener.LocalEndpoint).Port;
            tlsListener = new TcpListener(IPAddress.Loopback, tlsPort);
            tlsListener.Start();
            TlsPort = ((IPEndPoint)tlsListener.LocalEndpoint).Port;
            StartThread(() => AcceptLoop(plainListener, false));
            StartThread(() => AcceptLoop(tlsListener, true));
        }

        public void Stop()
        {
            plainListener.Stop();
            tlsListener.Stop();
            lock (sessions)
            {
                foreach (Session session in sessions)
                {
                    session.Client.Close();
                }
            }
        }

        private static void StartThread(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }

        private void AcceptLoop(TcpListener listener, bool tls)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }

                StartThread(() => Serve(client, tls));
            }
        }

        private void Serve(TcpClient client, bool tls)
        {
            Session session = new Session { Client = client, Id = "S" + Interlocked.Increment(ref sessionCount) };
            try
            {
                Stream stream = client.GetStream();
                if (tls)
                {
                    SslStream ssl = new SslStream(stream, false);
                    ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                    stream = ssl;
                }

                session.Stream = stream;
                lock (sessions)
                {
                    sessions.Add(session);
                }

                Write(session, null, new List<KeyValuePair<int, string>> { Line(201, "Service ready: C-Gate stand-in") });
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Trace?.Invoke(session.Id + " RX: " + line);
                    string id;
                    List<string> args = Parse(line, out id);
                    if (args.Count == 0)
                    {
                        continue;
                    }

                    Action<int, string> progress = (code, text) =>
                        Write(session, id, new List<KeyValuePair<int, string>> { Line(code, text) }, true);
                    List<KeyValuePair<int, string>> reply;
                    lock (dataLock)
                    {
                        reply = Execute(session, args, progress);
                    }

                    Write(session, id, reply);
                }
            }
            catch (Exception e)
            {
                Trace?.Invoke(session.Id + " closed: " + e.Message);
            }
            finally
            {
                lock (sessions)
                {
                    sessions.Remove(session);
                }

                client.Close();
            }
        }

        private void Write(Session session, string id, List<KeyValuePair<int, string>> lines, bool more = false)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < lines.Count; i++)
            {
                bool last = i == lines.Count - 1 && !more;
                string text = (id == null ? "" : "[" + id + "] ") + lines[i].Key + (last ? " " : "-") + lines[i].Value;
                Trace?.Invoke(session.Id + " TX: " + text);
                sb.Append(text).Append("\r\n");
            }

            byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
            lock (session)
            {
                session.Stream.Write(bytes, 0, bytes.Length);
                session.Stream.Flush();
            }
        }

        #endregion

        #region Parsing

        // "&4[12] pp set P Name \"a b\"" gives id "12" and [pp, set, P, Name, a b].
        private static List<string> Parse(string line, out string id)
        {
            string rest = line.Trim();
            id = null;
            if (rest.StartsWith("&"))
            {
                int i = 1;
                while (i < rest.Length && char.IsDigit(rest[i]))
                {
                    i++;
                }

                rest = rest.Substring(i);
            }

            int close = rest.IndexOf(']');
            if (rest.StartsWith("[") && close > 0)
            {
                id = rest.Substring(1, close - 1);
                rest = rest.Substring(close + 1);
            }

            List<string> args = new List<string>();
            StringBuilder word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in rest)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any)
                    {
                        args.Add(word.ToString());
                        word.Clear();
                        any = false;
                    }
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }

            if (any)
            {
                args.Add(word.ToString());
            }

            return args;
        }

        private static KeyValuePair<int, string> Line(int code, string text)
        {
            return new KeyValuePair<int, string>(code, text);
        }

        private static List<KeyValuePair<int, string>> One(int code, string text)
        {
            return new List<KeyValuePair<int, string>> { Line(code, text) };
        }

        private static List<KeyValuePair<int, string>> Ok()
        {
            return One(200, "OK.");
        }

        private static List<KeyValuePair<int, string>> BadObject(string what)
        {
            return One(401, "Bad object or device ID: " + what);
        }

        private static List<KeyValuePair<int, string>> BadParameter(string what)
        {
            return One(406, "Bad parameter: " + what);
        }

        private static string Arg(List<string> args, int index)
        {
            return index < args.Count ? args[index] : null;
        }

        private static bool Is(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Commands

        private List<KeyValuePair<int, string>> Execute(Session session, List<string> args, Action<int, string> progress)
        {
            string verb = args[0].ToLowerInvariant();
            string sub = (Arg(args, 1) ?? "").ToLowerInvariant();
            switch (verb)
            {
                case "noop":
                    return Ok();
                case "stop":
                    return One(207, "Stopped " + Arg(args, 1));
                case "session_id":
                    if (sub == "tag" && args.Count > 2)
                    {
                        session.Tag = args[2];
                        return Ok();
                    }

                    if (sub == "all")
                    {
                        lock (sessions)
                        {
                            return sessions.Select(s => Line(300, s.Id + " " + s.Tag)).ToList();
                        }
                    }

                    break;
                case "project":
                    return Project(sub, Arg(args, 2));
                case "net":
                    return Net(sub, Arg(args, 2));
                case "dbget":
                    return DBGet(Arg(args, 1));
                case "dbgetxml":
                    return DBGetXml(Arg(args, 1));
                case "dbset":
                    return DBSet(Arg(args, 1), Arg(args, 2));
                case "dbadd":
                    return DBAdd(Arg(args, 1));
                case "dbsave":
                    return args.Count > 1 ? Ok() : One(400, "Syntax error: file name missing");
                case "get":
                    return Get(Arg(args, 1), Arg(args, 2));
                case "ramp":
                    return Ramp(Arg(args, 1), Arg(args, 2));
                case "do":
                    return Do(Arg(args, 1), Arg(args, 2));
                case "pp":
                    return PP(sub, args, progress);
                case "file":
                    return FileCommand(sub, string.Join(" ", args.Skip(2)));
                case "label":
                    if (sub == "clearedlt")
                    {
                        return UnitOf(Arg(args, 2)) == null ? BadObject(Arg(args, 2)) : Ok();
                    }

                    break;
                case "lighting":
                case "trigger":
                    if (sub == "label" || sub == "unicodelabel")
                    {
                        return Label(args);
                    }

                    break;
            }

            return One(400, "Syntax error: " + string.Join(" ", args));
        }

        private List<KeyValuePair<int, string>> Project(string sub, string name)
        {
            if (sub == "use" && name == null)
            {
                return One(123, "project=" + currentProject);
            }

            if ((sub != "load" && sub != "use" && sub != "save") || name == null)
            {
                return One(400, "Syntax error: project " + sub);
            }

            if (!projects.ContainsKey(name))
            {
                return One(401, "Project not found: " + name);
            }

            if (sub == "use")
            {
                currentProject = name;
            }

            return Ok();
        }

        private List<KeyValuePair<int, string>> Net(string sub, string address)
        {
            if (sub == "open")
            {
                string path = address != null && !address.StartsWith("//") ? "//" + currentProject + "/" + address : address;
                XElement network = Find(path);
                return network != null && network.Name == "Network" ? Ok() : BadObject(address);
            }

            if (sub == "pingu")
            {
                XElement unit = UnitOf(address);
                if (unit == null)
                {
                    return BadObject(address);
                }

                return new List<KeyValuePair<int, string>> { Line(302, address + "=" + Text(unit, "UnitType")), Line(200, "OK.") };
            }

            return One(400, "Syntax error: net " + sub);
        }

        private List<KeyValuePair<int, string>> DBGet(string path)
        {
            XElement obj = Find(path);
            if (obj != null)
            {
                List<KeyValuePair<int, string>> lines = Fields(obj)
                    .Select(f => Line(342, path + "/" + f.Key + "=" + f.Value)).ToList();
                return lines.Count > 0 ? lines : BadObject(path);
            }

            XElement owner = Find(ParentPath(path));
            string name = LastSegment(path);
            if (owner == null || !Fields(owner).Any(f => Is(f.Key, name)))
            {
                return BadObject(path);
            }

            return One(342, path + "=" + Fields(owner).First(f => Is(f.Key, name)).Value);
        }

        private List<KeyValuePair<int, string>> DBGetXml(string path)
        {
            XElement obj = Find(path);
            if (obj == null)
            {
                return BadObject(path);
            }

            return XmlReply(obj);
        }

        private List<KeyValuePair<int, string>> DBSet(string path, string value)
        {
            XElement owner = Find(ParentPath(path));
            string name = LastSegment(path);
            if (owner == null || value == null)
            {
                return BadObject(path);
            }

            XElement pp = PPOf(owner, name);
            XElement field = owner.Elements().FirstOrDefault(e => !e.HasElements && Is(e.Name.LocalName, name) && e.Name != "PP");
            if (pp != null)
            {
                pp.SetAttributeValue("Value", value);
            }
            else if (field != null)
            {
                field.Value = value;
            }
            else
            {
                return BadParameter(name);
            }

            return Ok();
        }

        // Adds a unit (//P/N/p/U), application (//P/N/A), group (//P/N/A/G) or level (//P/N/A/G/L).
        private List<KeyValuePair<int, string>> DBAdd(string path)
        {
            if (path == null || Find(path) != null)
            {
                return One(409, "Object already exists: " + path);
            }

            string address = LastSegment(path);
            string parentPath = ParentPath(path);
            bool unit = Is(LastSegment(parentPath), "p");
            XElement parent = Find(unit ? ParentPath(parentPath) : parentPath);
            int number;
            if (parent == null || !int.TryParse(address, out number))
            {
                return BadObject(path);
            }

            string kind = unit ? "Unit" : parent.Name == "Network" ? "Application" : parent.Name == "Application" ? "Group" : "Level";
            if (parent.Name == "Level" || parent.Name == "Project" || parent.Name == "Unit")
            {
                return BadObject(path);
            }

            XElement added = new XElement(kind, new XElement("TagName", kind + " " + address), new XElement("Address", address));
            XElement after = parent.Elements(kind).LastOrDefault();
            if (after != null)
            {
                after.AddAfterSelf(added);
            }
            else
            {
                parent.Add(added);
            }

            return One(301, path + "/Address=" + address);
        }

        private List<KeyValuePair<int, string>> Get(string path, string parameter)
        {
            XElement obj = Find(path);
            if (obj == null)
            {
                return BadObject(path);
            }

            List<KeyValuePair<string, string>> values = Fields(obj);
            if (obj.Name == "Group")
            {
                values.Insert(0, new KeyValuePair<string, string>("level", LevelOf(obj).ToString(CultureInfo.InvariantCulture)));
            }

            if (!string.IsNullOrEmpty(parameter))
            {
                values = values.Where(v => Is(v.Key, parameter)).Take(1).ToList();
                if (values.Count == 0)
                {
                    return BadParameter(parameter);
                }
            }

            return values.Select(v => Line(300, path + ": " + v.Key + "=" + v.Value)).ToList();
        }

        private List<KeyValuePair<int, string>> Ramp(string path, string level)
        {
            XElement group = Find(path);
            if (group == null || group.Name != "Group")
            {
                return BadObject(path);
            }

            int value = ParseLevel(level);
            if (value < 0)
            {
                return BadParameter(level);
            }

            // The ramp time in the following argument is never read, and the level is stored at
            // once, whereas C-Gate's RAMP command ramps the group over the given time.
            levels[group] = value;
            return Ok();
        }

        private List<KeyValuePair<int, string>> Do(string path, string method)
        {
            XElement obj = Find(path);
            if (obj == null)
            {
                return BadObject(path);
            }

            if (string.IsNullOrEmpty(method))
            {
                return BadParameter("method missing");
            }

            if (obj.Name == "Group" && (Is(method, "on") || Is(method, "off")))
            {
                levels[obj] = Is(method, "on") ? 255 : 0;
            }

            return One(202, method + " done.");
        }

        // <APP> LABEL <app> <lang> <group> <action> F<variant> 00|dynamic|icon ..., or UNICODELABEL ... raw <hex>.
        private List<KeyValuePair<int, string>> Label(List<string> args)
        {
            if (args.Count < 9)
            {
                return One(400, "Syntax error: label");
            }

            XElement app = projects.Values.SelectMany(p => p.Elements("Network")).SelectMany(n => n.Elements("Application"))
                .FirstOrDefault(a => Is(Text(a, "Address"), args[2]) || Is(Text(a, "TagName"), args[2]));
            XElement group = app == null ? null : app.Elements("Group").FirstOrDefault(g => Text(g, "Address") == args[4]);
            if (group == null)
            {
                return BadObject(args[2] + "/" + args[4]);
            }

            string option = args[7].ToLowerInvariant();
            byte[] bytes = option == "icon" ? null : Hex(args[args.Count - 1]);
            string label;
            if (option == "00" && bytes != null)
            {
                label = Encoding.GetEncoding("ISO-8859-1").GetString(bytes);
            }
            else if (option == "raw" && bytes != null)
            {
                label = Encoding.UTF8.GetString(bytes);
            }
            else if (option == "icon")
            {
                label = "icon " + args[8];
            }
            else if (option == "dynamic" && args.Count == 13 && bytes != null &&
                     bytes.Length == int.Parse(args[9]) / 8 * int.Parse(args[10]))
            {
                label = "dynamic " + args[8] + " " + args[9] + "x" + args[10] + " " + args[12];
            }
            else
            {
                return BadParameter(string.Join(" ", args.Skip(7)));
            }

            Labels[args[0].ToUpperInvariant() + "/" + args[4] + "/" + args[3] + "/" + args[6]] = label;
            return Ok();
        }

        private List<KeyValuePair<int, string>> PP(string sub, List<string> args, Action<int, string> progress)
        {
            string name = Arg(args, 2);
            PPProgram program = name != null && programs.ContainsKey(name) ? programs[name] : null;
            switch (sub)
            {
                case "lock":
                {
                    string address = Arg(args, 3);
                    if (UnitOf(address) == null)
                    {
                        return BadObject(address);
                    }

                    if (locks.Any(l => Is(l.Value, address) && !Is(l.Key, name)))
                    {
                        return One(409, "Unit already locked: " + address);
                    }

                    locks[name] = address;
                    return Ok();
                }
                case "unlock":
                    return name != null && locks.Remove(name) ? Ok() : One(401, "Lock not found: " + name);
                case "cancel_lock":
                {
                    List<string> held = locks.Where(l => Is(l.Value, name)).Select(l => l.Key).ToList();
                    held.ForEach(l => locks.Remove(l));
                    return held.Count > 0 ? Ok() : One(401, "No lock on " + name);
                }
                case "list_lock":
                    return locks.Count == 0
                        ? One(122, "No locks.")
                        : locks.Select(l => Line(121, "name=" + l.Key + " address=" + l.Value)).ToList();
                case "units":
                {
                    List<KeyValuePair<int, string>> units = projects.Values.SelectMany(p => p.Elements("Network")
                            .SelectMany(n => n.Elements("Unit").Select(u => Line(121, "name=" + Text(u, "TagName") +
                                " address=//" + Text(p, "TagName") + "/" + Text(n, "Address") + "/p/" + Text(u, "Address")))))
                        .ToList();
                    return units.Count > 0 ? units : One(122, "No units.");
                }
                case "start":
                {
                    string lockName = Arg(args, 3);
                    if (name == null || program != null)
                    {
                        return One(409, "Program already started: " + name);
                    }

                    if (lockName != null && !locks.ContainsKey(lockName))
                    {
                        return One(401, "Lock not found: " + lockName);
                    }

                    programs[name] = new PPProgram { Lock = lockName, Unit = lockName == null ? null : UnitOf(locks[lockName]) };
                    return Ok();
                }
                case "get_unit_spec":
                    return UnitSpec(name);
            }

            if (program == null)
            {
                return One(401, "Program not found: " + name);
            }

            switch (sub)
            {
                case "end":
                    programs.Remove(name);
                    return Ok();
                case "load":
                    return PPLoad(program, args, progress);
                case "save":
                    return PPSave(program, args, progress);
                case "get":
                {
                    string parameter = Arg(args, 3) ?? "";
                    if (!program.Values.ContainsKey(parameter))
                    {
                        return BadParameter(parameter);
                    }

                    string value = program.Values[parameter];
                    return One(value == null ? 462 : 315, parameter + "=" + value);
                }
                case "set":
                {
                    string parameter = Arg(args, 3) ?? "";
                    if (program.Unit == null || PPOf(program.Unit, parameter) == null || args.Count < 5)
                    {
                        return BadParameter(parameter);
                    }

                    program.Values[parameter] = args[4];
                    return Ok();
                }
                case "reset_to_defaults":
                    foreach (string parameter in program.Values.Keys.ToList())
                    {
                        string standard = program.Unit == null ? null : (string)PPOf(program.Unit, parameter).Attribute("Default");
                        if (standard != null)
                        {
                            program.Values[parameter] = standard;
                        }
                    }

                    return Ok();
                case "info":
                {
                    XElement info = new XElement("Program", new XAttribute("Name", name), new XAttribute("Lock", program.Lock ?? ""),
                        program.Values.Select(v => new XElement("PP", new XAttribute("Name", v.Key), new XAttribute("Value", v.Value ?? ""))));
                    return XmlReply(info);
                }
            }

            return One(400, "Syntax error: pp " + sub);
        }

        // pp load <program> <unit> [tags...] [all]: copies the unit's parameters into the program.
        private List<KeyValuePair<int, string>> PPLoad(PPProgram program, List<string> args, Action<int, string> progress)
        {
            XElement unit = UnitOf(Arg(args, 3));
            if (unit == null)
            {
                return BadObject(Arg(args, 3));
            }

            bool all = Is(args.Last(), "all");
            List<string> tags = args.Skip(4).Where(a => !Is(a, "all")).ToList();
            List<XElement> pps = tags.Count == 0 ? unit.Elements("PP").ToList() : tags.Select(t => PPOf(unit, t)).ToList();
            if (pps.Contains(null))
            {
                return BadParameter(tags[pps.IndexOf(null)]);
            }

            program.Unit = unit;
            for (int i = 0; i < pps.Count; i++)
            {
                program.Values[(string)pps[i].Attribute("Name")] = (string)pps[i].Attribute("Value");
                if (all)
                {
                    progress(120, "read " + (i + 1) + "/" + pps.Count);
                }
            }

            return Ok();
        }

        // pp save <program> <unit> [tags...]: writes the program's parameters into the unit.
        private List<KeyValuePair<int, string>> PPSave(PPProgram program, List<string> args, Action<int, string> progress)
        {
            XElement unit = UnitOf(Arg(args, 3));
            if (unit == null)
            {
                return BadObject(Arg(args, 3));
            }

            List<string> names = args.Count > 4 ? args.Skip(4).ToList() : program.Values.Keys.ToList();
            string missing = names.FirstOrDefault(n => !program.Values.ContainsKey(n) || PPOf(unit, n) == null);
            if (missing != null)
            {
                return BadParameter(missing);
            }

            for (int i = 0; i < names.Count; i++)
            {
                if (program.Values[names[i]] != null)
                {
                    PPOf(unit, names[i]).SetAttributeValue("Value", program.Values[names[i]]);
                }

                progress(120, "saved " + (i + 1) + "/" + names.Count);
            }

            return Ok();
        }

        // The parameters a unit type has, with the values of the first unit of that type as defaults.
        private List<KeyValuePair<int, string>> UnitSpec(string file)
        {
            string type = file == null ? null : Path.GetFileNameWithoutExtension(file);
            XElement unit = projects.Values.SelectMany(p => p.Descendants("Unit")).FirstOrDefault(u => Is(Text(u, "UnitType"), type));
            if (unit == null)
            {
                return BadObject(file);
            }

            XElement spec = new XElement("UnitSpec", new XAttribute("Type", Text(unit, "UnitType")),
                unit.Elements("PP").Select(p => new XElement("PP", new XAttribute("Name", (string)p.Attribute("Name")),
                    new XAttribute("Default", (string)p.Attribute("Default") ?? (string)p.Attribute("Value") ?? ""))));
            return XmlReply(spec);
        }

        // File Dir|Download %PROJ%/...: the project folder's files.
        private List<KeyValuePair<int, string>> FileCommand(string sub, string path)
        {
            string local = Path.GetFullPath(Path.Combine(ProjectFolder,
                path.Replace("%PROJ%", "").Replace('\\', '/').TrimStart('/')));
            if (!local.StartsWith(ProjectFolder, StringComparison.Ordinal))
            {
                return One(401, "File not found: " + path);
            }

            if (sub == "dir" && (Directory.Exists(local) || System.IO.File.Exists(local)))
            {
                string[] files = Directory.Exists(local) ? Directory.GetFiles(local) : new[] { local };
                Array.Sort(files, StringComparer.Ordinal);
                return files.Select(f => Line(305, "\"" + Path.GetFileName(f) + "\" " + new FileInfo(f).Length)).ToList();
            }

            if (sub == "download" && System.IO.File.Exists(local))
            {
                string base64 = Convert.ToBase64String(System.IO.File.ReadAllBytes(local));
                List<KeyValuePair<int, string>> lines = new List<KeyValuePair<int, string>>();
                for (int i = 0; i < base64.Length; i += 76)
                {
                    lines.Add(Line(347, base64.Substring(i, Math.Min(76, base64.Length - i))));
                }

                lines.Add(Line(346, "File downloaded: " + path));
                return lines;
            }

            return One(401, "File not found: " + path);
        }

        #endregion

        #region Data

        // //PROJECT[/network[/p/unit | /application[/group[/level]]]], by Address or TagName.
        private XElement Find(string path)
        {
            if (path == null || !path.StartsWith("//"))
            {
                return null;
            }

            string[] seg = path.Substring(2).TrimEnd('/').Split('/');
            XElement obj = projects.ContainsKey(seg[0]) ? projects[seg[0]] : null;
            string[] kinds = { "Network", "Application", "Group", "Level" };
            for (int i = 1, k = 0; i < seg.Length && obj != null; i++, k++)
            {
                if (k == 1 && Is(seg[i], "p"))
                {
                    return i == seg.Length - 2 ? Child(obj, "Unit", seg[i + 1]) : null;
                }

                obj = k < kinds.Length ? Child(obj, kinds[k], seg[i]) : null;
            }

            return obj;
        }

        // A unit from //PROJECT/network/p/unit or //PROJECT/network/unit.
        private XElement UnitOf(string path)
        {
            XElement unit = Find(path);
            if ((unit == null || unit.Name != "Unit") && path != null && path.StartsWith("//"))
            {
                unit = Find(ParentPath(path) + "/p/" + LastSegment(path));
            }

            return unit != null && unit.Name == "Unit" ? unit : null;
        }

        private static XElement Child(XElement parent, string kind, string key)
        {
            return parent.Elements(kind).FirstOrDefault(e => Text(e, "Address") == key || Is(Text(e, "TagName"), key));
        }

        private static string Text(XElement e, string name)
        {
            XElement child = e.Element(name);
            return child == null ? null : child.Value;
        }

        private static XElement PPOf(XElement obj, string name)
        {
            return obj.Elements("PP").FirstOrDefault(p => Is((string)p.Attribute("Name"), name));
        }

        // The object's own values: its leaf elements, then its PP parameters.
        private static List<KeyValuePair<string, string>> Fields(XElement obj)
        {
            return obj.Elements().Where(e => !e.HasElements && e.Name != "PP")
                .Select(e => new KeyValuePair<string, string>(e.Name.LocalName, e.Value))
                .Concat(obj.Elements("PP").Select(p => new KeyValuePair<string, string>((string)p.Attribute("Name"), (string)p.Attribute("Value") ?? "")))
                .ToList();
        }

        private static string ParentPath(string path)
        {
            int slash = path == null ? -1 : path.TrimEnd('/').LastIndexOf('/');
            return slash > 1 ? path.Substring(0, slash) : null;
        }

        private static string LastSegment(string path)
        {
            return path == null ? null : path.TrimEnd('/').Split('/').Last();
        }

        private int LevelOf(XElement group)
        {
            return levels.ContainsKey(group) ? levels[group] : 0;
        }

        // 0-255, "NN%", "on" or "off"; -1 when none of these.
        private static int ParseLevel(string level)
        {
            int value;
            if (Is(level, "on") || Is(level, "off"))
            {
                return Is(level, "on") ? 255 : 0;
            }

            if (level != null && level.EndsWith("%") && int.TryParse(level.TrimEnd('%'), out value) && value >= 0 && value <= 100)
            {
                return (int)Math.Round(value * 255 / 100.0);
            }

            return int.TryParse(level, out value) && value >= 0 && value <= 255 ? value : -1;
        }

        private static byte[] Hex(string hex)
        {
            if (hex == null || hex.Length % 2 != 0)
            {
                return null;
            }

            try
            {
                return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            }
            catch (FormatException)
            {
                return null;
            }
        }

        // 343 begin, the element's lines as 347, 344 end.
        private static List<KeyValuePair<int, string>> XmlReply(XElement element)
        {
            List<KeyValuePair<int, string>> lines = new List<KeyValuePair<int, string>> { Line(343, "Begin XML snippet") };
            lines.AddRange(element.ToString().Split('\n').Select(l => Line(347, l.TrimEnd('\r'))));
            lines.Add(Line(344, "End XML snippet"));
            return lines;
        }

        #endregion
    }
}
