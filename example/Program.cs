/*
 * Checks the download id given as the first argument and prints each public property of the result
 * by reflection. When a newer download is named, it saves that download in the current folder.
 */
using System;
using System.IO;

namespace GalbeFen.Software.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var result = SoftwareUtil.CurrentVersionCheck(Guid.Parse(args[0]));
            foreach (var property in typeof(VersionCheckResult).GetProperties())
            {
                Console.WriteLine(property.Name + ": " + property.GetValue(result));
            }
            if (!result.IsCurrent && result.DownloadId != Guid.Empty)
            {
                var url = new Uri("http://www.vendor.example/Common/Download/" + result.DownloadId);
                // fileName is set from the download response, so the saved file takes the server's
                // name.
                using (var stream = SoftwareUtil.DownloadFileAsStream(url, out var fileName))
                using (var file = File.Create(fileName))
                {
                    stream.CopyTo(file);
                    Console.WriteLine("Saved " + fileName + ": " + file.Length + " bytes");
                }
            }
        }
    }
}
