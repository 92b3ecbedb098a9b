// The Unity scene file's part: builds the objects that the scene holds and that the scripts find
// by name or by component, and points the persistent data path at the data folder. The tests
// build their scene with this same code.
using UnityEngine;
using Vuforia;

public static class Scene
{
    /// <summary>
    /// Empties the engine, sets Application.persistentDataPath to dataPath and builds the scene.
    /// Does not step the player loop. Returns the AR camera, the object the app sends its
    /// messages to.
    /// </summary>
    public static GameObject Build(string dataPath)
    {
        PlayerLoop.Reset();
        Application.persistentDataPath = dataPath;

        // Children and their components come before the components that look them up.
        GameObject arCamera = Make("ARCamera", null);
        arCamera.tag = "MainCamera";
        Make("Spotlight", arCamera).AddComponent<Light>();
        GameObject weapons = Make("Weapons", arCamera);
        for (int i = 1; i <= 2; i++) {
            GameObject weapon = Make("Weapon" + i, weapons);
            weapon.AddComponent<AudioSource>();
            weapon.AddComponent<Animator>();
        }
        weapons.AddComponent<WeaponManager>();
        arCamera.AddComponent<Camera>();
        arCamera.AddComponent<AudioListener>();
        arCamera.AddComponent<VuforiaBehaviour>();
        arCamera.AddComponent<FixProjectionMatrix>();

        GameObject planeFinder = Make("Plane Finder", null);
        planeFinder.AddComponent<PlaneFinderBehaviour>();
        planeFinder.AddComponent<RestartSlam>();

        GameObject fpsCamera = Make("FPS Camera", null);
        GameObject fpsView = Make("Camera", fpsCamera);
        fpsView.AddComponent<Camera>();
        fpsView.AddComponent<AudioListener>();
        Make("Spotlight2", fpsCamera).AddComponent<Light>();
        fpsCamera.AddComponent<FPSCamera>();

        Make("ARCameraIcon", null);
        GameObject miniMap = Make("MiniMapCamera", null);
        miniMap.AddComponent<Camera>();
        miniMap.AddComponent<MiniMapCamera>();
        Make("Plane", null);
        GameObject sun = Make("Directional Light", null);
        sun.AddComponent<Light>();
        sun.AddComponent<DirectionalLight>();

        // The scene links the three preload objects to the camera script's fields.
        CameraCSharp cam = arCamera.AddComponent<CameraCSharp>();
        cam.obj1 = Make("Preload_HummerTransform", null);
        cam.obj2 = Make("Preload_BMWX5", null);
        cam.obj3 = Make("Preload_F35", null);
        return arCamera;
    }

    static GameObject Make(string name, GameObject parent)
    {
        GameObject obj = new GameObject(name);
        if (parent != null)
            obj.transform.SetParent(parent.transform, false);
        return obj;
    }
}
