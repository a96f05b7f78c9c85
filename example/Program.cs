// The host's part of Unity for this game: builds the title and level scenes in code, feeds typed
// input a frame at a time and prints what the game shows.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// This is passed to Engine.Frame as Time.deltaTime on every frame, so ten input lines make one
    /// second of game time.
    /// </summary>
    public const float FrameTime = 0.1f;
    /// <summary>
    /// Show reports opacities in this order. Each name is a tag that Piece gives to maze pieces
    /// with a MeshRenderer.
    /// </summary>
    public static readonly string[] Colours = { "Yellow", "Blue", "Green", "Red" };
    /// <summary>
    /// It is made in Setup before LoadLevel(0) swaps in a new scene list, so it stays out of every
    /// loaded scene's searches and frame calls.
    /// </summary>
    public static GameObject PlayerPrefab;

    public static void Main()
    {
        Setup();
        string line;
        while ((line = Console.ReadLine()) != null)
            Frame(line, () => Console.WriteLine(Show()));
    }

    /// <summary>Makes the assets, registers the two build levels and loads the title.</summary>
    public static void Setup()
    {
        PlayerPrefab = new GameObject("Player") { tag = "Player" };
        PlayerPrefab.AddComponent<CharacterController>();
        var input = PlayerPrefab.AddComponent<CharacterInputController>();
        input.Red = new Material { name = "Red", color = new Color(1, 0, 0, 1) };
        input.Green = new Material { name = "Green", color = new Color(0, 1, 0, 1) };
        input.Yellow = new Material { name = "Yellow", color = new Color(1, 1, 0, 1) };
        input.Blue = new Material { name = "Blue", color = new Color(0, 0, 1, 1) };
        PlayerPrefab.AddComponent<MeshRenderer>();
        // Build index 0 is the title with StartGame, and index 1 is the maze. Outside a frame,
        // LoadLevel runs the chosen builder at once.
        Application.Levels = new Action[] { () => new GameObject("Title").AddComponent<StartGame>(), BuildLevel };
        Application.LoadLevel(0);
    }

    static void BuildLevel()
    {
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>().orthographicSize = 5;
        camera.AddComponent<CameraFollow>();
        var manager = new GameObject("GameManager").AddComponent<GameManager>();
        manager.Player = PlayerPrefab;
        manager.StateTransitionVelocity = 2;
        // Yellow and Blue both stand at x 2, so their floors cover the same box from x 1 to 3, and
        // a player there is over both colours.
        Piece("Red", -2, "StartRed");
        Piece("Yellow", 0, "StartYellow");
        Piece("Yellow", 2, null);
        Piece("Blue", 2, null);
        Piece("Blue", 4, "StartBlue");
        Piece("Finish", 8, null);
        Piece("Green", 6, null);
        // The trigger's box is 2 units wide and spans x 5 to 7 around the Green piece. A
        // CharacterController that moves into it from outside sends OnTriggerEnter to its scripts.
        var trigger = Make("Audio Trigger", new Vector3(6, 0, 0), null);
        trigger.AddComponent<AudioTriggerScript>();
        trigger.AddComponent<AudioSource>();
        var box = trigger.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(2, 2, 2);
    }

    /// <summary>A piece of the maze: a floor 2 wide at y 0, and a wall along its far edge.</summary>
    static void Piece(string tag, float x, string start)
    {
        var piece = Make(tag, new Vector3(x, 0, 0), null);
        piece.AddComponent<MeshRenderer>().material = new Material { name = tag, color = new Color(1, 1, 1, 1) };
        // The floor box is centred at y 0; for x 2 it spans x 1 to 3, y -0.1 to 0.1 and z -1 to 1.
        Make("Floor", new Vector3(x, 0, 0), piece).AddComponent<MeshCollider>().size = new Vector3(2, 0.2f, 2);
        // Centred at y 0.5 and z 1, the wall spans y 0 to 1 and z 0.9 to 1.1, which is along the
        // floor's far edge.
        Make("Wall", new Vector3(x, 0.5f, 1), piece).AddComponent<MeshCollider>().size = new Vector3(2, 1, 0.2f);
        if (start != null)
            Make(start, new Vector3(x, 0, 0), null);
    }

    static GameObject Make(string tag, Vector3 position, GameObject parent)
    {
        var obj = new GameObject(tag) { tag = tag };
        obj.transform.position = position;
        obj.transform.parent = parent?.transform;
        return obj;
    }

    /// <summary>Runs one frame: Axis=value holds that axis, another token presses that button, and
    /// any token counts as a key held. Render shows the frame before a level that it asked for
    /// loads.</summary>
    public static void Frame(string line, Action render = null)
    {
        // For example, "Horizontal=1 Blue" holds Horizontal at 1 and presses Blue. An empty line
        // holds and presses nothing and leaves anyKey false. Both tables are cleared first, so
        // nothing carries over into the next frame.
        var tokens = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Input.Axes.Clear();
        Input.ButtonsDown.Clear();
        foreach (var pair in tokens.Select(t => t.Split('=')))
        {
            // A token with more than one '=' goes to the button branch under its first part. A
            // malformed number makes float.Parse throw.
            if (pair.Length == 2)
                Input.Axes[pair[0]] = float.Parse(pair[1], CultureInfo.InvariantCulture);
            else
                Input.ButtonsDown.Add(pair[0]);
        }
        Input.anyKey = tokens.Length > 0;
        Engine.Frame(FrameTime, render);
    }

    public static float Opacity(string colour) =>
        GameObject.FindGameObjectWithTag(colour).GetComponent<Renderer>().material.color.a;

    public static string Show()
    {
        // The title has no GameManager, so the line there is just the level index.
        var text = "level " + Application.loadedLevel;
        var manager = UnityEngine.Object.FindObjectOfType<GameManager>();
        if (manager == null)
            return text;
        text += " state " + manager.GameState;
        var player = UnityEngine.Object.FindObjectOfType<CharacterInputController>();
        if (player != null)
        {
            // A null UnderMyFeet is shown as none, the same as an empty one.
            var under = player.UnderMyFeet?.Select(o => o.tag).ToArray() ?? new string[0];
            text += $" player {N(player.transform.position.x)},{N(player.transform.position.z)}"
                + $" material {player.GetComponent<Renderer>().material?.name ?? "none"}"
                + $" under {(under.Length > 0 ? string.Join(",", under) : "none")}";
        }
        var camera = Camera.main;
        text += $" camera {N(camera.transform.position.x)},{N(camera.transform.position.z)} size {N(camera.orthographicSize)}";
        text += " opacity" + string.Concat(Colours.Select(c => $" {c} {N(Opacity(c))}"));
        return text + " audio " + (UnityEngine.Object.FindObjectOfType<AudioTriggerScript>().audio.isPlaying ? "on" : "off");
    }

    /// <summary>
    /// This rounds to two places and always uses a dot, so 0.30000001 prints as 0.3 in any locale.
    /// </summary>
    static string N(float value) => Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
}
