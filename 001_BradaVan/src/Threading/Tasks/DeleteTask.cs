using System;
using System.IO;

namespace BradaVan.Threading.Tasks
{
    /// <summary>
    /// A task element that deletes a file or a folder.
    /// </summary>
    public class DeleteTask : TaskElement
    {
        private readonly string path;
        private readonly bool isFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteTask"/> class that deletes
        /// a file or a folder.
        /// </summary>
        /// <param name="path">The path to the file or folder.</param>
        /// <exception cref="FileNotFoundException">The file or folder does not exist.</exception>
        public DeleteTask(string path)
        {
            this.path = path;
            // As in the copy task, the file or folder kind is fixed when the task is built.
            isFolder = Directory.Exists(this.path);
            if (!isFolder && !File.Exists(this.path))
                throw new FileNotFoundException(this.path);
        }

        /// <inheritdoc/>
        public override void Perform()
        {
            if (isFolder)
            {
                DeleteDir(path);
            }
            else
            {
                File.Delete(path);
                Progress();
            }
        }

        /// <inheritdoc/>
        protected override long CalculateTotalProgress()
        {
            if (isFolder)
            {
                long progress = 0;
                // Progress counts one unit per file, so a folder of 3 files has a total of 3 and
                // an empty folder has 0.
                foreach (string file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
                    progress++;

                return progress;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Deletes the files, then the folder itself once its nested folders are removed.
        /// </summary>
        private void DeleteDir(string dir)
        {
            foreach (string entry in Directory.EnumerateFileSystemEntries(dir, "*"))
            {
                if (File.Exists(entry))
                {
                    // Each deleted file reports one unit, matching the per-file count in
                    // CalculateTotalProgress.
                    File.Delete(entry);
                    Progress();
                }
                else
                {
                    DeleteDir(entry);
                }
            }
            Directory.Delete(dir);
        }
    }
}
