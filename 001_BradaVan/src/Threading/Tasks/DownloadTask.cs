/*
 * Downloads a queued list of remote files and folder packages over HTTP, then unpacks the
 * packages. Perform streams each entry into a ".part" file, checks its length against the declared
 * size and renames it into place; folder entries arrive as ".ppf" packages that a second loop
 * extracts into the local path and then deletes. The copy callback only adds to the shared
 * progress counter, and a timer calling UpdateBar every half second turns the growth since its
 * last tick into reported progress, a speed and a remaining time. Cancellation removes the current
 * partial file or folder and returns without throwing.
 */
using BradaVan.IO;
using BradaVan.IO.PPF;
using BradaVan.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Timers;

namespace BradaVan.Threading.Tasks
{
    /// <summary>
    /// A task element that downloads files and folders.
    /// </summary>
    public class DownloadTask : TaskElement
    {
        /// <summary>
        /// Milliseconds between timer ticks; UpdateBar also divides by it to turn a per-tick byte
        /// count into bytes per second.
        /// </summary>
        const double UpdateInterval = 500;

        /// <summary>
        /// Pairs a remote element with the local path it is saved to; for a folder the path is the
        /// extraction target, and the package is written next to it with ".ppf" appended.
        /// </summary>
        private class Download
        {
            public IRemoteFile RemoteFile { get; set; }
            public string LocalFile { get; set; }

