using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;

using Utils.UI;

namespace TELBELIA.Persistence.Facade.Cloud
{
    /// <summary>
    /// FTP client for the cloud folder. Host, port, user and password are the appSettings
    /// CloudFtpHost, CloudFtpPort, CloudFtpUser and CloudFtpPassword of the host program.
    /// </summary>
    public class CloudFTPService
    {
        private string host_ = null;
        private int port_ = 21;
        private NetworkCredential credentials_ = null;

        /// <summary>
        /// Reads the settings and checks that the server answers. False when it does not.
        /// </summary>
        public bool Open()
        {
            var settings = ConfigurationManager.AppSettings;
            host_ = settings["CloudFtpHost"];
            if (string.IsNullOrEmpty(host_)) return false;

            int port;
            if (int.TryParse(settings["CloudFtpPort"], out port)) port_ = port;
            credentials_ = new NetworkCredential(settings["CloudFtpUser"] ?? "anonymous", settings["CloudFtpPassword"] ?? "");

            try
            {
                using (var response = (FtpWebResponse)Request("/", WebRequestMethods.Ftp.PrintWorkingDirectory).GetResponse())
                {
                }
                return true;
            }
            catch (WebException)
            {
                host_ = null;
                return false;
            }
        }

        public void Close()
        {
            host_ = null;
            credentials_ = null;
        }

        /// <summary>
        /// Downloads the remote folder tree into local, folders and files, showing each file on
        /// the progress form. On failure the partly written local folder is removed, so a later
        /// try starts again, and false is returned.
        /// </summary>
        public bool CopyFolder(string remote, string local, ProgressForm progress)
        {
            if (host_ == null) return false;
            bool existed = Directory.Exists(local);
            try
            {
                Copy(remote.TrimEnd('/'), local, progress);
                return true;
            }
            catch (Exception)
            {
                if (!existed && Directory.Exists(local))
                    Directory.Delete(local, true);
                return false;
            }
        }

        private void Copy(string remote, string local, ProgressForm progress)
        {
            Directory.CreateDirectory(local);
            foreach (var entry in List(remote))
            {
                string remotePath = remote + "/" + entry.Key;
                string localPath = Path.Combine(local, entry.Key);
                if (entry.Value)
                {
                    Copy(remotePath, localPath, progress);
                    continue;
                }

                if (progress != null) progress.SetText(remotePath);
                Application.DoEvents();

                using (var response = Request(remotePath, WebRequestMethods.Ftp.DownloadFile).GetResponse())
                using (var input = response.GetResponseStream())
                using (var output = File.Create(localPath))
                    input.CopyTo(output);
            }
        }

        /// <summary>
        /// Entries of a remote folder: name and whether it is a folder, from the Unix listing
        /// ("drwxr-xr-x 2 user group 4096 Jan 01 12:00 name").
        /// </summary>
        private List<KeyValuePair<string, bool>> List(string remote)
        {
            var result = new List<KeyValuePair<string, bool>>();
            string text;
            using (var response = Request(remote + "/", WebRequestMethods.Ftp.ListDirectoryDetails).GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                text = reader.ReadToEnd();

            foreach (string line in text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split(new char[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 9 || parts[8] == "." || parts[8] == "..") continue;
                result.Add(new KeyValuePair<string, bool>(parts[8], line[0] == 'd'));
            }
            return result;
        }

        private FtpWebRequest Request(string path, string method)
        {
            var builder = new UriBuilder("ftp", host_, port_, path);

            var request = (FtpWebRequest)WebRequest.Create(builder.Uri);
            request.Method = method;
            request.Credentials = credentials_;
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = false;
            request.Timeout = 30000;
            return request;
        }
    }
}
