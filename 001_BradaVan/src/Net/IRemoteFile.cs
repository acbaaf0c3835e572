namespace BradaVan.Net;

/// <summary>
/// Size is in bytes.
/// </summary>
public interface IRemoteFile {
    Uri Url { get; set; }
    string Name { get; set; }
    long Size { get; set; }
    /// <param name="netStream">The raw network stream (not the stream to the data you want)</param>
    Stream GetDataStream(Stream netStream);
}
