using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Drives the example's scenes through the stand-in's frame loop; one class, so one test
/// at a time.</summary>
public class GameTests
{
    const int RedSeed = 0, YellowSeed = 1, BlueSeed = 5;

    public GameTests() => Program.Setup();

    static GameManager Manager => Object.FindObjectOfType<GameManager>();
    static Transform Player => Manager.InputController.transform;

    static void Run(string line, int frames = 1)
    {
        for (int i = 0; i < frames; i++)
            Program.Frame(line);
    }

    /// <summary>A key on the title, then a frame that starts the level and one that starts the player.</summary>
    static void Begin(int seed)
    {
        Random.seed = seed;
        Run("x");
        Run("", 2);
    }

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
        Object.Instantiate(Program.PlayerPrefab, Vector3.zero, new Quaternion(0, 0, 0, 1));
        Assert.Contains("Couldn't find GameManager.", Logged(""));
    }
}
