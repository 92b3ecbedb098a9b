/*
 * Keeps the Vuforia cameras in continuous autofocus, asking for it again on each new touch. When
 * the video background configuration changes, it rewrites each camera's projection matrix so
 * entries near zero become exactly zero.
 */
using UnityEngine;
using Vuforia;


public class FixProjectionMatrix : MonoBehaviour, IVideoBackgroundEventHandler
{
    Camera[] mCameras;
    float fov = 35.40146f; //default 35.40146

    void setFOV(string input)
    {
        // Parses with the device's current culture, so the decimal separator in the input must
        // match the locale.
        float fov2 = float.Parse(input);
        fov = fov2;
    }

    // Use this for initialization
    void Start()
    {
        // The cameras are collected once here, and the projection fix only walks this array.
        mCameras = VuforiaBehaviour.Instance.GetComponentsInChildren<Camera>();
        CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            // A held finger asks for focus only once, in the Began phase.
            if (touch.phase == TouchPhase.Began)
            {
                CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
            }
        }
    }

    public void OnVideoBackgroundConfigChanged()
    {
        foreach (Camera camera in mCameras)
        {
            Matrix4x4 proj = camera.projectionMatrix;
            // The indexer covers all 16 entries. For example, 3e-7 becomes 0, while 1e-6 is kept.
            for (int j = 0; j < 16; j++)
            {
                /* zero out small values */
                if (Mathf.Abs(proj[j]) < 0.000001)
                {
                    proj[j] = 0;
                }
            }
            camera.projectionMatrix = proj;
        }
    }

}
