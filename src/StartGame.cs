using UnityEngine;

public class StartGame : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	    // Any held key or mouse button starts the game scene at build index 1.
	    if(Input.anyKey) {
            Application.LoadLevel(1);
        }
	}
}
