// Stand-in for the lzip compression plug-in: hands on to System.IO.Compression (deflate).
public static class lzip
{
    public static byte[] compressBuffer(byte[] source, int level)
    {
        using (var output = new System.IO.MemoryStream())
        {
            System.IO.Compression.CompressionLevel compression = level <= 0 ? System.IO.Compression.CompressionLevel.NoCompression
                : level < 6 ? System.IO.Compression.CompressionLevel.Fastest : System.IO.Compression.CompressionLevel.Optimal;
            using (var deflate = new System.IO.Compression.DeflateStream(output, compression)) deflate.Write(source, 0, source.Length);
            return output.ToArray();
        }
    }

    /// <summary>An empty buffer decompresses to an empty one.</summary>
    public static byte[] decompressBuffer(byte[] source)
    {
        if (source == null || source.Length == 0) return new byte[0];
        using (var input = new System.IO.Compression.DeflateStream(new System.IO.MemoryStream(source), System.IO.Compression.CompressionMode.Decompress))
        using (var output = new System.IO.MemoryStream())
        {
            input.CopyTo(output);
            return output.ToArray();
        }
    }
}
