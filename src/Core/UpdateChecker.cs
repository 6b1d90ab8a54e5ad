/*
 * A single instance fetches /api/version, records the latest version and the download URL, and
 * reports HasUpdate against the running assembly version and the version the user chose to skip.
 * DownloadAndInstallAsync depends on CheckAsync having set DownloadUrl. It streams the package to
 * a fixed temp file, reporting 0–80 percent by bytes, runs the VSTO installer with no window,
 * reports 100 and succeeds on exit code 0. The temp file is deleted however the install ends.
 */
using WelbeLix.VSTO;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace WelbeLix.VSTO.Core
{
    public class UpdateChecker
    {
        private static readonly Lazy<UpdateChecker> _lazy = new Lazy<UpdateChecker>(() => new UpdateChecker());
        public static UpdateChecker Instance => _lazy.Value;
        private UpdateChecker() { }
        public static Version CurrentVersion => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        public Version LatestVersion { get; private set; }
        public string  DownloadUrl   { get; private set; }
        /// <summary>
        /// The skip check compares strings: a parsed "1.2.0" prints as "1.2.0", so only that exact
        /// text matches.
        /// </summary>
        public bool    HasUpdate     => LatestVersion != null && LatestVersion > CurrentVersion
                                         && LatestVersion.ToString() != SettingsManager.Instance.SkippedVersion;

        /// <summary>
        /// Failures are silent and leave LatestVersion and DownloadUrl as they were.
        /// </summary>
        public async Task CheckAsync()
        {
            try
            {
                var resp = await _client.GetAsync("/api/version");
                if (!resp.IsSuccessStatusCode) return;
                var data = Deserialize(await resp.Content.ReadAsStringAsync());
                if (data == null || string.IsNullOrEmpty(data.Latest)) return;
                // An unparseable version string keeps the earlier values.
                if (Version.TryParse(data.Latest, out var v))
                {
                    LatestVersion = v;
                    DownloadUrl   = data.DownloadUrl;
                    if (HasUpdate) AppState.Instance.TriggerUIUpdate();
                }
            }
            catch { }
        }

        public async Task<bool> DownloadAndInstallAsync(Action<int> progress = null)
        {
            if (string.IsNullOrEmpty(DownloadUrl)) return false;

            // Always the same path; FileMode.Create overwrites any leftover file from an earlier
            // run.
            string tempPath = Path.Combine(Path.GetTempPath(), "ZalvaVan_Update.vsto");
            try
            {
                progress?.Invoke(0);
                using (var resp = await _client.GetAsync(DownloadUrl, HttpCompletionOption.ResponseHeadersRead))
                {
                    resp.EnsureSuccessStatusCode();
                    // With no Content-Length the value is -1, so only 0 and 80 are reported during
                    // the download.
                    long totalBytes      = resp.Content.Headers.ContentLength ?? -1L;
                    long downloadedBytes = 0;
                    using (var stream = await resp.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        var buffer = new byte[8192];
                        int bytesRead;
                        while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await fileStream.WriteAsync(buffer, 0, bytesRead);
                            downloadedBytes += bytesRead;
                            // Multiplying before dividing keeps precision: 4096 of 8192 bytes
                            // gives 4096 * 80 / 8192 = 40.
                            if (totalBytes > 0) progress?.Invoke((int)(downloadedBytes * 80 / totalBytes));
                        }
                    }
                }
                progress?.Invoke(80);

                // If no installer is found the result is false, and finally still deletes the
                // package.
                string installer = FindVstoInstaller();
                if (installer == null) return false;

                // The package path is quoted so that spaces in the temp path survive.
                var psi = new ProcessStartInfo
                {
                    FileName        = installer,
                    Arguments       = "/S /I \"" + tempPath + "\"",
                    UseShellExecute = false,
                    CreateNoWindow  = true
                };
                var proc = Process.Start(psi);
                if (proc == null) return false;
                // The installer is waited for to the end, since the package is deleted below
                // and ExitCode can be read only once it has exited.
                await Task.Run(() => proc.WaitForExit());
                progress?.Invoke(100);
                return proc.ExitCode == 0;
            }
            catch { return false; }
            finally
            {
                try { File.Delete(tempPath); } catch { }
            }
        }

        /// <summary>
        /// Checks the VSTO 10.0 folder under the 64-bit common files first, then under the x86 one.
        /// </summary>
        private static string FindVstoInstaller()
        {
            var candidates = new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),    "microsoft shared", "VSTO", "10.0", "VSTOInstaller.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "microsoft shared", "VSTO", "10.0", "VSTOInstaller.exe")
            };
            foreach (var path in candidates)
                if (File.Exists(path)) return path;
            return null;
        }

        /// <summary>
        /// Relative paths such as /api/version resolve against BaseAddress. The one client and its
        /// 15-second timeout serve both the version check and the download.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient
        {
            Timeout     = TimeSpan.FromSeconds(15),
            BaseAddress = new Uri("https://api.product.example")
        };

        /// <summary>
        /// Malformed JSON gives null, which CheckAsync treats as no update information.
        /// </summary>
        private static VersionResponse Deserialize(string json)
        {
            try
            {
                var s = new DataContractJsonSerializer(typeof(VersionResponse));
                using (var ms = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(json)))
                    return (VersionResponse)s.ReadObject(ms);
            }
            catch { return null; }
        }
    }

    /// <summary>
    /// Maps the JSON keys latest and download_url.
    /// </summary>
    [DataContract]
    internal class VersionResponse
    {
        [DataMember(Name = "latest")]       public string Latest      { get; set; }
        [DataMember(Name = "download_url")] public string DownloadUrl { get; set; }
    }
}
