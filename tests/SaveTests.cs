// Worlds on the device: the autosave, saving by name, loading and deleting, a new world.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts a fresh game in its own temporary folders with GameTest.Start. It then drives
/// the game with text commands through Do and checks the scene, the user folder and the decoded
/// save files.
/// </summary>
public class SaveTests : GameTest
{
    /// <summary>
    /// The commands for one save: open the keyboard, type the name (a bare "type" sends an empty
    /// one), wait for the snapshot helper, tap, and wait for the files to be written.
    /// </summary>
    static string[] Save(string name)
    {
        return new[] { "press Save", name == "" ? "type" : "type " + name, "wait 1.5", "tap", "wait 1" };
    }

    /// <summary>
    /// The key is the type plus the position to four decimals in the invariant culture, so equal
    /// positions match despite float noise and the locale. Blocks lie S ≈ 0.0060 apart, which four
    /// decimals still tell apart; block (0, 0, 0) of type 3 gives "3 -0.0330 -0.0330 -0.0330".
    /// </summary>
    static string Key(Vector3 p, int type)
    {
        return type + string.Format(System.Globalization.CultureInfo.InvariantCulture, " {0:F4} {1:F4} {2:F4}", p.x, p.y, p.z);
    }

    /// <summary>
    /// Sorted keys of the standing blocks. The overload below builds the same keys from saved
    /// records, so a live world and a file compare regardless of order.
    /// </summary>
    IEnumerable<string> World() { return Blocks.Select(b => Key(b.transform.position, b.info.cubeType)).OrderBy(k => k); }
    static IEnumerable<string> World(List<MiniCubeInfoStruct> infos) { return infos.Select(i => Key(i.cubePos, i.cubeType)).OrderBy(k => k); }

    [Fact]
    public void TenChangesAutosaveAndTheNextStartLoadsIt()
    {
        Start(Full());
        string auto = Path.Combine(data, "AutoSave.data");
        // Start wrote and loaded this autosave, so deleting it leaves only what the taps cause.
        File.Delete(auto);
        Do(Aim, "track");
        // Each tap adds one block at the aimed face. Nine changes write nothing, even after half a
        // second; the tenth does, giving 1728 + 10 = 1738 blocks.
        for (int i = 0; i < 9; i++) Do("tap");
        Do("wait 0.5");
        Assert.False(File.Exists(auto));
        Do("tap");
        // Until steps 60 times per simulated second, so this waits at most 120 steps.
        Assert.True(Until(() => File.Exists(auto), 2));
        Do("wait 0.2");
        List<MiniCubeInfoStruct> saved = Unpack(auto);
        Assert.Equal(1738, saved.Count);
        Assert.Equal(World(), World(saved));

        // Restart keeps the same folders, so the new game loads this autosave.
        Restart();
        Assert.Equal(1738, Blocks.Length);
        Assert.Equal(World(saved), World());
    }

