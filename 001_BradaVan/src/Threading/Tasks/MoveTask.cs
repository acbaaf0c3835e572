/*
 * Moves a file or a folder tree to a destination, counting progress as one unit for a file moved
 * within a drive and as its byte length for a file copied across drives. For a folder, Perform
 * first moves every file to the same relative path under the destination, then MoveDir rebuilds
 * the directory structure, including empty folders, and removes source folders left empty, and
 * last the source root is removed when NotEmpty reports false. A cross-drive move copies through
 * two streams and deletes the source only once the copy has finished.
 */
using BradaVan.IO;
using System;
using System.IO;

namespace BradaVan.Threading.Tasks
{
    /// <summary>
    /// A task element that moves a file or a folder.
    /// </summary>
    public class MoveTask : TaskElement
    {
        private readonly string source;
        private readonly string dest;
        private readonly bool overrideExisting;
        /// <summary>
        /// Decides what happens to a source file whose destination already exists and
        /// overrideExisting is false: with it set the source is deleted, without it the source
        /// stays.
        /// </summary>
        private readonly bool mustMove;
        private readonly bool isFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveTask"/> class that moves
        /// a file or a folder.
        /// </summary>
        /// <param name="source">The path to the source file or folder.</param>
        /// <param name="dest">The destination path.</param>
        /// <param name="overrideExisting"><see langword="true"/> to overwrite already existing files;
        /// otherwise, <see langword="false"/>.</param>
        /// <param name="mustMove"><see langword="true"/> to not use file protections during move
        /// operation; otherwise, <see langword="false"/>.</param>
        /// <exception cref="FileNotFoundException">The source file or folder does not exist.</exception>
        public MoveTask(string source, string dest, bool overrideExisting = false, bool mustMove = false)
        {
            this.source = source;
            this.dest = dest;
            this.overrideExisting = overrideExisting;
            this.mustMove = mustMove;
            isFolder = Directory.Exists(source);
            if (!isFolder && !File.Exists(source))
                throw new FileNotFoundException(source);
        }

        /// <inheritdoc/>
        public override void Perform()
        {
            if (isFolder)
            {
                foreach (string file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
                    MoveFile(file);
                MoveDir(source);
                if (!source.NotEmpty())
                    Directory.Delete(source);
            }
            else
            {
                MoveFile(source);
            }
        }

        /// <inheritdoc/>
        protected override long CalculateTotalProgress()
        {
            long progress = 0;
            if (isFolder)
            {
                // Each file contributes 1 if it shares a drive with the destination, else its
                // length, e.g. two same-drive files and one 3,000-byte cross-drive file total
                // 3,002.
                foreach (string file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
                    progress += file.AreOnSameDrive(dest) ? 1 : new FileInfo(file).Length;
            }
            else
            {
                progress = source.AreOnSameDrive(dest) ? 1 : new FileInfo(source).Length;
            }
            return progress;
        }

        private void MoveFile(string file)
        {
            // Keeps the file's place inside the tree, e.g. source "C:\a", file "C:\a\b\c.txt" and
            // dest "D:\x" give "D:\x\b\c.txt"; a single file goes to dest itself.
            string path = isFolder ? Path.Combine(dest, Path.GetRelativePath(source, file)) : dest;
            // Read before anything moves, since after a move or delete the source path no longer
            // exists.
            long fileSize = new FileInfo(file).Length;

            if (File.Exists(path))
            {
                if (overrideExisting)
                    File.Delete(path);
                else
                {
                    // A skipped file still advances progress by the amount it was counted with, so
                    // the total is reached.
                    Progress(file.AreOnSameDrive(path) ? 1 : fileSize);
                    if (mustMove)
                        File.Delete(file);
                    return;
                }
            }

            string? dir = Path.GetDirectoryName(path);
            if (dir is not null && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // Within one drive a rename is enough and counts as the single unit reserved for it.
            if (file.AreOnSameDrive(path))
            {
                File.Move(file, path);
                Progress();
                return;
            }

            try
            {
                using (FileStream sourceStream = new(file, FileMode.Open))
                using (FileStream destStream = new(path, FileMode.Create))
                {
                    void SourceCallback(int c)
                    {
                        EnsureNotCanceled();
                        Progress(c);
                    }
                    IOUtil.CopyStream(sourceStream, destStream, SourceCallback);
                }

                // The source is deleted only after the copy completed; an exception while copying
                // leaves it in place.
                File.Delete(file);
            }
            catch (OperationCanceledException)
            {
                // A canceled copy removes the partial destination and rethrows, leaving the source
                // file where it was.
                if (File.Exists(path))
                    File.Delete(path);
                throw;
            }
        }

        private void MoveDir(string dir)
        {
            // Only direct children are listed and the recursion walks deeper, so a folder is
            // handled after everything inside it.
            foreach (string sourceDir in Directory.EnumerateDirectories(dir, "*", SearchOption.TopDirectoryOnly))
            {
                string relative = Path.GetRelativePath(source, sourceDir);
                string destDir = Path.Combine(dest, relative);

                // Created even for an empty source folder, so empty folders also appear at the
                // destination.
                if (!Directory.Exists(destDir))
                    Directory.CreateDirectory(destDir);

                if (Directory.GetFileSystemEntries(sourceDir).Length > 0)
                {
                    MoveDir(sourceDir);
                }

                // Files were already moved by Perform, so a folder is left non-empty only by files
                // that were skipped and kept.
                if (!sourceDir.NotEmpty())
                {
                    Directory.Delete(sourceDir);
                }
            }
        }
    }
}
