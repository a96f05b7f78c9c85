using UnityEngine;

public class AudioTriggerScript : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnTriggerEnter(Collider other) {
        // Plays once per trigger: the box collider is disabled right after, so later entries never
        // fire again.
        audio.Play();
        var box = GetComponent<BoxCollider>();
        box.enabled = false;
    }
}
