/*
 * Drives a camera and audio listener found on this object or its children, and attaches them to a
 * model's front or back camera mount. Awake switches both off. openCamera parents this object
 * under the chosen mount and enables the camera, and closeCamera detaches it and disables both.
 * The listener is on only while smallSize is false, and setfpsCamera sets that flag from the
 * viewport.
 */
using UnityEngine;

public class FPSCamera : MonoBehaviour
{
    ModelCameraTarget target = null;
    ModelBackCameraTarget targetback = null;
    internal Camera cam;
    AudioListener camlistener;
    public bool smallSize = true;
    void Awake()
    {
        cam = GetComponentInChildren<Camera>();
        cam.enabled = false;
        camlistener = GetComponentInChildren<AudioListener>();
        camlistener.enabled = false;
        smallSize = true;
    }

    public Camera getFPSCamera()
    {
        return cam;
    }
    public bool getStatus()
    {
        return cam.enabled;
    }

    public void setAudioListener(bool input)
    {
        camlistener.enabled = input;
    }
    /// <summary>
    /// Only the exact rectangle (0, 0, 1, 1) counts as full screen. A rectangle such as (0, 0, 0.5,
    /// 1) keeps the listener off.
    /// </summary>
    public void setfpsCamera(float x, float y, float w, float h)
    {
        cam.rect = new Rect(x, y, w, h);

        //全屏显示
        if (x == 0 && y == 0 && w == 1 && h == 1)
        {
            camlistener.enabled = true;
            smallSize = false;
        }
        else
        {
            camlistener.enabled = false;
            smallSize = true;
        }
    }

    public void setfpsCameraRotation(float p, float a)
    {
        transform.localRotation = Quaternion.Euler(p, a, 0.0f);
    }

    /// <summary>
    /// num 1 uses ModelCameraTarget and num 2 uses ModelBackCameraTarget. Any other value, or a
    /// model without that component, leaves the camera enabled but unparented at the world origin.
    /// </summary>
    public void openCamera(GameObject fpsModelInstance,int num)
    {
        if (num == 1)
        {
            target = fpsModelInstance.GetComponentInChildren<ModelCameraTarget>();
        }else if (num == 2)
        {
            targetback = fpsModelInstance.GetComponentInChildren<ModelBackCameraTarget>();
        }
 
        Debug.Log("openCamera");
        // Resetting first drops any pose left from a previous mount.
        transform.SetParent(null);
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;
        if(num==1)
        {
            if (target != null)
                transform.SetParent(target.transform, false);
        }else if(num==2)
        {
            if (targetback != null)
                transform.SetParent(targetback.transform, false);
        }
      
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;

        cam.enabled = true;
        if (smallSize)
            camlistener.enabled = false;
        else
            camlistener.enabled = true;
    }

    public void closeCamera()
    {
        target = null;
        targetback = null;
        transform.SetParent(null);
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;

        cam.enabled = false;
        camlistener.enabled = false;
    }
}
