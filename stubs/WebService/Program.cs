// Stand-in for the maker's web service, which cannot be had: a small HTTP server that answers the
// requests ControlPro makes (see shared/webservice.md) under controlpro/webservices_prod/ and
// controlpro_eu/webservices_prod/. Every reply is computed from the query and from data.json
// beside the program: the vehicle and radio lists, DIP sets, car buttons, radio functions,
// mapping tables, radio replacement parts, part names, the device list, firmware releases and
// their files, plain pages for wiring, videos and manuals, and the support-ticket form.
// Usage: WebService.exe [address], by default http://localhost:8080/; ControlPro's webService
// setting is pointed at the same address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace WebService
{
    class Program
    {
        private const string serviceFolder = "/webservices_prod/";
        private static readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        private static Data data;

        static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "http://localhost:8080/";
            data = serializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Console.WriteLine("Serving on " + address);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Console.WriteLine(context.Request.RawUrl);
                try
                {
                    answer(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// The page is the path after webservices_prod/; the links in replies are built on the
        /// address the request came to, up to that folder.
        /// </summary>
        private static void answer(HttpListenerContext context)
        {
            string rawUrl = context.Request.RawUrl;
            int queryStart = rawUrl.IndexOf('?');
            string path = Uri.UnescapeDataString(queryStart < 0 ? rawUrl : rawUrl.Substring(0, queryStart));
            Dictionary<string, string> query = parseQuery(queryStart < 0 ? "" : rawUrl.Substring(queryStart + 1));

            int folder = path.IndexOf(serviceFolder);
            string site = folder < 0 ? "" : path.Substring(0, folder);
            if (!site.EndsWith("/controlpro") && !site.EndsWith("/controlpro_eu"))
            {
                context.Response.StatusCode = 404;
                return;
            }
            string page = path.Substring(folder + serviceFolder.Length);
            string baseUrl = context.Request.Url.GetLeftPart(UriPartial.Authority) + path.Substring(0, folder + serviceFolder.Length);

            if (page == "controlpro.php")
                answerMessage(context, query, baseUrl);
            else if (page == "submitticket.php")
                sendHtml(context, "Support ticket", "<p>Your ticket:</p>" + string.Concat(query.Where(p => p.Key != "x").Select(p => paragraph(p.Key + ": " + p.Value))));
            else if (page == "savesupportticket.php")
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tickets.txt"),
                    "--- " + DateTime.Now.ToString("s") + Environment.NewLine + string.Concat(query.Select(p => p.Key + ": " + p.Value + Environment.NewLine)));
                send(context, "text/plain", Encoding.ASCII.GetBytes("Success"));
            }
            else if (page.StartsWith("files/"))
                sendFirmwareFile(context, page.Split('/'));
            else
                context.Response.StatusCode = 404;
        }

        /// <summary>
        /// Splits the query as PHP does: a later key wins, "+" is a space, and the program's
        /// "0x3CE9" stands for "&amp;". The message value runs to the next "&amp;", so it may
        /// hold "=".
        /// </summary>
        private static Dictionary<string, string> parseQuery(string text)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            foreach (string pair in text.Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (pair.Length == 0 || equals == 0)
                    continue;
                string key = HttpUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
                string value = equals < 0 ? "" : HttpUtility.UrlDecode(pair.Substring(equals + 1));
                query[key] = value.Replace("0x3CE9", "&");
            }
            return query;
        }

        private static string get(Dictionary<string, string> query, string key)
        {
            string value;
            return query.TryGetValue(key, out value) ? value.Trim() : "";
        }

        private static void answerMessage(HttpListenerContext context, Dictionary<string, string> query, string baseUrl)
        {
            string message = get(query, "message");
            if (message == "onlinesupport")
            {
                // Probes only: the program looks at the status alone.
                sendJson(context, new Dictionary<string, object>());
                return;
            }

            switch (message)
            {
                case "cars":
                    sendJson(context, new Dictionary<string, object> { { "cars", data.cars.Select(c => new Dictionary<string, string>
                        { { "make", c.make }, { "model", c.model }, { "year", c.year }, { "mark", c.mark }, { "option", c.option } }) } });
                    break;
                case "radios":
                    sendJson(context, new Dictionary<string, object> { { "radios", data.radios.ToDictionary(r => r.name, r => r.radiodip) } });
                    break;
                case "dipset":
                    {
                        // A replacement part stands for its car; otherwise the car is looked up, and
                        // a vehicle without data, or none, is car DIP 0.
                        ReplacementPart part = data.radioreplacementparts.Find(p => p.partname == get(query, "radioreplacement"));
                        Car car = findCar(query);
                        Radio radio = data.radios.Find(r => r.name == get(query, "radio"));
                        sendJson(context, new Dictionary<string, object>
                        {
                            { "car dipset", part != null ? part.cardip : car != null ? car.cardip : "0" },
                            { "radio dipset", radio != null ? radio.radiodip : "0" }
                        });
                        break;
                    }
                case "carbuttons":
                    sendJson(context, new Dictionary<string, object> { { "car buttons", carButtons(get(query, "cardipset")) } });
                    break;
                case "radiofunctions":
                    {
                        Radio radio = data.radios.Find(r => r.radiodip == get(query, "radiodipset"));
                        sendJson(context, new Dictionary<string, object>
                        {
                            { "radio", radio != null ? radio.name : "" },
                            { "radio functions", radio != null ? radio.functions : new List<string>() }
                        });
                        break;
                    }
                case "mappingtable":
                    {
                        // Each car button takes the radio function at the same place, as far as
                        // the shorter list goes.
                        List<string> buttons = carButtons(get(query, "cardipset"));
                        Radio radio = data.radios.Find(r => r.radiodip == get(query, "radiodipset"));
                        List<string> functions = radio != null ? radio.functions : new List<string>();
                        int count = Math.Min(buttons.Count, functions.Count);
                        sendJson(context, new Dictionary<string, object> { { "mapping", new Dictionary<string, object>
                            { { "car", buttons.Take(count) }, { "radio", functions.Take(count) } } } });
                        break;
                    }
                case "releases1":
                    sendJson(context, releases(query, baseUrl));
                    break;
                case "devicelist":
                    sendJson(context, new Dictionary<string, object> { { "devicelist", data.devicelist } });
                    break;
                case "radioreplacementparts":
                    sendJson(context, new Dictionary<string, object> { { "radioreplacement_parts", data.radioreplacementparts.Select(p => new Dictionary<string, string>
                        { { "partname", p.partname }, { "nid_swconfig", p.cardip } }) } });
                    break;
                case "cp2uni_partnames":
                    {
                        // Universal parts fit every car with data; a vehicle-specific part fits the
                        // cars of its car DIP. For a car without data both lists are null.
                        Car car = findCar(query);
                        sendJson(context, new Dictionary<string, object> { { "part", new[]
                        {
                            partGroup("CP2-UNI", car, p => true),
                            partGroup("VEHICLE_SPECIFIC", car, p => p.cardip == car.cardip)
                        } } });
                        break;
                    }
                case "installation":
                    sendHtml(context, "Wiring diagram", paragraph("Product: " + get(query, "product")) + paragraph("Radio: " + get(query, "radio"))
                        + paragraph("Vehicle: " + string.Join(" ", new[] { "year", "make", "model", "mark", "option" }.Select(k => get(query, k)))));
                    break;
                case "installationdefault":
                    sendHtml(context, "Wiring diagram", paragraph("Product: " + get(query, "product")) + paragraph("Radio: " + get(query, "radio")));
                    break;
                case "videos":
                    sendHtml(context, "Product videos", string.Concat(data.devicelist.Select(d => paragraph(d + " installation video"))));
                    break;
                case "techdocs":
                    sendHtml(context, "Product user manuals", string.Concat(data.devicelist.Select(d => paragraph(d + " user manual"))));
                    break;
                case "support":
                    // A GET form, so the program finds the fields in the URL; x comes last.
                    sendHtml(context, "Support ticket", "<form method=\"get\" action=\"submitticket.php\">"
                        + "<p>Name <input name=\"name\"></p><p>Email <input name=\"email\"></p><p><textarea name=\"text\"></textarea></p>"
                        + "<input type=\"hidden\" name=\"x\" value=\"1\"><input type=\"submit\" value=\"Send\"></form>");
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
        }

        /// <summary>
        /// The mark counts only when one is sent.
        /// </summary>
        private static Car findCar(Dictionary<string, string> query)
        {
            string mark = get(query, "mark");
            return data.cars.Find(c => c.year == get(query, "year") && c.make == get(query, "make") && c.model == get(query, "model")
                && c.option == get(query, "option") && (mark == "" || c.mark == mark));
        }

        private static List<string> carButtons(string carDip)
        {
            List<string> buttons;
            return data.carbuttons.TryGetValue(carDip, out buttons) ? buttons : new List<string>();
        }

        private static Dictionary<string, object> partGroup(string productType, Car car, Func<PartName, bool> fits)
        {
            List<PartName> parts = car == null ? null : data.partnames.Where(p => p.producttype == productType && fits(p)).ToList();
            return new Dictionary<string, object>
            {
                { "producttype", productType },
                { "count", parts == null ? 0 : parts.Count },
                { "part_list", parts == null ? null : parts.Select(p => new Dictionary<string, string> { { "partnumber", p.partnumber } }) }
            };
        }

        /// <summary>
        /// The newest release of the product: "No Update" for the firmware when the unit has its
        /// version, and for the bootloader and its updater when the unit has its bootloader
        /// version; otherwise the version with its file name and address.
        /// </summary>
        private static Dictionary<string, object> releases(Dictionary<string, string> query, string baseUrl)
        {
            Release release = data.releases.Find(r => r.product == get(query, "product"));
            Dictionary<string, object> reply = new Dictionary<string, object>
            {
                { "Firmware", "No Update" }, { "Bootloader", "No Update" }, { "Bootloader_Updater", "No Update" },
                { "Release", release != null ? release.release : "" }
            };
            if (release == null)
                return reply;

            string folder = baseUrl + "files/" + release.product + "/" + release.release + "/";
            if (get(query, "firmware") != release.firmware)
            {
                reply["Firmware"] = release.firmware;
                reply["Firmware_FileName"] = release.fileName("FW");
                reply["Firmware_Url"] = folder + release.fileName("FW");
            }
            if (get(query, "bootloader") != release.bootloader)
            {
                reply["Bootloader"] = release.bootloader;
                reply["Bootloader_FileName"] = release.fileName("BL");
                reply["Bootloader_URL"] = folder + release.fileName("BL");
                reply["Bootloader_Updater"] = release.bootloader;
                reply["Bootloader_Updater_FileName"] = release.fileName("BLU");
                reply["Bootloader_Updater_Url"] = folder + release.fileName("BLU");
            }
            return reply;
        }

        /// <summary>
        /// files/product/release/name: a file in the firmware line format. Its first line is the
        /// descriptor "%product,version,type,0,lines" (type 2 firmware, 1 bootloader, 3 bootloader
        /// updater), then the data lines. Each line is coded, byte i plus 0x10 and i, and ends in
        /// 0x20 0x21.
        /// </summary>
        private static void sendFirmwareFile(HttpListenerContext context, string[] parts)
        {
            Release release = parts.Length == 4 ? data.releases.Find(r => r.product == parts[1] && r.release == parts[2]) : null;
            string kind = new[] { "FW", "BL", "BLU" }.FirstOrDefault(k => release != null && release.fileName(k) == parts[3]);
            if (kind == null)
            {
                context.Response.StatusCode = 404;
                return;
            }

            string version = kind == "FW" ? release.firmware : release.bootloader;
            string type = kind == "FW" ? "2" : kind == "BL" ? "1" : "3";
            const int dataLines = 4;
            List<string> lines = new List<string> { "%" + release.product + "," + version + "," + type + ",0," + dataLines };
            for (int line = 1; line <= dataLines; line++)
                lines.Add(release.product + " " + kind + " " + version + " data " + line);

            byte[] file = lines.SelectMany(l => Encoding.ASCII.GetBytes(l).Select((b, i) => (byte)(b + 0x10 + i)).Concat(new byte[] { 0x20, 0x21 })).ToArray();
            send(context, "application/octet-stream", file);
        }

        private static string paragraph(string text)
        {
            return "<p>" + HttpUtility.HtmlEncode(text) + "</p>";
        }

        private static void sendHtml(HttpListenerContext context, string title, string body)
        {
            send(context, "text/html; charset=utf-8", Encoding.UTF8.GetBytes("<html><head><meta charset=\"utf-8\"><title>" + title + "</title></head><body><h1>"
                + title + "</h1>" + body + "</body></html>"));
        }

        private static void sendJson(HttpListenerContext context, object reply)
        {
            send(context, "application/json", Encoding.UTF8.GetBytes(serializer.Serialize(reply)));
        }

        private static void send(HttpListenerContext context, string contentType, byte[] body)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }

    /// <summary>
    /// data.json: the service's own tables.
    /// </summary>
    class Data
    {
        public List<Car> cars { get; set; }
        public List<Radio> radios { get; set; }
        public Dictionary<string, List<string>> carbuttons { get; set; }
        public List<ReplacementPart> radioreplacementparts { get; set; }
        public List<PartName> partnames { get; set; }
        public List<string> devicelist { get; set; }
        public List<Release> releases { get; set; }
    }

    class Car
    {
        public string make { get; set; }
        public string model { get; set; }
        public string year { get; set; }
        public string mark { get; set; }
        public string option { get; set; }
        public string cardip { get; set; }
    }

    class Radio
    {
        public string name { get; set; }
        public string radiodip { get; set; }
        public List<string> functions { get; set; }
    }

    class ReplacementPart
    {
        public string partname { get; set; }
        public string cardip { get; set; }
    }

    class PartName
    {
        public string partnumber { get; set; }
        public string producttype { get; set; }
        public string cardip { get; set; }
    }

    class Release
    {
        public string product { get; set; }
        public string release { get; set; }
        public string firmware { get; set; }
        public string bootloader { get; set; }

        /// <summary>
        /// kind is FW, BL or BLU, for example CP2_FW_R1.1.pufx.
        /// </summary>
        public string fileName(string kind)
        {
            return product + "_" + kind + "_" + release + ".pufx";
        }
    }
}
