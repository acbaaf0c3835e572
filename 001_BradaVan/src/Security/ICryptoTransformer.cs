/*
 * Declares wrapping a stream so reads or writes pass through a cryptographic transform.
 */
using BradaVan.IO;

namespace BradaVan.Security;

public interface ICryptoTransformer {
    bool TransformRequiresSeek { get; }
    Stream TransformStream(Stream baseStream, StreamMode mode);
}