    [Fact]
    public void SavingByNameWritesDataAndThumbAsksBeforeOverwritingAndNamesUntitledWorlds()
    {
        Start(Full());
        Do("press WorldOptions", "press Save");
        Assert.True(game.scene.keyboard.isOpen);
        Assert.False(Shown("SideMenu"));
        Assert.True(Disabled("Save") && Disabled("Load"));
        Do("type castle", "wait 1.5");
        Assert.True(Shown("SnapshotHelper"));
        Do("tap", "wait 1");
        Assert.Equal(new[] { "castle.data", "castle.thumb" }, UserFiles());
        Assert.Equal(1728, Unpack(User("castle.data")).Count);
        Assert.Equal(200, CubeDatabase.ins.DecompressThumb(File.ReadAllBytes(User("castle.thumb"))).width);
        Assert.True(Shown("SideMenu"));
        Assert.False(Disabled("Save") || Disabled("Load"));

        // The same name again: nothing is written until the overwrite is confirmed.
        Do(Aim, "track", "tap", "press Save", "type castle");
        Assert.True(Shown("OverrideBox"));
        // Without a confirmation, the snapshot tap leaves the file at 1728.
        Do("wait 1.5", "tap", "wait 1");
        Assert.Equal(1728, Unpack(User("castle.data")).Count);
        Do("press ConfirmOverride", "wait 1.5", "tap", "wait 1");
        Assert.False(Shown("OverrideBox"));
        Assert.Equal(1729, Unpack(User("castle.data")).Count);

        Do("press Save", "cancel");
        Assert.False(game.scene.keyboard.isOpen);
        Assert.True(Shown("SideMenu"));
        Assert.True(game.scene.dictator.worldCube.activeSelf);
        Assert.False(Disabled("Save"));
        Assert.Equal(2, UserFiles().Length);

        // A keyboard error (the start has no command for one) ends the save as a cancel does.
        Do("press Save");
        // Close is looked up among non-public instance methods. If it were renamed or made public,
        // GetMethod would return null and Invoke would throw.
        typeof(MergeCube.KeyboardManager).GetMethod("Close", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(game.scene.keyboard, new object[] { new MergeCube.KeyboardInputResponse { responseCode = MergeCube.ResultCode.ERROR } });
        Do("wait 0.1");
        Assert.True(Shown("SideMenu"));
        Assert.True(game.scene.dictator.worldCube.activeSelf);
        Assert.False(Disabled("Save"));

        // Empty names are numbered; the snapshot taps build nothing.
        Do(Save(""));
        Do(Save(""));
        // File names are ordered ordinally, so upper-case UNTITLED comes before castle. The second
        // empty name gets the next number.
        Assert.Equal(new[] { "UNTITLED_0.data", "UNTITLED_0.thumb", "UNTITLED_1.data", "UNTITLED_1.thumb", "castle.data", "castle.thumb" }, UserFiles());
        // Still 1729 blocks: the taps for the two snapshots added none.
        Assert.Equal(1729, Unpack(User("UNTITLED_1.data")).Count);
    }

    [Fact]
    public void LoadListsSavedWorldsPagesLoadsAndDeletesAfterConfirmation()
    {
        Start(Full());
        var worlds = new Dictionary<string, List<MiniCubeInfoStruct>>
        {
            ["a"] = new List<MiniCubeInfoStruct> { Info(5, 0, 0, 0) },
            ["b"] = new List<MiniCubeInfoStruct> { Info(6, 1, 1, 1), Info(13, 2, 2, 2) },
        };
        foreach (var w in worlds) SaveFiles(w.Key, w.Value);
        LoadWorldPanel load = game.scene.ui.loadWorldPanel;
        // Opening Load hides the world cube. The panel starts on the autosave page, index 0, with
        // 2 user worlds in total.
        Do("press WorldOptions", "press Load", "wait 0.5");
        Assert.True(load.isActive);
        Assert.False(game.scene.dictator.worldCube.activeSelf);
        // The autosave comes first.
        Assert.Equal("Autosave", load.worldName.text);
        Assert.True(Shown("AutosaveText"));
        Assert.True(Disabled("PrevWorld"));
        Assert.Equal("0 2", load.currentIndexDisplay.text + " " + load.totalIndexDisplay.text);

        Do("press NextWorld");
        // The order of a and b comes from the listing and isn't fixed, so the test keeps whichever
        // comes first and checks the pair sorted.
        string first = load.worldName.text;
        Assert.Equal("1", load.currentIndexDisplay.text);
        // 8 pixels is the default thumbnail size SaveFiles writes.
        Assert.Equal(8, load.worldThumbnail.sharedMaterial.mainTexture.width);
        Assert.False(Shown("AutosaveText"));
        Do("press NextWorld");
        string second = load.worldName.text;
        Assert.True(Disabled("NextWorld"));
        Assert.Equal(new[] { "a", "b" }, new[] { first, second }.OrderBy(n => n));
        Do("press PrevWorld");
        Assert.Equal(first, load.worldName.text);
        Assert.False(Disabled("NextWorld"));

        Do("press LoadSelected", "wait 1");
        Assert.False(load.isActive);
        Assert.True(game.scene.dictator.worldCube.activeSelf);
        Assert.Equal(World(worlds[first]), World());
        // Types of 12 and up load as items rather than blocks: b's type 13 gives one item, and a
        // gives none.
        Assert.Equal(worlds[first].Count(i => i.cubeType >= 12), Items.Length);

        Do("press WorldOptions", "press Load", "wait 0.5", "press NextWorld", "press NextWorld");
        Assert.Equal(second, load.worldName.text);
        Do("press DeleteWorld");
        Assert.True(Shown("DeleteConfirmation"));
        Do("press CancelDelete");
        Assert.False(Shown("DeleteConfirmation"));
        // Cancelling left all four files: two worlds, each with its data and thumbnail.
        Assert.Equal(4, UserFiles().Length);
        Do("press DeleteWorld", "press ConfirmDelete");
        Assert.Equal(new[] { first + ".data", first + ".thumb" }, UserFiles());
        Assert.Equal(first, load.worldName.text);
        Assert.Equal("1", load.totalIndexDisplay.text);
        // The last page, reached from the autosave, still leads back to it.
        Do("press PrevWorld", "press NextWorld");
        Assert.False(Disabled("PrevWorld"));

        // Without an autosave the first world comes first, and the autosave page can't be reached.
        File.Delete(Path.Combine(data, "AutoSave.data"));
        Do("press CloseLoad", "press WorldOptions", "press Load", "wait 0.5");
        Assert.Equal(first + " 1", load.worldName.text + " " + load.currentIndexDisplay.text);
        Assert.True(Disabled("PrevWorld"));

        // A world whose data file is gone loads as an empty world and leaves loading.
        File.Delete(User(first + ".data"));
        Do("press LoadSelected", "wait 1");
        Assert.True(game.scene.dictator.worldCube.activeSelf);
        Assert.Empty(Blocks);
        // The in-memory list is empty too, and the save-load flag is cleared.
        Assert.Empty(CubeDatabase.ins.miniCubes.miniCubeInfos);
        Assert.False(CubeDatabase.ins.isDoingSaveLoad);
    }

    [Fact]
    public void NewWorldFromTheOptionsGeneratesTheCube()
    {
        Start(new List<MiniCubeInfoStruct> { Info(3, 6, 6, 0) });
        // The autosave's pets fall off this one block and are gone.
        Do("wait 7");
        Assert.Empty(Pets);
        Do("press WorldOptions", "press New");
        Assert.True(game.scene.ui.newWorldPanel.isActive);
        Do("press CancelNew");
        Assert.False(game.scene.ui.newWorldPanel.isActive);
        Assert.Single(Blocks);

        Do("press WorldOptions", "press New", "press ConfirmNew");
        Assert.False(game.scene.ui.newWorldPanel.isActive);
        Do("wait 1");
        Assert.Equal(1728, Blocks.Length);
        // 1000 = 10x10x10, the number of blocks of a 12x12x12 cube with no face on the outside.
        // The other 1728 - 1000 = 728 are drawn.
        Assert.Equal(1000, Hidden);
        // Six pets appear within six simulated seconds of the new world.
        Assert.True(Until(() => Pets.Length == 6, 6));
    }
}
