/*
 * Checks whether a newer program version is published online and installs it. The check runs once
 * on construction and then every 10 seconds while the page is active, because OnActivate and
 * OnDeactivate start and stop the timer. Connectivity is tested with a ping and falls back to a
 * web request. When online and no version text is held yet, the published version is fetched and
 * compared by major.minor.build with the running assembly; the download button is enabled only
 * when the published version is newer. Downloading empties the cache Update folder, streams the
 * zip with progress, extracts it, then starts the updater elevated and exits the application.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PrivaZo.Classes;

namespace PrivaZo.ucWindows {
  public partial class ucwOurUpdates : UserControl, IActivatablePage {
    /// <summary>
    /// Ticks only between OnActivate and OnDeactivate; the constructor runs the first check itself
    /// because it never starts the timer.
    /// </summary>
    private DispatcherTimer _timer;
    string _updateUrl = Properties.Settings.Default.UpdateVersionUrl;
    /// <summary>
    /// Empty means the version has not been fetched yet, so each online tick fetches again until a
    /// request returns parseable text.
    /// </summary>
    string _updateContent = "";
    private Version _version;

    public ucwOurUpdates() {
      InitializeComponent();
      LeftMenu.buttonStartSite.isActive = false;
      LeftMenu.buttonOurUpdates.isActive = true;
      CheckInternetConnectionAsync(this, EventArgs.Empty);
      _timer = new DispatcherTimer();
      _timer.Interval = TimeSpan.FromSeconds(10);
      _timer.Tick += CheckInternetConnectionAsync;
      _version = Assembly.GetExecutingAssembly().GetName().Version;
      lVersions.Content = "Version auf Update prüfen...";
    }

    private void CheckInternetConnectionAsync(object sender, EventArgs e) {
      bool isConnected = IsConnectedToInternet();
      if (isConnected) {
        gNoInternet.Visibility = Visibility.Collapsed;
        gUpdateVersions.Visibility = Visibility.Visible;
        // Once version text is held, later ticks only switch the online and offline panels.
        if (_updateContent == "")
          getOnlineVersionAsync();
      } else {
        gNoInternet.Visibility = Visibility.Visible;
        gUpdateVersions.Visibility = Visibility.Collapsed;
        bDownloadUpdate.IsEnabled = false;
      }
    }

    private async void getOnlineVersionAsync() {
      // Sets TLS 1.2 for the whole process before the request is made.
      ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
      using (HttpClient client = new HttpClient()) {

        try {
          _updateContent = await client.GetStringAsync(_updateUrl);
          _updateContent = _updateContent.Trim();

          // The up-to-date text is set first and replaced only if the comparison below finds a
          // newer version.
          lVersions.Content = "Aktuelle Version ist " + _version.Major + "." + _version.Minor + "." + _version.Build + " - Sie sind auf dem aktuellsten Stand.";

          // "2.4.0" becomes [2,4,0]. Text with fewer than three parts fails at the index in the
          // comparison, and non-numeric text fails at int.Parse; both reach the last catch.
          int[] versionNumbers = _updateContent.Split('.').Select(int.Parse).ToArray();

          // With the app at 2.3.9 and "2.4.0" online, the majors are equal and 4 > 3, so the
          // update is offered; with "2.3.9" online, no branch holds.
          if (
            versionNumbers[0] > _version.Major ||
            versionNumbers[0] == _version.Major && versionNumbers[1] > _version.Minor ||
            versionNumbers[0] == _version.Major && versionNumbers[1] == _version.Minor && versionNumbers[2] > _version.Build
          ) {
            lVersions.Content = "Aktuelle Version ist " + _version.Major + "." + _version.Minor + "." + _version.Build + " - Eine neue Version " + _updateContent + " ist verfügbar";
            bDownloadUpdate.IsEnabled = true;
          }
        } catch (HttpRequestException) {
        } catch (TaskCanceledException) {
          // Timed out: checked again on the next tick, as after a failed request.
        } catch (Exception) {
          // A version text that isn't major.minor.build: checked again on the next tick.
          _updateContent = "";
          lVersions.Content = "Version auf Update prüfen...";
        }
      }
    }

    private bool IsConnectedToInternet() {
      try {
        using (Ping ping = new Ping()) {
          // Waits at most 1000 ms for the configured host.
          PingReply reply = ping.Send(Properties.Settings.Default.OnlineCheckHost, 1000);
          // A ping without answer (e.g. ICMP blocked) goes to the web check below, like a failed ping.
          if (reply.Status != IPStatus.Success) throw new PingException(reply.Status.ToString());
          return true;
        }
      } catch {
        try {
          // Any exception from this 5000 ms request means offline.
          WebRequest request = WebRequest.Create("http://www.google.com");
          request.Timeout = 5000; // Таймаут в миллисекундах
          using (request.GetResponse()) {
            return true;
          }
        } catch {
          return false;
        }
      }
    }

    private async Task DownloadFileAsync(string url, string destinationPath) {
      using (HttpClient client = new HttpClient()) {
        // ResponseHeadersRead lets the body be streamed in 8 KB chunks instead of being buffered
        // whole.
        using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead)) {
          response.EnsureSuccessStatusCode();

          long totalBytes = response.Content.Headers.ContentLength ?? -1;

          using (Stream contentStream = await response.Content.ReadAsStreamAsync())
          using (FileStream fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None)) {
            var buffer = new byte[8192];
            long totalReadBytes = 0;
            int readBytes;

            while ((readBytes = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0) {
              await fileStream.WriteAsync(buffer, 0, readBytes);
              totalReadBytes += readBytes;

              if (totalBytes != -1) {
                // Progress is shown only when Content-Length is known: after 8192 of 81920 bytes
                // the bar is at 10.
                double progress = (double)totalReadBytes / totalBytes * 100;
                UpdateProgressBar(progress);
              }
            }
          }
        }
      }
    }

    private void UpdateProgressBar(double progress) {
      // Marshals the update to the UI thread, whichever thread the read loop continues on.
      Dispatcher.Invoke(() => {
        pbDownload.Value = progress;
      });
    }

    private async void BDownloadUpdate_Click(object sender, RoutedEventArgs e) {
      gridDownload.Visibility = Visibility.Visible;
      System.Threading.Thread.Sleep(500);
      string url = Properties.Settings.Default.UpdateZipUrl;
      string localFolder = Path.Combine(Globals.cachePath, "Update");
      string localZipFile = Path.Combine(localFolder, "privazo.zip");
      string extractPath = localFolder;

      // Empties the Update folder of files and subfolders so the extraction below does not meet
      // files left from an earlier run.
      if (Directory.Exists(extractPath)) {
        DirectoryInfo di = new DirectoryInfo(extractPath);

        foreach (FileInfo file in di.GetFiles()) {
          file.Delete();
        }

        foreach (DirectoryInfo dir in di.GetDirectories()) {
          dir.Delete(true);
        }
      }

      if (!Directory.Exists(localFolder)) {
        Directory.CreateDirectory(localFolder);
      }

      try {
        await DownloadFileAsync(url, localZipFile);
        // Extracts into the same folder as the zip.
        ZipFile.ExtractToDirectory(localZipFile, extractPath);
      } catch (Exception ex) {
        gridDownload.Visibility = Visibility.Collapsed;
        MessageBox.Show("Das Update konnte nicht heruntergeladen werden: " + ex.Message);
        return;
      }
      MessageBox.Show("Das Programm wird zur Aktualisierung neu gestartet");
      string updaterPath = "SCUpdater.exe";
      string cacheUpdatePath = Path.Combine(localFolder, "PrivaZo", updaterPath);

      // Uses the updater from the extracted package when it exists, otherwise the bare file name.
      if (File.Exists(cacheUpdatePath))
        updaterPath = cacheUpdatePath;

      try {
        var startInfo = new System.Diagnostics.ProcessStartInfo(updaterPath) {
          UseShellExecute = true,
          Verb = "runas"
        };
        var updaterProcess = System.Diagnostics.Process.Start(startInfo);

        // The application exits right after the updater process starts.
        Application.Current.Shutdown();
      } catch (Exception ex) {
        MessageBox.Show("Ошибка при запуске обновления: " + ex.Message);
      }
    }

    public void OnActivate() {
      _timer.Start();
    }

    public void OnDeactivate() {
      _timer.Stop();
    }
  }
}