            public Download(IRemoteFile remoteFile, string localFile)
            {
                RemoteFile = remoteFile;
                LocalFile = localFile;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the download list is empty.
        /// </summary>
        public bool IsDownloadListEmpty => downloadList.Count == 0;

        /// <summary>
        /// Occurs when a file was downloaded.
        /// </summary>
        public event Action<RemoteFile, string>? FileDownloaded;

        /// <summary>
        /// Occurs when a folder was downloaded.
        /// </summary>
        public event Action<RemoteFolder, string>? FolderDownloaded;

        private readonly System.Timers.Timer timer = new();
        private readonly List<Download> downloadList = new();
        private readonly string downloadingText;
        private readonly string extractingText;
        /// <summary>
        /// Cached by CalculateTotalProgress so UpdateBar can compute the bytes still to come.
        /// </summary>
        private long totalProgress = 0;
        /// <summary>
        /// Number of entries not yet finished, shown in the status text; it counts down as each
        /// download or extraction completes.
        /// </summary>
        private int fileCount = 0;

        /// <summary>
        /// Set to -1 by Perform to mark that no speed sample exists yet, so the first tick uses its
        /// raw sample instead of averaging.
        /// </summary>
        private long lastSpeed = 0;
        private long lastTime = 0;
        /// <summary>
        /// Bytes copied so far, written by the copy callback; lastProgress is the part already
        /// passed to Progress, so their difference is what the next report adds.
        /// </summary>
        private long progress = 0;
        private long lastProgress = 0;
        private string downloadInfo = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadTask"/> class.
        /// </summary>
        public DownloadTask()
        {
            I18nManager? i18n = App.Current?.I18n;
            // Localized templates with built-in fallbacks; {count} takes the remaining count, {s}
            // becomes "s" or nothing, and {info} takes the size and speed text.
            downloadingText = i18n?.Localize("DownloadTask.Downloading") ?? "Downloading {count} file{s} {info}";
            extractingText = i18n?.Localize("DownloadTask.Extracting") ?? "Extracting {count} folder{s}...";
            timer.Interval = UpdateInterval;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so UpdateBar runs
            // alongside the copy loop rather than inside it.
            timer.Elapsed += UpdateBar;
        }

        /// <summary>
        /// Adds a file to the download list.
        /// </summary>
        /// <param name="remoteFile">The file's URL.</param>
        /// <param name="localFile">The file's destination.</param>
        /// <param name="size">The file's size.</param>
        public void AddFile(string remoteFile, string localFile, int size)
        {
            AddFile(new Uri(remoteFile), localFile, size);
        }

        /// <inheritdoc cref="AddFile(string, string, int)"/>
        public void AddFile(Uri remoteFile, string localFile, int size)
        {
            // The remote element is named after the last segment of the local path, and the size
            // given here is what the finished file is checked against.
            string fileName = Path.GetFileName(localFile);
            RemoteFile file = new(remoteFile, fileName, size);
            Add(file, localFile);
        }

        /// <summary>
        /// Adds a folder to the download list.
        /// </summary>
        /// <param name="remoteFile">The folder's URL.</param>
        /// <param name="localFile">The folder's destination.</param>
        /// <param name="size">The folder's size.</param>
        public void AddFolder(string remoteFile, string localFile, int size)
        {
            AddFolder(new Uri(remoteFile), localFile, size);
        }

        /// <inheritdoc cref="AddFolder(string, string, int)"/>
        public void AddFolder(Uri remoteFile, string localFile, int size)
        {
            string fileName = Path.GetFileName(localFile);
            RemoteFolder folder = new(remoteFile, fileName, size);
            Add(folder, localFile);
        }

        /// <summary>
        /// Adds an <see cref="IRemoteFile"/> element to the download list.
        /// </summary>
        /// <param name="remoteFile">The remote file element.</param>
        /// <param name="localFile">The file's destination.</param>
        public void Add(IRemoteFile remoteFile, string localFile)
        {
            downloadList.Add(new Download(remoteFile, localFile));
        }

        /// <inheritdoc/>
        public override void Perform()
        {
            Log.Info("Starting download job...");

            using HttpClient client = new();
            List<Download> extractList = new();
            // Reset on every run so the status text starts from the full list and the first tick
            // starts a fresh speed average.
            fileCount = downloadList.Count;
            lastSpeed = -1;
            lastTime = 0;
            downloadInfo = "";
            UpdateDescription();
            timer.Start();

            string? file = null;
            try
            {
                foreach (Download download in downloadList)
                {
                    Log.Info("Downloading " + download.LocalFile);
                    UpdateDescription();

                    // A folder is downloaded as a package file, e.g. local path "data" becomes
                    // "data.ppf", which the extraction loop later unpacks into "data".
                    file = download.LocalFile + (download.RemoteFile is RemoteFolder ? ".ppf" : "");
                    string partFile = GetPartFileName(file);
                    // A leftover part file is removed so File.Create starts from zero; if it
                    // existed, its folder exists too, so only the other branch creates folders.
                    if (File.Exists(partFile))
                    {
                        File.Delete(partFile);
                    }
                    else
                    {
                        string? dir = Path.GetDirectoryName(partFile);
                        if (dir is not null && !Directory.Exists(dir))
                            Directory.CreateDirectory(dir);
                    }

                    // The HTTP stream is awaited synchronously, and GetDataStream wraps it so the
                    // element can transform the bytes before they are written.
                    using (Stream sourceStream = client.GetStreamAsync(download.RemoteFile.Url).Result)
                    using (Stream remoteStream = download.RemoteFile.GetDataStream(sourceStream))
                    using (FileStream localStream = File.Create(partFile))
                    {
                        // Runs for each copied block: it throws if cancellation was requested and
                        // only adds to the counter, leaving reports to the timer.
                        void Callback(int c)
                        {
                            EnsureNotCanceled();
                            progress += c;
                        }
                        IOUtil.CopyStream(remoteStream, localStream, Callback);
                    }

                    // The written length must equal the declared size exactly, otherwise the entry
                    // fails before it can replace an existing file.
                    if (new FileInfo(partFile).Length != download.RemoteFile.Size)
                        throw new IOException(partFile + " does not have the right size.");

                    // File.Move does not overwrite, so any previous copy is deleted first; the
                    // rename happens only after the size check passed.
                    if (File.Exists(file))
                        File.Delete(file);
                    File.Move(partFile, file);

                    // Files are announced as soon as they land, while folders wait in extractList
                    // and are announced after extraction.
                    if (download.RemoteFile is RemoteFile eventFile)
                        FileDownloaded?.Invoke(eventFile, download.LocalFile);
                    else if (download.RemoteFile is RemoteFolder)
                        extractList.Add(download);

                    fileCount--;
                }
            }
            catch (OperationCanceledException)
            {
                Log.Info("The download was canceled");
                // Only the entry in progress can have a part file, since finished entries were
                // already renamed; file is null if the loop never started.
                if (file is not null)
                {
                    string partFile = GetPartFileName(file);
                    if (File.Exists(partFile))
                        File.Delete(partFile);
                }
                return;
            }
            catch (Exception e)
            {
                Log.Error("Unable to download file " + file);
                Log.Error(e.ToString());
                // Every other failure is logged and rethrown as an IOException naming the file
                // being handled, with the original as inner exception.
                throw new IOException("Unable to download file " + file, e);
            }
            finally
            {
                // The timer is stopped on every exit path, so no tick reports progress after
                // Perform leaves.
                timer.Stop();
            }
            // Bytes copied since the last tick are reported too, so the bar reaches its total.
            if (progress != lastProgress)
                Progress(progress - lastProgress);
            lastProgress = progress;

            // Extraction runs only after all downloads succeeded, since any failure or
            // cancellation above has already left the method.
            if (extractList.Count > 0)
            {
                fileCount = extractList.Count;
                try
                {
                    foreach (Download download in extractList)
                    {
                        file = download.LocalFile + ".ppf";
                        Log.Info("Extracting " + file);

                        // Strips the four characters of ".ppf" to recover the folder path, e.g.
                        // "data.ppf" gives "data".
                        string local = file[..^4];

                        // Same placeholder rules as the download text, e.g. two packages left give
                        // "Extracting 2 folders...". SendMessage also checks the token, so
                        // cancellation can surface here.
                        string info = extractingText.Replace("{count}", fileCount.ToString());
                        if (fileCount > 1)
                            info = info.Replace("{s}", "s");
                        else
                            info = info.Replace("{s}", "");
                        SendMessage(info);

                        new PPFFile(file).ExtractTo(local);

                        File.Delete(file);

                        FolderDownloaded?.Invoke((RemoteFolder)download.RemoteFile, local);

                        fileCount--;
                    }
                }
                catch (OperationCanceledException)
                {
                    Log.Info("The extraction was canceled");
                    if (file is not null)
                    {
                        // On cancellation the partly extracted folder is removed with its
                        // contents, together with the package being extracted.
                        string local = file[..^4];
                        if (Directory.Exists(local))
                            Directory.Delete(local, true);
                        if (File.Exists(file))
                            File.Delete(file);
                    }
                    return;
                }
                catch (Exception e)
                {
                    Log.Error("Unable to extract package " + file);
                    Log.Error(e.ToString());
                    throw new IOException("Unable to extract package: " + file);
                }
            }
        }

        /// <inheritdoc/>
        protected override long CalculateTotalProgress()
        {
            long progress = 0;
            foreach (Download download in downloadList)
                progress += download.RemoteFile.Size;
            // Sum of the declared sizes of all entries, packages counted at their package size,
            // e.g. 3,000 + 5,000 bytes gives 8,000.
            totalProgress = progress;
            return progress;
        }

        private static string GetPartFileName(string fileName) => fileName + ".part";

        private void UpdateBar(object? sender, EventArgs e)
        {
            if (progress != lastProgress)
                Progress(progress - lastProgress);

            // The tick's byte count is scaled to bytes per second and averaged with the previous
            // speed, e.g. 1,000,000 bytes in 500 ms gives 2,000,000 B/s; a next tick of 500,000
            // bytes gives (2,000,000 + 1,000,000) / 2 = 1,500,000 B/s.
            long speed = lastSpeed == -1 ?
                (long)((progress - lastProgress) * 1000 / UpdateInterval) :
                (long)((lastSpeed + (progress - lastProgress) * 1000 / UpdateInterval) / 2);
            // Remaining bytes divided by bytes per second yields seconds, e.g. (8,000,000 −
            // 2,000,000) / 1,500,000 = 4 after integer division; a zero speed keeps the previous
            // estimate instead of dividing by zero.
            long time = speed == 0 ? lastTime : (long)((totalProgress - progress) / speed);

            downloadInfo = "("
                + NumberFormat.GetSize(progress)
                + " / " + NumberFormat.GetSize(totalProgress)
                + ", " + NumberFormat.GetSize(speed) + "/s)"
                + ", " + NumberFormat.GetRemainingTime(time);
            UpdateDescription();

            lastSpeed = speed;
            lastTime = time;
            // Remembered so the next tick reports and measures only what was copied after this
            // one.
            lastProgress = progress;
        }

        private void UpdateDescription()
        {
            // Builds the status line from the template, e.g. three files left give "Downloading 3
            // files (...)" and one gives "Downloading 1 file (...)".
            string info = downloadingText.Replace("{count}", fileCount.ToString()).Replace("{info}", downloadInfo);
            if (fileCount > 1)
                info = info.Replace("{s}", "s");
            else
                info = info.Replace("{s}", "");

            SendMessage(info);
        }
    }
}
