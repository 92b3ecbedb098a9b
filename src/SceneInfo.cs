using UnityEngine;

/// <summary>
/// State of one scene slot: the multi-plane model placed in it, the plane the camera stands on,
/// and the scene set loaded into it.
/// </summary>
public class SceneInfo {
    //multi-plane model
    public bool multiPlane;
    public float curPlaneY;
    public int curPlaneIndex;
    public string mpModelName;
    //base pose of the multi-plane model, for the planes' x/z offsets
    public float objposx;
    public float objposz;
    public float objroty;

    //scene set
    public bool sceneSetExist;
    public string sceneSetName;
    public string sceneSetDes;
    public string sceneSetPath;
    public string sceneUabversion;
    public string sceneLocType;
    public string sceneMode;
    public string sceneModeOrder;
    //group modes of a multi-plane scene set are laid out from this camera location and height
    public bool sceneMultiPlane;
    public Transform sceneCameraLocation;
    public float scenePlaneHeight;

    public SceneInfo() {
        // The same values dynamicUnloadModel restores when the multi-plane model is removed: no
        // model, ground at 0, no plane (-1), model name "empty".
        multiPlane = false;
        curPlaneY = 0.0f;
        curPlaneIndex = -1;
        mpModelName = "empty";
        objposx = 0.0f;
        objposz = 0.0f;
        objroty = 0.0f;

        // No scene set until dynamicLoadSceneSet or a save fills these.
        sceneSetExist = false;
        sceneSetName = null;
        sceneSetDes = null;
        sceneSetPath = null;
        sceneUabversion = null;
        sceneLocType = null;
        sceneMode = null;
        sceneModeOrder = null;
        sceneMultiPlane = false;
        sceneCameraLocation = null;
        scenePlaneHeight = 0.0f;
    }
}
