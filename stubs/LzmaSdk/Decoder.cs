// Stands in for the LZMA SDK's SevenZip.Compression.LZMA.Decoder (not served by any registry), with only what
// PayBySquare.DecodeFields calls: new Decoder(), SetDecoderProperties(props) and Code(in, out, inSize, outSize, progress).
// The decoding is SharpCompress's LZMA decoder, which takes the same properties and arguments.
namespace SevenZip.Compression.LZMA;

public sealed class Decoder
{
    private readonly SharpCompress.Compressors.LZMA.Decoder _inner = new();

    /// <summary>The 5 property bytes of a raw LZMA stream (lc/lp/pb, then the dictionary size, little-endian).</summary>
    public void SetDecoderProperties(byte[] properties) => _inner.SetDecoderProperties(properties);

    /// <summary>Decodes a raw LZMA stream from <paramref name="inStream"/> until <paramref name="outSize"/> bytes are written.</summary>
    public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress? progress)
        => _inner.Code(inStream, outStream, inSize, outSize, progress);
}
