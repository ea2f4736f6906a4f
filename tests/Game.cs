// Shared set-up for the tests: a fresh game in its own folders, the game's save format, and a few lookups.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : System.IDisposable
{
    public const float S = 0.0721f / 12;
    /// <summary>The camera straight at block (6, 6, 0)'s front face, away from any seam between blocks.</summary>
    public const string Aim = "look 0.003 0.003 -0.25 0.003 0.003 0";
    protected Program game;
    protected string root, data, fire;

    /// <summary>The centre of block i on one axis.</summary>
    public static float C(int i) { return -0.03605f + S / 2 + i * S; }

    public static MiniCubeInfoStruct Info(int type, int x, int y, int z)
    {
        return new MiniCubeInfoStruct { cubeType = type, cubePos = new Vector3(C(x), C(y), C(z)), cubeRotation = Quaternion.identity };
    }

    /// <summary>The whole 12x12x12 cube, of one type.</summary>
    public static List<MiniCubeInfoStruct> Full(int type = 3)
    {
        var list = new List<MiniCubeInfoStruct>();
        for (int z = 0; z < 12; z++) for (int y = 0; y < 12; y++) for (int x = 0; x < 12; x++) list.Add(Info(type, x, y, z));
        return list;
    }

    /// <summary>A fresh game in new folders: with a world, it starts from that autosave, past the tutorial.</summary>
    protected Program Start(List<MiniCubeInfoStruct> autosave = null, bool settle = true)
    {
        root = Path.Combine(Path.GetTempPath(), "digtests", System.Guid.NewGuid().ToString("N"));
        data = Path.Combine(root, "data");
        fire = Path.Combine(root, "firebase");
        Directory.CreateDirectory(data);
        Directory.CreateDirectory(fire);
        System.Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
        System.Environment.SetEnvironmentVariable("FIREBASE_STANDIN_DIR", fire);
        if (autosave != null) WriteWorld(Path.Combine(data, "AutoSave.data"), autosave);
        return Restart(autosave != null && settle);
    }

    public void Dispose()
    {
        try { if (root != null) Directory.Delete(root, true); } catch (IOException) { } catch (System.UnauthorizedAccessException) { }
    }

    /// <summary>A new start on the same folders.</summary>
    protected Program Restart(bool settle = true)
    {
        Engine.Reset();
        DigTrackableEventHandler.isTracking = false;
        game = new Program();
        if (settle) Do("wait 1.5");
        return game;
    }

    public static byte[] Pack(List<MiniCubeInfoStruct> blocks)
    {
        return lzip.compressBuffer(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new MiniCubes { miniCubeInfos = blocks })), 5);
    }

    public static List<MiniCubeInfoStruct> Unpack(string file)
    {
        return JsonUtility.FromJson<MiniCubes>(System.Text.Encoding.UTF8.GetString(lzip.decompressBuffer(File.ReadAllBytes(file)))).miniCubeInfos;
    }

    public static void WriteWorld(string file, List<MiniCubeInfoStruct> blocks)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, Pack(blocks));
    }

    /// <summary>A packed JPEG of that size, as the game keeps its thumbnails.</summary>
    public static byte[] Thumb(int size)
    {
        return lzip.compressBuffer(new Texture2D(size, size).EncodeToJPG(25), 5);
    }

    /// <summary>A saved world in user/: its blocks and a thumbnail.</summary>
    protected void SaveFiles(string name, List<MiniCubeInfoStruct> blocks, int thumb = 8)
    {
        WriteWorld(Path.Combine(data, "user", name + ".data"), blocks);
        File.WriteAllBytes(Path.Combine(data, "user", name + ".thumb"), Thumb(thumb));
    }

    protected string Do(params string[] commands)
    {
        return string.Join("\n", commands.Select(c => game.Execute(c)).Where(o => o.Length > 0));
    }

    /// <summary>Steps until the condition holds or the simulated time runs out.</summary>
    protected bool Until(System.Func<bool> condition, float seconds)
    {
        for (int i = 0; i < seconds * 60 && !condition(); i++) Engine.Step();
        return condition();
    }

    /// <summary>The blocks and items still standing (a dying one has lost its collider).</summary>
    protected MiniCube[] Blocks
    {
        get { return game.scene.userWorld.GetComponentsInChildren<MiniCube>().Where(b => b.GetComponent<BoxCollider>() != null).ToArray(); }
    }

    protected SpecialObj[] Items { get { return game.scene.userWorld.GetComponentsInChildren<SpecialObj>(); } }
    protected int Hidden { get { return Blocks.Count(b => !Drawn(b)); } }
    protected static bool Drawn(MiniCube b) { return b.transform.GetChild(0).GetComponent<Renderer>().enabled; }
    protected DigPetController[] Pets { get { return game.scene.pets.GetComponentsInChildren<DigPetController>(); } }

    protected MiniCube Block(int x, int y, int z)
    {
        Vector3 at = new Vector3(C(x), C(y), C(z));
        return Blocks.FirstOrDefault(b => (b.transform.position - at).magnitude < S / 4);
    }

    /// <summary>A UI object by name, shown or not.</summary>
    protected GameObject UI(string name)
    {
        return game.scene.uiRoot.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
    }

    protected T UI<T>(string name) { return UI(name).GetComponent<T>(); }
    protected bool Shown(string name) { return UI(name).activeInHierarchy; }
    protected bool Disabled(string name) { return UI<BasicSpriteButton>(name).isDisabled; }

    protected string User(string file) { return Path.Combine(data, "user", file); }
    protected string[] UserFiles() { return Directory.GetFiles(Path.Combine(data, "user")).Select(Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal).ToArray(); }

    protected JObject Database()
    {
        string file = Path.Combine(fire, "database.json");
        return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
    }

    /// <summary>Shared worlds as an administrator leaves them: key, title, approval; files for those with a world.</summary>
    protected void Shared(params (string key, string title, bool approved, List<MiniCubeInfoStruct> world)[] entries)
    {
        JObject db = Database();
        JObject shared = (JObject)(db["Dig"] ??= new JObject())["SharedWorld"] ?? new JObject();
        db["Dig"]["SharedWorld"] = shared;
        foreach (var e in entries)
        {
            shared[e.key] = new JObject { ["Title"] = e.title, ["Approved"] = e.approved, ["UID"] = "someone" };
            if (e.world == null) continue;
            WriteWorld(Storage(e.key + ".data"), e.world);
            File.WriteAllBytes(Storage(e.key + ".thumb"), Thumb(16));
        }
        File.WriteAllText(Path.Combine(fire, "database.json"), db.ToString());
    }

    protected string Storage(string file) { return Path.Combine(fire, "storage", "shared-worlds.example", "Dig", "SharedWorld", file); }
}
