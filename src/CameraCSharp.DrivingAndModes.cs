/*
 * Handles string commands that choose which scene object the user drives, feed control input to
 * the driven car or plane, and swap named landing gear and car light parts. The same commands
 * start and stop group modes: pursue, three formation kinds, array list and animal group. Shared
 * state ties these together: drivingObject holds an index into the current scene's list (-1 for
 * none), drivingCar, drivingPlane and their audio hold the driven object's components, and mode
 * names the active group mode. Each start builds a mode object, calls start, often turns on user
 * driving for a lead object by its model type, and sets mode last. Each delete turns that driving
 * off with "-1", calls stop, clears the object and resets mode to "". Load coroutines chain from
 * one model to the next and then start the saved mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.Vehicles.Car;
using UnityStandardAssets.Vehicles.Aeroplane;

public partial class CameraCSharp : MonoBehaviour {

	/// <summary>
	/// "-1" stops driving the plane at drivingObject. Any other value is an index into the current
	/// scene's list; that object becomes the driven plane if it has an AeroplaneUserControl4Axis.
	/// </summary>
	private void setPlaneDrivingObject(string input)
	{
		//format: -1 or 0
		Debug.Log("setPlaneDrivingObject with index " + input);
		int index = int.Parse(input);
		if (index == -1)
		{
			//stop plane driving mode
			ObjectInfo[] objInfo = scenes[curScene].ToArray();
			// drivingObject must still point at the plane here, so it is reset only after the
			// transform has been saved.
			ObjectInfo driving = objInfo[drivingObject];
			// Position and Euler rotation go into the ObjectInfo and through updateModelTransform,
			// so the place the plane was flown to is kept.
			driving.positionx = driving.instanceObject.transform.position.x;
			driving.positiony = driving.instanceObject.transform.position.y;
			driving.positionz = driving.instanceObject.transform.position.z;
			driving.rotationx = driving.instanceObject.transform.eulerAngles.x;
			driving.rotationy = driving.instanceObject.transform.eulerAngles.y;
			driving.rotationz = driving.instanceObject.transform.eulerAngles.z;
			driving.isPlaneDriving = false;
			updateModelTransform(driving, drivingObject);
			
			//turn off sound
			if(planeAudio!=null)
				planeAudio.stopSound();

			drivingObject = -1;
			// StopDriving is followed by zero input with the flag false, so no leftover input
			// remains when control is dropped.
			drivingPlane.StopDriving();
			drivingPlane.setUserControl(0, 0, 0, 0, false);
			drivingPlane = null;
			planeAudio = null;
		}
		else
		{
			ObjectInfo[] objInfo = scenes[curScene].ToArray();
			ObjectInfo driving = objInfo[index];
			AeroplaneUserControl4Axis planecontrol = driving.instanceObject.GetComponent<AeroplaneUserControl4Axis>();
			// Without that component nothing changes, and drivingObject and drivingPlane keep
			// their previous values.
			if(planecontrol!=null)
			{
				Debug.Log("Find PlaneUserControl with index " + index.ToString());
				drivingObject = index;
				drivingPlane = planecontrol;
				planeAudio = driving.instanceObject.GetComponent<AeroplaneAudio>();
				if(planeAudio!=null)
					planeAudio.startSound();

				drivingPlane.StartDriving();
				drivingPlane.setUserControl(0, 0, 0, 0, false); //stop moving if drive when first time
				driving.isPlaneDriving = true;
			}
		}

	}
	
	/// <summary>
	/// Expects five comma-separated fields: four floats and a bool. For example, "0.5,-1,0,1,true"
	/// passes x=0.5, y=-1, z=0, w=1 and true. The split limit of 5 leaves any extra commas inside
	/// the fifth field, which bool.Parse then rejects. The input is ignored when no plane is
	/// driven.
	/// </summary>
	private void setPlaneMove(string input) {
		if (drivingPlane != null) {
			string[] list = input.Split(",".ToCharArray(), 5);
			float x = float.Parse(list[0]);
			float y = float.Parse(list[1]);
			float z = float.Parse(list[2]);
			float w = float.Parse(list[3]);
			bool detived = bool.Parse(list[4]);
			drivingPlane.setUserControl(x, y, z, w, detived);
		}
	}
	
	/// <summary>
	/// "true" shows the renderers named Lower_Gear_ and hides those named Raise_Gear_; "false" does
	/// the reverse. Names are matched by substring, and renderers matching neither are left alone.
	/// </summary>
	private void setPlaneGearStatus(string input) {
		if (drivingObject == -1) {
			return;
		}
		ObjectInfo[] objInfo = scenes[curScene].ToArray();
		ObjectInfo driving = objInfo[drivingObject];
		if (driving.instanceObject == null) {
			return;
		}
		// bool.Parse accepts "true" or "false" in any letter case and throws on anything else.
		bool status = bool.Parse(input);
		
		Component[] Renderers = driving.instanceObject.GetComponentsInChildren(typeof(Renderer));
		if (Renderers != null) {
			foreach (Component R in Renderers) {
				Renderer render = (Renderer)R;
				if (render.gameObject.name.Contains("Lower_Gear_")) {
					if (status)
						render.enabled = true;
					else
						render.enabled = false;
				}
				else if (render.gameObject.name.Contains("Raise_Gear_")) {
					if (status)
						render.enabled = false;
					else
						render.enabled = true;
				}
			}
		}
		
	}
	
	/// <summary>
	/// Switches the driven car's lights on. The isLightUp guard makes repeat calls do nothing. The
	/// "up" headlight and glass meshes are shown, the "down" headlight meshes are hidden, and the
	/// named lights and their named lens flares are enabled.
	/// </summary>
	private void upCarLight() {
		if (drivingObject == -1) {
			return;
		}
		ObjectInfo[] objInfo = scenes[curScene].ToArray();
		ObjectInfo driving = objInfo[drivingObject];
		if (driving.instanceObject == null) {
			return;
		}
		if (driving.isLightUp) {
			return;
		}
		
		Component[] Renderers = driving.instanceObject.GetComponentsInChildren(typeof(Renderer));
		if (Renderers != null) {
			foreach (Component R in Renderers) {
				Renderer render = (Renderer)R;
				if (render.gameObject.name.Contains("_headlightLup_") || render.gameObject.name.Contains("_headlightRup_") ||
					render.gameObject.name.Contains("_glassLHLup_") || render.gameObject.name.Contains("_glassRHLup_")) {
					render.enabled = true;
				}
				else if (render.gameObject.name.Contains("_headlightLdown_") || render.gameObject.name.Contains("_headlightRdown_")) {
					render.enabled = false;
				}
			}
		}
		
		// Only lights whose names match are enabled, and flares are searched for under those
		// lights alone.
		Component[] Lights = driving.instanceObject.GetComponentsInChildren(typeof(Light));
		if (Lights != null) {
			foreach (Component R in Lights) {
				Light render = (Light)R;
				if (render.gameObject.name.Contains("leftFrontSpotLight") ||
					render.gameObject.name.Contains("rightFrontSpotLight") ||
					render.gameObject.name.Contains("leftBackPointLight") ||
					render.gameObject.name.Contains("rightBackPointLight")) {
					render.enabled = true;
					
					Component[] Flares = render.gameObject.GetComponentsInChildren(typeof(LensFlare));
					if (Flares != null) {
						foreach (Component F in Flares) {
							LensFlare flare = (LensFlare)F;
							if (flare.gameObject.name.Contains("flareLFBlueGlow") ||
								flare.gameObject.name.Contains("flareLFBlueShaft") ||
								flare.gameObject.name.Contains("flareRFBlueGlow") ||
								flare.gameObject.name.Contains("flareRFBlueShaft") ||
								flare.gameObject.name.Contains("flareLFWhiteGlow") ||
								flare.gameObject.name.Contains("flareLFWhiteShaft") ||
								flare.gameObject.name.Contains("flareRFWhiteGlow") ||
								flare.gameObject.name.Contains("flareRFWhiteShaft") ||
								flare.gameObject.name.Contains("flareLBRedGlow") ||
								flare.gameObject.name.Contains("flareLBRedShaft") ||
								flare.gameObject.name.Contains("flareRBRedGlow") ||
								flare.gameObject.name.Contains("flareRBRedShaft")) {
								flare.enabled = true;
							}
						}
					}
				}
			}
		}
		// The flag is set after all parts are switched; downCarLight reads it as its own guard.
		driving.isLightUp = true;
	}
	
	private void emptyMethod() {
		
	}
	
	/// <summary>
	/// Mirror of upCarLight. It returns unless the lights are up, then hides the "up" meshes, shows
	/// the "down" meshes, and disables the same lights and flares.
	/// </summary>
	private void downCarLight() {
		if (drivingObject == -1) {
			return;
		}
		ObjectInfo[] objInfo = scenes[curScene].ToArray();
		ObjectInfo driving = objInfo[drivingObject];
		if (driving.instanceObject == null) {
			return;
		}
		if (!driving.isLightUp) {
			return;
		}
		
		Component[] Renderers = driving.instanceObject.GetComponentsInChildren(typeof(Renderer));
		if (Renderers != null) {
			foreach (Component R in Renderers) {
				Renderer render = (Renderer)R;
				if (render.gameObject.name.Contains("_headlightLup_") || render.gameObject.name.Contains("_headlightRup_") ||
					render.gameObject.name.Contains("_glassLHLup_") || render.gameObject.name.Contains("_glassRHLup_")) {
					render.enabled = false;
				}
				else if (render.gameObject.name.Contains("_headlightLdown_") || render.gameObject.name.Contains("_headlightRdown_")) {
					render.enabled = true;
				}
			}
		}
		
		Component[] Lights = driving.instanceObject.GetComponentsInChildren(typeof(Light));
		if (Lights != null) {
			foreach (Component R in Lights) {
				Light render = (Light)R;
				if (render.gameObject.name.Contains("leftFrontSpotLight") ||
					render.gameObject.name.Contains("rightFrontSpotLight") ||
					render.gameObject.name.Contains("leftBackPointLight") ||
					render.gameObject.name.Contains("rightBackPointLight")) {
					render.enabled = false;
					
					Component[] Flares = render.gameObject.GetComponentsInChildren(typeof(LensFlare));
					if (Flares != null) {
						foreach (Component F in Flares) {
							LensFlare flare = (LensFlare)F;
							if (flare.gameObject.name.Contains("flareLFBlueGlow") ||
								flare.gameObject.name.Contains("flareLFBlueShaft") ||
								flare.gameObject.name.Contains("flareRFBlueGlow") ||
								flare.gameObject.name.Contains("flareRFBlueShaft") ||
								flare.gameObject.name.Contains("flareLFWhiteGlow") ||
								flare.gameObject.name.Contains("flareLFWhiteShaft") ||
								flare.gameObject.name.Contains("flareRFWhiteGlow") ||
								flare.gameObject.name.Contains("flareRFWhiteShaft") ||
								flare.gameObject.name.Contains("flareLBRedGlow") ||
								flare.gameObject.name.Contains("flareLBRedShaft") ||
								flare.gameObject.name.Contains("flareRBRedGlow") ||
								flare.gameObject.name.Contains("flareRBRedShaft")) {
								flare.enabled = false;
							}
						}
					}
				}
			}
		}
		driving.isLightUp = false;
	}
	
	/// <summary>
	/// Only an object with a CarUserControl becomes the driven car; otherwise drivingObject and
	/// drivingCar keep their values. setDrivingObject calls this after the start-sound wait.
	/// </summary>
	private void startDrivingObject(ObjectInfo oinfo, int index) {
		CarUserControl carcontrol = oinfo.instanceObject.GetComponent<CarUserControl>();
		if (carcontrol != null) {
			Debug.Log("Find CarUserControl with index " + index.ToString());
			drivingObject = index;
			drivingCar = carcontrol;
			carAudio = oinfo.instanceObject.GetComponent<CarAudio>();
			if (carAudio != null)
				carAudio.m_StartedCar = true;
			oinfo.isCarDriving = true;
		}
	}

	/// <summary>
	/// Four comma-separated floats are passed in the order given. For example, "1,0.2,0,0" gives
	/// y=1, x=0.2, f=0, h=0, and setUserControl receives (1, 0.2, 0, 0).
	/// </summary>
	private void setCarMove(string input)
	{
		if (drivingCar != null)
		{
			string[] list = input.Split(",".ToCharArray(),4);
			float y = float.Parse(list[0]);
			float x = float.Parse(list[1]);
			float f = float.Parse(list[2]);
			float h = float.Parse(list[3]);
			drivingCar.setUserControl(y, x, f, h);
		}
	}
    /// <summary>
    /// Input is "chased,pursuer", two indexes into the current scene's list. For example, "2,5"
    /// marks object 2 as chased and object 5 as pursuer.
    /// </summary>
    private void setPursueMode(string input)
    {
        string[] list = input.Split(",".ToCharArray(),2);
        int chasedIndex = int.Parse(list[0]);
        int pursuerIndex = int.Parse(list[1]);

		ObjectInfo[] objInfo = scenes[curScene].ToArray();

		ObjectInfo chased = objInfo[chasedIndex];
		ObjectInfo pursuer = objInfo[pursuerIndex];

        chased.role = "chased";
        pursuer.role = "pursuer";

		ModelInfo cmodel = (ModelInfo)models[chased.modelName];
		ModelInfo pmodel = (ModelInfo)models[pursuer.modelName];
		
		// The pursuer's type comes from the first matching branch in the order car, moto, tank,
		// helicopter, animal, human, using the model type string or the model's driving flags. If
		// none matches, modelType stays null, no AI flag is set, and PursueMode is still created.
		string modelType = null;
		if (pmodel.modelType.Equals("car") || pmodel.cardriving == true) {
			modelType = "car";
			pursuer.isAICarDriving = true;
		}
		else if (pmodel.modelType.Equals("moto") || pmodel.motodriving == true) {
			modelType = "moto";
			pursuer.isAIMotoBikeDriving = true;
		}
		else if (pmodel.modelType.Equals("tank") || pmodel.tankdriving == true) {
			modelType = "tank";
			pursuer.isAITankDriving = true;
		}
		else if (pmodel.modelType.Equals("helicopter") || pmodel.helicopterdriving == true) {
			modelType = "helicopter";
			pursuer.isAIHelicopterDriving = true;
		}
		else if (pmodel.aianimaldriving == true || pmodel.aianimalridedriving == true) {
			modelType = "animal";
			pursuer.isAIAnimalDriving = true;
		}
		else if (pmodel.modelType.Equals("human") || pmodel.aihumandriving == true) {
			modelType = "human";
			pursuer.isAIHumanDriving = true;
		}
		
        purMode = new PursueMode(chasedIndex, pursuerIndex, modelType, objInfo, cmodel, pmodel);
        purMode.start();
		
		//turn on driving function
		if (cmodel.modelType.Equals("car") || cmodel.cardriving == true) {
		}
		else if (cmodel.modelType.Equals("moto") || cmodel.motodriving == true) {
			// The chased object is handed to the user through its type's driving setter, in the
			// same branch order. The car branch above is empty, so a chased car starts no driving
			// from here.
			setMotoBikeDrivingObject(chasedIndex.ToString());
		}
		else if (cmodel.modelType.Equals("tank") || cmodel.tankdriving == true) {
			setTankDrivingObject(chasedIndex.ToString());
		}
		else if (cmodel.modelType.Equals("helicopter") || cmodel.helicopterdriving == true) {
			setHelicopterDrivingObject(chasedIndex.ToString());
		}
		else if (cmodel.animaldriving == true || cmodel.animalridedriving == true) {
			setAnimalDrivingObject(chasedIndex.ToString());
		}
		else if (cmodel.modelType.Equals("human") || cmodel.humandriving == true) {
			setHumanDrivingObject(chasedIndex.ToString());
		}
		
		// mode is set only after the mode object has started and driving is on.
		mode = "pursue";
    }

    /// <summary>
    /// Works from the indexes stored in purMode, so it needs a prior setPursueMode; the input is
    /// not read. The chased object's driving is turned off with "-1" by the same type order, and
    /// all six AI flags on the pursuer are cleared whatever its type.
    /// </summary>
    private void delPursueMode(string input)
    {
		ObjectInfo[] objInfo = scenes[curScene].ToArray();
        ObjectInfo chased = objInfo[purMode.chasedObject];
        ObjectInfo pursuer = objInfo[purMode.pursuerObject];

        chased.role = "";
        pursuer.role = "";
		
		ModelInfo cmodel = (ModelInfo)models[chased.modelName];
		if (cmodel.modelType.Equals("car") || cmodel.cardriving == true) {
		}
		else if (cmodel.modelType.Equals("moto") || cmodel.motodriving == true) {
			setMotoBikeDrivingObject("-1");
		}
		else if (cmodel.modelType.Equals("tank") || cmodel.tankdriving == true) {
			setTankDrivingObject("-1");
		}
		else if (cmodel.modelType.Equals("helicopter") || cmodel.helicopterdriving == true) {
			setHelicopterDrivingObject("-1");
		}
		else if (cmodel.animaldriving == true || cmodel.animalridedriving == true) {
			setAnimalDrivingObject("-1");
		}
		else if (cmodel.modelType.Equals("human") || cmodel.humandriving == true) {
			setHumanDrivingObject("-1");
		}
		
		pursuer.isAICarDriving = false;
		pursuer.isAIMotoBikeDriving = false;
		pursuer.isAITankDriving = false;
		pursuer.isAIHelicopterDriving = false;
		pursuer.isAIAnimalDriving = false;
		pursuer.isAIHumanDriving = false;
		
        purMode.stop();
        purMode = null;
		
		mode = "";
    }
	
    /// <summary>
    /// FormationMode receives the raw command and this component; false selects the version not
    /// tied to a scene.
    /// </summary>
    private void setFormationMode(string input)
    {
		forMode = new FormationMode(input, this, false);
        forMode.start();
		mode = "formation";
    }

    private void setFormationModeInScene(string input)
	{
        // Multi-plane scenes also pass the scene's camera location and plane height. The heli,
        // plane, array list and animal group versions choose their constructor the same way.
        if (sceneInfos[curScene].sceneMultiPlane == false)
        {
            forMode = new FormationMode(input, this, true);
        }
        else
        {
            forMode = new FormationMode(input, this, sceneInfos[curScene].sceneCameraLocation, sceneInfos[curScene].scenePlaneHeight, true);
        }
		forMode.start();
		mode = "formation";
	}
	
	/// <summary>
	/// Needs forMode from a prior set call; the input is not read.
	/// </summary>
	private void delFormationMode(string input)
	{
		forMode.stop();
		forMode = null;
		mode = "";
	}

	private void setHeliFormationMode(string input)
	{
		// Same pattern as setFormationMode, but with a HeliFormationMode and mode "heliformation".
		heliforMode = new HeliFormationMode(input, this, false);
		heliforMode.start();
		mode = "heliformation";
	}
	
	private void setHeliFormationModeInScene(string input)
	{
        if (sceneInfos[curScene].sceneMultiPlane == false)
        {
            heliforMode = new HeliFormationMode(input, this, true);
        }
        else
        {
            heliforMode = new HeliFormationMode(input, this, sceneInfos[curScene].sceneCameraLocation, sceneInfos[curScene].scenePlaneHeight, true);
        }
		heliforMode.start();
		mode = "heliformation";
	}
	
	/// <summary>
	/// Needs heliforMode from a prior set call; the input is not read.
	/// </summary>
	private void delHeliFormationMode(string input)
	{
		heliforMode.stop();
		heliforMode = null;
		mode = "";
	}


	private void setPlaneFormationMode(string input)
	{
		// Same pattern with a PlaneFormationMode; the resulting mode is logged.
		planeforMode = new PlaneFormationMode(input, this, false);
		planeforMode.start();
		mode = "planeformation";
		Debug.Log("set plane formation mode is " + mode);
	}
	
	private void setPlaneFormationModeInScene(string input)
	{
        if (sceneInfos[curScene].sceneMultiPlane == false)
        {
            planeforMode = new PlaneFormationMode(input, this, true);
        }
        else
        {
            planeforMode = new PlaneFormationMode(input, this, sceneInfos[curScene].sceneCameraLocation, sceneInfos[curScene].scenePlaneHeight, true);
        }
		planeforMode.start();
		mode = "planeformation";
	}
	
	/// <summary>
	/// Needs planeforMode from a prior set call; the input is not read.
	/// </summary>
	private void delPlaneFormationMode(string input)
	{
		planeforMode.stop();
		planeforMode = null;
		mode = "";
	}
	
	private void setArrayListModeCore(string input, bool inscene)
	{
		//[format] length,object1,object2...,objectK;[x]#posx::posy::posz::rotx::roty::rotz::instantiatex::instantify::instantiatez::surface::scale
		string [] list = input.Split(",".ToCharArray(),2);
		// For "2,tigerA;tigerB" the count is 2, the rest splits into ["tigerA","tigerB"], and
		// firstModelName is "tigerA". With a count of 1 the split returns the whole remainder, so
		// firstModelName is everything after the first comma.
		int arrayLength = int.Parse(list[0]);
		list = list[1].Split(";".ToCharArray(),arrayLength);
		string firstModelName = list[0];
		if (inscene == true)
		{
			if (sceneInfos[curScene].sceneMultiPlane == false)
			{
				arrMode = new ArrayListMode(input, this, inscene);
			}
			else
			{
				arrMode = new ArrayListMode(input, this, sceneInfos[curScene].sceneCameraLocation, sceneInfos[curScene].scenePlaneHeight, inscene);
			}
		}
		else
		{
			// ArrayListMode always receives the full command, not the parsed parts.
			arrMode = new ArrayListMode(input, this, inscene);
		}
		arrMode.start();
		
		switchModelButtonFromUnity(false);
		startOneInArrayListModeFromUnity(input);

		ObjectInfo[] objInfo = scenes[curScene].ToArray();

		//turn on driving function
		int firstObjectIndex = 0;
		int i;
		// Finds the first object in the scene whose model name matches. If none matches, the index
		// stays 0, so object 0's model decides which driving is turned on.
		for (i = 0; i < objInfo.Length; i++)
		{
			if (objInfo[i].modelName.Equals(firstModelName))
			{
				firstObjectIndex = i;
				break;
			}
		}
		ObjectInfo firstObject = objInfo[firstObjectIndex];
		ModelInfo oinfo = (ModelInfo)models[firstObject.modelName];
		// Driving is turned on by type in the order car (no call), moto, tank, animal, human.
		if (oinfo.modelType.Equals("car") || oinfo.cardriving == true)
		{
		}
		else if (oinfo.modelType.Equals("moto") || oinfo.motodriving == true)
		{
			setMotoBikeDrivingObject(firstObjectIndex.ToString());
		}
		else if (oinfo.modelType.Equals("tank") || oinfo.tankdriving == true)
		{
			setTankDrivingObject(firstObjectIndex.ToString());
		}
		else if (oinfo.animaldriving == true || oinfo.animalridedriving == true)
		{
			setAnimalDrivingObject(firstObjectIndex.ToString());
		}
		else if (oinfo.modelType.Equals("human") || oinfo.humandriving == true)
		{
			setHumanDrivingObject(firstObjectIndex.ToString());
		}
		

		mode = "arraylist"; //finally
	}
	
	private void setArrayListMode(string input)
    {
		setArrayListModeCore(input, false);
	}
	
	private void setArrayListModeInScene(string input)
    {
		setArrayListModeCore(input, true);
	}
    
	/// <summary>
	/// Uses arrMode.firstOne, not the search made at start, to pick the model whose driving is
	/// turned off with "-1". Needs arrMode set; the input is not read.
	/// </summary>
	private void delArrayListMode(string input)
    {
		ObjectInfo[] objInfo = scenes[curScene].ToArray();
		ObjectInfo firstObject = objInfo[arrMode.firstOne];
		ModelInfo firstOne = (ModelInfo)models[firstObject.modelName];
		if (firstOne.modelType.Equals("car") || firstOne.cardriving == true) {
		}
		else if (firstOne.modelType.Equals("moto") || firstOne.motodriving == true) {
			setMotoBikeDrivingObject("-1");
		}
		else if (firstOne.modelType.Equals("tank") || firstOne.tankdriving == true) {
			setTankDrivingObject("-1");
		}
		else if (firstOne.animaldriving == true || firstOne.animalridedriving == true) {
			setAnimalDrivingObject("-1");
		}
		else if (firstOne.modelType.Equals("human") || firstOne.humandriving == true) {
			setHumanDrivingObject("-1");
		}
		
		arrMode.stop();
		arrMode = null;
		
		mode = "";
    }
    
	/// <summary>
	/// The mode object is built from the raw command. Only when getAuto is false is a head animal
	/// taken from it and given user driving, as animal or human by its model's flags.
	/// </summary>
	private void setAnimalGroupMode(string input)
    {
        aniMode = new AnimalGroupMode(input, this, false);

        aniMode.start();
		
		if (aniMode.getAuto() == false)
		{
			switchModelButtonFromUnity(false);
			int index = aniMode.getHeadAnimal();
			startOneInAnimalGroupModeFromUnity(index);
			
			ObjectInfo[] objInfo = scenes[curScene].ToArray();
			ObjectInfo animal = objInfo[index];
			ModelInfo ml = (ModelInfo)models[animal.modelName];
			if (ml.animaldriving == true || ml.animalridedriving == true) {
				setAnimalDrivingObject(index.ToString());
			}
			else if (ml.humandriving == true) {
				setHumanDrivingObject(index.ToString());
			}
		}
		
		mode = "animalgroup"; //finally
    }

	

	private void setAnimalGroupModeInScene(string input)
	{
        if (sceneInfos[curScene].sceneMultiPlane == false)
        {
            aniMode = new AnimalGroupMode(input, this, true);
        }
        else
        {
            aniMode = new AnimalGroupMode(input, this, sceneInfos[curScene].sceneCameraLocation, sceneInfos[curScene].scenePlaneHeight, true);
        }
		
		aniMode.start();
		
		if (aniMode.getAuto() == false)
		{
			switchModelButtonFromUnity(false);
			int index = aniMode.getHeadAnimal();
			startOneInAnimalGroupModeFromUnity(index);
			
			ObjectInfo[] objInfo = scenes[curScene].ToArray();
			ObjectInfo animal = objInfo[index];
			ModelInfo ml = (ModelInfo)models[animal.modelName];
			if (ml.animaldriving == true || ml.animalridedriving == true) {
				setAnimalDrivingObject(index.ToString());
			}
			else if (ml.humandriving == true) {
				setHumanDrivingObject(index.ToString());
			}
		}
		
		mode = "animalgroup";
	}
    
	/// <summary>
	/// Takes no input. It repeats the getAuto and head animal checks so that "-1" goes to the same
	/// driving setter the start used. Needs aniMode set.
	/// </summary>
	private void delAnimalGroupMode()
    {
		if (aniMode.getAuto() == false)
		{
			ObjectInfo[] objInfo = scenes[curScene].ToArray();
			ObjectInfo animal = objInfo[aniMode.getHeadAnimal()];
			ModelInfo ml = (ModelInfo) models[animal.modelName];
			if (ml.animaldriving == true || ml.animalridedriving == true) {
				setAnimalDrivingObject("-1");
			}
			else if (ml.humandriving == true) {
				setHumanDrivingObject("-1");
			}
		}

		aniMode.stop();
		aniMode = null;
		
		mode = "";
    }

    /// <summary>
    /// Loads one scene object's bundle, creates its instance with createModelInScene, then
    /// continues the chain. While index+1 is below objlist.Count it calls dynamicLoadModelInScene
    /// for the next object; otherwise it starts the saved mode. For example, with 3 objects and
    /// index 2, i=3 is not below 3, so startModeFromLocscene(sm) runs. The chain advances even when
    /// this load found no prefab.
    /// </summary>
    IEnumerator asynCreateModel(string bname, ModelInfo info, ObjectInfo objinfo, int index, string sm, List<ObjectInfo> objlist, string uabversion)
    {
        //async loading assetbundle
        asynLoadRequest = AssetBundle.LoadFromFileAsync(bname);
        yield return asynLoadRequest;

        AssetBundle loadBundle = asynLoadRequest.assetBundle;
		string assetName = info.objectName;
        // A bundle file that cannot be read gives no bundle, and so no prefab.
        if (loadBundle != null)
        {
            asynLoadObjectRequest = loadBundle.LoadAssetAsync<GameObject>(assetName);
            yield return asynLoadObjectRequest;
            info.loadObject = asynLoadObjectRequest.asset as GameObject;
            info.loadBundle = loadBundle;
            loadBundle.Unload(false);
        }
        asynLoadRequest = null;
        asynLoadObjectRequest = null;
        Resources.UnloadUnusedAssets();

        setLoadProgess("1");
		
        if (info.loadObject != null)
        {
			setModelInfo(info.name);
            createModelInScene(objinfo, info);
        }

        System.GC.Collect();
        int i = index + 1;
        if (i < objlist.Count)
        {
            dynamicLoadModelInScene(sm, objlist, uabversion, i);
        }
        else
        {
            startModeFromLocscene(sm);
        }
    }
    
    
    /// <summary>
    /// Same load sequence as asynCreateModel, but instead of advancing an index it hands control
    /// back to loadModeModelsInScene after every model.
    /// </summary>
    IEnumerator loadModeModels(string bname, ModelInfo info, ObjectInfo objinfo)
    {
        //async loading assetbundle
        asynLoadRequest = AssetBundle.LoadFromFileAsync(bname);
        yield return asynLoadRequest;

        AssetBundle loadBundle = asynLoadRequest.assetBundle;
        if (loadBundle != null)
        {
            asynLoadObjectRequest = loadBundle.LoadAssetAsync<GameObject>(info.objectName);
            yield return asynLoadObjectRequest;
            info.loadObject = asynLoadObjectRequest.asset as GameObject;
            info.loadBundle = loadBundle;
            loadBundle.Unload(false);
        }
        asynLoadRequest = null;
        asynLoadObjectRequest = null;
        Resources.UnloadUnusedAssets();
        
        setLoadProgess("1");
        
        if (info.loadObject != null)
        {
            setModelInfo(info.name);
            createModelInScene(objinfo, info);
        }
        System.GC.Collect();
        
        // Runs whether or not a prefab was found, so the loop in loadModeModelsInScene goes on.
        loadModeModelsInScene();
    }
    
    
    /// <summary>
    /// Like asynCreateModel, but it only records the prefab through setModelInfo and creates no
    /// instance. It walks the mbl array of bundle names and starts the saved mode after the last
    /// one.
    /// </summary>
    IEnumerator dynamicLoadModelInSceneBundle(string bname, string[] mbl, ModelInfo info, int index, string sm, string uabversion)
    {
        //async loading assetbundle
		asynLoadRequest = AssetBundle.LoadFromFileAsync(bname);
        yield return asynLoadRequest;

        AssetBundle loadBundle = asynLoadRequest.assetBundle;
        if (loadBundle != null)
        {
            asynLoadObjectRequest = loadBundle.LoadAssetAsync<GameObject>(info.objectName);
            yield return asynLoadObjectRequest;
            info.loadObject = asynLoadObjectRequest.asset as GameObject;
            info.loadBundle = loadBundle;
            loadBundle.Unload(false);
        }
        asynLoadRequest = null;
        asynLoadObjectRequest = null;
        Resources.UnloadUnusedAssets();
        
        setLoadProgess("1");
        
        if (info.loadObject != null)
        {
            setModelInfo(info.name);
        }
        System.GC.Collect();
        int i = index + 1;
        if (i < mbl.Length)
        {
            dynamicLoadModelBundleInScene(sm, mbl, uabversion, i);
        }
        else
        {
            startModeFromLocscene(sm);
        }
    }

	public void setActiveWeapon(string input)
	{
		// int.Parse throws on non-integer text; the number is passed unchanged to
		// weaponManager.setActive.
		int value = int.Parse(input);
		weaponManager.setActive(value);
	}
	
	public void setWeaponShot(string input)
	{
		// bool.Parse accepts only "true" or "false", in any letter case.
		bool shot = bool.Parse(input);
		weaponManager.setWeaponShot(shot);
	}
	
	public void closeWeapons()
	{
		weaponManager.closeWeapons();
	}
}
