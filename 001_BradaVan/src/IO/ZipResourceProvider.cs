/*
 * Exposes the entries of a ZIP archive as resources. The archive is opened read-only in Load, and
 * the constructor fails with IOException if it is still unset after base construction. Lookup
 * paths are normalized to '/' separators before they are matched against entry names. Opened
 * entries are wrapped in a ChunkStream. Audio files are copied into memory, while other entries
 * are returned as live streams. Dispose releases the archive.
 */
using BradaVan.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

#nullable enable

namespace BradaVan.IO
{
    [FileFormat("zip")]
    public class ZipResourceProvider : FormattedFile, IResourceProvider, IDisposable
    {
        /// <summary>
        /// The archive is null until Load runs. Every member after construction dereferences it
        /// with the null-forgiving operator.
        /// </summary>
        private ZipArchive? archive;

        public ZipResourceProvider(string path) : base(path)
        {
            if (archive == null)
            {
                throw new IOException("Unable to initialize ZIP file");
            }
        }

        protected override void Load(Stream stream)
        {
            archive = new ZipArchive(stream, ZipArchiveMode.Read);
        }

        public bool ResourceExists(string path)
        {
            // ZipArchive.GetEntry matches names exactly and case-sensitively, whereas
            // GetAllResources matches patterns while ignoring case.
            return archive!.GetEntry(NormalizePath(path)) != null;
        }

        public void GetAllResources(string searchPattern, List<ResourcePath> resourceList, string thisDomain)
        {
            // It's better to normalize the pattern only once, instead of once per entry
            searchPattern = IOUtil.GetPatternRegex(NormalizePath(searchPattern));
            foreach (var entry in archive!.Entries)
            {
                if (Regex.IsMatch(entry.FullName, searchPattern, RegexOptions.IgnoreCase))
                {
                    // The entry's raw FullName is stored under the caller's domain, so matching
                    // resources are appended to the caller's list rather than returned in a new
                    // one.
                    resourceList.Add(new ResourcePath(thisDomain, entry.FullName));
                }
            }
        }

        public Stream GetResourceStream(string path)
        {
            if (TryGetResourceStream(path, out Stream? stream))
            {
                return stream;
            }
            throw new ResourceNotFoundException(path);
        }

        public bool TryGetResourceStream(string path, [MaybeNullWhen(false)] out Stream stream)
        {
            ZipArchiveEntry? entry = archive!.GetEntry(NormalizePath(path));
            if (entry != null)
            {
                // Wraps the entry stream with the range 0 to entry.Length.
                Stream baseStream = new ChunkStream(entry.Open(), 0, entry.Length, false);
                // For audio, the data is copied into memory and the entry stream is disposed at
                // once. Any other entry is returned open, and the caller must dispose it.
                if (ShouldLoadInMemory(path))
                {
                    using (baseStream)
                    {
                        stream = IOUtil.LoadInMemory(baseStream);
                    }
                }
                else
                {
                    stream = baseStream;
                }
                return true;
            }
            stream = null;
            return false;
        }

        public void Dispose()
        {
            archive!.Dispose();
            GC.SuppressFinalize(this);
        }

        private bool ShouldLoadInMemory(string path)
        {
            string pathLwr = path.ToLower();
            // The check uses lowercase, so a path such as "Music/Theme.OGG" becomes
            // "music/theme.ogg" and is loaded into memory.
            return pathLwr.EndsWith(".wav") || pathLwr.EndsWith(".mp3") || pathLwr.EndsWith(".ogg");
        }

        private string NormalizePath(string path)
        {
            // '/' is the separator used in ZIP entry names, so normalized paths can match FullName
            // directly.
            return IOUtil.NormalizePath(path, '/');
        }
    }
}
