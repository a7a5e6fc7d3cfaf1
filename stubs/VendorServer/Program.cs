// Stand-in for the vendor's web server (www.vendor.example); callers reach it as their HTTP proxy.
// It answers the version check and the download from data/catalog.csv and the files beside it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace GalbeFen.Software.VendorServer
{
    public record Download(string Id, string Product, Version Version, bool Public, string File);

    public static class Server
    {
        public static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "data");

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0])).Wait();
        }

        public static Task Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            return Serve(listener);
        }

        private static async Task Serve(HttpListener listener)
        {
            while (true)
            {
                Answer(await listener.GetContextAsync());
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            // /Common/CurrentVersion/{downloadId} or /Common/Download/{downloadId}
            var path = context.Request.Url.AbsolutePath.Split('/');
            var catalog = File.ReadAllLines(Path.Combine(DataFolder, "catalog.csv")).Skip(1)
                .Select(line => line.Split(','))
                .Select(f => new Download(f[0], f[1], Version.Parse(f[2]), bool.Parse(f[3]), f[4]))
                .ToList();
            var asked = catalog.FirstOrDefault(d => path.Length == 4 && string.Equals(d.Id, path[3], StringComparison.OrdinalIgnoreCase));
            var response = context.Response;
            if (path.Length == 4 && path[2] == "CurrentVersion")
            {
                if (asked != null)
                {
                    var latest = catalog.Where(d => d.Product == asked.Product).MaxBy(d => d.Version);
                    var fileSizeKb = new FileInfo(Path.Combine(DataFolder, latest.File)).Length / 1024d;
                    var result = new VersionCheckResult(asked == latest, asked.Version.ToString(), latest.Version.ToString(),
                        Guid.Parse(latest.Id), latest.Public, fileSizeKb);
                    new XmlSerializer(typeof(VersionCheckResult)).Serialize(response.OutputStream, result);
                }
            }
            else if (asked != null && path[2] == "Download")
            {
                response.AddHeader("Content-Disposition", "attachment; filename=" + asked.File);
                using (var file = File.OpenRead(Path.Combine(DataFolder, asked.File)))
                {
                    file.CopyTo(response.OutputStream);
                }
            }
            else
            {
                response.StatusCode = 404;
            }
            response.Close();
        }
    }
}
