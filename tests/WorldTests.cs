// The world: a new game, the tutorial, tracking, building, destroying, items and pets.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WorldTests : GameTest
{
    [Fact]
    public void NewGameGeneratesTheCubeAndPetsArrive()
    {
        Start();
        Do("wait 6");
        Assert.Equal(1728, Blocks.Length);
        Assert.Equal(1000, Hidden); // the inner 10x10x10, covered on all six faces
        // The outer shell is stone (3); inside, types 0, 7 and 9 never appear.
        Assert.All(Blocks.Where(IsShell), b => Assert.Equal(3, b.info.cubeType));
        Assert.DoesNotContain(Blocks.Where(b => !IsShell(b)), b => b.info.cubeType == 0 || b.info.cubeType == 7 || b.info.cubeType == 9);
        Assert.Equal(6, Pets.Length);
    }

    [Fact]
    public void AFirstStartRunsTheTutorialToItsEnd()
    {
        Start();
        string[] side = { "Toolbox", "WorldOptions", "Settings", "InputSwitch" };
        // In AR the labels take their secondary text, not the VR one.
        Text label = new GameObject("Label").AddComponent<Text>();
        UI<DigTutorial>("Tutorial").textReplacements.Add(new DigTutorial.TextReplacer { subject = label, primaryText = "VR", secondaryText = "AR" });
        game.scene.sdk.viewMode = MergeCube.MergeCubeSDK.ViewMode.AR;
        Do("wait 5");
        Assert.Equal("AR", label.text);
        Assert.All(side, b => Assert.True(Disabled(b), b));
        Assert.True(Shown("WelcomeInstruction"));
        Assert.Contains("can't be pressed", Do("press WorldOptions"));

        Do(Aim, "track", "tap", "wait 2.5");
        Assert.True(Shown("ToolboxOpenInstruction"));
        Do("press Toolbox");
        Assert.True(Shown("BlockSwitchInstruction"));
        // Only block 6 can be picked.
        Assert.Contains("can't be pressed", Do("press Block5"));
        Do("press Block6", "wait 1", "tap", "wait 2.5");
        Assert.Equal(6, Blocks.Last().info.cubeType);
        Assert.True(Shown("InputSwitchInstruction"));
        Do("press InputSwitch", "wait 1", "tap", "wait 2.5");
        Assert.Equal(1729, Blocks.Length);
        // The toolbox is still open: pressing it closes it, pressing again reopens it.
        Do("press Toolbox", "press Toolbox", "wait 1");
        Assert.True(Shown("ChangeTabInstruction"));
        Do("press ItemsTab", "wait 1", "press Item14", "wait 1.5", "look 0.003 0.2 -0.1 0.003 0 0.003", "tap", "wait 2.5");
        Assert.Single(Items);
        Assert.True(Shown("TutorialCompleteInstruction"));

        Do("tap", "wait 1");
        Assert.False(Shown("TutorialCompleteInstruction"));
        Assert.Single(Items);
        Assert.Equal(7, CubeGenerator.ins.GetCurrentCubeType());
        Assert.All(side, b => Assert.False(Disabled(b), b));
        Assert.True(Shown("BlocksPage"));
        Assert.All(UI("BlocksPage").GetComponentsInChildren<BoxCollider>(), c => Assert.True(c.enabled));
        Do("press WorldOptions");
        Assert.True(game.scene.ui.worldOptionsPanel.isActive);
    }

    static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z); }

    static bool IsShell(MiniCube b)
    {
        Vector3 p = b.transform.position;
        return new[] { p.x, p.y, p.z }.Any(v => Mathf.Abs(v) > C(11) - S / 2);
    }

    [Fact]
    public void TrackingSwitchesLayersAndHiddenObjectsAndNoBuildingWhileLost()
    {
        Start(Full());
        Do(Aim);
        int layers = (1 << 18) | (1 << 20);
        // An empty slot in the list is passed over both ways.
        game.scene.root.GetComponentInChildren<DigTrackableEventHandler>().objectsToHide = new[] { null, game.scene.pets };
        Do("lose");
        Assert.Equal(~layers, Camera.main.cullingMask);
        Assert.False(game.scene.pets.activeSelf);
        Do("tap", "wait 0.5");
        Assert.Equal(1728, Blocks.Length);

        // The stand-in camera starts with every layer on: clear them to see what finding adds.
        Camera.main.cullingMask = 0;
        Do("track");
        Assert.Equal(layers, Camera.main.cullingMask);
        Assert.True(game.scene.pets.activeSelf);
        Do("tap");
        Assert.Equal(1729, Blocks.Length);
    }

    [Fact]
    public void TapBuildsTheSelectedTypeNextToTheFaceAndHoldingBuildsAgain()
    {
        Start(Full());
        CubeGenerator.ins.SetCubeType(5);
        Do(Aim, "track", "tap");
        MiniCube built = Assert.Single(Blocks, b => (b.transform.position - new Vector3(C(6), C(6), C(0) - S)).magnitude < S / 4);
        Assert.Equal(5, built.info.cubeType);
        Assert.Equal("Block5", built.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial.name);
        Assert.Equal(1729, Blocks.Length);
        // The face it covers hides the block behind it (6 neighbours now).
        Do("wait 0.5");
        Assert.False(Drawn(Block(6, 6, 0)));

        Do("hold 1.5");
        Assert.InRange(Blocks.Length, 1732, 1736);

        // An item in front: a tap on it builds nothing.
        CubeGenerator.ins.SetCubeType(14);
        Do("tap");
        Assert.Single(Items);
        int count = Blocks.Length;
        CubeGenerator.ins.SetCubeType(3);
        Do("tap", "hold 1");
        Assert.Equal(count, Blocks.Length);
        Assert.Single(Items);

        // Destroying items, by a tap or a hold, with a destroy listener: it hears the item's type.
        var destroyed = new System.Collections.Generic.List<int>();
        game.scene.dictator.digInputController.OnDestroyCube += destroyed.Add;
        Do("press InputSwitch", "tap");
        Assert.Empty(Items);
        CubeGenerator.ins.SetCubeType(14);
        Do("press InputSwitch", "tap", "press InputSwitch", "hold 0.6");
        Assert.Empty(Items);
        Assert.Equal(new[] { 14, 14 }, destroyed);

        // The world root turned a quarter about y: the block goes beside the face hit, in the root's space.
        CubeGenerator.ins.SetCubeType(3);
        game.scene.userWorld.transform.localRotation = Quaternion.AngleAxis(90, Vector3.up);
        Do("press InputSwitch", "tap");
        MiniCube turned = Assert.Single(Blocks, b => (b.transform.localPosition - new Vector3(C(11) + S, C(6), C(6))).magnitude < S / 4);
        Assert.True(turned.info.cubePos == turned.transform.localPosition);
    }

    [Fact]
    public void AnItemOnAFaceTurnsTowardTheCamera()
    {
        Start(Full());
        CubeGenerator.ins.SetCubeType(14);
        // From up and to the right: the ray lands on the top face of block (10, 11, 6).
        Do("look 0.15 0.2 0 0 0 0.003", "track", "tap");
        SpecialObj item = Assert.Single(Items);
        Assert.True((item.transform.position - new Vector3(C(10), C(11) + S, C(6))).magnitude < S / 4);
        Assert.True(item.transform.up == Vector3.up, "up " + item.transform.up);
        Assert.True(item.transform.forward == Vector3.right, "forward " + item.transform.forward);
        Assert.True(item.info.cubeRotation == item.transform.rotation);
    }

    [Fact]
    public void DestroyRemovesTheBlockDrawsItsNeighboursAndPlaysItsBreak()
    {
        Start(Full());
        Do(Aim, "track", "press InputSwitch");
        MiniCube target = Block(6, 6, 0), behind = Block(6, 6, 1);
        Assert.False(Drawn(behind));
        Do("tap");
        Assert.Equal(1727, Blocks.Length);
        Assert.True(Drawn(behind));
        Assert.Equal(999, Hidden);
        CubeBreakParticalControl particle = Assert.Single(game.scene.userWorld.GetComponentsInChildren<CubeBreakParticalControl>());
        Assert.Equal("Block3", particle.GetComponent<Renderer>().sharedMaterial.name);

        MeshFilter filter = target.transform.GetChild(0).GetComponent<MeshFilter>();
        var meshes = new System.Collections.Generic.List<string>();
        Assert.True(Until(() =>
        {
            if (target == null) return true;
            if (meshes.LastOrDefault() != filter.mesh.name) meshes.Add(filter.mesh.name);
            return false;
        }, 1));
        Assert.Equal(new[] { "Break0", "Break1", "Break2", "Break3" }, meshes);
        Do("wait 2");
        Assert.Empty(game.scene.userWorld.GetComponentsInChildren<CubeBreakParticalControl>());
    }

    [Fact]
    public void InputSwitchSwapsBuildAndDestroy()
    {
        Start(Full());
        DigInputControl input = game.scene.dictator.digInputController;
        Transform highlight = CubeGenerator.ins.highlightCube;
        Do(Aim, "track");
        Assert.Equal(InputCommand.BUILD, input.currentCommand);
        Assert.True(highlight.GetChild(1).gameObject.activeSelf);
        Assert.True((highlight.position - new Vector3(C(6), C(6), C(0) - S)).magnitude < S / 4);

        Do("press InputSwitch", "wait 0.1");
        Assert.Equal(InputCommand.DESTROY, input.currentCommand);
        Assert.True(UI<GazeToggleSprite>("InputSwitch").isOn);
        // Destroying marks the block itself, without the preview.
        Assert.False(highlight.GetChild(1).gameObject.activeSelf);
        Assert.True((highlight.position - Block(6, 6, 0).transform.position).magnitude < S / 4);

        Do("press InputSwitch");
        Assert.Equal(InputCommand.BUILD, input.currentCommand);
    }

    [Fact]
    public void PetsHopAndOneWithNothingBelowIsGone()
    {
        Start(Full());
        var seen = new System.Collections.Generic.Dictionary<DigPetController, Vector3>();
        // Each pet lands on the top face; sooner or later one hops a block away (across the face).
        Assert.True(Until(() =>
        {
            foreach (DigPetController pet in Pets)
                if (!seen.ContainsKey(pet)) seen[pet] = pet.transform.position;
            return seen.Any(p => p.Key != null && Flat(p.Key.transform.position - p.Value).magnitude > S / 2);
        }, 15));
        Assert.All(Pets, p => Assert.True(p.transform.position.y > C(11)));

        GameObject lost = Object.Instantiate(game.scene.dictator.petPrefab, new Vector3(0.2f, 0.05f, 0.2f), Quaternion.identity, game.scene.dictator.petParent);
        Assert.True(lost.activeInHierarchy);
        Engine.Step();
        Assert.True(lost == null);
    }

    [Fact]
    public void PetsRunOneHopLoopAndStayWhereTheyDrop()
    {
        Start(Full());
        Do("track");
        var last = new System.Collections.Generic.Dictionary<DigPetController, (Vector3 at, Quaternion turn, bool still)>();
        bool dug = false;
        float lowest = 1f;
        for (int frame = 0; frame < 900; frame++)
        {
            // Quick lose and track cycles hide and show the pets.
            if (frame >= 500 && frame < 620 && frame % 10 == 0) game.Execute(frame % 20 == 0 ? "lose" : "track");
            else Engine.Step();
            foreach (DigPetController pet in Pets)
            {
                Vector3 at = pet.transform.position;
                lowest = System.Math.Min(lowest, at.y);
                if (last.TryGetValue(pet, out var was))
                {
                    // A pet standing still rises only by a hop up, over a quarter second, never at once.
                    if (was.still) Assert.True(at.y - was.at.y < S / 4, "pet rose from " + was.at.y + " to " + at.y);
                    if (at == was.at && pet.transform.rotation == was.turn)
                    {
                        Vector3 f = pet.transform.forward;
                        Assert.True(System.Math.Max(Mathf.Abs(f.x), System.Math.Max(Mathf.Abs(f.y), Mathf.Abs(f.z))) > 0.9999f, "facing " + f);
                        Assert.True(OnGrid(at.x) && OnGrid(at.z), "at " + at);
                        if (!dug && frame > 450)
                        {
                            // The blocks under and around a resting pet are destroyed: it drops, or hops down.
                            for (int x = -1; x <= 1; x++) for (int z = -1; z <= 1; z++) Block(Index(at.x) + x, 11, Index(at.z) + z)?.Die();
                            dug = true;
                        }
                    }
                }
                last[pet] = (at, pet.transform.rotation, was.at == at);
            }
        }
        Assert.True(dug);
        Assert.True(lowest < C(11) + S / 2);
    }

    static int Index(float v) { return Mathf.RoundToInt((v - C(0)) / S); }
    static bool OnGrid(float v) { return Mathf.Abs((v - C(0)) / S - Index(v)) < 0.01f; }
}
