/*
 * Turns text commands into changes to the AR camera script's shared state and to the helper
 * components it drives. Most methods parse a comma-separated string with float.Parse, int.Parse or
 * bool.Parse and then either set fields such as position, rotation and pitchOffset, keeping the
 * previous pose in lastPosition and lastRotation, or forward the values to fpsCameraOper,
 * miniMapCameraOper, RestartSlam or a vehicle or animal controller. The driving commands pick an
 * ObjectInfo from scenes[curScene] by index and record it in drivingObject while holding one
 * controller reference; index -1 releases it, and for most kinds the instance's transform is first
 * copied back into the ObjectInfo and passed to updateModelTransform. startSlam and endSlam must
 * pair up: the first offsets the scene objects and the ground, and the second rotates the objects
 * from their stored positions, moves the ground back and places the camera.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using Vuforia;
using UnityStandardAssets.Vehicles.Aeroplane;
using UnityStandardAssets.Vehicles.Car;
using MalbersAnimations;
using GercStudio.USK.Scripts;

public partial class CameraCSharp : MonoBehaviour {

	/// <summary>
	/// Takes "a,b,c": the first value becomes the Euler Y angle, the second plus pitchOffset
	/// becomes X, and the third becomes Z. For example, "10,20,30" with pitchOffset 5 gives Euler
	/// (25, 10, 30).
	/// </summary>
	private void setRotation(string input)
	{
		string[] splitArray = input.Split(",".ToCharArray(),3);
		float roll = float.Parse(splitArray[1])+pitchOffset;
		float pitch = float.Parse(splitArray[0]); 
		float yaw = float.Parse(splitArray[2]);
		// The old angles are copied before the overwrite, so lastRotation always trails rotation
		// by one call.
		lastRotation.eulerAngles = rotation.eulerAngles;
		rotation.eulerAngles = new Vector3(roll,pitch,yaw);
		// Only the first call after isFirst is false stores initAngle; after that the flag stays
		// true and later calls leave initAngle alone.
		if (!isFirst) {
			initAngle = float.Parse (splitArray[0]);
			isFirst = true;
		}
	}

	/// <summary>
	/// The fields arrive as x, z, y. The third field is height above the current scene's plane, so
	/// "1,2,3" with curPlaneY 0.5 gives position (1, 3.5, 2).
	/// </summary>
	private void setPosition(string input)
	{
		string[] splitArray = input.Split(",".ToCharArray(),3);
		float xpos = float.Parse(splitArray[0]);
		float ypos = float.Parse(splitArray[2])+sceneInfos[curScene].curPlaneY;
		float zpos = float.Parse(splitArray[1]);
		// lastPosition moves only when the position really changes, so a repeated identical
		// message keeps the older lastPosition.
		if (position.x != xpos || position.y != ypos || position.z != zpos) {
			lastPosition.Set(position.x,position.y,position.z);
			position.Set(xpos, ypos, zpos);
		}

	}

	private void setAnimationSpeed(string input)
	{
		float speed = float.Parse(input);
		animationSpeed = speed;
	}

	/// <summary>
	/// bool.Parse accepts "true" or "false" in any letter case and throws on anything else.
	/// </summary>
	private void isShowDebugToAndroid(string input)
	{
		bool isShow = bool.Parse (input);
		showDebugToAndroid = isShow;
	}

	private void setPitchOffset(string input)
	{
		// The local shadows the field of the same name, which is why the assignment needs this.
		float pitchOffset = float.Parse(input);
		this.pitchOffset=pitchOffset;
	}

	private void setHeight(string input)
	{
		// Height is measured from the current scene's plane, like the third field of setPosition,
		// and not from initHeight.
		float hpos = float.Parse (input)+sceneInfos[curScene].curPlaneY;
		if (position.y != hpos) {
			lastPosition.y = position.y;
			position.y = hpos;
		}
	}

	private void setPlaneHeight(string input)
	{
		// The split is only used in the comma branch. Without a comma only the height changes;
		// with one, the input is "height,x,z".
		string [] splitArray = input.Split(",".ToCharArray(),3); 
		if(input.Contains(",") == false) {
			float planeheight = float.Parse (input);
			lastPosition.y = position.y;
			// Here height is relative to initHeight, and unlike setHeight the transform is moved
			// at once instead of only updating the position field.
			position.y = initHeight + planeheight;
			transform.position = position;
		} else {
			float planeheight = float.Parse (splitArray [0]);

			float xpos = float.Parse (splitArray [1]);
			float zpos = float.Parse (splitArray [2]);

			lastPosition.y = position.y;
			lastPosition.x = position.x;
			lastPosition.z = position.z;

			position.y = initHeight + planeheight;
			position.x = xpos;
			position.z = zpos;
			transform.position = position;
		}

	}

	private void setInitHeight(string input)
	{
		float heightoffset = float.Parse (input);
		initHeight = heightoffset;
		// The plane finder gets the same height so that its plane sits at the camera's starting
		// height.
		planeFinder.GetComponent<PlaneFinderBehaviour> ().Height = initHeight;
	}

	/// <summary>
	/// Takes "w,x,y,z" and stores it with y and z swapped. For example, "0.7,0.1,0.2,0.3" becomes
	/// rotation (x 0.1, y 0.3, z 0.2, w 0.7).
	/// </summary>
	private void setRotationQuaternion(string input)
	{
		string[] splitArray = input.Split(",".ToCharArray(),4);
		float w = float.Parse(splitArray[0]);
		float x = float.Parse(splitArray[1]);
		float z = float.Parse(splitArray[3]);
		float y = float.Parse(splitArray[2]);
		lastRotation.Set (rotation.x,rotation.y,rotation.z,rotation.w);
		rotation.Set(x,z,y,w);
	}

	private void setSpotLight(string input)
	{
		// The AR spotlight is used while the FPS view is closed or shown small, and spotLight2
		// while it fills the screen. Only the exact words "open" and "close" act; anything else is
		// ignored.
		if (fpsCameraOper.getStatus () == false || fpsCameraOper.smallSize == true) {
			if (spotLight != null) {
				if (input == "open") {
					spotLight.SetActive (true);
				} else if (input == "close") {
					spotLight.SetActive (false);
				}
			}
		}else {
			if (spotLight2 != null) {
				if (input == "open") {
					spotLight2.SetActive (true);
				} else if (input == "close") {
					spotLight2.SetActive (false);
				}
			}
		}
	}

	private void getScreenShot(string input)
	{
		// The input string is used as the screenshot's file name.
		ScreenCapture.CaptureScreenshot(input);
	}

	private void openFPSCameraForTest(GameObject drivingObj)
	{
		// Takes an object directly instead of a scene index and always uses open type 1.
		fpsCameraOper.openCamera (drivingObj,1);
	}

	/// <summary>
	/// The input is ignored. Each call toggles the FPS view between a quarter-size inset at (0.67,
	/// 0.6) and the full screen, then retargets the minimap, which only follows the driven object
	/// at full size.
	/// </summary>
	private void changeFPSViewSize(string input) {
		if (fpsCameraOper.smallSize == false) {
			fpsCameraOper.setfpsCamera(0.67f,0.6f,0.25f,0.25f);
			fpsCameraOper.smallSize = true;
		}else {
			fpsCameraOper.setfpsCamera(0.0f,0.0f,1.0f,1.0f);
			fpsCameraOper.smallSize = false;
		}
		updateMiniMapCamera ();
	}

	private void changeFPSViewRotation(string input) {
		// Rotation commands are dropped while the view is small or while a human is driven.
		if (fpsCameraOper.smallSize == true)
			return;
		if (drivingHuman != null)
			return;
		string[] splitArray = input.Split (",".ToCharArray (), 2);
		float fh = float.Parse(splitArray[0]);
		float fv = float.Parse(splitArray[1]);
		// The input is "horizontal,vertical", but the setter receives vertical first.
		fpsCameraOper.setfpsCameraRotation (fv,fh);
	}

	private void setFPSCamera(string input) {
		// Takes four normalized values: x, y, width and height.
		string[] splitArray = input.Split (",".ToCharArray (), 4);
		float normalizedX = float.Parse (splitArray [0]);
		float normalizedY = float.Parse (splitArray [1]);
		float normalizedWidth = float.Parse (splitArray [2]);
		float normalizedHeight = float.Parse (splitArray [3]);
		fpsCameraOper.setfpsCamera(normalizedX,normalizedY,normalizedWidth,normalizedHeight);
	}

	private void openFPSCamera(string input) {
		string[] splitArray = input.Split (",".ToCharArray (), 2);

		// The log reads splitArray[1] before parsing, so both fields must be present even here.
		Debug.Log ("openFPSCamera with index " + input + " str[0] is " + splitArray [0] + " str[1] is" + splitArray [1]);
		int index = int.Parse (splitArray [0]);
		int opertype = int.Parse (splitArray [1]);

		// Index -1 means no object and returns, as does an index past the end of the current
		// scene's list.
		if (index == -1 || index >= scenes [curScene].ToArray ().Length)
			return;

		ObjectInfo[] objInfos = scenes [curScene].ToArray ();
		ObjectInfo objInfo = objInfos [index];
		fpsCameraOper.openCamera (objInfo.instanceObject,opertype);
	}

	private void closeFPSCamera() {
		fpsCameraOper.closeCamera ();
		// The minimap is retargeted after closing because the FPS view state decides its target.
		updateMiniMapCamera ();
	}

	/// <summary>
	/// The minimap follows the driven object only while the FPS view is open at full size and an
	/// object is being driven. Otherwise it targets one object at the origin rotated 90 degrees
	/// about X, which looks straight down.
	/// </summary>
	private void updateMiniMapCamera(){
		// drivingObject indexes the same scenes[curScene] list that the driving commands fill.
		if (fpsCameraOper.getStatus () == true && fpsCameraOper.smallSize == false) {
			ObjectInfo[] objInfos = scenes [curScene].ToArray ();
			if (drivingObject != -1) {
				ObjectInfo drivingObjInfo = objInfos [drivingObject];
				miniMapCameraOper.setTarget (drivingObjInfo.instanceObject.transform);
			}else {
				// One origin object is created lazily and then reused; each call resets its
				// position and rotation before using it.
				if (miniMapOrigin == null)
					miniMapOrigin = new GameObject ();
				miniMapOrigin.transform.position = new Vector3 (0, 0, 0);
				miniMapOrigin.transform.rotation = Quaternion.Euler (90, 0, 0);
				miniMapCameraOper.setTarget (miniMapOrigin.transform);
			}
		} else {
			if (miniMapOrigin == null)
				miniMapOrigin = new GameObject ();
			miniMapOrigin.transform.position = new Vector3 (0, 0, 0);
			miniMapOrigin.transform.rotation = Quaternion.Euler (90, 0, 0);
			miniMapCameraOper.setTarget (miniMapOrigin.transform);
		}
	}

	private void openMiniMapCamera(string input) {
		// The target is set before opening, so the minimap shows the right view from its first
		// frame.
		updateMiniMapCamera ();
		miniMapCameraOper.openCamera ();
	}

	private void closeMiniMapCamera(string input) {
		miniMapCameraOper.closeCamera ();
	}

	/// <summary>
	/// "big" adds 5 to the camera size and 0.5 to the icon scale. "small" undoes one step only
	/// while the size is above the initial size: from an initial 10, sizes go 15 then 10, and a
	/// further "small" returns at 10. Any other input is ignored.
	/// </summary>
	private void changeMiniMapCamera(string input) {
		float initSize = miniMapCameraOper.getInitCameraSize ();
		if (input.Equals("big")) {
			float newCameraSize = miniMapCameraOper.getCameraSize () + 5.0f;
			// Only the x scale is read, so the icon ends up with the same scale on all three axes.
			float oldLocalScale = arCameraIcon.gameObject.transform.localScale.x;
			Vector3 newLocalScale = new Vector3 (oldLocalScale + 0.5f, oldLocalScale + 0.5f, oldLocalScale + 0.5f);
			miniMapCameraOper.setCameraSize (newCameraSize);
			arCameraIcon.gameObject.transform.localScale = newLocalScale;
		}else if (input.Equals("small")) {
			if (miniMapCameraOper.getCameraSize () <= initSize)
				return;
			float newCameraSize = miniMapCameraOper.getCameraSize () - 5.0f;
			float oldLocalScale = arCameraIcon.gameObject.transform.localScale.x;
			Vector3 newLocalScale = new Vector3 (oldLocalScale - 0.5f, oldLocalScale - 0.5f, oldLocalScale - 0.5f);
			miniMapCameraOper.setCameraSize (newCameraSize);
			arCameraIcon.gameObject.transform.localScale = newLocalScale;
		}
	}

	private void startSlam()
	{
		Debug.Log ("ARCamera startSlam");
		// Nothing happens without SLAM support or while a session is already active.
		if (slamSupported == false) {
			return;
		}

		if(slamActive==true)
		{
			//Already slamActive;
		}else{
			//We need to change the X, Y, Z position of the object in each scene contain the Plane
			Vector3 initPosition = planeFinder.GetComponent<RestartSlam>().getInitPosition();
			// The offset runs from the plane finder's initial position to the camera's horizontal
			// position and the current plane height. For example, a camera at x 3 with the initial
			// x at 1 gives x 2, so an object stored at x 5 is placed at 3.
			float x = transform.position.x - initPosition.x;
			float y = sceneInfos[curScene].curPlaneY - initPosition.y;
			float z = transform.position.z - initPosition.z;

			// Objects are placed from their stored ObjectInfo positions, which are left unchanged
			// here, and objects with no instance are skipped.
			foreach (ObjectInfo objInfo in scenes[curScene]) {
				if (objInfo.instanceObject != null) {
					float newX = objInfo.positionx - x;
					float newY = objInfo.positiony - y;
					float newZ= objInfo.positionz - z;
					objInfo.instanceObject.transform.position = new Vector3(newX,newY,newZ);
				}
			}
			slamTrans = true;
			//Move the ground height
			float groundX = plane.transform.position.x;
			// The ground drops by the same vertical offset as the objects; endSlam raises it
			// again.
			float groundY = plane.transform.position.y - y;
			float groundZ = plane.transform.position.z;
			plane.transform.position = new Vector3 (groundX,groundY,groundZ);

			// RestartSlam gets the script reference before it is started.
			planeFinder.GetComponent<RestartSlam>().setCameraCSharp(this);
			planeFinder.GetComponent<RestartSlam>().startSlam ();
			slamActive =true;
		}
	}

	private void endSlam(string input)
	{
		Debug.Log ("ARCamera endSlam");
		if (slamSupported == false) {
			return;
		}
		
		// Only an active session is ended; otherwise the message is ignored.
		if (slamActive == false) {
			//Already slamActive;
		}else{
			// Six fields, in the order x, z, y, xdiff, zdiff, angle.
			string[] splitArray = input.Split(",".ToCharArray(),6);
			float x = float.Parse(splitArray[0]);
			float z = float.Parse(splitArray[1]);
			float y = float.Parse(splitArray[2]);
			float angle = float.Parse(splitArray[5]);
			float xdiff = float.Parse(splitArray[3]);
			float zdiff = float.Parse(splitArray[4]);

			foreach (ObjectInfo objInfo in scenes[curScene]) {
				if (objInfo.instanceObject != null) {
					// Rotation starts from the stored positions, not from the offset ones set by
					// startSlam, so that offset is dropped here.
					float newX = objInfo.positionx;
					float newY = objInfo.positiony;
					float newZ= objInfo.positionz;
					// Each stored XZ position is turned into polar form and rotated by angle. Acos
					// gives only 0 to 180 degrees, so the sign of z restores the lower half-plane.
					// For example, with (1,0) and angle 90, the length is 1 and the base angle is
					// 0, giving (0,1). A point on the axis (length 0) takes base angle 0 and stays.
					float length = Mathf.Sqrt(newX*newX + newZ*newZ);
					float newangle = (length == 0) ? 0 : Mathf.Acos(newX / length) * 180.0f / 3.1415926f;
					newangle = newangle* ((newZ < 0) ? (-1) : 1);
					float newangle2 = newangle + angle;
					newX = length * Mathf.Cos(newangle2 * 3.1415926f / 180.0f);
					newZ = length * Mathf.Sin(newangle2 * 3.1415926f / 180.0f);
					objInfo.instanceObject.transform.position = new Vector3(newX,newY,newZ);
					Vector3 origAngle = objInfo.instanceObject.transform.eulerAngles;
					// The object's yaw is reduced by the same angle that its position is turned
					// by, and the new values are written back so the stored state matches the
					// scene.
					Quaternion angleQuaternion = Quaternion.Euler(origAngle.x,origAngle.y-angle,origAngle.z);
					objInfo.instanceObject.transform.rotation = angleQuaternion;
					objInfo.positionx = newX;
					objInfo.positiony = newY;
					objInfo.positionz = newZ;

					objInfo.rotationx = origAngle.x;
					objInfo.rotationy = origAngle.y-angle;
					objInfo.rotationz = origAngle.z;

					// The object's list index is found again with IndexOf for
					// updateModelTransform.
					updateModelTransform(objInfo,scenes[curScene].IndexOf(objInfo));
					// In a multi-plane scene, the scene record copies the new pose of the object
					// whose model name matches mpModelName.
					if (sceneInfos [curScene].multiPlane) {
						if (objInfo.modelName.Equals (sceneInfos [curScene].mpModelName)) {
							sceneInfos [curScene].objposx = objInfo.positionx;
							sceneInfos [curScene].objposz = objInfo.positionz;
							sceneInfos [curScene].objroty = objInfo.rotationy;
						}
					}
				}
			}

			//Move the ground back
			float groundX = plane.transform.position.x;
			Vector3 initPosition = planeFinder.GetComponent<RestartSlam>().getInitPosition();
			// This reverses the lowering from startSlam as long as curPlaneY and the initial
			// position did not change in between.
			float groundY = plane.transform.position.y + (sceneInfos[curScene].curPlaneY - initPosition.y);
			float groundZ = plane.transform.position.z;
			plane.transform.position = new Vector3 (groundX,groundY,groundZ); 

			//Move camera
			float newCamX = xdiff + x;
			float newCamY = sceneInfos[curScene].curPlaneY + initHeight ;
			float newCamZ = zdiff + z;
			float camlength = Mathf.Sqrt(newCamX*newCamX + newCamZ*newCamZ);
			float camangle = Mathf.Acos(newCamX/ camlength) * 180.0f / 3.1415926f;
			camangle = camangle* ((newCamZ < 0) ? (-1) : 1);
			float cam_newangle2 = camangle + angle;
			newCamX = camlength * Mathf.Cos(cam_newangle2 * 3.1415926f / 180.0f);
			newCamZ = camlength * Mathf.Sin(cam_newangle2 * 3.1415926f / 180.0f);

			position = new Vector3(newCamX,newCamY,newCamZ);
			transform.position = position;
			// Both flags are cleared only here, so the next startSlam can run again.
			slamTrans = false;
			slamActive = false;
		}
	}

	private void stopSlam()
	{
		if (slamSupported == false) {
			return;
		}
		
		if(slamActive==false)
		{
		}else{
			// This only asks RestartSlam to end; slamActive stays set until endSlam(string) runs.
			planeFinder.GetComponent<RestartSlam>().endSlam();
		}
	}

	private void setFlyMode() {
		if (slamSupported == false) {
			return;
		}
		// Switching to fly mode stops the rotation tracker, and endFlyMode starts it again; both
		// are ignored without SLAM support.
		walkMode = false;
		planeFinder.GetComponent<RestartSlam>().stopRotationTracker();
	}

	private void endFlyMode() {
		if (slamSupported == false) {
			return;
		}
		walkMode= true;
		planeFinder.GetComponent<RestartSlam>().startRotationTracker();
	}

	/// <summary>
	/// An index selects an object to drive and -1 releases the current one. Releasing uses
	/// drivingObject as an array index, so a driven object must be set.
	/// </summary>
	private void setAnimalDrivingObject(string input) {
		int index = int.Parse(input);

		if (index == -1) {
			ObjectInfo []objInfos = scenes[curScene].ToArray();
			ObjectInfo drivingObjInfo = objInfos [drivingObject];
			// The live transform is copied back into the ObjectInfo before release so the stored
			// pose follows where the animal went.
			drivingObjInfo.positionx = drivingObjInfo.instanceObject.transform.position.x;
			drivingObjInfo.positiony = drivingObjInfo.instanceObject.transform.position.y;
			drivingObjInfo.positionz = drivingObjInfo.instanceObject.transform.position.z;
			drivingObjInfo.rotationx = drivingObjInfo.instanceObject.transform.eulerAngles.x;
			drivingObjInfo.rotationy = drivingObjInfo.instanceObject.transform.eulerAngles.y;
			drivingObjInfo.rotationz = drivingObjInfo.instanceObject.transform.eulerAngles.z;
			drivingObjInfo.isAnimalDriving = false;
			updateModelTransform (drivingObjInfo, drivingObject);
			drivingObject = -1;
			drivingAnimal.stop ();
			drivingAnimal = null;

		}else{
			//Get Driving AnimalUserControl
			ObjectInfo []objInfos = scenes[curScene].ToArray();
			ObjectInfo drivingObjInfo = objInfos [index];
			// The model entry is found by model name and decides where the controller is looked
			// for: on the object itself, or on a child whose name contains "Horse 2 Carriage
			// Right".
			ModelInfo modelinfo = (ModelInfo)models[drivingObjInfo.modelName];

			AnimalUserControl animalControl = null;

			if (modelinfo.animaldriving == true) {
				animalControl = drivingObjInfo.instanceObject.GetComponent<AnimalUserControl>();
			} else if (modelinfo.animalridedriving == true) {
				Component []animalControls = drivingObjInfo.instanceObject.GetComponentsInChildren(typeof(AnimalUserControl));
				if(animalControls != null)
				{
					foreach(Component comp in animalControls)
					{
						AnimalUserControl arc = (AnimalUserControl)comp;
						if(arc.gameObject.name.Contains("Horse 2 Carriage Right"))
						{
							animalControl = arc;
							break;
						}
					}
				}
			}

			//set Driving Animal
			if (animalControl != null) {
				Debug.Log ("set AnimalUserControl ");
				drivingObject = index;
				drivingAnimal = animalControl;
				drivingAnimal.start ();
				drivingAnimal.setAnimalSpeedLevel(2);
				drivingObjInfo.isAnimalDriving = true;
			}
		}
	}

	private void setAnimalMove(string input) {
		if (drivingAnimal != null) {
			// Takes "vertical,horizontal" and is ignored while no animal is driven.
			string [] splitArray = input.Split(",".ToCharArray(),2);
			float flnormalVertical = float.Parse (splitArray [0]);
			float flnormalHorizontal = float.Parse (splitArray [1]);
			drivingAnimal.setAnimalUserControl (flnormalVertical, flnormalHorizontal);
		}
	}

	private void setAnimalSpeedLevel(string input) {
		if (drivingAnimal != null) {
			int newLevel = int.Parse (input);
			drivingAnimal.setAnimalSpeedLevel (newLevel);
		}
	}

	/// <summary>
	/// Takes a count, a comma, then name and value pairs split by semicolons. For example,
	/// "2,Jump;true;Shift;false" splits into four pieces, giving Jump true and then Shift false.
	/// Names other than Jump, Shift and Action are skipped.
	/// </summary>
	private void setAnimalBehaviour(string input) {
		if (drivingAnimal != null) {
			string [] splitArray = input.Split(",".ToCharArray(),2);
			int num = int.Parse (splitArray [0]);
			// With a limit of 2*num pieces, anything past the last pair stays joined in the final
			// piece.
			string[] behArray = splitArray[1].Split(";".ToCharArray(),2*num);
			for (int i = 0; i < num; i++) {
				if (behArray [i * 2].Equals("Jump")) {
					drivingAnimal.setAnimalJump (bool.Parse (behArray [i*2 + 1]));
				} else if (behArray [i * 2].Equals("Shift")) {
					drivingAnimal.setAnimalShift (bool.Parse (behArray [i*2 + 1]));
				} else if (behArray [i * 2].Equals("Action")) {
					drivingAnimal.setAnimalAction (bool.Parse (behArray [i*2 + 1]));
				}
			}
		}
	}

	private void setHumanDrivingObject(string input) {
		int index = int.Parse(input);
		
		// Release works as in the animal handler: the pose is saved and updateModelTransform is
		// called before the avatar stops.
		if (index == -1) {
			Debug.Log("setHumanDrivingObject stop with index "+ index);
			ObjectInfo []objInfos = scenes[curScene].ToArray();
			ObjectInfo drivingObjInfo = objInfos [drivingObject];
			drivingObjInfo.positionx = drivingObjInfo.instanceObject.transform.position.x;
			drivingObjInfo.positiony = drivingObjInfo.instanceObject.transform.position.y;
			drivingObjInfo.positionz = drivingObjInfo.instanceObject.transform.position.z;
			drivingObjInfo.rotationx = drivingObjInfo.instanceObject.transform.eulerAngles.x;
			drivingObjInfo.rotationy = drivingObjInfo.instanceObject.transform.eulerAngles.y;
			drivingObjInfo.rotationz = drivingObjInfo.instanceObject.transform.eulerAngles.z;
			drivingObjInfo.isHumanDriving = false;
			updateModelTransform (drivingObjInfo, drivingObject);
			drivingObject = -1;
			drivingHuman.stopAvatar();
			drivingHuman = null;
		}else{
			Debug.Log("setHumanDrivingObject with index "+ index);
			//Get RigidbodyAvatarUserController
			ObjectInfo []objInfos = scenes[curScene].ToArray();
			ObjectInfo drivingObjInfo = objInfos [index];
			ModelInfo modelinfo = (ModelInfo)models[drivingObjInfo.modelName];
			RigidbodyAvatarUserController humanControl = null;
			// Only models flagged for human driving are looked at. The avatar is started with the
			// FPS camera and speed 2.
			if (modelinfo.humandriving == true) {
				humanControl = drivingObjInfo.instanceObject.GetComponent<RigidbodyAvatarUserController>();
			}

			//set Driving Human
			if (humanControl != null) {
				Debug.Log ("set  RigidbodyAvatarUserController ");
				drivingObject = index;
				drivingHuman = humanControl;
				drivingHuman.startAvatar (fpsCameraOper.getFPSCamera());
				drivingHuman.setSpeed (2);
				drivingObjInfo.isHumanDriving = true;
			}
		}
	}
	
	private void setHumanMove(string input) {
		if (drivingHuman != null) {
			// Four fields: move vertical, move horizontal, rotation horizontal, rotation vertical.
			// While a human is driven, changeFPSViewRotation returns early.
			string [] splitArray = input.Split(",".ToCharArray(),4);
			float flmoveVertical = float.Parse (splitArray [0]);
			float flmoveHorizontal = float.Parse (splitArray [1]);
			float flrotationHorizontal = float.Parse (splitArray [2]);
			float flrotationVertical = float.Parse (splitArray [3]);
			drivingHuman.setUserControl (flmoveVertical, flmoveHorizontal,flrotationHorizontal,flrotationVertical);
		}
	}
	
	private void setHumanJump(string input) {
		if (drivingHuman != null) {
			bool isjump = bool.Parse (input);
			drivingHuman.setJump (isjump);
		}
	}
	
	private void setHumanActiveWeapon(string input) {
		if (drivingHuman != null) {
			int newWeapon = int.Parse (input);
			drivingHuman.setActiveWeapon (newWeapon);
		}
	}
	
	private void setHumanWeapons(string input) {
		if (drivingHuman != null) {
			// Only "false" closes the weapons; "true" changes nothing.
			bool isClose = bool.Parse (input);
			if(!isClose)
				drivingHuman.closeWeapons ();
		}
	}
	
	private void setHumanShot(string input) {
		if (drivingHuman != null) {
			bool isShot = bool.Parse (input);
			drivingHuman.setShot (isShot);
		}
	}

	private void setHumanCrouch(string input) {
		if (drivingHuman != null) {
			bool isCrouch = bool.Parse (input);
			drivingHuman.setCrouch (isCrouch);
		}
	}

	private void setHumanAim(string input) {
		if (drivingHuman != null) {
			bool isAim = bool.Parse (input);
			drivingHuman.setAim (isAim);
		}
	}

	private void setHumanSpeed(string input) {
		if (drivingHuman != null) {
			int speedlevel = int.Parse (input);
			drivingHuman.setSpeed (speedlevel);
		}
	}

	/// <summary>
	/// A motorbike is accepted whenever its object has a BikeUserControl, with no model flag check.
	/// Starting and releasing both zero the controls and set the maximum level to 5.
	/// </summary>
	private void setMotoBikeDrivingObject(string input) {
		int index = int.Parse(input);
		
		if (index == -1) {
			ObjectInfo []objInfos = scenes[curScene].ToArray();
			ObjectInfo drivingObjInfo = objInfos [drivingObject];
			drivingObjInfo.positionx = drivingObjInfo.instanceObject.transform.position.x;
			drivingObjInfo.positiony = drivingObjInfo.instanceObject.transform.position.y;
			drivingObjInfo.positionz = drivingObjInfo.instanceObject.transform.position.z;
			drivingObjInfo.rotationx = drivingObjInfo.instanceObject.transform.eulerAngles.x;
			drivingObjInfo.rotationy = drivingObjInfo.instanceObject.transform.eulerAngles.y;
			drivingObjInfo.rotationz = drivingObjInfo.instanceObject.transform.eulerAngles.z;
			drivingObjInfo.isMotoBikeDriving = false;
			updateModelTransform (drivingObjInfo, drivingObject);
			drivingObject = -1;
			drivingMoto.setUserControl (0f, 0f, false,false);
			drivingMoto.setMaxLevel (5);
			drivingMoto.stop ();
			drivingMoto = null;
		}else{
			//Get Driving MotoBikeUserControl
			ObjectInfo []objInfos = scenes[curScene].ToArray();
			ObjectInfo drivingObjInfo = objInfos [index];
			BikeUserControl motobikeControl = drivingObjInfo.instanceObject.GetComponent<BikeUserControl>();
			
			//set Driving MotoBike
			if (motobikeControl != null) {
				drivingObject = index;
				drivingMoto = motobikeControl;
				drivingMoto.start ();
				drivingMoto.setUserControl (0f, 0f, false,false);
				drivingMoto.setMaxLevel (5);
				drivingObjInfo.isMotoBikeDriving = true;
			}
		}
	}
	
	private void setMotoBikeMove(string input) {
		if (drivingMoto != null) {
			// Four fields: vertical, horizontal, handbrake and stand, the last two as bools.
			string [] splitArray = input.Split(",".ToCharArray(),4);
			float flnormalVertical = float.Parse (splitArray [0]);
			float flnormalHorizontal = float.Parse (splitArray [1]);
			bool flhandbrake = bool.Parse(splitArray[2]);
			bool flisStand = bool.Parse(splitArray[3]);
			drivingMoto.setUserControl (flnormalVertical, flnormalHorizontal, flhandbrake, flisStand);
		}
	}
	
	private void setMotoBikeMaxShiftLevel(string input) {
		if (drivingMoto != null) {
			int level = int.Parse (input);
			drivingMoto.setMaxLevel (level);
		}
	}

	/// <summary>
	/// Starting and releasing a tank both zero the body and gun controls; the engine starts before
	/// the zeroing and stops after it.
	/// </summary>
	private void setTankDrivingObject(string input) {
		int index = int.Parse(input);
		
		if (index == -1) {
			ObjectInfo []objInfos = scenes[curScene].ToArray();
			ObjectInfo drivingObjInfo = objInfos [drivingObject];
			drivingObjInfo.positionx = drivingObjInfo.instanceObject.transform.position.x;
			drivingObjInfo.positiony = drivingObjInfo.instanceObject.transform.position.y;
			drivingObjInfo.positionz = drivingObjInfo.instanceObject.transform.position.z;
			drivingObjInfo.rotationx = drivingObjInfo.instanceObject.transform.eulerAngles.x;
			drivingObjInfo.rotationy = drivingObjInfo.instanceObject.transform.eulerAngles.y;
			drivingObjInfo.rotationz = drivingObjInfo.instanceObject.transform.eulerAngles.z;
			drivingObjInfo.isTankDriving = false;
			updateModelTransform (drivingObjInfo, drivingObject);
			drivingObject = -1;
			drivingTank.setUserTankControl (0f, 0f, 0f, 0f);
			drivingTank.setUserGunControl (0f, 0f);
			drivingTank.stopEngine();
			drivingTank = null;
		}else{
			//Get Driving TankUserController
			ObjectInfo []objInfos = scenes[curScene].ToArray();
			ObjectInfo drivingObjInfo = objInfos [index];
			TankUserController tankControl = drivingObjInfo.instanceObject.GetComponent<TankUserController>();
			
			//set Driving Tank
			if (tankControl != null) {
				drivingObject = index;
				drivingTank = tankControl;
				drivingTank.startEngine();
				drivingTank.setUserTankControl (0f, 0f, 0f, 0f);
				drivingTank.setUserGunControl (0f, 0f);
				drivingObjInfo.isTankDriving = true;
			}
		}
	}
	
	private void setTankMove(string input) {
		if (drivingTank != null) {
			// Four fields in the same order as setHumanMove.
			string [] splitArray = input.Split(",".ToCharArray(),4);
			float flmoveVertical = float.Parse (splitArray [0]);
			float flmoveHorizontal = float.Parse (splitArray [1]);
			float flrotationHorizontal = float.Parse (splitArray [2]);
			float flrotationVertical = float.Parse (splitArray [3]);
			drivingTank.setUserTankControl (flmoveVertical, flmoveHorizontal, flrotationHorizontal,flrotationVertical);
		}
	}

	private void setTankGunMove(string input) {
		if (drivingTank != null) {
			// Two fields: gun rotation horizontal, then vertical.
			string [] splitArray = input.Split(",".ToCharArray(),2);
			float flrotationHorizontal = float.Parse (splitArray [0]);
			float flrotationVertical = float.Parse (splitArray [1]);
			drivingTank.setUserGunControl (flrotationHorizontal,flrotationVertical);
		}
	}

	private void setTankShot(string input) {
		if (drivingTank != null) {
			bool isShot = bool.Parse (input);
			drivingTank.setTankShot (isShot);
		}
	}

	/// <summary>
	/// An index hands the helicopter from user control to the AI and waypoint shower; -1 hands it
	/// back. Unlike the driving release, the pose is not written back to the ObjectInfo.
	/// </summary>
	private void setHelicopterShowingObject(string input) {
		int index = int.Parse(input);

		if (index != -1) {
			ObjectInfo []objInfos = scenes[curScene].ToArray();
			ObjectInfo helicopterObjInfo = objInfos [index];

			HelicopterUserControl hc = helicopterObjInfo.instanceObject.GetComponent<HelicopterUserControl>();
			HelicopterAIController haic = helicopterObjInfo.instanceObject.GetComponent<HelicopterAIController>();
			WaypointHeliShower whs = helicopterObjInfo.instanceObject.GetComponent<WaypointHeliShower> ();

			hc.enabled = false;
			haic.enabled = true;
			whs.enabled = true;

			// drivingObject is set here too, so setHelicopterGearStatus and the -1 release act on
			// the shown helicopter.
			drivingObject = index;
			showingHelicopter = whs;
			showingHelicopter.StartShowing ();

			helicopterObjInfo.isHelicopterDriving = true;
			helicopterObjInfo.isAIHelicopterDriving = true;
			helicopterObjInfo.isShowHelicopterDriving = true;
		}else {
			ObjectInfo []objInfos = scenes[curScene].ToArray();

			ObjectInfo drivingObjInfo = objInfos [drivingObject];
			drivingObjInfo.isHelicopterDriving = false;
			drivingObjInfo.isAIHelicopterDriving = false;
			drivingObjInfo.isShowHelicopterDriving = false;

			showingHelicopter.StopShowing ();
			showingHelicopter = null;
			drivingObject = -1;

			HelicopterUserControl hcc = drivingObjInfo.instanceObject.GetComponent<HelicopterUserControl>();
			HelicopterAIController haicc = drivingObjInfo.instanceObject.GetComponent<HelicopterAIController>();
			WaypointHeliShower whss = drivingObjInfo.instanceObject.GetComponent<WaypointHeliShower> ();

			hcc.enabled = true;
			haicc.enabled = false;
			whss.enabled = false;
		}
	}

	private void setHelicopterLandingStatus(string input) {
		bool status = bool.Parse (input);
		// Ignored unless a helicopter is being shown.
		if(showingHelicopter!=null)
			showingHelicopter.setLanding (status);
	}
	
	private void setHelicopterDrivingObject(string input) {
		int index = int.Parse(input);
		
		// Release saves the pose and calls updateModelTransform; controls are zeroed both when
		// starting and when releasing.
		if (index == -1) {
			ObjectInfo []objInfos = scenes[curScene].ToArray();
			ObjectInfo drivingObjInfo = objInfos [drivingObject];
			drivingObjInfo.positionx = drivingObjInfo.instanceObject.transform.position.x;
			drivingObjInfo.positiony = drivingObjInfo.instanceObject.transform.position.y;
			drivingObjInfo.positionz = drivingObjInfo.instanceObject.transform.position.z;
			drivingObjInfo.rotationx = drivingObjInfo.instanceObject.transform.eulerAngles.x;
			drivingObjInfo.rotationy = drivingObjInfo.instanceObject.transform.eulerAngles.y;
			drivingObjInfo.rotationz = drivingObjInfo.instanceObject.transform.eulerAngles.z;
			drivingObjInfo.isHelicopterDriving = false;

			updateModelTransform (drivingObjInfo, drivingObject);
			drivingObject = -1;
			drivingHelicopter.setUserControl (0f, 0f, 0f,0f);
			drivingHelicopter = null;
		}else{
			//Get Driving HelicopterUserControl
			ObjectInfo []objInfos = scenes[curScene].ToArray();
			ObjectInfo drivingObjInfo = objInfos [index];
			HelicopterUserControl helicopterControl = drivingObjInfo.instanceObject.GetComponent<HelicopterUserControl>();

			//set Driving Helicopter
			if (helicopterControl != null) {
				Debug.Log ("Find HelicopterUserControl with index " + index);
				drivingObject = index;
				drivingHelicopter = helicopterControl;
				drivingHelicopter.setUserControl (0f, 0f, 0f,0f);
				drivingObjInfo.isHelicopterDriving = true;
			}
		}
	}

	private void setHelicopterMove(string input) {
		Debug.Log ("setHelicopterMove " + input);
		if (drivingHelicopter != null) {
			// Four fields: throttle, move vertical, move horizontal, rotation vertical. The log
			// above runs even when nothing is driven.
			string [] splitArray = input.Split(",".ToCharArray(),4);
			float flthrottle = float.Parse (splitArray [0]);
			float flmoveVertical = float.Parse (splitArray [1]);
			float flmoveHorizontal = float.Parse (splitArray [2]);
			float flrotationVertical = float.Parse (splitArray [3]);
			drivingHelicopter.setUserControl (flthrottle, flmoveVertical, flmoveHorizontal,flrotationVertical);
		}
	}

	private void setHelicopterGearStatus(string input)
	{
		// Acts on whichever object drivingObject holds, whether it is driven or shown.
		if (drivingObject == -1)
			return;

		ObjectInfo []objInfos = scenes[curScene].ToArray();
		ObjectInfo drivingObjInfo = objInfos [drivingObject];

		if (drivingObjInfo.instanceObject == null) 
			return;
		bool isLowGear = bool.Parse (input);

		Component []comps = drivingObjInfo.instanceObject.GetComponentsInChildren (typeof(Renderer));
		
		if (comps != null) {
			Renderer r;
			foreach (Component c in comps) {
				r = (Renderer)c;
				// true shows the renderers named with "Lower_Gear_" and hides those named with
				// "Raise_Gear_"; false does the opposite. Renderers with neither name are left
				// alone.
				if (r.gameObject.name.Contains ("Lower_Gear_")) {
					if(isLowGear)
						r.enabled = true;
					else
						r.enabled = false;
				} else if (r.gameObject.name.Contains ("Raise_Gear_")) {
					if(isLowGear)
						r.enabled = false;
					else
						r.enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Works like setHelicopterShowingObject, and also starts and stops the plane's sound when it
	/// has an AeroplaneAudio.
	/// </summary>
	private void setPlaneShowingObject(string input) {
		int index = int.Parse(input);

		if (index != -1) {
			ObjectInfo []objInfos = scenes[curScene].ToArray();
			ObjectInfo planeObjInfo = objInfos [index];

			AeroplaneUserControl4Axis ppc = planeObjInfo.instanceObject.GetComponent<AeroplaneUserControl4Axis> ();
			AeroplaneAiControl	 pac = planeObjInfo.instanceObject.GetComponent<AeroplaneAiControl> ();
			WaypointPlaneShower pws = planeObjInfo.instanceObject.GetComponent<WaypointPlaneShower> ();

			ppc.enabled = false;
			pac.enabled = true;
			pws.enabled = true;

			drivingObject = index;
			showingPlane = pws;
			planeAudio = planeObjInfo.instanceObject.GetComponent<AeroplaneAudio>();
			if(planeAudio!=null)
				planeAudio.startSound();
			showingPlane.StartShowing ();

			planeObjInfo.isPlaneDriving = true;
			planeObjInfo.isAIPlaneDriving = true;
			planeObjInfo.isShowPlaneDriving = true;
		}else {
			ObjectInfo []objInfos = scenes[curScene].ToArray();

			ObjectInfo drivingObjInfo = objInfos [drivingObject];
			drivingObjInfo.isPlaneDriving = false;
			drivingObjInfo.isAIPlaneDriving = false;
			drivingObjInfo.isShowPlaneDriving = false;

			showingPlane.StopShowing ();
			if(planeAudio!=null)
				planeAudio.stopSound ();
			showingPlane = null;
			planeAudio = null;
			drivingObject = -1;

			AeroplaneUserControl4Axis ppcc = drivingObjInfo.instanceObject.GetComponent<AeroplaneUserControl4Axis> ();
			AeroplaneAiControl	 pacc = drivingObjInfo.instanceObject.GetComponent<AeroplaneAiControl> ();
			WaypointPlaneShower pwss = drivingObjInfo.instanceObject.GetComponent<WaypointPlaneShower> ();

			ppcc.enabled = true;
			pacc.enabled = false;
			pwss.enabled = false;
		}
	}

	private void setLandingStatus(string input) {
		bool status = bool.Parse (input);
		// Ignored unless a plane is being shown.
		if(showingPlane!=null)
			showingPlane.setLanding (status);
	}
}
