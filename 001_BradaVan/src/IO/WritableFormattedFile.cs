/*
 * Extends a formatted file with saving. Save targets the linked FilePath and overwrites any file
 * already there. SaveTo creates missing directories, opens a file stream and passes it to the
 * subclass's Save(Stream). Serialization failures surface as IOException. The async variants run
 * the same synchronous methods through NewTask.Run.
 */
using BradaVan.IO.Serialization;
using BradaVan.Threading;
using BradaVan.Threading.Tasks;
using System;
using System.IO;
using System.Threading.Tasks;

#nullable enable

namespace BradaVan.IO
{
    public abstract class WritableFormattedFile : FormattedFile
    {
        public WritableFormattedFile() : base()
        {
        }

        public WritableFormattedFile(string path, bool canCreate = false, bool recreateOnError = false, bool deleteBroken = false) : base(path, canCreate, recreateOnError, deleteBroken)
        {
        }

        public WritableFormattedFile(Stream stream) : base(stream)
        {
        }

        public void Save()
        {
            if (FilePath != null)
            {
                // FileMode.Create replaces an existing file, unlike the CreateNew default of
                // SaveTo, which fails when the file already exists.
                SaveTo(FilePath, FileMode.Create);
            }
            else
            {
                throw new InvalidOperationException("This WritableFormattedFile is not linked to any physical file.");
            }
        }

        public void SaveTo(string path, FileMode mode = FileMode.CreateNew)
        {
            string directory = Path.GetDirectoryName(path);
            // For a bare file name such as "data.xml", GetDirectoryName returns an empty string,
            // so no directory is created and the file is written relative to the current
            // directory.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            using (FileStream stream = new FileStream(path, mode))
            {
                SaveTo(stream);
            }
        }

        public void SaveTo(Stream stream)
        {
            try
            {
                Save(stream);
            }
            catch (System.Runtime.Serialization.SerializationException ex)
            {
                // Only SerializationException is converted; other exceptions from Save(Stream),
                // such as InvalidOperationException, propagate unchanged.
                throw new IOException("Unable to serialize file", ex);
            }
        }
        protected abstract void Save(Stream stream);
        /// <summary>
        /// Runs the parameterless Save, so a file without a FilePath faults the returned task with
        /// InvalidOperationException.
        /// </summary>
        public Task SaveAsync() => NewTask.Run(Save);
        public Task SaveToAsync(string path, FileMode mode = FileMode.CreateNew) => NewTask.Run(() => SaveTo(path, mode));
        public Task SaveToAsync(Stream stream) => NewTask.Run(() => SaveTo(stream));
    }
}
