namespace Briremex.Api.Features.Documents;

public static partial class PayBySquare
{
    /// <summary>Raw LZMA1 (lc=3, lp=0, pb=2, slovník 128 kB – vlastnosti 5D 00 00 02 00, bez hlavičky),
    /// ako ho PAY by square predpisuje a <see cref="DecodeFields"/> číta.</summary>
    private static byte[] LzmaRaw(byte[] data)
    {
        // The encoder is disposed before ToArray, so its buffered tail is flushed into output and
        // the returned array holds the complete stream.
        using var output = new MemoryStream();
        using (var lzma = new SharpCompress.Compressors.LZMA.LzmaStream(
                   new SharpCompress.Compressors.LZMA.LzmaEncoderProperties(false, 1 << 17, 128), false, output))
            lzma.Write(data, 0, data.Length);
        return output.ToArray();
    }
}
