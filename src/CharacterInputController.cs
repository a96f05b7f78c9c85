/*
 * Each frame, reads player input to move and turn the character, sends color-button presses to the
 * GameManager as state requests, and records which tile objects lie beneath the character for the
 * manager to inspect. Start registers this component with the manager and applies the manager's
 * current color, so the manager must already have chosen its state; the manager calls
 * GameStateChanged back whenever the color switches.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharacterInputController : MonoBehaviour
{
    private CharacterController _controller;
    private GameManager _manager;

    void Start()
    {
        UnderMyFeet = new List<GameObject>();

        _controller = GetComponent<CharacterController>();
        _manager = FindObjectOfType<GameManager>();
        if(_manager == null) {
            Debug.LogError("Couldn't find GameManager.");
        }

        // The manager reads UnderMyFeet through this reference and calls GameStateChanged on it
        // when the color switches.
        _manager.InputController = this;

        transform.forward = Vector3.back;

        GameStateChanged(_manager.GameState);
    }

    /// <summary>
    /// Rebuilt every Update: holds the parent object of each collider hit within 5 units straight
    /// below, so standing across two overlapping tiles yields two entries.
    /// </summary>
    public IList<GameObject> UnderMyFeet { get; private set; }
    public float Acceleration = 6.0f;
    private Vector3 moveDirection = Vector3.zero;

    public Material Red;
    public Material Green;
    public Material Yellow;
    public Material Blue;

    /// <summary>
    /// Tints the first child mesh with the material for the given color; GameOver matches no case
    /// and leaves the material as it is.
    /// </summary>
    public void GameStateChanged(EGameState newGameState)
    {
        var renderer = GetComponentInChildren<MeshRenderer>();

        switch (newGameState)
        {
            case EGameState.Blue:
                renderer.material = Blue;
                break;

            case EGameState.Yellow:
                renderer.material = Yellow;
                break;

            case EGameState.Red:
                renderer.material = Red;
                break;

            case EGameState.Green:
                renderer.material = Green;
                break;
        }
    }

    void Update()
    {
        if(_manager.GameState == EGameState.GameOver ) {
            return;
        }

        // Get direction from Axis
        moveDirection = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

        // If there is some input
        if (moveDirection != Vector3.zero)
        {
            // Look torwards movement direction
            transform.forward = Vector3.Normalize(moveDirection);
            
            // Move the controller in those directions
            _controller.Move(moveDirection * Time.deltaTime * Acceleration);
        }

        if(Input.GetButtonDown("Yellow")) {
            _manager.GameStateRequest(EGameState.Yellow);
        }

        if(Input.GetButtonDown("Blue")) {
            _manager.GameStateRequest(EGameState.Blue);
        }

        if(Input.GetButtonDown("Green")) {
            _manager.GameStateRequest(EGameState.Green);
        }

        if(Input.GetButtonDown("Red")) {
            _manager.GameStateRequest(EGameState.Red);
        }

        // Cleared first so the list reflects only this frame; with nothing below it stays empty,
        // which GameManager reports as standing on nothing.
        UnderMyFeet.Clear();
        Ray ray = new Ray(transform.position, Vector3.down);

        if (Physics.Raycast(ray, 5.0f))
        {
            RaycastHit[] hits = Physics.RaycastAll(ray, 5.0f);
            foreach (RaycastHit hit in hits)
            {
                UnderMyFeet.Add(hit.collider.transform.parent.gameObject);
            }


        }
    }
}
