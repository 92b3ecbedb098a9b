/*
 * Loads a model prefab from an asset bundle file without blocking the frame, and switches car
 * driving on or off. The loader keeps its requests in the shared fields asynLoadRequest and
 * asynLoadObjectRequest, stores the prefab and bundle on the ModelInfo, reports progress "1", and
 * creates the model only if a prefab was found. Starting to drive a car plays its start sound
 * first and then hands the object to startDrivingObject.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Timers;
using System.Runtime.CompilerServices;
using System.Net.Sockets;

public partial class CameraCSharp : MonoBehaviour
{
    IEnumerator asynLoadModel(string bname, ModelInfo info, string[] inputs)
    {
        Debug.Log("asynLoadModel");
        // The request sits in a shared field while loading and is cleared once both loads finish.
        asynLoadRequest = AssetBundle.LoadFromFileAsync(bname);
        yield return asynLoadRequest;
        AssetBundle bundle = asynLoadRequest.assetBundle;
        // A bundle file that cannot be read gives no bundle, and so no prefab.
        if (bundle != null)
        {
            asynLoadObjectRequest = bundle.LoadAssetAsync<GameObject>(info.objectName);
            yield return asynLoadObjectRequest;
            info.loadObject = asynLoadObjectRequest.asset as GameObject;
            info.loadBundle = bundle;
            // Unload(false) drops the bundle's file data but keeps the assets already loaded from
            // it, so the prefab stays usable.
            bundle.Unload(false);
        }
        asynLoadRequest = null;
        asynLoadObjectRequest = null;
        Resources.UnloadUnusedAssets();
        setLoadProgess("1");
        if (info.loadObject != null)
        {
            setModelInfo(info.name);
            createModel(info.name, inputs);
        }
        GC.Collect();
    }

    IEnumerator setDrivingObject(string input)
    {
        Debug.Log("setDrivingObject with index " + input);
        // Int32.Parse throws on text that is not an integer, so a bad command ends the coroutine
        // before any state changes.
        int index = Int32.Parse(input);

        // "-1" stops driving. The car's current position and Euler rotation are copied into its
        // ObjectInfo and applied through updateModelTransform, so it stays where it was driven.
        if (index == -1)
        {
            // Indexes, including drivingObject, are positions in the current scene's object list.
            ObjectInfo[] objs = scenes[curScene].ToArray();
            ObjectInfo info = objs[drivingObject];


            info.positionx = info.instanceObject.transform.position.x;
            info.positiony = info.instanceObject.transform.position.y;
            info.positionz = info.instanceObject.transform.position.z;

            info.rotationx = info.instanceObject.transform.eulerAngles.x;
            info.rotationy = info.instanceObject.transform.eulerAngles.y;
            info.rotationz = info.instanceObject.transform.eulerAngles.z;
            info.isCarDriving = false;
            updateModelTransform(info, drivingObject);

            if (carAudio != null)
                carAudio.m_StartedCar = false;
            drivingObject = -1;
            // Zero input is sent before the reference is dropped, so the car is not left with old
            // steering or throttle.
            drivingCar.setUserControl(0f, 0f, 0f, 0f);
            drivingCar = null;

            carAudio = null;
        }
        else
        {
            ObjectInfo[] objs = scenes[curScene].ToArray();
            ObjectInfo info = objs[index];
            Component[] audioList = info.instanceObject.GetComponentsInChildren(typeof(AudioSource));

            AudioSource drivingAudio = null;
            if (audioList != null)
            {
                foreach (Component audio in audioList)
                {
                    AudioSource audioSource = (AudioSource)audio;
                    // If several sources match the name, the last one found is used.
                    if (audioSource.gameObject.name.Contains("CarStartDrivingAudio"))
                    {
                        drivingAudio = audioSource;
                    }
                }
                if (drivingAudio != null && !drivingAudio.isPlaying)
                    drivingAudio.Play();
            }

            // With a start sound present the wait is 1 second, so control begins after the sound
            // starts. Without one the wait is 0.01 seconds.
            float waitTime = 0.01f;
            if (drivingAudio != null)
                waitTime = 1f;
            yield return new WaitForSeconds(waitTime);

            startDrivingObject(info, index);
        }
    }
}
