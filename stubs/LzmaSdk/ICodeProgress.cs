// Stands in for the LZMA SDK's SevenZip.ICodeProgress, the type of Decoder.Code's last argument (PayBySquare passes
// null). It is SharpCompress's progress callback under the SDK's name, so the decoder hands it on as it is.
namespace SevenZip;

public interface ICodeProgress : SharpCompress.Compressors.LZMA.ICodeProgress;
