// Stand-in for Firebase Storage: gs://bucket/path is kept as the file <folder>/storage/bucket/path.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Firebase.Storage
{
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

        // gs://bucket/path is the file <folder>/storage/bucket/path.
        string FilePath()
        {
            if (url == null || !url.StartsWith("gs://", StringComparison.Ordinal)) throw new ArgumentException("Not a gs:// URL: " + url);
            return Path.Combine(StandInFolder.Get(), "storage", url.Substring(5));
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
                // A missing object or one over the size limit fails the task with
                // FileNotFoundException or InvalidOperationException here, where Firebase fails it
                // with a StorageException.
                if (!file.Exists) throw new FileNotFoundException("No object at " + url);
                if (file.Length > maxDownloadSizeBytes) throw new InvalidOperationException(url + " is larger than " + maxDownloadSizeBytes + " bytes");
                return Task.FromResult(File.ReadAllBytes(file.FullName));
            }
            catch (Exception e) { return Task.FromException<byte[]>(e); }
        }
    }
}
