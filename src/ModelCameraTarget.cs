using UnityEngine;

/// <summary>
/// Empty component: it carries no behaviour, only its presence on an object.
/// </summary>
public class ModelCameraTarget : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
}
