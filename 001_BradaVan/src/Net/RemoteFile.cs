/*
 * Holds the URL, display name, byte size and optional MD5 sum of a file on a web server, as built
 * by RMSClient from a HEAD response. GetDataStream passes network data through unchanged.
 */
using System;
using System.IO;
using BradaVan.IO.Serialization;

namespace BradaVan.Net
{
    /// <summary>
    /// An object that holds a webserver file's url, name, and others
    /// </summary>
    public class RemoteFile : IRemoteFile
    {
        public Uri Url { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// Null unless supplied to the constructor; nothing here computes or checks it.
        /// </summary>
        public string MD5Sum { get; set; }

        public RemoteFile(string url, string name, long size, string md5Sum = null) : this (new Uri(url), name, size, md5Sum)
        {
        }

        public RemoteFile(Uri url, string name, long size, string md5Sum = null) : base()
        {
            // Only the URL is required. A null name is accepted, and ToString then falls back to
            // {RemoteFile}.
            Url = url ?? throw new ArgumentException("The RemoteFile does not contain required property \"Url\".");
            Name = name;
            Size = size;
            MD5Sum = md5Sum;
        }

        /// <summary>
        /// Returns the given stream itself and applies no decoding.
        /// </summary>
        public Stream GetDataStream(Stream netStream)
        {
            return netStream;
        }

        public override string ToString()
        {
            return Name ?? "{RemoteFile}";
        }
    }
}
