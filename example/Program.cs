// The start: builds the scene, then turns typed commands into the device's input, one frame after each command.
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Program
{
    /// <summary>
    /// The command list that is printed at start-up, after a parse error and after an unknown
    /// command. "quit" is listed here, but Main handles it, not Command.
    /// </summary>
    public const string Help = "commands: track | lose | look PX PY PZ TX TY TZ | tap | hold SECONDS | press NAME | type TEXT | cancel | key N | wait SECONDS | show | quit";

    /// <summary>
    /// Built once in the constructor; every command reads or drives the device through this
    /// object's fields.
    /// </summary>
    public readonly Scene scene;

    public Program()
    {
        scene = Scene.Build();
        // One frame runs right after the scene activates, so the first typed command meets a scene
        // that has already been through a frame.
        Engine.Step();
    }

    public static void Main()
    {
        var program = new Program();
        System.Console.WriteLine(Help);
        string line;
        // The loop stops at end of input (ReadLine returns null) or on a line that is exactly
        // "quit" after trimming. "quit now" reaches Execute instead and is answered "unknown
        // command: quit".
        while ((line = System.Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string output = program.Execute(line);
            // Commands that succeed return "", so they print nothing.
            if (output.Length > 0) System.Console.WriteLine(output);
        }
    }

    /// <summary>Runs one command, then one frame; returns what it has to say.</summary>
    public string Execute(string line)
    {
        // Splits on spaces only and drops empty entries, so "  look  0 0 -1 0 0 0" gives words[0]
        // = "look"; tabs stay inside words.
        string[] words = line.Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        // rest keeps the inner spacing of everything after the first word. For "type my  world"
        // the trimmed line minus its first four characters is " my  world", which trims to "my
        // world" with both spaces kept. Press and type use rest.
        string rest = line.Trim().Substring(words[0].Length).Trim();
        string output = "";
        // Only FormatException and IndexOutOfRangeException become the usage text; other exception
        // types leave Execute. Example: "hold" without seconds fails on words[1], and "look 1 2"
        // fails on v[2] before the camera is touched.
        try
        {
            output = Command(words, rest);
        }
        catch (System.Exception e) when (e is System.FormatException || e is System.IndexOutOfRangeException)
        {
            output = "usage: " + Help;
        }
        // The frame runs even after a usage error or an unknown command, so every non-blank line
        // costs exactly one frame.
        Engine.Step();
        return output;
    }

    string Command(string[] words, string rest)
    {
        switch (words[0])
        {
            case "track": scene.tracking.Found(); return "";
            case "lose": scene.tracking.Lost(); return "";
            case "look":
                // Reads at most six numbers after "look", with '.' as the decimal mark whatever
                // the machine's culture. Numbers past the sixth are ignored.
                float[] v = words.Skip(1).Take(6).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                Vector3 from = new Vector3(v[0], v[1], v[2]);
                scene.camera.transform.position = from;
                // Points the camera from the first three numbers toward the last three, keeping
                // world up. "look 0 0 -0.25 0 0 0" gives direction (0,0,0.25), which is the start
                // view that Scene builds.
                scene.camera.transform.rotation = Quaternion.LookRotation(new Vector3(v[3], v[4], v[5]) - from, Vector3.up);
                return "";
            case "tap":
                // Between press and release a frame runs, so the press is seen for one frame
                // before Execute's own frame sees the release.
                scene.gaze.Press();
                Engine.Step();
                scene.gaze.Release();
                return "";
            case "hold":
                // The press lasts through Engine.Run for the parsed number of seconds, then the
                // release is followed by Execute's frame.
                scene.gaze.Press();
                Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                scene.gaze.Release();
                return "";
            // Takes the rest of the line, so button names may contain spaces.
            case "press": return Press(rest);
            case "type":
            case "cancel":
                // Type and cancel share the check that the keyboard is open. "type" with no text
                // answers "".
                if (!scene.keyboard.isOpen) return "the keyboard is not open";
                if (words[0] == "type") scene.keyboard.Answer(rest); else scene.keyboard.Cancel();
                return "";
            case "key":
                // Digit keys count up from Alpha0, so "key 3" presses Alpha3; a word that is not
                // an integer gives the usage text.
                Input.PressKey(KeyCode.Alpha0 + int.Parse(words[1]));
                return "";
            case "wait":
                Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return "";
            case "show": return Show();
            // Any first word without a case lands here, including "quit" when Execute is called
            // directly.
            default: return "unknown command: " + words[0] + "\n" + Help;
        }
    }

    /// <summary>Gaze on the button, press, release, look away.</summary>
    string Press(string name)
    {
        // GetComponentsInChildren without includeInactive skips inactive objects, so only buttons
        // now on screen are found. Names are matched exactly and case-sensitively, and the first
        // match in hierarchy order wins.
        GazeResponder button = scene.uiRoot.GetComponentsInChildren<GazeResponder>()
            .FirstOrDefault(b => ((Component)b).name == name);
        if (button == null) return "no button " + name + " on the screen";
        // When Aim fails, nothing is pressed and the gaze is left as it was.
        if (!scene.gaze.Aim(button)) return name + " can't be pressed: the gaze can't land on it";
        // Press and release happen within the same frame here; the gaze is turned away before
        // Execute's frame runs.
        scene.gaze.Press();
        scene.gaze.Release();
        scene.gaze.AimAway();
        return "";
    }

    /// <summary>What the screen shows: the active UI elements, then a line for the world.</summary>
    public string Show()
    {
        var screen = new StringBuilder();
        // Starts the printout at uiRoot with no indent.
        ShowElement(scene.uiRoot.transform, 0, screen);
        // Counts only MiniCubes under userWorld that carry a BoxCollider. A block counts as hidden
        // when the Renderer on its first child is disabled; in the block prefab that child is
        // "Mesh".
        MiniCube[] blocks = scene.userWorld.GetComponentsInChildren<MiniCube>().Where(b => b.GetComponent<BoxCollider>() != null).ToArray();
        // One line of values read from statics and singletons
        // (DigTrackableEventHandler.isTracking, CubeGenerator.ins) and from the scene's fields,
        // always written with the invariant culture.
        screen.AppendFormat(CultureInfo.InvariantCulture,
            "world: tracking {0}, command {1}, type {2}, blocks {3} ({4} hidden), items {5}, pets {6}, highlight {7}, torch {8}, recording {9}, keyboard {10}",
            DigTrackableEventHandler.isTracking ? "on" : "off", scene.dictator.digInputController.currentCommand, CubeGenerator.ins.GetCurrentCubeType(),
            blocks.Length, blocks.Count(b => !b.transform.GetChild(0).GetComponent<Renderer>().enabled),
            scene.userWorld.GetComponentsInChildren<SpecialObj>().Length, scene.pets.GetComponentsInChildren<DigPetController>().Length,
            CubeGenerator.ins.highlightCube.gameObject.activeInHierarchy ? "on" : "off", scene.sdk.isFlashLightOn ? "on" : "off",
            scene.recorder.isRecording ? "on" : "off", scene.keyboard.isOpen ? "open" : "closed");
        return screen.ToString();
    }

    void ShowElement(Transform element, int depth, StringBuilder screen)
    {
        // The check is activeSelf, but returning here skips the whole subtree, so within uiRoot
        // only elements active in the hierarchy are printed.
        if (!element.gameObject.activeSelf) return;
        string line = element.name;
        Text text = element.GetComponent<Text>();
        BasicSpriteButton button = element.GetComponent<BasicSpriteButton>();
        Collider collider = element.GetComponent<Collider>();
        Renderer thumbnail = element.GetComponent<Renderer>();
        Image image = element.GetComponent<Image>();
        // The suffixes build up in this order. A Text shows its words; a collider wraps everything
        // so far in brackets and adds "(disabled)" when the collider is off or the sprite button
        // is disabled. A renderer with a textured material appends its size, e.g. "[Save]
        // (disabled)" or "Thumbnail: picture 200x200".
        if (text != null) line += ": " + text.text;
        if (image != null && image.sprite != null) line += ": sprite " + image.sprite.name;
        if (collider != null) line = "[" + line + "]" + (!collider.enabled || (button != null && button.isDisabled) ? " (disabled)" : "");
        if (thumbnail != null && thumbnail.sharedMaterial != null && thumbnail.sharedMaterial.mainTexture != null)
            line += ": picture " + thumbnail.sharedMaterial.mainTexture.width + "x" + thumbnail.sharedMaterial.mainTexture.height;
        // Two spaces of indent per level of depth.
        screen.Append(' ', depth * 2).AppendLine(line);
        for (int i = 0; i < element.childCount; i++) ShowElement(element.GetChild(i), depth + 1, screen);
    }
}
