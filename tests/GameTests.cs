/*
 * Runs the maze level through Program.Setup and Program.Frame, one frame per Run call, and checks
 * what the game leaves in the scene: the colour state, the player's position, material and
 * underfoot pieces, wall colliders, opacities, camera, audio and level index. The constructor
 * gives each test a fresh title scene. Begin fixes Random's seed and spends three frames to reach
 * a running level. Logged swaps Console.Error to catch what those frames write.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Drives the example's scenes through the stand-in's frame loop; one class, so one test
/// at a time.</summary>
public class GameTests
{
    /// <summary>
    /// These seeds start the level on Red, Yellow and Blue respectively, as the first test checks;
    /// another draw sequence would change which colour each one gives.
    /// </summary>
    const int RedSeed = 0, YellowSeed = 1, BlueSeed = 5;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a fresh title scene and
    /// a new player template.
    /// </summary>
    public GameTests() => Program.Setup();

    /// <summary>
    /// This is looked up on every use, so it finds nothing once the game is back on the title; a
    /// test that crosses that load keeps its own reference.
    /// </summary>
    static GameManager Manager => Object.FindObjectOfType<GameManager>();
    static Transform Player => Manager.InputController.transform;

    /// <summary>
    /// Every repetition feeds the same line, so an axis stays held for all the frames.
    /// </summary>
    static void Run(string line, int frames = 1)
    {
        for (int i = 0; i < frames; i++)
            Program.Frame(line);
    }

    /// <summary>A key on the title, then a frame that starts the level and one that starts the player.</summary>
    static void Begin(int seed)
    {
        // The seed is fixed before any frame runs, so it decides the start colour.
        Random.seed = seed;
        Run("x");
        Run("", 2);
    }

    /// <summary>
    /// Console.Error is restored in finally, so a failing frame still leaves later output going to
    /// the real stream. Both Debug.LogError and the exceptions caught in Engine.Send write there.
    /// </summary>
    static string Logged(string line, int frames = 1)
    {
        var error = System.Console.Error;
        var log = new StringWriter();
        System.Console.SetError(log);
        try
        {
            Run(line, frames);
        }
        finally
        {
            System.Console.SetError(error);
        }
        return log.ToString();
    }

    /// <summary>
    /// Floor is also a MeshCollider, so the wall is picked by its tag; Single throws unless a piece
    /// has exactly one.
    /// </summary>
    static bool WallOn(GameObject piece) => piece.GetComponentsInChildren<MeshCollider>().Single(c => c.tag == "Wall").enabled;

    static void AssertWalls(string colour, bool on) =>
        Assert.All(GameObject.FindGameObjectsWithTag(colour), piece => Assert.Equal(on, WallOn(piece)));

    [Theory]
    [InlineData(RedSeed, EGameState.Red)]
    [InlineData(YellowSeed, EGameState.Yellow)]
    [InlineData(BlueSeed, EGameState.Blue)]
    public void LevelStartsOnTheDrawnColoursMarker(int seed, EGameState colour)
    {
        Begin(seed);
        var marker = GameObject.FindGameObjectWithTag("Start" + colour).transform.position;
        Assert.Equal(colour, Manager.GameState);
        // The player takes the marker's x and z at height 0.5; Vector3 equality allows an error of
        // 1e-5.
        Assert.Equal(new Vector3(marker.x, 0.5f, marker.z), Player.position);
        Assert.Equal(colour.ToString(), Player.GetComponent<Renderer>().material.name);
        foreach (var other in Program.Colours)
        {
            Assert.Equal(other == colour.ToString() ? 1 : 0, Program.Opacity(other));
            AssertWalls(other, other == colour.ToString());
        }
    }

    [Fact]
    public void PlayerWithoutAGameManagerLogsIt()
    {
        // The copy joins the title scene, where there is no GameManager, so the next frame logs
        // the message.
        Object.Instantiate(Program.PlayerPrefab, Vector3.zero, new Quaternion(0, 0, 0, 1));
        Assert.Contains("Couldn't find GameManager.", Logged(""));
    }

    [Fact]
    public void TitleWaitsForAKeyThenLoadsTheLevel()
    {
        // An empty line leaves anyKey false. "x" sets it, and the load runs at the end of that
        // same frame.
        Run("");
        Assert.Equal(0, Application.loadedLevel);
        Run("x");
        Assert.Equal(1, Application.loadedLevel);
    }

    [Fact]
    public void HorizontalMovesAndTurnsThePlayerAndWhatIsUnderfootFollows()
    {
        Begin(YellowSeed);
        var input = Manager.InputController;
        Run("Horizontal=1");
        Assert.Equal(new Vector3(input.Acceleration * Program.FrameTime, 0.5f, 0), Player.position);
        Assert.Equal(new Vector3(1, 0, 0), Player.forward);
        Assert.Equal(new[] { "Yellow" }, input.UnderMyFeet.Select(o => o.tag));
        Run("Horizontal=1");
        // A Yellow and a Blue floor meet only from x 1 to 3, where the x 2 pieces overlap.
        Assert.Equal(new[] { "Yellow", "Blue" }, input.UnderMyFeet.Select(o => o.tag));
    }

    [Fact]
    public void RequestedColourFadesInThenTakesOverAndTheOldFadesOut()
    {
        Begin(YellowSeed);
        Run("Horizontal=1", 6);
        Run("Blue");
        Run("");
        // One frame after the request, the new colour is only part of the way through its fade in.
        Assert.InRange(Program.Opacity("Blue"), 0.1f, 0.9f);
        Run("", 4);
        Assert.Equal(EGameState.Blue, Manager.GameState);
        Assert.Equal("Blue", Player.GetComponent<Renderer>().material.name);
        AssertWalls("Blue", true);
        AssertWalls("Yellow", false);
        Run("", 5);
        Assert.Equal(0, Program.Opacity("Yellow"), 0.001f);
    }

    [Fact]
    public void SwitchCompletingOnTheCurrentColourIsCancelled()
    {
        Begin(YellowSeed);
        Run("Blue");
        Run("", 5);
        Assert.Equal(EGameState.Yellow, Manager.GameState);
        AssertWalls("Blue", false);
        Run("", 5);
        Assert.Equal(0, Program.Opacity("Blue"), 0.001f);
    }

    [Fact]
    public void OnAJunctionTheSwitchWaitsWithItsWallsOffAndIgnoresRequestsUntilSteppedOff()
    {
        Begin(YellowSeed);
        Run("Horizontal=1", 2);
        Run("Blue");
        Run("", 5);
        Assert.Equal(EGameState.Yellow, Manager.GameState);
        // Over the x 2 junction, the switch halts with the wall of every underfoot piece turned
        // off.
        Assert.All(Manager.InputController.UnderMyFeet, piece => Assert.False(WallOn(piece)));
        Run("Red");
        Run("");
        Assert.Equal(0, Program.Opacity("Red"));
        Run("Horizontal=1", 4);
        Run("");
        Assert.Equal(EGameState.Blue, Manager.GameState);
    }

    [Fact]
    public void RequestsForTheCurrentColourOrDuringAFadeOutAreIgnored()
    {
        Begin(YellowSeed);
        Run("Yellow");
        Run("");
        Assert.Equal(1, Program.Opacity("Yellow"));
        Run("Blue");
        Run("", 5);
        Run("Red");
        Run("");
        Assert.Equal(0, Program.Opacity("Red"));
    }

    [Fact]
    public void PendingSwitchOverNothingLogsAndWaits()
    {
        Begin(YellowSeed);
        Run("Vertical=1", 4);
        Run("Blue");
        // Four frames of Vertical=1 take the player off the floors, which span z -1 to 1, so the
        // pending switch has nothing under it.
        Assert.Contains("Standing on nothing", Logged("", 6));
        Assert.Equal(EGameState.Yellow, Manager.GameState);
    }

    [Fact]
    public void FinishAloneEndsTheLevelAndReturnsToTheTitle()
    {
        Begin(BlueSeed);
        // These are kept before the level ends, because after the load back to the title the
        // Manager and Camera.main lookups no longer reach them.
        var manager = Manager;
        var camera = Camera.main;
        Run("Horizontal=5");
        Run("");
        Assert.Equal(EGameState.Blue, manager.GameState);
        Run("Horizontal=1");
        Run("Horizontal=1");
        Assert.Equal(EGameState.GameOver, manager.GameState);
        // x 7.6 lies within Finish's floor (x 7 to 9) and past Green's (x 5 to 7), so only Finish
        // is underfoot.
        Assert.Equal(7.6f, manager.InputController.transform.position.x, 0.001f);
        Run("");
        // The old camera object can still be read after its scene list has been replaced.
        Assert.Equal(manager.CameraZoomOutSize, camera.orthographicSize);
        Assert.Equal(0, Application.loadedLevel);
    }

    [Fact]
    public void CameraFollowsThePlayersXAndZAtItsDistance()
    {
        Begin(YellowSeed);
        Run("Horizontal=1 Vertical=1");
        Run("");
        var camera = Camera.main.GetComponent<CameraFollow>();
        // The camera sits over the player's x and z, with its y at the follow distance.
        Assert.Equal(new Vector3(Player.position.x, camera.Distance, Player.position.z), camera.transform.position);
    }

    [Fact]
    public void WalkingIntoTheTriggerPlaysItsSoundAndTurnsItsBoxOff()
    {
        Begin(YellowSeed);
        var trigger = Object.FindObjectOfType<AudioTriggerScript>();
        Assert.False(trigger.audio.isPlaying);
        // One frame of Horizontal=9 carries the player from Yellow's start at x 0 into the
        // trigger's box, which spans x 5 to 7.
        Run("Horizontal=9");
        Assert.True(trigger.audio.isPlaying);
        Assert.False(trigger.GetComponent<BoxCollider>().enabled);
    }
}
