using UnityEngine;

public class CameraFollow : MonoBehaviour {

    GameObject _player;

	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
        // The player is instantiated by GameManager at start, so it may not exist yet; retry each
        // frame until found.
        if(_player == null) {
            _player = GameObject.FindGameObjectWithTag("Player");
            return;
        }

        // Distance is the camera height; only x and z track the player.
        transform.position = new Vector3(_player.transform.position.x, Distance, _player.transform.position.z);
	}

    public int Distance = 10;
}
