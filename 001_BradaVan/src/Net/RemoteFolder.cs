/*
 * Folder counterpart of RemoteFile. It stores a URL, name, size and optional LastUpdated version,
 * requires only the URL, and returns network streams unchanged.
 */
using System;
using System.IO;
using BradaVan.IO.Serialization;

namespace BradaVan.Net
{
    /// <summary>
    /// An object that holds a webserver folder's url, name, and others
    /// </summary>
    public class RemoteFolder : IRemoteFile
    {
        public Uri Url { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// An update marker stored as a Version. It is null when the constructor receives none.
        /// </summary>
        public Version LastUpdated { get; set; }

        public RemoteFolder(string url, string name, long size, Version lastUpdated = null) : this(new Uri(url), name, size, lastUpdated)
        {
        }

        public RemoteFolder(Uri url, string name, long size, Version lastUpdated = null) : base()
        {
            // A null url throws ArgumentException rather than ArgumentNullException.
            Url = url ?? throw new ArgumentException("The RemoteFolder do not contain required property \"url\".");
            Name = name;
            Size = size;
            LastUpdated = lastUpdated;
        }

        public Stream GetDataStream(Stream netStream)
        {
            return netStream;
        }

        public override string ToString()
        {
            // A null Name makes ToString return {RemoteFolder}.
            return Name ?? "{RemoteFolder}";
        }
    }
}
