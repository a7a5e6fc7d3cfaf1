/*
 * Tests SoftwareUtil against the local vendor server. The static constructor starts that server on
 * a free loopback port and makes it the default proxy, so requests for the vendor host reach the
 * catalog in Server.DataFolder. One test answers from its own raw socket instead.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GalbeFen.Software.VendorServer;
using Xunit;

namespace GalbeFen.Software.Tests
{
    public class SoftwareUtilTests
    {
        private const string m_downloadUrl = "http://www.vendor.example/Common/Download/";
        private static readonly Guid m_oldWidget = Guid.Parse("6da7a5a0-ec83-4c12-849a-cc932cdf8c11");
        private static readonly Guid m_latestWidget = Guid.Parse("462dce40-31b0-49cf-890f-7c32260de3ac");

        static SoftwareUtilTests()
        {
            // Port 0 lets the OS choose a free port. The probe is stopped so the HttpListener can
            // bind that port, and the task from Start is left running in the background.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server.Start(port);
            // Passing true bypasses the proxy for local addresses, so the raw listener test
            // reaches its own socket directly.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port, true);
        }

        [Fact]
        public void SerialiseRoundTripDoesNotThrow()
        {
            SoftwareUtil.TestSerialiseToString();
        }

        [Fact]
        public void VersionCheckOfOldDownloadNamesTheLatest()
        {
            var result = SoftwareUtil.CurrentVersionCheck(m_oldWidget);

            Assert.False(result.IsCurrent);
            Assert.Equal("1.0.0", result.CheckVersion);
            Assert.Equal("1.1.0", result.LatestVersion);
            Assert.Equal(m_latestWidget, result.DownloadId);
            // The expected size is derived as the server derives it, bytes divided by 1024 as a
            // double, so exact equality holds.
            Assert.Equal(new FileInfo(Path.Combine(Server.DataFolder, "widget-1.1.0.txt")).Length / 1024d, result.FileSizeKb);
        }

        [Fact]
        public void VersionCheckOfUnknownIdGivesEmptyResult()
        {
            // An unknown id gets an empty 200 reply from the server, because on the CurrentVersion
            // route only a matched id writes a body and the 404 branch is not reached.
            var result = SoftwareUtil.CurrentVersionCheck(Guid.NewGuid());

            Assert.False(result.IsCurrent);
            Assert.Equal("", result.CheckVersion);
        }

        [Fact]
        public void DownloadGivesFileNameAndBytes()
        {
            using (var stream = SoftwareUtil.DownloadFileAsStream(new Uri(m_downloadUrl + m_latestWidget), out var fileName))
            {
                var bytes = new MemoryStream();
                stream.CopyTo(bytes);

                Assert.Equal("widget-1.1.0.txt", fileName);
                Assert.Equal(File.ReadAllBytes(Path.Combine(Server.DataFolder, fileName)), bytes.ToArray());
            }
        }

        [Fact]
        public void DownloadWithoutFileNameGivesNoName()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Replies to the first connection with a bare 200 whose Content-Disposition has no
            // filename.
            listener.AcceptSocketAsync().ContinueWith(accept => accept.Result.Send(Encoding.ASCII.GetBytes(
                "HTTP/1.1 200 OK\r\nContent-Disposition: inline\r\nContent-Length: 0\r\n\r\n")));
            using (SoftwareUtil.DownloadFileAsStream(new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port), out var fileName))
            {
                Assert.Null(fileName);
            }
        }

        [Fact]
        public void DownloadOfUnknownIdThrows()
        {
            // An unknown id falls through to the server's 404 branch.
            var ex = Assert.Throws<Exception>(() => SoftwareUtil.DownloadFileAsStream(new Uri(m_downloadUrl + Guid.NewGuid()), out _));

            Assert.StartsWith("Error requesting url", ex.Message);
        }
    }
}
