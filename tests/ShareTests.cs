// Shared worlds: sharing, browsing and downloading, the debug keys, and the rules and errors they rest on.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Shared worlds go through a database read from database.json and a storage folder, both under the
/// folder Start makes. Shared writes entries as an administrator would, and Storage names their
/// files.
/// </summary>
public class ShareTests : GameTest
{
    /// <summary>
    /// One block at (6, 6, 0), the block that Aim looks at.
    /// </summary>
    static readonly List<MiniCubeInfoStruct> OneBlock = new List<MiniCubeInfoStruct> { Info(3, 6, 6, 0) };

    /// <summary>
    /// The entries under Dig/SharedWorld, or an empty array when either level is absent.
    /// </summary>
    JProperty[] SharedEntries()
    {
        return (Database()["Dig"]?["SharedWorld"] as JObject)?.Properties().ToArray() ?? new JProperty[0];
    }

    [Fact]
    public void SharingUploadsTheEntryAndBothFilesAndOnlyOnce()
    {
        Start(OneBlock);
        SaveFiles("castle", Full(4));
        ShareWorldPanel share = game.scene.ui.shareWorldPanel;
        Do("press WorldOptions", "press Share", "wait 0.5");
        Assert.True(share.isActive);
        Assert.Equal("castle", share.worldName.text);
        // Confirming writes the entry under a new 20-character key, unapproved and tagged with the
        // device's identifier. It also copies both user files into storage byte for byte.
        Do("press ConfirmShare", "wait 0.5");

        JProperty entry = Assert.Single(SharedEntries());
        Assert.Equal(20, entry.Name.Length);
        Assert.Equal("castle", (string)entry.Value["Title"]);
        Assert.False((bool)entry.Value["Approved"]);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)entry.Value["UID"]);
        Assert.Equal(File.ReadAllBytes(User("castle.data")), File.ReadAllBytes(Storage(entry.Name + ".data")));
        Assert.Equal(File.ReadAllBytes(User("castle.thumb")), File.ReadAllBytes(Storage(entry.Name + ".thumb")));
        // PlayerPrefs marks the world as shared with 1. The second attempt below finds that mark
        // and adds nothing, leaving the panel open.
        Assert.Equal(1, (int)JObject.Parse(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")))["Shared_castle"]);
        Assert.False(share.isActive);
        Assert.False(game.scene.ui.loadingScreen.activeSelf);

        Do("press WorldOptions", "press Share", "wait 0.5", "press ConfirmShare", "wait 0.5");
        Assert.Single(SharedEntries());
        Assert.True(share.isActive);
    }

    [Fact]
    public void BrowsingShowsApprovedWorldsNewestFirstPagesPastTenDownloadsAndLoads()
    {
        Start(OneBlock);
        var oldest = new List<MiniCubeInfoStruct> { Info(4, 1, 1, 1), Info(14, 1, 2, 1) };
        // Keys sort in time order; 3 and 9 are not approved.
        Shared(Enumerable.Range(0, 14).Select(i => ("-K" + i.ToString("D2"), "w" + i, i != 3 && i != 9, i == 0 ? oldest : OneBlock)).ToArray());
        BrowseWorldPanel browse = game.scene.ui.browseWorldPanel;
        Do("press WorldOptions", "press Browse", "wait 0.5");
        Assert.True(browse.isActive);
        Assert.False(game.scene.ui.loadingScreen.activeSelf);
        Assert.False(Shown("LoadingText"));
        Assert.Equal(16, browse.worldThumbnail.sharedMaterial.mainTexture.width);
        Assert.True(Disabled("PrevShared"));

        var names = new List<string> { browse.worldName.text };
        for (int i = 0; i < 11; i++)
        {
            Do("press NextShared", "wait 0.2");
            names.Add(browse.worldName.text);
        }
        // The twelve approved titles run from newest to oldest: the first page plus eleven
        // presses, so the walk goes past the tenth.
        Assert.Equal(new[] { 13, 12, 11, 10, 8, 7, 6, 5, 4, 2, 1, 0 }.Select(i => "w" + i), names);
        Assert.True(Disabled("NextShared"));
        Do("press PrevShared", "wait 0.2");
        Assert.Equal("w1", browse.worldName.text);
        Do("press NextShared", "wait 0.2");

        Assert.True(Shown("DownloadShared"));
        Assert.False(Shown("LoadShared"));
        Do("press DownloadShared", "wait 0.5");
        // Downloaded files are named title#key.
        Assert.Equal(new[] { "w0#-K00.data", "w0#-K00.thumb" }, UserFiles());
        Assert.Equal(File.ReadAllBytes(Storage("-K00.data")), File.ReadAllBytes(User("w0#-K00.data")));
        Assert.False(Shown("DownloadShared"));
        Assert.True(Shown("LoadShared"));

        Do("press LoadShared", "wait 1");
        Assert.False(browse.isActive);
        Assert.True(game.scene.dictator.worldCube.activeSelf);
        // The type 4 record loads as a block and the type 14 record as an item.
        Assert.Single(Blocks);
        Assert.Equal(4, Blocks[0].info.cubeType);
        Assert.Single(Items);

        // A world file over a megabyte downloads too (the download doesn't read it).
        byte[] big = new byte[1100 * 1024];
        new System.Random(1).NextBytes(big);
        File.WriteAllBytes(Storage("-K13.data"), big);
        Do("press WorldOptions", "press Browse", "wait 0.5", "press DownloadShared", "wait 0.5");
        Assert.Equal(big, File.ReadAllBytes(User("w13#-K13.data")));
    }

    [Fact]
    public void DebugKeysUploadATestEntryAndListSharedWorlds()
    {
        Start(OneBlock);
        Shared(("-K00", "w0", true, null), ("-K01", "w1", false, null));
        // Key 2 writes at the top level of the database, outside Dig, with a fixed title and UID.
        Do("key 2");
        // The entry goes where the account's browser reads.
        JProperty entry = Assert.Single(((JObject)Database()["SharedWorld"]).Properties());
        Assert.Equal("TempTempTest", (string)entry.Value["Title"]);
        Assert.False((bool)entry.Value["Approved"]);
        Assert.Equal("1231", (string)entry.Value["UID"]);

        // The account's browser pages back from the newest: the second page holds the older ones.
        for (int i = 0; i < 11; i++) Do("key 2");
        UserAccountCore account = game.scene.root.GetComponentInChildren<UserAccountCore>();
        account.StartViewSharedWorld(() => { });
        account.DisplayWorld(5, () => { });
        // After these two calls the list holds all twelve keys once each, in descending ordinal
        // key order.
        Assert.Equal(12, account.onlineWorldList.Select(w => w.worldID).Distinct().Count());
        Assert.Equal(((JObject)Database()["SharedWorld"]).Properties().Select(p => p.Name).OrderByDescending(k => k, System.StringComparer.Ordinal), account.onlineWorldList.Select(w => w.worldID));

        // Key 4 lists the last ten, approved or not, newest first.
        Do("key 4");
        // Key 4 reads Dig/SharedWorld, so the unapproved w1 is listed, before w0.
        Assert.Equal(new[] { "w1", "w0" }, WorldShareCore.instance.onlineWorldList.Select(w => w.worldName));
    }

    [Fact]
    public void TheEndOfListMarkerEndsTheListAndIsNotAdded()
    {
        Start(OneBlock);
        WorldLoadUtility list = WorldLoadUtility.instance;
        int added = 0, ended = 0;
        list.OnDataAdded += () => added++;
        list.OnDataEndReached += () => ended++;
        // The marker, the name "####" with an empty thumbnail, fires only the end event.
        list.AddWorld(new WorldDescription { name = "####", thumbnail = new byte[0] });
        Assert.Empty(list.worlds);
        Assert.Equal((0, 1), (added, ended));
        // Only the name with an empty thumbnail is the marker.
        list.AddWorld(new WorldDescription { name = "####", thumbnail = new byte[] { 1 } });
        list.AddWorld(new WorldDescription { name = "plain", thumbnail = new byte[0] });
        Assert.Equal(2, list.worlds.Count);
        // Both are added: two added events, and still one end event.
        Assert.Equal((2, 1), (added, ended));
    }

    [Fact]
    public void ShareModeSkipsDownloadedWorldsThatLoadingLists()
    {
        Start(OneBlock);
        SaveFiles("mine", OneBlock);
        SaveFiles("theirs#-K00", OneBlock);
        Do("press WorldOptions", "press Share", "wait 0.5");
        // A file name with # marks a downloaded world, and share mode leaves it out.
        Assert.Equal(new[] { "mine" }, WorldLoadUtility.instance.worlds.Select(w => w.name));
        Do("press CloseShare", "press WorldOptions", "press Load", "wait 0.5");
        WorldDescription[] listed = WorldLoadUtility.instance.worlds.OrderBy(w => w.name).ToArray();
        Assert.Equal(new[] { "mine", "theirs" }, listed.Select(w => w.name));
        Assert.Equal(new[] { false, true }, listed.Select(w => w.isDownloadWorld));
        // Loading lists it by the part before #, flags it as downloaded and keeps the full file
        // name.
        Assert.Equal("theirs#-K00", listed[1].fullName);
    }

    [Fact]
    public void ASharedTitleLeavingTheFolderIsRefused()
    {
        Start(OneBlock);
        Shared(("-K00", "../evil", true, OneBlock));
        var errors = new List<string>();
        WorldShareCore.instance.serverErrorCatch += errors.Add;
        Do("press WorldOptions", "press Browse", "wait 0.5");
        Assert.Equal("../evil", game.scene.ui.browseWorldPanel.worldName.text);
        // The title would put the file outside the user folder. The error names it, and nothing is
        // written anywhere under data.
        Do("press DownloadShared", "wait 0.5");
        Assert.Contains(errors, e => e.Contains("../evil"));
        Assert.Empty(UserFiles());
        Assert.Empty(Directory.GetFiles(data, "*evil*", SearchOption.AllDirectories));
    }

    [Fact]
    public void MissingSharedFilesReachTheErrorCatch()
    {
        Start(OneBlock);
        Shared(("-K00", "half", true, OneBlock), ("-K01", "ghost", true, null));
        // half keeps its thumbnail but loses its world file; ghost has no files at all.
        File.Delete(Storage("-K00.data"));
        var errors = new List<string>();
        WorldShareCore.instance.serverErrorCatch += errors.Add;
        Do("press WorldOptions", "press Browse", "wait 0.5");
        // The newest has no thumbnail in storage.
        Assert.Equal("ghost", game.scene.ui.browseWorldPanel.worldName.text);
        // One error, from ghost's missing thumbnail, and the loading text stays up.
        Assert.Single(errors);
        Assert.True(Shown("LoadingText"));
        Do("press NextShared", "wait 0.5");
        Assert.Equal("half", game.scene.ui.browseWorldPanel.worldName.text);
        // half's thumbnail exists, so paging to it adds no error.
        Assert.Single(errors);
        // Its world file is missing: the error ends the wait.
        Do("press DownloadShared", "wait 0.5");
        Assert.Equal(2, errors.Count);
        Assert.False(File.Exists(User("half#-K00.data")));
        // The failed download adds the second error, writes nothing and hides the loading screen.
        Assert.False(game.scene.ui.loadingScreen.activeSelf);
    }
}
