using BradaVan.IO;
using System;
using System.IO;

namespace BradaVan.Threading.Tasks
{
    /// <summary>
    /// A task element that copies a file or a folder.
    /// </summary>
    public class CopyTask : TaskElement
    {
        private readonly string source;
        private readonly string dest;
        private readonly bool overrideExisting;
        private readonly bool isFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyTask"/> class that copies
        /// a file or a folder.
        /// </summary>
        /// <param name="source">The path to the source file or folder.</param>
        /// <param name="dest">The destination path.</param>
        /// <param name="overrideExisting"><see langword="true"/> to overwrite already existing files;
        /// otherwise, <see langword="false"/>.</param>
        /// <exception cref="FileNotFoundException">The source file or folder does not exist.</exception>
        public CopyTask(string source, string dest, bool overrideExisting = false)
        {
            this.source = source;
            this.dest = dest;
            this.overrideExisting = overrideExisting;
            // The kind of source is fixed here, so a path that later changes from folder to file
            // or back is still treated by its original kind.
            isFolder = Directory.Exists(source);
            if (!isFolder && !File.Exists(source))
                throw new FileNotFoundException(source);
        }

        /// <inheritdoc/>
        public override void Perform()
        {
            if (isFolder)
            {
                // Files are copied first, and each copy creates its own parent folders; the loop
                // below only adds folders that hold no files, so empty folders are kept.
                foreach (string file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
                    CopyFile(file);

                foreach (string sourceDir in Directory.EnumerateDirectories(source, "*", SearchOption.AllDirectories))
                {
                    string relative = Path.GetRelativePath(source, sourceDir);
                    string destDir = Path.Combine(dest, relative);
                    if (!Directory.Exists(destDir))
                        Directory.CreateDirectory(destDir);
                }
            }
            else
            {
                CopyFile(source);
            }
        }

        /// <inheritdoc/>
        protected override long CalculateTotalProgress()
        {
            // The total is the sum of file sizes in bytes, matching the byte counts reported while
            // copying.
            long progress = 0;
            if (isFolder)
            {
                foreach (string file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
                    progress += new FileInfo(file).Length;
            }
            else
            {
                progress = new FileInfo(source).Length;
            }
            return progress;
        }

        private void CopyFile(string file)
        {
            // For a single file the source is the file itself, and the copy lands at dest itself.
            string path = isFolder ? Path.Combine(dest, Path.GetRelativePath(source, file)) : dest;

            if (File.Exists(path))
            {
                if (overrideExisting)
                    File.Delete(path);
                else
                {
                    // A skipped file still counts its full size so the bar reaches the total,
                    // since CalculateTotalProgress counted every file.
                    Progress(new FileInfo(file).Length);
                    return;
                }
            }

            string? dir = Path.GetDirectoryName(path);
            if (dir is not null && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            try
            {
                // Two-stream copy
                using FileStream sourceStream = new(file, FileMode.Open);
                using FileStream destStream = new(path, FileMode.Create);
                void SourceCallback(int c)
                {
                    EnsureNotCanceled();
                    Progress(c);
                }
                IOUtil.CopyStream(sourceStream, destStream, SourceCallback);
            }
            catch (OperationCanceledException)
            {
                // A cancelled copy leaves no partial destination file; the exception is rethrown
                // so the task still ends as cancelled.
                if (File.Exists(path))
                    File.Delete(path);
                throw;
            }
        }
    }
}
