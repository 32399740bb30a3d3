/*
 * Uploads an update package to the application's setup page with an HTTP POST. The path is stored
 * at construction, and Update reads the whole file into memory. It sends the bytes as the request
 * body to a URL built from the inherited GetBaseUrl, then waits for the reply.
 */
using System.Text;
using System.IO;
using System.Net;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Drarador.ApplicationCenter.Distribution;
using Drarador;

namespace Drarador.ApplicationCenter.GUI
{
    /// <summary>
    /// 用于更新程序。
    /// </summary>
    internal sealed class Updater : WebClientInstaller
    {
        /// <summary>
        /// 更新文件路径。
        /// </summary>
        private readonly string filePath;

        /// <summary>
        /// 构造生成。
        /// </summary>
        public Updater(ApplicationInformation applicationInformation, string filePath)
            : base(applicationInformation)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// 更新。
        /// </summary>
        public void Update()
        {
            byte[] filedata = File.ReadAllBytes(this.filePath);

            WebRequest request = WebRequest.Create(GetBaseUrl() + "/Drarador.Web.Distribution.Publishing.Setup.aspx");
            // 600000 ms is ten minutes, and it covers obtaining both the request stream and the
            // response.
            request.Timeout = 600000;
            request.Method = "POST";
            request.ContentLength = filedata.Length;
            using (Stream sendStream = request.GetRequestStream())
            {
                sendStream.Write(filedata, 0, filedata.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                // The reply text is read and thrown away; for an HTTP error status GetResponse
                // throws a WebException, which reaches the caller.
                reader.ReadToEnd();
            }
        }
    }
}
