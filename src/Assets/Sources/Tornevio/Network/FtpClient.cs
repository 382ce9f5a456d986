/*
 * Uploads and downloads whole files over FTP, relative to a base URL. Each call builds a fresh
 * binary-mode request and attaches credentials only when a user or password was given. The
 * blocking transfer is handed to Singleton<Async>.Instance.RunFunc, and the operation that call
 * returns is passed back to the caller.
 */
using System.IO;
using System.Net;
using Tornevio.Threading;

namespace Tornevio.Network
{
    public class FtpClient
    {
        private string              m_baseUrl;
        private NetworkCredential   m_credentials;

        public FtpClient(string url, string user, string password)
        {
            m_baseUrl = url;
            // When both user and password are empty, requests are sent without credentials.
            m_credentials = string.IsNullOrEmpty(user) && string.IsNullOrEmpty(password) ? null : new NetworkCredential(user, password);
        }

        private FtpWebRequest CreateRequest(string fileName, string method)
        {
            // Trailing slashes are trimmed from the base, so a base of dir/ and a file a.bin give
            // dir/a.bin.
            var request = (FtpWebRequest)WebRequest.Create(Logs.Fmt("{0}/{1}", m_baseUrl.TrimEnd('/'), fileName));
            request.Method = method;
            request.UseBinary = true;

            if(m_credentials != null)
            {
                request.Credentials = m_credentials;
            }

            return request;
        }

        /// <summary>
        /// Writes the whole array, then reports success only for ClosingData or FileActionOK.
        /// Server errors surface as WebException from GetResponse.
        /// </summary>
        private bool Upload(string fileName, byte[] content)
        {
            var request = CreateRequest(fileName, WebRequestMethods.Ftp.UploadFile);
            request.ContentLength = content.Length;

            using(var stream = request.GetRequestStream())
            {
                stream.Write(content, 0, content.Length);
            }

            using(var response = (FtpWebResponse)request.GetResponse())
            {
                return response.StatusCode == FtpStatusCode.ClosingData || response.StatusCode == FtpStatusCode.FileActionOK;
            }
        }

        /// <summary>
        /// The whole file is buffered in memory before the bytes are returned.
        /// </summary>
        private byte[] Download(string fileName)
        {
            var request = CreateRequest(fileName, WebRequestMethods.Ftp.DownloadFile);

            using(var response = request.GetResponse())
            {
                using(var stream = response.GetResponseStream())
                {
                    using(var memStream = new MemoryStream())
                    {
                        stream.CopyTo(memStream);
                        return memStream.ToArray();
                    }
                }
            }
        }

        public IAsyncOpBase<bool> UploadFile(string fileName, byte[] content)
        {
            return Singleton<Async>.Instance.RunFunc(() => Upload(fileName, content));
        }

        public IAsyncOpBase<byte[]> DownloadFile(string fileName)
        {
            return Singleton<Async>.Instance.RunFunc(() => Download(fileName));
        }
    }
}
