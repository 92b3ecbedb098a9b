/*
 * Holds the AR camera's scene state and relays it to the hosting Android activity. The state is a
 * name-keyed model table, three per-scene object lists with matching scene records, the current
 * scene index, and the focus and driving indexes. Start sets the defaults, gets the activity
 * object that every bridge method calls, allocates the scenes, loads the colour materials and
 * finds the scene objects; a short coroutine then loads or hides the preload models. Each outgoing
 * message is a comma-joined string sent with jo.Call, so every sender depends on Start having run.
 * The XML helpers parse scene documents, and the location, mode and multi-plane helpers read only
 * the first arscene.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Xml;
using GercStudio.USK.Scripts;
using MalbersAnimations;
using UnityStandardAssets.Vehicles.Aeroplane;
using UnityStandardAssets.Vehicles.Car;
using Vuforia;
using Object = System.Object;

public partial class CameraCSharp : MonoBehaviour
{
	/// <summary>
	/// Selects one of the four blend setups applied by setMaterialRenderingMode.
	/// </summary>
	public enum RenderingMode
	{
		Opaque,
		Cutout,
		Fade,
		Transparent
	}

	/// <summary>
	/// When true, startFinished loads the preload XML and binds obj1 to obj3 to it; when false, it
	/// hides the three preload objects instead.
	/// </summary>
	private bool preload = false;
	/// <summary>
	/// Bound to the model info named Preload_HummerTransform in loadPreModelsInfo; obj2 goes to
	/// Preload_BMWX5 and obj3 to Preload_F35.
	/// </summary>
	public GameObject obj1;
	public GameObject obj2;
	public GameObject obj3;
	public string mode = "";
	public AudioSource music;
	public float musicVolume;
	/// <summary>
	/// Overwritten by setFOV with the parsed string value.
	/// </summary>
	private float fov = 35.40146f;

	/// <summary>
	/// Keyed by model name; lookups cast the values to ModelInfo, and a missing key yields null.
	/// </summary>
	Hashtable models;
	/// <summary>
	/// Allocated with exactly three lists in Start and indexed by curScene, so curScene must stay
	/// in 0..2.
	/// </summary>
	List<ObjectInfo>[] scenes;
	/// <summary>
	/// Parallel to scenes: sceneInfos[curScene] describes scenes[curScene].
	/// </summary>
	SceneInfo[] sceneInfos;

	int curScene;
	/// <summary>
	/// -1 means no focused object; preFocusObject starts at -2 so it differs from both "none" and
	/// any real index.
	/// </summary>
	int focusObject;
	int preFocusObject;

	/// <summary>
	/// -1 means none; drivingObject is sent as the first field of the helicopter and plane moving
	/// parameters.
	/// </summary>
	int gestureMovObject;
	int drivingObject;
	CarUserControl drivingCar;
	CarAudio carAudio;
	AeroplaneUserControl4Axis drivingPlane;
	WaypointPlaneShower showingPlane;
	AeroplaneAudio planeAudio;
	HelicopterUserControl drivingHelicopter;
	WaypointHeliShower showingHelicopter;
	TankUserController drivingTank;
	BikeUserControl drivingMoto;
	AnimalUserControl drivingAnimal;
	RigidbodyAvatarUserController drivingHuman;

	private PursueMode purMode;
	private FormationMode forMode;
	private HeliFormationMode heliforMode;
	private PlaneFormationMode planeforMode;
	private ArrayListMode arrMode;
	private AnimalGroupMode aniMode;
	private GameObject spotLight;
	private WeaponManager weaponManager;
	private GameObject planeFinder;
	private GameObject fpsCamera;
	private GameObject spotLight2;
	private FPSCamera fpsCameraOper;
	private GameObject arCameraIcon;
	private GameObject minimapCamera;
	private MiniMapCamera miniMapCameraOper;
	// The point over the origin that the mini-map looks down on, made once.
	private GameObject miniMapOrigin;
	private GameObject plane;

	/// <summary>
	/// Fourteen colour materials whose slots match the ids returned by getColorID.
	/// </summary>
	private Material[] materials;
	Material parentMaterial;

	float initAngle;
	float initHeight;
	bool isFirst;

	bool walkMode;
	
	/// <summary>
	/// All three start false; slamSupported is set only by OnVuforiaStarted.
	/// </summary>
	bool slamActive;
	bool slamTrans;
	bool slamSupported;

	private float animationSpeed;

	private float pitchOffset;

	/// <summary>
	/// Gates displayDataFromUnity; Start sets it to false, so the debug print methods send nothing
	/// until it is changed.
	/// </summary>
	private bool showDebugToAndroid;
	
	Vector3 position;
	Vector3 lastPosition;
	Quaternion rotation;
	Quaternion lastRotation;
	private int updateCount;
	private int setParameterCount;

	private AndroidJavaClass jc;

	/// <summary>
	/// The current Android activity, obtained in Start; every bridge call goes through it.
	/// </summary>
	private AndroidJavaObject jo;

	private AssetBundleCreateRequest asynLoadRequest = null;

	private AssetBundleRequest asynLoadObjectRequest = null;

	private PositionalDeviceTracker _deviceTracker;
	
	private SmartTerrain _smartTerrain;
	Camera camera;
	Camera[] mCameras;

	CameraDevice cameraDevice;

	/// <summary>
	/// Sets Standard-shader blend factors, depth writing, the three alpha keywords and the render
	/// queue on the given material in place. Opaque and Cutout blend One/Zero with depth writes on.
	/// Cutout adds alpha testing at queue 2450. Fade blends SrcAlpha/OneMinusSrcAlpha without depth
	/// writes at queue 3000. Transparent blends premultiplied colour One/OneMinusSrcAlpha, also at
	/// 3000.
	/// </summary>
	void setMaterialRenderingMode(Material material, RenderingMode renderingMode)
	{
		switch (renderingMode)
		{
			case RenderingMode.Opaque:
				material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
				material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
				material.SetInt("_ZWrite", 1);
				material.DisableKeyword("_ALPHATEST_ON");
				material.DisableKeyword("_ALPHABLEND_ON");
				material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
				// A render queue of -1 makes the material use the queue defined by its shader.
				material.renderQueue = -1;
				break;
			case RenderingMode.Cutout:
				material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
				material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
				material.SetInt("_ZWrite", 1);
				material.EnableKeyword("_ALPHATEST_ON");
				material.DisableKeyword("_ALPHABLEND_ON");
				material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
				material.renderQueue = 2450;
				break;
			case RenderingMode.Fade:
				material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
				material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
				material.SetInt("_ZWrite", 0);
				material.DisableKeyword("_ALPHATEST_ON");
				material.EnableKeyword("_ALPHABLEND_ON");
				material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
				material.renderQueue = 3000;
				break;
			case RenderingMode.Transparent:
				material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
				material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
				material.SetInt("_ZWrite", 0);
				material.DisableKeyword("_ALPHATEST_ON");
				material.DisableKeyword("_ALPHABLEND_ON");
				material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
				material.renderQueue = 3000;
				break;
		}
	}
	
	/// <summary>
	/// Caches this object's camera and the cameras under the Vuforia behaviour before logging;
	/// PrintCameraParameter reads both.
	/// </summary>
	void ProjectStart()
	{
		camera = gameObject.GetComponent<Camera>();
		mCameras = VuforiaBehaviour.Instance.GetComponentsInChildren<Camera>();
		PrintCameraParameter();
	}

	void VuforiaProjectStart()
	{
		cameraDevice = CameraDevice.Instance;
	}

	void PrintProjectMatrix()
	{
		Matrix4x4 pMatrix = camera.projectionMatrix;
		
		Debug.Log("Camera 00-03 is "+pMatrix.m00+","+pMatrix.m01+","+pMatrix.m02+","+pMatrix.m03
		          +"\n10-13 is "+pMatrix.m10+","+pMatrix.m11+","+pMatrix.m12+","+pMatrix.m13
		          +"\n20-23 is "+pMatrix.m20+","+pMatrix.m21+","+pMatrix.m22+","+pMatrix.m23
		          +"\n30-33 is "+pMatrix.m30+","+pMatrix.m31+","+pMatrix.m32+","+pMatrix.m33);
	}

	void PrintCameraParameter()
	{
		float aspect = camera.aspect;
		float fov = camera.fieldOfView;
		float far = camera.farClipPlane;
		float near = camera.nearClipPlane;
		
		Debug.Log("Camera aspect is "+aspect+", fov is "+fov+", far is "+far+", near is "+near);
		// The Vuforia camera line is logged only when at least one such camera was found.
		if (mCameras != null && mCameras.Length > 0)
		{
			float aspect1 = mCameras[0].aspect;
			float fov1 = mCameras[0].fieldOfView;
			float far1 = mCameras[0].farClipPlane;
			float near1 = mCameras[0].nearClipPlane;
			
			Debug.Log("mCameras[0] aspect is "+ aspect1+", fov is "+fov1+", far is "+far1+", near is "+near1);
		}
		
		PrintProjectMatrix();
	}

	public void PrintCameraParameterToAndroid()
	{
		float aspect = camera.aspect;
		float fov = camera.fieldOfView;
		float far = camera.farClipPlane;
		float near = camera.nearClipPlane;
		
		string data = "Camera aspect is "+aspect+", fov is "+fov+", far is "+far+", near is "+near+", pitch is"+transform.rotation.eulerAngles.x;
		displayDataFromUnity(data);

		Matrix4x4 pMatrix = camera.projectionMatrix;

		string datam = "Camera 00-03 is "+pMatrix.m00+","+pMatrix.m01+","+pMatrix.m02+","+pMatrix.m03
		               +"\n10-13 is "+pMatrix.m10+","+pMatrix.m11+","+pMatrix.m12+","+pMatrix.m13
		               +"\n20-23 is "+pMatrix.m20+","+pMatrix.m21+","+pMatrix.m22+","+pMatrix.m23
		               +"\n30-33 is "+pMatrix.m30+","+pMatrix.m31+","+pMatrix.m32+","+pMatrix.m33;
		displayDataFromUnity(datam);
	}

	void PrintModelPositionToAndroid(Vector3 p, float scale)
	{
		string d = "Model position is "+p.x+", "+p.y+","+p.z+",scale is "+scale;
		displayDataFromUnity(d);
	}

	/// <summary>
	/// Needs cameraDevice, which only VuforiaProjectStart assigns. The two view-angle fields are
	/// logged only when GetField reports success.
	/// </summary>
	void VuforiaPrintCameraParameter()
	{
		IEnumerable<CameraDevice.CameraField> fields = cameraDevice.GetCameraFields();
		Debug.Log("CameraDevice.CameraField");
		foreach (CameraDevice.CameraField field in fields)
		{
			Debug.Log("key is " + field.Key + ",type is " + field.Type);
		}

		Vector2 fov = cameraDevice.GetCameraFieldOfViewRads();
		Debug.Log("CameraDevice fov x y are "+fov.x+","+fov.y);

		string aa;
		bool te = cameraDevice.GetField("vertical-view-angle", out aa);
		if ( te )
		{
			Debug.Log("vertical-view-angle is "+aa);
		}
		string aa1;
		bool te1 = cameraDevice.GetField("horizontal-view-angle", out aa1);
		if ( te1 )
		{
			Debug.Log("horizontal-view-angle is "+aa1);
		}
	}

	/// <summary>
	/// Passes both angle strings to the device unchanged; no parsing or range check is done here.
	/// </summary>
	void ChangeVuforiaCameraParameter(String vva, String hva)
	{
		cameraDevice.SetField("vertical-view-angle", vva);
		cameraDevice.SetField("horizontal-view-angle", hva);
	}

	/// <summary>
	/// Rebuilds the perspective scale terms for a vertical field of view in degrees and keeps the
	/// existing m11/m00 ratio; the clip-plane terms are left unchanged. For fov 20, the half angle
	/// of 10° is 0.1745 rad, tan is 0.1763 and m11 ≈ 5.671. With an old m00 of 1.0 and m11 of 1.78,
	/// the ratio is 1.78 and the new m00 ≈ 5.671/1.78 ≈ 3.186.
	/// </summary>
	void UpdateProjectMatrix(float fov)
	{
		Matrix4x4 pMatrix = camera.projectionMatrix;
		for (int i = 0; i < 16; ++i)
		{
			// Entries smaller than 1e-6 in magnitude are snapped to exact zero before the matrix
			// is reused.
			if (Math.Abs(pMatrix[i]) < 0.000001)
			{
				pMatrix[i] = 0;
			}
		}

		Debug.Log("Cameras Fov is "+fov);

		// For a standard perspective matrix, m11/m00 equals the aspect ratio, so preserving it
		// keeps the horizontal scale matched to the new vertical one.
		float oldAspect = pMatrix.m11/pMatrix.m00;
		pMatrix.m11 = 1/Mathf.Tan(fov/2/180*Mathf.PI);
		pMatrix.m00 = pMatrix.m11/oldAspect;
		camera.projectionMatrix = pMatrix;
	}

	/// <summary>
	/// Logs the current matrix and parameters, then forces a 20 degree vertical field of view.
	/// </summary>
	void ProjectUpdate()
	{
		PrintProjectMatrix();
		PrintCameraParameter();
		UpdateProjectMatrix(20.0f);
	}

	/// <summary>
	/// float.Parse uses the current culture and throws on text that is not a number.
	/// </summary>
	void setFOV(string input)
	{
		float f = float.Parse(input);
		fov = f;
	}

	/// <summary>
	/// The camera field is only set in ProjectStart or Start, so calls made earlier are logged and
	/// otherwise ignored.
	/// </summary>
	void setCameraFOV(float input)
	{
		Debug.Log("setCameraFOV with "+input);
		if (camera != null)
			camera.fieldOfView = input;
	}
	
	/// <summary>
	/// Caps rendering at 30 frames per second and registers the same delegate that OnDestroy later
	/// unregisters.
	/// </summary>
	void Awake()
	{
		Application.targetFrameRate = 30;
		
		VuforiaARController.Instance.RegisterVuforiaStartedCallback(OnVuforiaStarted);
	}

	public void OnDestroy()
	{
		VuforiaARController.Instance.UnregisterVuforiaStartedCallback(OnVuforiaStarted);
	}

	/// <summary>
	/// SLAM counts as supported only when both the positional device tracker and smart terrain are
	/// available. The result goes to Android as the text "true" or "false", so jo must already
	/// exist.
	/// </summary>
	void OnVuforiaStarted()
	{
		_deviceTracker = TrackerManager.Instance.GetTracker<PositionalDeviceTracker>();
		_smartTerrain = TrackerManager.Instance.GetTracker<SmartTerrain>();

		string sts;
		if (_deviceTracker != null && _smartTerrain != null)
		{
			slamSupported = true;
			sts = "true";
		}
		else
		{
			slamSupported = false;
			sts = "false";
		}
		
		jo.Call("setSlamSupported", sts);
	}

	public Hashtable getModelsInfo()
	{
		return models;
	}

	public List<ObjectInfo> getObjList()
	{
		// Returns the live list for the current scene, so callers' changes affect the scene
		// itself.
		return scenes[curScene];
	}

	public float getCurPlaneHeight()
	{
		return sceneInfos[curScene].curPlaneY;
	}

	public Camera getARCamera()
	{
		return camera;
	}

	/// <summary>
	/// Resets all state, then wires the scene objects. jo is created before anything that sends to
	/// Android, and setCameraCSharp runs before prepareWeapons.
	/// </summary>
	void Start()
	{
		isFirst = false;
		initAngle = 0.0f;
		initHeight = 1.5f;
		walkMode = true;
		
		slamActive = false;
		slamTrans = false;
		animationSpeed = 1.0f;
		pitchOffset = 0.0f;
		showDebugToAndroid = false;
		musicVolume = 0.5f;

		updateCount = 0;
		setParameterCount = 0;
		
		// The starting position's height of 1.5 matches initHeight.
		position = new Vector3(0.0f, 1.5f,0.0f);
		lastPosition = new Vector3(0.0f, 1.5f,0.0f);
		rotation = Quaternion.Euler(0, 0, 0);
		lastRotation = Quaternion.Euler(0, 0, 0);

		jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

		models = new Hashtable();

		scenes = new List<ObjectInfo>[3];
		sceneInfos = new SceneInfo[3];
		for (int i = 0; i < 3; i++)
		{
			scenes[i] = new List<ObjectInfo>();
			sceneInfos[i] = new SceneInfo();
		}

		curScene = 0;
		// -1 means nothing focused; the -2 initial previous focus ensures the first comparison
		// sees a change.
		focusObject = -1;
		preFocusObject = -2;
		
		gestureMovObject = -1;
		drivingObject = -1;
		drivingCar = null;
		carAudio = null;
		drivingPlane = null;
		planeAudio = null;
		drivingHelicopter = null;
		drivingTank = null;


		loadMaterials();

		// GameObject.Find returns only active objects, so both spotlights are looked up first and
		// disabled afterwards.
		spotLight = GameObject.Find("/ARCamera/Spotlight");
		spotLight.SetActive(false);
		
		camera = this.GetComponent<Camera>();

		weaponManager = this.GetComponentInChildren<WeaponManager>();
		weaponManager.setCameraCSharp(this);
		weaponManager.prepareWeapons();

		// plane finder
		planeFinder = GameObject.Find("/Plane Finder");

		fpsCamera = GameObject.Find("/FPS Camera");
		spotLight2 = GameObject.Find("/FPS Camera/Spotlight2");
		spotLight2.SetActive(false);
		
		fpsCameraOper = fpsCamera.GetComponent<FPSCamera>();

		arCameraIcon = GameObject.Find("/ARCameraIcon");

		minimapCamera = GameObject.Find("/MiniMapCamera");
		miniMapCameraOper = minimapCamera.GetComponent<MiniMapCamera>();
		// The mini-map camera is closed right after it is found, so it starts hidden.
		miniMapCameraOper.closeCamera();

		plane = GameObject.Find("/Plane");
		
		// Started by method name; the coroutine does the preload work after a short delay.
		StartCoroutine("startFinished");
	}

	/// <summary>
	/// Waits 0.1 s, which passes at least one frame, then either registers the three preload models
	/// or deactivates their scene objects by name. Deactivation needs the objects to still be
	/// active, because Find skips inactive objects.
	/// </summary>
	IEnumerator startFinished()
	{
		yield return new WaitForSeconds(0.1f);

		if (preload)
		{
			loadPreModelsInfo();
		}
		else
		{
			GameObject.Find("Preload_HummerTransform").SetActive(false);
			GameObject.Find("Preload_BMWX5").SetActive(false);
			GameObject.Find("Preload_F35").SetActive(false);
		}

		// Nothing runs after this final wait.
		yield return new WaitForSeconds(0.1f);
	}

	/// <summary>
	/// Sends eleven fields for a real index: the index, isSpan, isLightUp, animationStatus and then
	/// the seven driving flags, with booleans as "True"/"False". For -1 it sends only three fields,
	/// "-1,False,0". Any other out-of-range index throws when the array is read.
	/// </summary>
	void setFocusObject(int index)
	{
		ObjectInfo[] objs = scenes[curScene].ToArray();
		string focusObj;
		if (index != -1)
		{
			ObjectInfo obj = objs[index];
			focusObj = index.ToString() + "," + obj.isSpan.ToString() + "," + obj.isLightUp.ToString() + "," + obj.animationStatus.ToString() + "," + obj.isCarDriving.ToString() + "," + obj.isPlaneDriving.ToString() + "," + obj.isHelicopterDriving.ToString() + "," + obj.isTankDriving.ToString() + "," + obj.isMotoBikeDriving.ToString() + "," + obj.isAnimalDriving.ToString() + "," + obj.isHumanDriving.ToString();
		}
		else
		{
			focusObj = index.ToString() + "," + false.ToString() + "," + 0.ToString();
		}
		jo.Call("setFocusObject", focusObj);
	}

	/// <summary>
	/// Same eleven-field format as setFocusObject but sent as upFocusObject, and without the -1
	/// branch, so the index must be valid.
	/// </summary>
	void updateFocusObjStatus(int index)
	{
		ObjectInfo[] objs = scenes[curScene].ToArray();
		string focusObj;
		ObjectInfo obj = objs[index];
		focusObj = index.ToString() + "," + obj.isSpan.ToString() + "," + obj.isLightUp.ToString() + "," + obj.animationStatus.ToString() + "," + obj.isCarDriving.ToString() + "," + obj.isPlaneDriving.ToString() + "," + obj.isHelicopterDriving.ToString() + "," + obj.isTankDriving.ToString() + "," + obj.isMotoBikeDriving.ToString() + "," + obj.isAnimalDriving.ToString() + "," + obj.isHumanDriving.ToString();

		jo.Call("upFocusObject", focusObj);
	}

	/// <summary>
	/// The index comes from IndexOf; an object that is not in the current scene's list is reported
	/// with index -1.
	/// </summary>
	void updateObjStatus(ObjectInfo info)
	{
		int Index = scenes[curScene].IndexOf(info);
		string ObjStatus = Index.ToString() + "," + info.isSpan.ToString() + "," + info.isLightUp.ToString() + "," + info.animationStatus.ToString() + "," + info.isCarDriving.ToString() + "," + info.isPlaneDriving.ToString() + "," + info.isHelicopterDriving.ToString() + "," + info.isTankDriving.ToString() + "," + info.isMotoBikeDriving.ToString() + "," + info.isAnimalDriving.ToString() + "," + info.isHumanDriving.ToString();

		jo.Call("upObject", ObjStatus);
	}

	void setCurrentSceneInfoWithSceneSet(bool exist, string sceneName, string loctype)
	{
		string datas = exist.ToString() + "," + sceneName + "," + loctype;
		jo.Call("setCurrentSceneInfoWithSceneSet", datas);
	}

	void saveCurrentSceneInfoWithSceneSet(bool exist, string sceneName, string name, string des, string xmlstring)
	{
		string datas = exist.ToString() + "," + sceneName + "," + name + "," + des + "," + xmlstring;
		jo.Call("saveCurrentSceneInfoWithSceneSet", datas);
	}

	/// <summary>
	/// Always sends the multi-plane flag, model name and current plane height. The hint is appended
	/// only when it is non-empty, and x and z are appended only when both are non-null. Examples:
	/// "True,desk,0.5" or "True,desk,0.5,hint,1,2".
	/// </summary>
	void setCurrentSceneInfoWithMultiPlane(SceneInfo scene, string initPlaneHint, string x, string z)
	{
		string datas = "";
		datas = scene.multiPlane.ToString() + "," + scene.mpModelName + "," + scene.curPlaneY.ToString();
		if (initPlaneHint != null && initPlaneHint.Length > 0)
			datas = datas + "," + initPlaneHint;
		if (x != null && z != null)
			datas = datas + "," + x + "," + z;
		jo.Call("setCurrentSceneInfoWithMultiPlane", datas);
	}

	/// <summary>
	/// Sends nine fields: the name, three position values, three rotation values, the multi-plane
	/// flag and automode.
	/// </summary>
	void setCurrentModel(ObjectInfo obj)
	{
		string datas = "";
		datas = obj.modelName + "," + obj.positionx.ToString() + "," + obj.positiony.ToString() + "," + obj.positionz.ToString() + "," + obj.rotationx.ToString() + "," + obj.rotationy.ToString() + "," + obj.rotationz.ToString() + "," + obj.multiPlane.ToString() + "," + obj.automode.ToString();
		jo.Call("setCurrentModel", datas);
	}

	/// <summary>
	/// Same as setCurrentModel's transform fields, but with the scene index as the second field and
	/// without the two flags.
	/// </summary>
	void updateModelTransform(ObjectInfo obj, int index)
	{
		string datas = "";
		datas = obj.modelName + "," + index.ToString() + "," + obj.positionx.ToString() + "," + obj.positiony.ToString() + "," + obj.positionz.ToString() + "," + obj.rotationx.ToString() + "," + obj.rotationy.ToString() + "," + obj.rotationz.ToString();
		jo.Call("updateModelTransform", datas);
	}

	public void updateModelStatus(ObjectInfo obj, int index)
	{
		string datas = "";
		datas = obj.modelName + "," + index.ToString() + "," + obj.automode.ToString();
		jo.Call("updateModelStatus", datas);
	}

	void removeCurrentModel(string name)
	{
		jo.Call("removeCurrentModel", name);
	}

	void changeGestureIndexToAndroid(int index)
	{
		string indexs = index.ToString();
		jo.Call("changeGestureIndex", indexs);
	}

	/// <summary>
	/// An unknown name finds null in the table and sends nothing. A known one sends the full model
	/// description, whose field order the receiver depends on.
	/// </summary>
	void setModelInfo(string name)
	{
		ModelInfo mo = (ModelInfo) models[name];
		if (mo != null)
		{
			string datas = "";
			datas = mo.name + "," + mo.initAzimuth.ToString() + "," + mo.initDistance.ToString() +
			        "," + mo.positionx.ToString() + "," + mo.positiony.ToString() + "," + mo.positionz.ToString() +
			        "," + mo.rotationx.ToString() + "," + mo.rotationy.ToString() + "," + mo.rotationz.ToString() +
			        "," + mo.animation.ToString() + "," + mo.modelspan.ToString() + "," + mo.updownlight.ToString() +
			        "," + mo.multiPlane.ToString() + "," + mo.planeHint + "," + mo.cardriving.ToString() + "," +
			        mo.planedriving.ToString() + "," + mo.helicopterdriving.ToString() + "," + mo.tankdriving.ToString() + "," + mo.motodriving.ToString() + "," + mo.modelType.ToString() + "," + mo.aicardriving.ToString() + "," + mo.aiplanedriving.ToString() + "," + mo.showplanedriving.ToString() + "," + mo.aimotodriving.ToString() + "," + mo.modelFpsView.ToString() + "," + mo.aitankdriving.ToString() + "," + mo.aihelicopterdriving.ToString() + "," + mo.showhelicopterdriving.ToString() + "," + mo.lengthz.ToString() + "," + mo.widthx.ToString() + "," + mo.heighty.ToString() + "," + mo.scale.ToString() + "," + mo.animaldriving.ToString() + "," + mo.animalridedriving.ToString() + "," + mo.aianimaldriving.ToString() + "," + mo.aianimalridedriving.ToString() + "," + mo.humandriving.ToString() + "," + mo.aihumandriving.ToString()
			        + "," + mo.humanarmed.ToString();
			jo.Call("setModelInfo", datas);
		}
	}

	/// <summary>
	/// Sends nothing unless a helicopter is being driven; the message is the driving index,
	/// altitude and speed.
	/// </summary>
	void setHelicopterMovingParameter()
	{
		string data = "";
		if (drivingHelicopter != null)
		{
			data = drivingObject.ToString() + "," + drivingHelicopter.getHeliAltitude().ToString() + "," + drivingHelicopter.getHeliSpeed().ToString();
			Debug.Log("setHelicopterMovingParameter " + data);
			jo.Call("setHelicopterMovingParameter", data);
		}
	}

	/// <summary>
	/// Same as the helicopter version, using the plane's altitude and forward speed.
	/// </summary>
	void setPlaneMovingParameter()
	{
		string data = "";
		if (drivingPlane != null)
		{
			data = drivingObject.ToString() + "," + drivingPlane.getPlaneAltitude().ToString() + "," + drivingPlane.getPlaneForwardSpeed().ToString();
			Debug.Log("setPlaneMovingParameter " + data);
			jo.Call("setPlaneMovingParameter", data);
		}
	}

	void removeModelInfo(string name)
	{
		jo.Call("removeModelInfo", name);
	}

	void setLoadProgess(string progress)
	{
		jo.Call("setLoadProgess", progress);
	}

	void setSlamRotation(string parameter)
	{
		jo.Call("setSlamRotation", parameter);
	}

	void setSlamTransform(string parameter)
	{
		jo.Call("setSlamTransform", parameter);
	}

	void startPursueModeFromUnity(int c, int p)
	{
		string order = c.ToString() + "," + p.ToString();
		jo.Call("startPursueModeFromUnity", order);
	}

	void startFormationModeFromUnity(string order)
	{
		jo.Call("startFormationModeFromUnity", order);
	}

	void startHeliFormationModeFromUnity(string order)
	{
		jo.Call("startHeliFormationModeFromUnity", order);
	}

	void startPlaneFormationModeFromUnity(string order)
	{
		jo.Call("startPlaneFormationModeFromUnity", order);
	}

	void startArrayListModeFromUnity(string order)
	{
		jo.Call("startArrayListModeFromUnity", order);
	}

	void startAnimalGroupModeFromUnity(string order)
	{
		jo.Call("startAnimalGroupModeFromUnity", order);
	}

	void startOneInArrayListModeFromUnity(string order)
	{
		jo.Call("startOneInArrayListModeFromUnity", order);
	}

	void startOneInAnimalGroupModeFromUnity(int cx)
	{
		string order = cx.ToString();
		jo.Call("startOneInAnimalGroupModeFromUnity", order);
	}

	void switchModelButtonFromUnity(bool r)
	{
		string order = r.ToString();
		jo.Call("switchModelButtonFromUnity", order);
	}

	/// <summary>
	/// Debug text reaches Android only while showDebugToAndroid is true.
	/// </summary>
	void displayDataFromUnity(string d)
	{
		if (showDebugToAndroid)
		{
			jo.Call("displayDataFromUnity", d);
		}
	}

	/// <summary>
	/// Loads the fourteen colour materials into the slots getColorID returns, plus the separate
	/// parent material. A missing asset, or one that is not a Material, leaves its slot null.
	/// </summary>
	void loadMaterials()
	{
		materials = new Material[14];
		Material material;
		material = Resources.Load("Materials/red") as Material;
		materials[0] = material;

		material = Resources.Load("Materials/yellow") as Material;
		materials[1] = material;
		material = Resources.Load("Materials/blue") as Material;
		materials[2] = material;
		material = Resources.Load("Materials/brown") as Material;
		materials[3] = material;

		material = Resources.Load("Materials/black") as Material;
		materials[4] = material;
		material = Resources.Load("Materials/white") as Material;
		materials[5] = material;
		material = Resources.Load("Materials/green") as Material;
		materials[6] = material;
		material = Resources.Load("Materials/orange") as Material;
		materials[7] = material;
		material = Resources.Load("Materials/gray") as Material;
		materials[8] = material;
		material = Resources.Load("Materials/lightgreen") as Material;
		materials[9] = material;
		material = Resources.Load("Materials/lightblue") as Material;
		materials[10] = material;
		material = Resources.Load("Materials/lightgray") as Material;
		materials[11] = material;
				material = Resources.Load("Materials/deepred") as Material;
		materials[12] = material;
				material = Resources.Load("Materials/skyblue") as Material;
		materials[13] = material;

		material = Resources.Load("Materials/parent") as Material;
		parentMaterial = material;

	}

	/// <summary>
	/// "own" gives -1 and "parent" gives -2, meaning parentMaterial; the named colours give 0 to
	/// 13, for example "skyblue" gives 13. Any unrecognised string also gives -1 and so cannot be
	/// told apart from "own".
	/// </summary>
	int getColorID(string color)
	{
		int id = -1;
		if (color == "own")
			id = -1;
		else if (color == "parent")
			id = -2;
		else if (color == "red")
			id = 0;
		else if (color == "yellow")
			id = 1;
		else if (color == "blue")
			id = 2;
		else if (color == "brown")
			id = 3;
		else if (color == "black")
			id = 4;
		else if (color == "white")
			id = 5;
		else if (color == "green")
			id = 6;
		else if (color == "orange")
			id = 7;
		else if (color == "gray")
			id = 8;
		else if (color == "lightgreen")
			id = 9;
		else if (color == "lightblue")
			id = 10;
		else if (color == "lightgray")
			id = 11;
		else if (color == "deepred")
			id = 12;
		else if (color == "skyblue")
			id = 13;
		return id;
	}


	/// <summary>
	/// Parses the Preload_Models text asset with external resolution disabled, then expects
	/// xmlToModels to have put the three preload names in the model table. Each info's loadObject
	/// is set before setModelInfo sends it; a missing entry would throw on the cast result.
	/// </summary>
	void loadPreModelsInfo()
	{
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		TextAsset file = (TextAsset)Resources.Load("Preload_Models");
		doc.LoadXml(file.text);
		xmlToModels(doc);

		ModelInfo info = (ModelInfo)models["Preload_HummerTransform"];
		info.loadObject = obj1;
		setModelInfo(info.name);

		info = (ModelInfo)models["Preload_BMWX5"];
		info.loadObject = obj2;
		setModelInfo(info.name);

		info = (ModelInfo)models["Preload_F35"];
		info.loadObject = obj3;
		setModelInfo(info.name);

		// Clears the parsed document once the model infos have been taken from it.
		doc.RemoveAll();
	}

	/// <summary>
	/// Flattens the objects of every arscene into one list, in document order. Each object needs
	/// modelname, x, y, z, r1, r2, r3 and role attributes; a missing one throws, and a document
	/// with no objects yields an empty list.
	/// </summary>
	List<ObjectInfo> xmlToObjects(XmlDocument xmlDoc)
	{
		List<ObjectInfo> scene = new List<ObjectInfo>();

		XmlNodeList scenes = xmlDoc.SelectNodes("arscenes/arscene");
		for (int i = 0; i < scenes.Count; i++)
		{
			XmlNodeList objects = scenes[i].SelectNodes("objects/object");

			for (int j = 0; j < objects.Count; j++)
			{
				ObjectInfo info = new ObjectInfo(objects[j].Attributes["modelname"].Value);
				info.positionx = float.Parse(objects[j].Attributes["x"].Value);
				info.positiony = float.Parse(objects[j].Attributes["y"].Value);
				info.positionz = float.Parse(objects[j].Attributes["z"].Value);

				info.rotationx = float.Parse(objects[j].Attributes["r1"].Value);
				info.rotationy = float.Parse(objects[j].Attributes["r2"].Value);
				info.rotationz = float.Parse(objects[j].Attributes["r3"].Value);

				info.role = objects[j].Attributes["role"].Value;
				scene.Add(info);
			}
		}

		return scene;
	}

	/// <summary>
	/// Reads only the multiplaneobject of the first arscene, which must exist along with every
	/// attribute read here.
	/// </summary>
	ObjectInfo xmlToMPObject(XmlDocument xmlDoc)
	{
		XmlNodeList scenes = xmlDoc.SelectNodes("arscenes/arscene");

		XmlNode xn = scenes[0];

		XmlNode objects = xn.SelectSingleNode("multiplaneobject");

		ObjectInfo info = new ObjectInfo(objects.Attributes["modelname"].Value);
		info.positionx = float.Parse(objects.Attributes["x"].Value);
		info.positiony = float.Parse(objects.Attributes["y"].Value);
		info.positionz = float.Parse(objects.Attributes["z"].Value);

		info.rotationx = float.Parse(objects.Attributes["r1"].Value);
		info.rotationy = float.Parse(objects.Attributes["r2"].Value);
		info.rotationz = float.Parse(objects.Attributes["r3"].Value);

		info.role = objects.Attributes["role"].Value;

		return info;
	}

	/// <summary>
	/// Creates a new scene GameObject only to carry the parsed pose. The object stays in the scene
	/// until the caller destroys it. cr1 to cr3 are Euler degrees about x, y and z.
	/// </summary>
	Transform xmlToCameraLocation(XmlDocument xmlDoc)
	{
		XmlNodeList scenes = xmlDoc.SelectNodes("arscenes/arscene");

		XmlNode xn = scenes[0];

		XmlNode initlocation = xn.SelectSingleNode("initlocation");

		float x = float.Parse(initlocation.Attributes["cx"].Value);
		float y = float.Parse(initlocation.Attributes["cy"].Value);
		float z = float.Parse(initlocation.Attributes["cz"].Value);

		float r1 = float.Parse(initlocation.Attributes["cr1"].Value);
		float r2 = float.Parse(initlocation.Attributes["cr2"].Value);
		float r3 = float.Parse(initlocation.Attributes["cr3"].Value);

		Transform temp = new GameObject().transform;
		temp.position = new Vector3(x, y, z);
		temp.rotation = Quaternion.Euler(r1, r2, r3);

		return temp;
	}

	/// <summary>
	/// Reads planeheight from the first scene's initlocation element.
	/// </summary>
	float xmlToPlaneHeight(XmlDocument xmlDoc)
	{
		XmlNodeList scenes = xmlDoc.SelectNodes("arscenes/arscene");

		XmlNode xn = scenes[0];

		XmlNode initlocation = xn.SelectSingleNode("initlocation");

		float height = float.Parse(initlocation.Attributes["planeheight"].Value);

		return height;
	}

	/// <summary>
	/// Returns null when the first scene has no mode attribute.
	/// </summary>
	string xmlToMode(XmlDocument xmlDoc)
	{

		XmlNodeList scenes = xmlDoc.SelectNodes("arscenes/arscene");

		XmlNode xn = scenes[0];

		
		XmlAttribute node = xn.Attributes["mode"];
		if (node != null)
			return node.Value;
		else
			return null;
		
	}
	
	/// <summary>
	/// An absent attribute means false; bool.Parse accepts "true" or "false" in any letter case and
	/// throws on anything else.
	/// </summary>
	bool xmlToMultiPlane(XmlDocument xmlDoc)
	{
		XmlNodeList scenes = xmlDoc.SelectNodes("arscenes/arscene");

		XmlNode xn = scenes[0];

		XmlAttribute node = xn.Attributes["multiplane"];
		if (node != null)
			return bool.Parse(node.Value);
		else
			return false;
	}

}
