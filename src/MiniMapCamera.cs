/*
 * Moves a child camera to follow a target across the ground while keeping its own height, and
 * exposes its ortho size and on/off state; the size read in Awake stays available for restoring.
 */
using UnityEngine;

public class MiniMapCamera : MonoBehaviour {

    internal Camera cam;
    private float initSize; 
    private Transform target;
	// Use this for initialization
	void Awake () {
        this.cam = this.GetComponentInChildren<Camera>();
        this.initSize = this.cam.orthographicSize;
        this.target = null;
	}
	
    public bool getStatus(){
        return this.cam.enabled;
    }
    public void setCameraSize(float s){
        this.cam.orthographicSize = s;
    }
    public float getCameraSize(){
        return this.cam.orthographicSize;
    }
    public float getInitCameraSize(){
        return this.initSize;
    }


    public void setTarget(Transform t){
        this.target = t;
    }

	// Update is called once per frame
	void Update () {
        if(this.cam.enabled){
        if(this.target != null){
            // Only x and z follow the target, and only while the camera is enabled.
            this.transform.position = new Vector3(this.target.position.x, this.transform.position.y, this.target.position.z);
        }
        }
	}

    public void openCamera(){
        this.cam.enabled = true;
    }
    public void closeCamera(){
        this.cam.enabled = false;
    }
	
}
