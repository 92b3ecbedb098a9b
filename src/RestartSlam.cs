using UnityEngine;
using Vuforia;

/// <summary>
/// Sits on the Plane Finder and runs the SLAM session for the AR camera: Vuforia's positional
/// device tracker and, on top of it, smart terrain. The session's origin is the Plane Finder's own
/// position.
/// </summary>
public class RestartSlam : MonoBehaviour {
    //the AR camera this session serves
    private CameraCSharp cameraCSharp;

    public void setCameraCSharp(CameraCSharp c) {
        cameraCSharp = c;
    }

    /// <summary>
    /// The world position that the session's origin maps to.
    /// </summary>
    public Vector3 getInitPosition() {
        return transform.position;
    }

    public void startSlam() {
        // Smart terrain needs the device tracker, so that one starts first.
        startTracker(getDeviceTracker());
        startTracker(getSmartTerrain());
    }

    public void endSlam() {
        // The reverse order of startSlam.
        stopTracker(getSmartTerrain());
        stopTracker(getDeviceTracker());
    }

    /// <summary>
    /// Fly mode: the device tracker stops, so the camera no longer follows the phone.
    /// </summary>
    public void stopRotationTracker() {
        stopTracker(getDeviceTracker());
    }

    public void startRotationTracker() {
        startTracker(getDeviceTracker());
    }

    private static PositionalDeviceTracker getDeviceTracker() {
        if (TrackerManager.Instance == null)
            return null;
        return TrackerManager.Instance.GetTracker<PositionalDeviceTracker>();
    }

    private static SmartTerrain getSmartTerrain() {
        if (TrackerManager.Instance == null)
            return null;
        return TrackerManager.Instance.GetTracker<SmartTerrain>();
    }

    // A tracker that Vuforia does not hand out is left alone; a running one is not started twice.
    private static void startTracker(Tracker tracker) {
        if (tracker != null && !tracker.IsActive)
            tracker.Start();
    }

    private static void stopTracker(Tracker tracker) {
        if (tracker != null && tracker.IsActive)
            tracker.Stop();
    }
}
