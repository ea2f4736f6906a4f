// Stand-in for Firebase App, its editor extensions and Analytics: no server, data lives in a local folder.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public class AppOptions { public Uri DatabaseUrl { get; set; } }

    public class FirebaseApp
    {
        internal string EditorDatabaseUrl;
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();
        public AppOptions Options { get; } = new AppOptions();
        public static DependencyStatus CheckDependencies() => DependencyStatus.Available;
        public static Task FixDependenciesAsync() => Task.CompletedTask;
    }

    // Where the stand-in keeps its files; read on each use because tests change the variable.
    internal static class StandInFolder
    {
        internal static string Get()
        {
            string dir = Environment.GetEnvironmentVariable("FIREBASE_STANDIN_DIR");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "firebase-standin");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

namespace Firebase.Unity.Editor
{
    // The URL is only remembered; it has no effect on where data is kept.
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url) => app.EditorDatabaseUrl = url;
        public static void SetEditorDatabaseUrl(this FirebaseApp app, Uri url) => app.EditorDatabaseUrl = url?.ToString();
    }
}

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name) => Console.Error.WriteLine("[FirebaseAnalytics] event: " + name);
    }
}
