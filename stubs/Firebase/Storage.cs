// Stand-in for Firebase Storage: gs://bucket/path is kept as the file <folder>/storage/bucket/path.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Firebase.Storage;

public class FirebaseStorage
{
    public static FirebaseStorage DefaultInstance { get; } = new FirebaseStorage();
    public StorageReference GetReferenceFromUrl(string url) => new StorageReference(url);
}

public class StorageMetadata { public long SizeBytes { get; internal set; } }

public class StorageReference
{
    readonly string url;
    internal StorageReference(string url) { this.url = url; }

    // The file for the URL; throws for a URL that is not gs://bucket/name or would leave the folder.
    string FilePath()
    {
        string[] parts = url != null && url.StartsWith("gs://", StringComparison.Ordinal)
            ? url.Substring(5).Split('/', StringSplitOptions.RemoveEmptyEntries) : new string[0];
        string root = Path.GetFullPath(Path.Combine(StandInFolder.Get(), "storage"));
        string full = Path.GetFullPath(Path.Combine(root, Path.Combine(parts)));
        if (parts.Length < 2 || Array.Exists(parts, p => p == "." || p == ".." || p.IndexOfAny(new[] { '\\', ':', '\0' }) >= 0)
            || !full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            throw new ArgumentException("Bad storage URL: " + url);
        return full;
    }

    public Task<StorageMetadata> PutBytesAsync(byte[] bytes)
    {
        try
        {
            string path = FilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes ?? throw new ArgumentNullException("bytes"));
            return Task.FromResult(new StorageMetadata { SizeBytes = bytes.Length });
        }
        catch (Exception e) { return Task.FromException<StorageMetadata>(e); }
    }

    public Task<byte[]> GetBytesAsync(long maxDownloadSizeBytes)
    {
        try
        {
            FileInfo file = new FileInfo(FilePath());
            if (!file.Exists) throw new FileNotFoundException("No object at " + url);
            if (file.Length > maxDownloadSizeBytes) throw new InvalidOperationException(url + " is larger than " + maxDownloadSizeBytes + " bytes");
            return Task.FromResult(File.ReadAllBytes(file.FullName));
        }
        catch (Exception e) { return Task.FromException<byte[]>(e); }
    }
}
