// A stand-in for the force/torque sensor, not part of the library: it holds made-up settings and
// serves them the way NetFT reads and writes them, over HTTP (port 80), UDP RDT (port 49152) and
// the TCP force/torque interface (port 49151).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace LanmeRia.Stubs
{
    ///<summary>
    /// A stand-in for the sensor, started by Main or in-process by the tests.
    ///</summary>
    public class NetFTSensor
    {
        private static readonly string[] FORCE_UNITS = { "lbf", "N", "klbf", "kN", "kgf", "gf" };
        private static readonly string[] TORQUE_UNITS = { "lbf-in", "lbf-ft", "N-m", "N-mm", "kgf-cm", "kN-m" };
        private static readonly string[] DISTANCE_UNITS = { "in", "ft", "mm", "cm", "m" };
        private static readonly string[] ANGLE_UNITS = { "degrees", "radians" };
        private static readonly string[] FILTER_TYPES = { "None", "Moving Average", "Low Pass" };
        private static readonly string[] SHOWN_ENABLED = { "comnetdhcp", "comeipe", "comdnte", "comdntqce", "comrdte", "comrdtmsyn" };
        private static readonly string[] CGI_NAMES = { "config.cgi", "setting.cgi", "comm.cgi", "moncon.cgi", "manuf.cgi", "calmtx.cgi", "maint.cgi", "rundata.cgi" };

        private IPAddress m_ipa;
        private object m_lock = new object();
        private Dictionary<string, string> m_settings;
        private List<Dictionary<string, string>> m_configs;
        private List<Dictionary<string, string>> m_cals;
        private uint m_status = 0;
        private uint m_sample = 0;
        private int[] m_zero = new int[6];
        private TcpListener m_http;
        private TcpListener m_tcp;
        private UdpClient m_udp;
        private CancellationTokenSource m_output = new CancellationTokenSource();
        private string m_lastUser;

        public static void Main(string[] args)
        {
            NetFTSensor sensor = new NetFTSensor(IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1"));
            sensor.start();
            Console.WriteLine("Sensor stand-in listening on " + sensor.m_ipa);
            Thread.Sleep(Timeout.Infinite);
        }

        public NetFTSensor(IPAddress ipa)
        {
            m_ipa = ipa;
            restoreDigital();
            restoreAnalog();
        }

        ///<summary>
        /// The user name of the last CGI write.
        ///</summary>
        public string LastUser
        {
            get
            {
                return m_lastUser;
            }
        }

        public void start()
        {
            m_http = new TcpListener(m_ipa, 80);
            m_tcp = new TcpListener(m_ipa, 49151);
            m_udp = new UdpClient(new IPEndPoint(m_ipa, 49152));
            m_http.Start();
            m_tcp.Start();
            acceptLoop(m_http, serveHttp);
            acceptLoop(m_tcp, serveForceTorque);
            background(serveRDT);
        }

        public void stop()
        {
            m_output.Cancel();
            m_http.Stop();
            m_tcp.Stop();
            m_udp.Close();
        }

        private static Dictionary<string, string> table(params string[] pairs)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                result[pairs[i]] = pairs[i + 1];
            }
            return result;
        }

        private void restoreDigital()
        {
            m_settings = table("setcfgsel", "0", "setflt", "1", "setfltan", "8", "setpke", "0", "setmce", "0",
                "setbias", "0;0;0;0;0;0", "mce", "0;0;0;0", "mcx", "0;1;2;3", "mcc", "1;1;1;1",
                "mcv", "1000;1000;1000;1000", "mco", "1;2;3;4", "mcandcodes", "0", "mcfloating", "0",
                "mcresettime", "100", "setuserfilter", "0", "comnetip", m_ipa.ToString(),
                "comnetmsk", "255.0.0.0", "comnetgw", "127.0.0.254", "comnetdhcp", "0", "comeipe", "0",
                "comdnte", "0", "comdntqce", "0", "comrdte", "1", "comrdtmsyn", "0", "comrdtmuid", "0",
                "comrdtbsiz", "4", "comrdtrate", "1000", "comnetice", "0", "fieldbusenabled", "0",
                "mfgdigrev", "C", "mfgdigsn", "DS1001", "mfgdighwa", "02:00:00:00:10:01", "mfgdigver", "2.1.0",
                "mfganarev", "B", "mfganafw", "1.4", "mfganasn", "AS2002");
            m_configs = new List<Dictionary<string, string>>();
            string[] names = { "Default", "Light", "Spare" };
            for (int c = 0; c < names.Length; c++)
            {
                m_configs.Add(table("cfgnam", names[c], "cfgcalsel", (c % 2).ToString(), "cfgfu", (2 - c % 2).ToString(),
                    "cfgtu", (3 - 2 * (c % 2)).ToString(), "cfgtdu", (3 + c).ToString(), "cfgtau", "1",
                    "cfgtfx", "0;0;" + (10 * c) + ";0;0;0", "cfgcpf", (100 * (c + 1)).ToString(), "cfgcpt", (1000 * (c + 1)).ToString(),
                    "cfgmr", c == 1 ? "130;130;400;10;10;10" : "660;660;1980;60;60;60", "cfgusra", "ua" + c, "cfgusrb", "ub" + c));
            }
        }

        private void restoreAnalog()
        {
            m_cals = new List<Dictionary<string, string>>();
            for (int c = 0; c < 2; c++)
            {
                m_cals.Add(table("calsn", "FT100" + (c + 1), "calpn", c == 0 ? "CAL-A-660" : "CAL-B-130",
                    "calmtx", string.Join(";", Enumerable.Range(0, 36).Select(k => (k % 7 == 0 ? 2 + c : 0.25 * (c + 1)).ToString())),
                    "scalfu", c == 0 ? "N" : "lbf", "scaltu", c == 0 ? "N-m" : "lbf-in",
                    "calggn", c == 0 ? "1;1;1;2;2;2" : "3;3;3;4;4;4", "calgof", c == 0 ? "32768;32768;32768;32768;32768;32768" : "32000;32100;32200;32300;32400;32500",
                    "calusra", "cal user a" + c, "calusrb", "cal user b" + c));
            }
        }

        private Dictionary<string, string> activeConfig()
        {
            return m_configs[int.Parse(m_settings["setcfgsel"])];
        }

        private Dictionary<string, string> selectedCal()
        {
            return m_cals[int.Parse(activeConfig()["cfgcalsel"])];
        }

        private int[] integers(string name)
        {
            return m_settings[name].Split(';').Select(int.Parse).ToArray();
        }

        ///<summary>
        /// Takes one sample: the load less the zero, optionally taking the load as the new zero,
        /// and latches the status bit of each monitor condition that holds.
        ///</summary>
        private int[] sample(bool bias)
        {
            m_sample++;
            int[] reading = new int[6];
            for (int i = 0; i < 6; i++)
            {
                // The load is made up, not measured: axis i reads (i + 1) × 500 plus the sample
                // count mod 50, where a real sensor reports the load on its gauges.
                int load = (i + 1) * 500 + (int)(m_sample % 50);
                if (bias)
                {
                    m_zero[i] = load;
                }
                reading[i] = load - m_zero[i];
            }
            if (m_settings["setmce"] == "1")
            {
                int[] enabled = integers("mce"), axis = integers("mcx"), compare = integers("mcc"), value = integers("mcv");
                for (int i = 0; i < enabled.Length; i++)
                {
                    int r = reading[axis[i]];
                    if (enabled[i] == 1 && (compare[i] == 0 ? r < value[i] : r > value[i]))
                    {
                        m_status |= 1u << i;
                    }
                }
            }
            return reading;
        }

        private static void background(Action action)
        {
            new Thread(() => action()) { IsBackground = true }.Start();
        }

        private static void acceptLoop(TcpListener listener, Action<TcpClient> serve)
        {
            background(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        background(() =>
                        {
                            try
                            {
                                using (client)
                                {
                                    serve(client);
                                }
                            }
                            catch (Exception)
                            {
                                // the caller went away
                            }
                        });
                    }
                }
                catch (Exception)
                {
                    // stopped
                }
            });
        }

        private void serveForceTorque(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            byte[] request = new byte[20];
            while (stream.ReadAtLeast(request, 20, false) == 20)
            {
                byte[] answer = new byte[16];
                lock (m_lock)
                {
                    if ((request[19] & 2) != 0)
                    {
                        m_status = 0;
                    }
                    int[] reading = sample((request[19] & 1) != 0);
                    putShort(answer, 0, 0x1234);
                    putShort(answer, 2, (int)(m_status & 0xFFFF));
                    for (int i = 0; i < 6; i++)
                    {
                        putShort(answer, 4 + 2 * i, reading[i]);
                    }
                }
                // the answer comes in two segments, as TCP may deliver it
                stream.Write(answer, 0, 4);
                Thread.Sleep(20);
                stream.Write(answer, 4, answer.Length - 4);
                Console.WriteLine("TCP read, flags " + (request[19] & 3));
            }
        }

        private static void putShort(byte[] buffer, int offset, int value)
        {
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)value)).CopyTo(buffer, offset);
        }

        private static void putInt(byte[] buffer, int offset, int value)
        {
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value)).CopyTo(buffer, offset);
        }

        private void serveRDT()
        {
            while (true)
            {
                IPEndPoint sender = null;
                byte[] request;
                try
                {
                    request = m_udp.Receive(ref sender);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    if (m_output.IsCancellationRequested) return;
                    continue;
                }
                if (request.Length < 8 || IPAddress.NetworkToHostOrder(BitConverter.ToInt16(request, 0)) != 0x1234)
                {
                    continue;
                }
                int command = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(request, 2));
                uint count = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(request, 4));
                lock (m_lock)
                {
                    if (command == 0)
                    {
                        stopOutput();
                    }
                    else if (command <= 3 && m_settings["comrdte"] == "1")
                    {
                        CancellationToken token = m_output.Token;
                        int records = command == 3 ? int.Parse(m_settings["comrdtbsiz"]) : 1;
                        background(() => sendRecords(sender, records, count, token));
                    }
                }
                Console.WriteLine("RDT command " + command + ", count " + count + " from " + sender);
            }
        }

        private void stopOutput()
        {
            m_output.Cancel();
            m_output = new CancellationTokenSource();
        }

        private void sendRecords(IPEndPoint target, int records, uint count, CancellationToken token)
        {
            uint sequence = 0;
            while (!token.IsCancellationRequested && (count == 0 || sequence < count))
            {
                byte[] datagram = new byte[36 * records];
                int pause;
                lock (m_lock)
                {
                    for (int r = 0; r < records; r++)
                    {
                        int[] reading = sample(false);
                        putInt(datagram, 36 * r, (int)++sequence);
                        putInt(datagram, 36 * r + 4, (int)m_sample);
                        putInt(datagram, 36 * r + 8, (int)m_status);
                        for (int i = 0; i < 6; i++)
                        {
                            putInt(datagram, 36 * r + 12 + 4 * i, reading[i]);
                        }
                    }
                    pause = records * 1000 / Math.Max(1, int.Parse(m_settings["comrdtrate"]));
                }
                try
                {
                    m_udp.Send(datagram, datagram.Length, target);
                }
                catch (Exception)
                {
                    return;
                }
                Thread.Sleep(Math.Max(1, pause));
            }
        }

        private void serveHttp(TcpClient client)
        {
            StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
            string[] requestLine = reader.ReadLine().Split(' ');
            string user = null;
            string line;
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
                if (line.StartsWith("Authorization: Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    string credentials = Encoding.ASCII.GetString(Convert.FromBase64String(line.Substring(21).Trim()));
                    user = credentials.Split(':')[0];
                }
            }
            string[] target = requestLine[1].TrimStart('/').Split('?');
            string page = target[0];
            string status = "200 OK", type = "text/html", extra = "", body = "";
            lock (m_lock)
            {
                if (CGI_NAMES.Contains(page) && user == null)
                {
                    status = "401 Unauthorized";
                    extra = "WWW-Authenticate: Basic realm=\"sensor\"\r\n";
                }
                else if (CGI_NAMES.Contains(page))
                {
                    writeCGI(page, target.Length > 1 ? target[1] : "");
                    m_lastUser = user;
                    status = "302 Found";
                    extra = "Location: /" + page.Replace(".cgi", ".htm") + "\r\n";
                }
                else if (page == "netftapi2.xml" || page == "netftcalapi.xml")
                {
                    body = xml(page == "netftapi2.xml" ? configurationValues() : selectedCal());
                    type = "text/xml";
                }
                else if (page == "config.htm" || page == "setting.htm" || page == "moncon.htm")
                {
                    body = "<html><body><form action=\"" + page.Replace(".htm", ".cgi") + "\">" + form(page) + "</form></body></html>";
                }
                else
                {
                    status = "404 Not Found";
                }
            }
            Console.WriteLine("GET " + requestLine[1] + ": " + status + (status.StartsWith("302") ? " as " + user : ""));
            byte[] content = Encoding.ASCII.GetBytes(body);
            byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " +
                content.Length + "\r\nConnection: close\r\n" + extra + "\r\n");
            NetworkStream stream = client.GetStream();
            stream.Write(header, 0, header.Length);
            stream.Write(content, 0, content.Length);
        }

        private static string xml(Dictionary<string, string> values)
        {
            return new XElement("netft", values.Select(kv => new XElement(kv.Key, kv.Value))).ToString();
        }

        private Dictionary<string, string> configurationValues()
        {
            sample(false);
            Dictionary<string, string> values = new Dictionary<string, string>(m_settings);
            foreach (string name in SHOWN_ENABLED)
            {
                values[name] = m_settings[name] == "1" ? "Enabled" : "Disabled";
            }
            Dictionary<string, string> config = activeConfig();
            foreach (KeyValuePair<string, string> kv in config)
            {
                values[kv.Key] = kv.Value;
            }
            values["scfgfu"] = FORCE_UNITS[int.Parse(config["cfgfu"]) - 1];
            values["scfgtu"] = TORQUE_UNITS[int.Parse(config["cfgtu"]) - 1];
            values["scfgtdu"] = DISTANCE_UNITS[int.Parse(config["cfgtdu"]) - 1];
            values["scfgtau"] = ANGLE_UNITS[int.Parse(config["cfgtau"]) - 1];
            values["cfgcalsn"] = selectedCal()["calsn"];
            values["runstat"] = "0x" + m_status.ToString("X8");
            return values;
        }

        private void writeCGI(string cgi, string query)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=', 2);
                values[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "";
            }
            string command = values.GetValueOrDefault("cmd");
            if (cgi == "maint.cgi")
            {
                if (command == "digdef") restoreDigital();
                if (command == "anadef") restoreAnalog();
                if (command == "mcureset")
                {
                    stopOutput();
                    m_sample = 0;
                }
                return;
            }
            if (cgi == "rundata.cgi")
            {
                if (command == "mcreset") m_status = 0;
                return;
            }
            Dictionary<string, string> target = cgi == "config.cgi" ? m_configs[int.Parse(values["cfgid"])]
                : cgi == "calmtx.cgi" ? m_cals[int.Parse(values["calid"])] : m_settings;
            foreach (KeyValuePair<string, string> kv in values)
            {
                if (kv.Key == "cfgid" || kv.Key == "calid") continue;
                Match indexed = Regex.Match(kv.Key, @"^(.*\D)(\d+)$");
                if (indexed.Success && target.ContainsKey(indexed.Groups[1].Value) && target[indexed.Groups[1].Value].Contains(';'))
                {
                    string[] elements = target[indexed.Groups[1].Value].Split(';');
                    elements[int.Parse(indexed.Groups[2].Value)] = kv.Value;
                    target[indexed.Groups[1].Value] = string.Join(";", elements);
                }
                else
                {
                    target[kv.Key] = kv.Value;
                }
            }
        }

        private static string select(string name, IEnumerable<string> options, int selected, int firstValue)
        {
            string result = "<select name=\"" + name + "\">";
            int i = 0;
            foreach (string option in options)
            {
                result += "<option value=\"" + (i + firstValue) + "\"" + (i == selected ? " selected" : "") + ">" + option + "</option>";
                i++;
            }
            return result + "</select>\n";
        }

        private static string text(string name, string value)
        {
            return "<input type=\"text\" name=\"" + name + "\" value=\"" + value + "\">\n";
        }

        private static string texts(string prefix, string values)
        {
            return string.Concat(values.Split(';').Select((v, i) => text(prefix + i, v)));
        }

        private static string radio(string name, string value)
        {
            return "<input type=\"radio\" name=\"" + name + "\" value=\"0\"" + (value == "0" ? " checked" : "") + ">" +
                "<input type=\"radio\" name=\"" + name + "\" value=\"1\"" + (value == "1" ? " checked" : "") + ">\n";
        }

        private string form(string page)
        {
            Dictionary<string, string> config = activeConfig();
            if (page == "config.htm")
            {
                return select("cfgcalsel", m_cals.Select(c => c["calsn"]), int.Parse(config["cfgcalsel"]), 0) +
                    select("cfgfu", FORCE_UNITS, int.Parse(config["cfgfu"]) - 1, 1) +
                    select("cfgtu", TORQUE_UNITS, int.Parse(config["cfgtu"]) - 1, 1) +
                    select("cfgtdu", DISTANCE_UNITS, int.Parse(config["cfgtdu"]) - 1, 1) +
                    select("cfgtau", ANGLE_UNITS, int.Parse(config["cfgtau"]) - 1, 1) +
                    text("cfgnam", config["cfgnam"]) + texts("cfgtfx", config["cfgtfx"]) +
                    text("cfgusra", config["cfgusra"]) + text("cfgusrb", config["cfgusrb"]);
            }
            if (page == "setting.htm")
            {
                return select("setcfgsel", m_configs.Select(c => c["cfgnam"]), int.Parse(m_settings["setcfgsel"]), 0) +
                    select("setflt", FILTER_TYPES, int.Parse(m_settings["setflt"]), 0) +
                    text("setfltan", m_settings["setfltan"]) + text("comrdtrate", m_settings["comrdtrate"]) +
                    texts("setbias", m_settings["setbias"]) + radio("setpke", m_settings["setpke"]) +
                    "<table><tr><td>Serial Number:</td><td>" + m_settings["mfgdigsn"] + "</td></tr>" +
                    "<tr><td>MAC Address:</td><td>" + m_settings["mfgdighwa"] + "</td></tr></table>\n";
            }
            string[] enabled = m_settings["mce"].Split(';');
            return radio("setmce", m_settings["setmce"]) +
                string.Concat(enabled.Select((v, i) => radio("mce" + i, v))) + texts("mcv", m_settings["mcv"]);
        }
    }
}
