/*
 * Runs a color-switching puzzle in which objects tagged Yellow, Blue, Green and Red form layers,
 * and only the current color's layer is visible with its Wall colliders enabled. Start hides every
 * layer, picks a random starting color and spawns the player on its start marker. A request from
 * CharacterInputController fades the requested layer in; once the player stands on a single tile,
 * either the old layer fades out and the state switches, or the requested layer fades back out if
 * that tile has the current color. Standing on a lone Finish tile ends the game with a camera
 * zoom.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Flags]
public enum EGameState {
    Green,
    Red,
    Blue,
    Yellow,
    GameOver
}

public class GameManager : MonoBehaviour
{
    public float CameraZoomOutSize = 15.0f;
    public float CameraZoomSpeed = 5.0f;
    GameObject[] _yellow;
    GameObject[] _blue;
    GameObject[] _green;
    GameObject[] _red;
    GameObject[] _spawn;
    GameObject[] _gameOver;
    public GameObject Player;
    /// <summary>
    /// Request flags: pending is set by GameStateRequest and cleared once Update decides the
    /// switch; fade-in and fade-out move _opacityFadingState between 0 and 1 for _fadingGameState's
    /// layer.
    /// </summary>
    bool _gameStatePending = false;
    bool _gameStateFadeIn = false;
    bool _gameStateFadeOut = false;
    EGameState _fadingGameState;
    float _opacityFadingState;
    public float StateTransitionVelocity = 0.0f;
    EGameState _pendingState;
    float _cameraStartSize;
    float _cameraLerp;

    void Start()
    {   
        _yellow = GameObject.FindGameObjectsWithTag("Yellow");
        _blue = GameObject.FindGameObjectsWithTag("Blue");
        _green = GameObject.FindGameObjectsWithTag("Green");
        _red = GameObject.FindGameObjectsWithTag("Red");
        _gameOver = GameObject.FindGameObjectsWithTag("Finish");

        ChangeGameStateOpacity(EGameState.Blue, 0);
        ChangeGameStateOpacity(EGameState.Green, 0);
        ChangeGameStateOpacity(EGameState.Red, 0);
        ChangeGameStateOpacity(EGameState.Yellow, 0);

        SwitchColliders(_yellow, false);
        SwitchColliders(_blue, false);
        SwitchColliders(_red, false);
        SwitchColliders(_green, false);

        // Unity's integer Range excludes the upper bound, so only 0, 1 or 2 occur and the game
        // never starts on Green.
        int random = Random.Range(0, 3);

        GameObject spawn = null;

        switch (random) {
            case (0):
                spawn = GameObject.FindGameObjectWithTag("StartYellow");
                GameState = EGameState.Yellow;
                SwitchColliders(_yellow, true);
                ChangeGameStateOpacity(EGameState.Yellow, 1);
                break;
            case (1):
                spawn = GameObject.FindGameObjectWithTag("StartBlue");
                GameState = EGameState.Blue;
                SwitchColliders(_blue, true);
                ChangeGameStateOpacity(EGameState.Blue, 1);
                break;
            case (2):
                spawn = GameObject.FindGameObjectWithTag("StartRed");
                GameState = EGameState.Red;
                SwitchColliders(_red, true);
                ChangeGameStateOpacity(EGameState.Red, 1);
                break;
        }

        // Only x and z come from the spawn marker; the height is fixed at 0.5.
        var pos = new Vector3(spawn.transform.position.x, 0.5f, spawn.transform.position.z);

        Instantiate(Player, pos, new Quaternion(0f, 0.7f, -0.7f, 0f));

        // Kept as the starting size for the zoom in DoGameOver.
        _cameraStartSize = Camera.main.orthographicSize;
    }

    void Update()
    {
        // InputController stays null until CharacterInputController registers itself in its Start,
        // which may come after this Update; any exception skips the finish check for that frame.
        try
        {
            if (InputController.UnderMyFeet.Count == 1 &&
                InputController.UnderMyFeet[0].tag == "Finish")
            {
                GameState = EGameState.GameOver;
            }
        }
        catch (System.Exception)
        {
        }

        if(GameState == EGameState.GameOver) 
        {
            DoGameOver();
            return;
        }

        if (_gameStateFadeIn)
        {
            // Opacity rises by StateTransitionVelocity per second; with 2, the layer goes from 0
            // to fully opaque in half a second.
            _opacityFadingState += Time.deltaTime * StateTransitionVelocity;
            ChangeGameStateOpacity(_fadingGameState, _opacityFadingState);
            if (_opacityFadingState >= 1)
            {
                _gameStateFadeIn = false;
                // Only once the fade completes do the requested layer's walls become solid and
                // _pendingState receive the requested color, which the pending block below relies
                // on.
                SwitchColliders(GetColoredGameObjects(_fadingGameState), true);
                _pendingState = _fadingGameState;

                _opacityFadingState = 1;

                // When the player stands across several tiles, each of the current or requested
                // color, the walls of those tiles are disabled again.
                if (InputController.UnderMyFeet.Count > 1 && CheckColorPendingStateAndJunctionColors())
                {
                    SwitchColliders(InputController.UnderMyFeet, false);
                }

            }
        }

        if (_gameStateFadeOut)
        {
            _opacityFadingState -= Time.deltaTime * StateTransitionVelocity;
            ChangeGameStateOpacity(_fadingGameState, _opacityFadingState);
            if (_opacityFadingState <= 0)
            {
                _gameStateFadeOut = false;
                SwitchColliders(GetColoredGameObjects(_fadingGameState), false);

                _opacityFadingState = 0;
            }
        }

        // The decision waits until fade-in has ended and the player stands on exactly one tile;
        // with two or more it retries next frame.
        if (_gameStatePending 
            && !_gameStateFadeIn)
        {
            if (InputController.UnderMyFeet.Count >= 2)
            {
                return;
            }

            if (InputController.UnderMyFeet.Count == 0)
            {
                Debug.LogError("Standing on nothing");
                return;
            }

            _gameStateFadeOut = true;
            _gameStatePending = false;

            // Defaults to Green, so a tile carrying none of the four color tags counts as Green.
            var underMyFeetColor = EGameState.Green;
            switch (InputController.UnderMyFeet[0].tag)
            {
                case "Yellow":
                    underMyFeetColor = EGameState.Yellow;
                    break;

                case "Blue":
                    underMyFeetColor = EGameState.Blue;
                    break;

                case "Red":
                    underMyFeetColor = EGameState.Red;
                    break;

                case "Green":
                    underMyFeetColor = EGameState.Green;
                    break;
            }

            // Example: state Red, Blue requested. On a Red tile, Blue fades out and the state
            // stays Red; on a Blue tile, Red fades out, the state becomes Blue and the player is
            // recolored.
            if(underMyFeetColor == GameState) {
                _fadingGameState = _pendingState;
            }
            else
            {
                _fadingGameState = GameState;
                GameState = _pendingState;
                InputController.GameStateChanged(GameState);
            }

            SwitchColliders(GetColoredGameObjects(_fadingGameState), false);
            SwitchColliders(GetColoredGameObjects(GameState), true);
        }
    }

    /// <summary>
    /// True when every object under the player is tagged with the current or the requested color;
    /// an empty list also gives true.
    /// </summary>
    bool CheckColorPendingStateAndJunctionColors()
    {
        foreach (var item in InputController.UnderMyFeet)
        {
            if (item.tag != GameStateToTag(this.GameState) && 
                item.tag != GameStateToTag(_pendingState))
                {
                    return false;
                }
        }
        return true;
    }

    /// <summary>
    /// Only MeshColliders tagged Wall under each object are toggled; other colliders keep their
    /// state.
    /// </summary>
    void SwitchColliders(IEnumerable<GameObject> gameObjects, bool enable)
    {
        foreach (var obj in gameObjects)
        {
            var colliders = obj.GetComponentsInChildren<MeshCollider>();
            foreach (var col in colliders)
            {
                if (col.tag == "Wall")
                {
                    col.enabled = enable;
                }
            }
        }
    }

    /// <summary>
    /// Lets states be compared with object tags; GameOver has no color and returns string.Empty.
    /// </summary>
    public static string GameStateToTag(EGameState gameState)
    {
        switch (gameState)
        {
            case EGameState.Blue:
                return "Blue";

            case EGameState.Yellow:
                return "Yellow";

            case EGameState.Red:
                return "Red";

            case EGameState.Green:
                return "Green";

            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Returns the arrays gathered in Start; GameOver matches no case and yields null.
    /// </summary>
    GameObject[] GetColoredGameObjects(EGameState gameState)
    {
        GameObject[] gameObjects = null;
        switch (gameState)
        {
            case EGameState.Yellow:
                gameObjects = _yellow;
                break;

            case EGameState.Blue:
                gameObjects = _blue;
                break;

            case EGameState.Green:
                gameObjects = _green;
                break;

            case EGameState.Red:
                gameObjects = _red;
                break;
        }
        return gameObjects;
    }

    /// <summary>
    /// Sets the first child Renderer of each object to white with the given alpha, so 0 hides a
    /// layer and 1 shows it fully; reading material gives each renderer its own instance, so the
    /// shared asset is untouched.
    /// </summary>
    void ChangeGameStateOpacity(EGameState gameState, float opacity)
    {
        GameObject[] gameObjects = GetColoredGameObjects(gameState);

        foreach (GameObject g in gameObjects)
        {
            var renderer = g.GetComponentInChildren<Renderer>();
            renderer.material.color = new Color(1, 1, 1, opacity);
        }
    }

    /// <summary>
    /// Ignored while a fade runs, when the color is already current, or while a request is pending,
    /// so only one switch is in progress at a time; otherwise starts the fade-in of the requested
    /// layer from 0.
    /// </summary>
    public void GameStateRequest(EGameState requestedState)
    {
        if (_gameStateFadeIn || _gameStateFadeOut)
        {
            return;
        }

        if (requestedState == GameState)
        {
            return;
        }

        if(_gameStatePending) {
            // Already has a request pending
            return;
        }

        _gameStatePending = true;
        _fadingGameState = requestedState;

        _gameStateFadeIn = true;
        _gameStateFadeOut = false;
        _opacityFadingState = 0;
    }

    public EGameState GameState { get; private set; }
    public CharacterInputController InputController { get; set; }

    /// <summary>
    /// Runs every frame once the state is GameOver: the lerp factor grows by CameraZoomSpeed per
    /// second, so with 5 the camera reaches CameraZoomOutSize after 0.2 seconds and scene 0 is
    /// loaded.
    /// </summary>
    void DoGameOver() {
        _cameraLerp += Time.deltaTime * CameraZoomSpeed;
        Camera.main.orthographicSize = Mathf.Lerp(_cameraStartSize, CameraZoomOutSize, _cameraLerp);
        if(_cameraLerp >= 1) {
            Application.LoadLevel(0);
        }
    }
}
