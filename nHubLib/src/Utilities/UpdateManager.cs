/*
 * Compares the running application's version with the one a web server lists in Versions.json,
 * then downloads the newer installer to the temp folder, starts it and exits the process.
 * CheckForUpdate must run before UpdateApp, because it stores the release info that
 * DownloadInstaller reads. UpdateInfo.ReleasesToApply yields the server's release only when it is
 * newer than the installed one.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Versioning;
using System.Diagnostics;
using System.IO;

namespace nHubLib.Utilities
{
    public class UpdateManager : IDisposable
    {
        private UpdateInfo _updateInfo;
        private readonly HttpClient _client;

        /// <summary>
        /// baseUrl is the base for the relative requests for Versions.json and the installer file.
        /// </summary>
        public UpdateManager(string baseUrl, string appName)
        {
            _client = new HttpClient();
            _client.BaseAddress = new Uri(baseUrl);

        }

        public void Dispose()
        {
            _client.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reports 1 before the request and 100 after it. It returns null when the JSON body is
        /// null, and in that case it leaves any earlier stored info unchanged.
        /// </summary>
        public async Task<UpdateInfo> CheckForUpdate(IProgress<int> progress)
        {
            progress.Report(1);

            // A missing entry assembly or version counts as 0.0.0.
            SemanticVersion currentVersion = MakeSemVer(Assembly.GetEntryAssembly()?.GetName().Version);

            SiteVersionInfo versionInfo = await _client.GetFromJsonAsync<SiteVersionInfo>("Versions.json");

            if (versionInfo is null)
                return null;

            progress.Report(100);

            // The installed entry gets an empty file name, because only the future release's file
            // is ever downloaded.
            _updateInfo = new UpdateInfo()
            {
                CurrentlyInstalledVersion = new ReleaseEntry() { Version = currentVersion, FileName ="" },
                FutureReleaseEntry = new ReleaseEntry() { Version = MakeSemVer(versionInfo.LatestVersion), FileName = versionInfo.LatestFile }
            };

            return _updateInfo;
        }

        private static SemanticVersion MakeSemVer(Version version)
        {
            if (version == null)
                return new SemanticVersion(0, 0, 0);
            // A two-part version has no build number (-1), which counts as patch 0.
            return new(version.Major, version.Minor, Math.Max(version.Build, 0));
        }

        /// <summary>
        /// Exits with code 0 once the installer is running. If ct is cancelled, the
        /// TaskCanceledException from the wait loop propagates and the process does not exit.
        /// </summary>
        public async Task UpdateApp(IProgress<int> progress, CancellationToken ct)
        {
            string installerPath = await DownloadInstaller(progress);

            await LaunchInstaller(installerPath, ct);

            Environment.Exit(0);
        }
        private static async Task LaunchInstaller(string installer, CancellationToken ct)
        {
            ProcessStartInfo startInfo = new() { FileName = installer, UseShellExecute = true };
            Process process = System.Diagnostics.Process.Start(startInfo);

            // An elevated or already finished installer cannot be inspected; either way it has
            // started, so the wait ends.
            try
            {
                // Polls every 50 ms until the started process's main module can be read.
                // Process.Start may return null when no new process is started, and then the loop
                // is skipped.
                while (process is not null && process.MainModule is null)
                {
                    await Task.Delay(50, ct);
                    process.Refresh();
                }
            }
            catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException)
            {
            }
        }

        private async Task<string> DownloadInstaller(IProgress<int> progress)
        {
            if (_updateInfo is null)
                throw new InvalidOperationException("CheckForUpdate must be called before UpdateApp");

            // Only the last path segment is kept, so "releases/setup.exe" becomes setup.exe in the
            // temp folder. Any existing file with that name is overwritten.
            string installerFilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(_updateInfo.FutureReleaseEntry.FileName));

            // The stream is disposed when this method returns, so the file is closed and unlocked
            // before LaunchInstaller starts it.
            await using FileStream installerFile = File.Create(installerFilePath);

            using HttpResponseMessage response = await _client.GetAsync(_updateInfo.FutureReleaseEntry.FileName, HttpCompletionOption.ResponseHeadersRead);
            // A non-success status throws HttpRequestException after the empty target file already
            // exists.
            response.EnsureSuccessStatusCode();
            // Without a Content-Length header, no progress is reported during the copy, only the
            // final 100.
            long? contentLength = response.Content.Headers.ContentLength;
            long totalBytesRead = 0L;

            await using Stream webStream = await response.Content.ReadAsStreamAsync();

            byte[] copyBuffer = new byte[64 * 1024];
            while (true)
            {
                int bytesRead = await webStream.ReadAsync(copyBuffer);
                if (bytesRead == 0)
                    break;

                totalBytesRead += bytesRead;
                await installerFile.WriteAsync(copyBuffer.AsMemory(0, bytesRead));

                if (contentLength.HasValue)
                    progress.Report((int)((100L * totalBytesRead) / contentLength.Value));
            }

            progress.Report(100);

            return installerFilePath;
        }

    }

    /// <summary>
    /// Filled by GetFromJsonAsync, whose web defaults match JSON property names case-insensitively.
    /// </summary>
    public class SiteVersionInfo
    {
        public Version LatestVersion { get; init; }
        public string LatestFile { get; init; }
    }

    public class UpdateInfo
    {
        /// <summary>
        /// Yields zero or one entry, using semantic-version ordering, so 1.10.0 counts as newer
        /// than 1.9.0.
        /// </summary>
        public IEnumerable<ReleaseEntry> ReleasesToApply
        {
            get
            {
                if (FutureReleaseEntry.Version > CurrentlyInstalledVersion.Version)
                    yield return FutureReleaseEntry;
            }
        }

        /// <summary>
        /// required ensures both entries are set at construction, which ReleasesToApply relies on
        /// when it dereferences them.
        /// </summary>
        public required ReleaseEntry FutureReleaseEntry { get; init; }
        public required ReleaseEntry CurrentlyInstalledVersion { get; init; }
    }

    public class ReleaseEntry
    {
        public required SemanticVersion Version { get; init; }
        public required string FileName { get; init; }
    }

}
