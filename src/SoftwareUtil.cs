/*
 * Fetches a version-check result and downloadable files over HTTP, using XmlSerializer to turn
 * text into objects. CurrentVersionCheck fills the URL template with a download id, reads the
 * whole response as UTF-8 text through GetWebRequestResult, and deserializes that text into a
 * VersionCheckResult. DownloadFileAsStream instead hands back the open response stream, together
 * with a file name taken from the Content-Disposition header. Both request helpers rethrow any
 * failure as a plain Exception naming the URL.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace GalbeFen.Software
{
    public static class SoftwareUtil
    {
        /// <summary>
        /// The {0} placeholder receives the Guid's default hyphenated string form.
        /// </summary>
        private const string m_versionCheckUrl = "http://www.vendor.example/Common/CurrentVersion/{0}";

        public static VersionCheckResult CurrentVersionCheck(Guid downloadId)
        {
            // This default is returned whenever the response body is empty or whitespace only.
            var result = new VersionCheckResult(false, string.Empty);
            var urlString = string.Format(m_versionCheckUrl, downloadId);
            var responseStr = GetWebRequestResult(new Uri(urlString));
            if (!string.IsNullOrWhiteSpace(responseStr))
            {
                result = DeserializeFromXMLString<VersionCheckResult>(responseStr);
            }
            return result;
        }

        public static Stream DownloadFileAsStream(Uri uri, out string fileName)
        {
            return GetDownloadResponse(uri, out fileName);
        }

        private static Stream GetDownloadResponse(Uri uri, out string fileName)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.AllowWriteStreamBuffering = false;
                var response = request.GetResponse();
                fileName = GetFileNameFromResponse(response);
                // The response is never disposed here, so the caller owns the returned stream and
                // must dispose it to release the connection.
                return response.GetResponseStream();
            }
            catch (Exception ex)
            {
                // Any failure, including one from the cast, surfaces as a plain Exception that
                // carries the URL and only the original message.
                throw new Exception("Error requesting url " + uri.ToString() + "\r\n " + ex.Message);
            }
        }

        private static string GetFileNameFromResponse(WebResponse response)
        {
            var contentDisposition = response.Headers["content-disposition"];
            if (!string.IsNullOrWhiteSpace(contentDisposition))
            {
                int fileNameIndex = contentDisposition.IndexOf("filename=");
                //file content-disposition example: attachment; filename=test.pdf
                // filename=test.pdf
                // 9 characters for index of first character in filename name.
                contentDisposition = fileNameIndex < 0 ? null : contentDisposition.Substring(fileNameIndex + "filename=".Length);
            }
            // A missing header is returned unchanged, so the caller can get null or an empty
            // string.
            return contentDisposition;
        }

        private static string GetWebRequestResult(Uri uri)
        {
            string result = null;
            try
            {
                var req = WebRequest.Create(uri);
                using var response = req.GetResponse();
                var stream = response.GetResponseStream();
                // The body is always decoded as UTF-8, whatever charset the response declares.
                var encode = System.Text.Encoding.GetEncoding("utf-8");
                using var sr = new System.IO.StreamReader(stream, encode);
                result = sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw new Exception("Error requesting url " + uri.ToString() + "\r\n " + ex.Message);
            }
            return result;
        }

        private static T DeserializeFromXMLString<T>(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            T result;
            using (TextReader reader = new StringReader(xml))
            {
                result = (T)serializer.Deserialize(reader);
            }
            return result;
        }

        private static string SerializeToXMLString<T>(T obj)
        {
            var serializer = new XmlSerializer(typeof(T));
            System.IO.TextWriter writer = new System.IO.StringWriter();
            serializer.Serialize(writer, obj);
            writer.Close();
            // A StringWriter keeps its text after Close, so ToString still returns the serialized
            // XML.
            return writer.ToString();
        }

        public static void TestSerialiseToString()
        {
            var versionCheckResult = new VersionCheckResult(false, "1.0.0", "1.1.1", Guid.NewGuid(), true, 12.12);

            var xmlStr = SerializeToXMLString(versionCheckResult);

            // The result is discarded, so the round trip only checks that serializing and
            // deserializing throw no exception.
            DeserializeFromXMLString<VersionCheckResult>(xmlStr);

        }
    }
}
