/*
 * Binds a few libc calls on Linux to read the real and effective user IDs, read a file's status
 * and change its permission bits, along with the permission masks to combine for chmod.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace BradaVan.Linux;

[SupportedOSPlatform("Linux")]
internal static class SysCall {
    /// <summary>
    /// Sequential layout copies the fields in declaration order, so this order and these field
    /// widths must match the native stat buffer of x86-64 Linux; Size covers its reserved tail.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 144)]
    internal struct StatResult {
        public ulong StDev { get; set; }
        public ulong StIno { get; set; }
        public ulong StNlink { get; set; }
        /// <summary>
        /// Holds the file type bits together with the permission bits in its low part, which the
        /// masks below test.
        /// </summary>
        public uint StMode { get; set; }
        public uint StUid { get; set; }
        public uint StGid { get; set; }
        public ulong StRdev { get; set; }
        public long StSize { get; set; }
        public long StBlksize { get; set; }
        public long StBlocks { get; set; }
        public long StAtime { get; set; }
        public long StAtimeNsec { get; set; }
        public long StMtime { get; set; }
        public long StMtimeNsec { get; set; }
        public long StCtime { get; set; }
        public long StCtimeNsec { get; set; }
    }

    /// <summary>
    /// These are the octal permission bits written in decimal: 0644 is 256 | 128 | 32 | 4 = 420.
    /// </summary>
    internal const int
        S_IRUSR = 256,
        S_IWUSR = 128,
        S_IXUSR = 64,
        S_IRGRP = 32,
        S_IWGRP = 16,
        S_IXGRP = 8,
        S_IROTH = 4,
        S_IWOTH = 2,
        S_IXOTH = 1;

    [DllImport("libc", EntryPoint = "getuid", SetLastError = true)]
    internal static extern uint GetUID();

    [DllImport("libc", EntryPoint = "geteuid", SetLastError = true)]
    internal static extern uint GetEUID();

    [DllImport("libc", EntryPoint = "chmod", SetLastError = true, CharSet = CharSet.Ansi)]
    internal static extern int ChMod(string pathname, int mode);

    /// <summary>
    /// Like chmod, this returns 0 on success and -1 on failure; SetLastError keeps errno readable
    /// through Marshal afterwards.
    /// </summary>
    [DllImport("libc", EntryPoint = "stat", SetLastError = true, CharSet = CharSet.Ansi)]
    internal static extern int Stat(string path, out StatResult buf);
}
