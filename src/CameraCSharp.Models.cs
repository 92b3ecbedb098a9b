/*
 * Reads scene and model descriptions from XML and turns each armodel into a ModelInfo template in
 * the shared models hashtable, keyed by name. The create methods then copy a template's prefab and
 * transform into a new ObjectInfo, append it to scenes[curScene] and update sceneInfos[curScene]
 * when a multi-plane model arrives. Objects are then addressed by their index in that list,
 * through focusObject, gestureMovObject and drivingObject. Update places the camera each frame
 * from the position and rotation fields, or sends the SLAM pose to the host as a string, and
 * throttles slower refreshes with frame counters. FixedUpdate steps whichever group-movement mode
 * the mode string names.
 */
using System.Collections;
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

public partial class CameraCSharp : MonoBehaviour {

	/// <summary>
	/// Returns the text of the formation child of the first arscene under the arscenes root. If
	/// there is no arscene, or it has no formation child, a null node is dereferenced and a
	/// NullReferenceException is thrown.
	/// </summary>
	private string xmlToForOrder(XmlDocument xmlDoc) {
		XmlNodeList arsceneList = xmlDoc.SelectNodes("arscenes/arscene");
		XmlNode arsceneNode = arsceneList[0];
		XmlNode formationNode = arsceneNode.SelectSingleNode ("formation");
		string formationOrder = formationNode.InnerText;
		return formationOrder;
	}
	
	/// <summary>
	/// Same lookup as xmlToForOrder, but for the heliformation child of the first arscene.
	/// </summary>
	private string xmlToHeliForOrder(XmlDocument xmlDoc) {
		XmlNodeList arsceneList = xmlDoc.SelectNodes("arscenes/arscene");
		XmlNode arsceneNode = arsceneList[0];
		XmlNode formationNode = arsceneNode.SelectSingleNode ("heliformation");
		string formationOrder = formationNode.InnerText;
		return formationOrder;
	}
	
	/// <summary>
	/// Same lookup as xmlToForOrder, but for the planeformation child of the first arscene.
	/// </summary>
	private string xmlToPlaneForOrder(XmlDocument xmlDoc) {
		XmlNodeList arsceneList = xmlDoc.SelectNodes("arscenes/arscene");
		XmlNode arsceneNode = arsceneList[0];
		XmlNode formationNode = arsceneNode.SelectSingleNode ("planeformation");
		string formationOrder = formationNode.InnerText;
		return formationOrder;
	}
	
	/// <summary>
	/// Same lookup as xmlToForOrder, but for the arraylist child of the first arscene.
	/// </summary>
	private string xmlToArrOrder(XmlDocument xmlDoc) {
		XmlNodeList arsceneList = xmlDoc.SelectNodes("arscenes/arscene");
		XmlNode arsceneNode = arsceneList[0];
		XmlNode arryNode = arsceneNode.SelectSingleNode ("arraylist");
		string arryOrder = arryNode.InnerText;
		return arryOrder;
	}
	
	/// <summary>
	/// Same lookup as xmlToForOrder, but for the animalgroup child of the first arscene.
	/// </summary>
	private string xmlToAniOrder(XmlDocument xmlDoc) {
		XmlNodeList arsceneList = xmlDoc.SelectNodes("arscenes/arscene");
		XmlNode arsceneNode = arsceneList[0];
		XmlNode aniNode = arsceneNode.SelectSingleNode ("animalgroup");
		string aniOrder = aniNode.InnerText;
		return aniOrder;
	}
	
	/// <summary>
	/// Builds one ModelInfo for each armodel element under the armodels root. The modelname and
	/// objectname attributes are required; a missing one throws when .Value is read. Numbers go
	/// through float.Parse with the current culture. Flags go through bool.Parse, which accepts
	/// "true" or "false" in any letter case and throws on anything else.
	/// </summary>
	private void xmlToModels(XmlDocument xmlDoc) {
		XmlNodeList nodeList = xmlDoc.SelectNodes("armodels/armodel");
		for(int i = 0; i < nodeList.Count; ++i) {
			XmlNode node = nodeList[i];
			
			ModelInfo mInfo = new ModelInfo(node.Attributes["modelname"].Value);
			mInfo.objectName = node.Attributes["objectname"].Value;

			XmlAttribute mtAttr = node.Attributes["modeltype"];
			if (null != mtAttr)
				mInfo.modelType = mtAttr.Value;
			
			// The position element is optional, but when it is present all nine attributes read
			// here must exist and parse. Only lengthz, widthx and heighty below may be left out.
			XmlNode posiNode = node.SelectSingleNode ("position");
			if (null != posiNode) {
				mInfo.initAzimuth = bool.Parse(posiNode.Attributes["initazimuth"].Value);
				mInfo.initDistance = float.Parse(posiNode.Attributes["distance"].Value);
				mInfo.positionx = float.Parse(posiNode.Attributes["positionx"].Value);
				mInfo.positiony = float.Parse(posiNode.Attributes["positiony"].Value);
				mInfo.positionz = float.Parse(posiNode.Attributes["positionz"].Value);
				mInfo.rotationx = float.Parse(posiNode.Attributes["rotationx"].Value);
				mInfo.rotationy = float.Parse(posiNode.Attributes["rotationy"].Value);
				mInfo.rotationz = float.Parse(posiNode.Attributes["rotationz"].Value);
				mInfo.scale = float.Parse(posiNode.Attributes["scale"].Value);

				// An absent dimension attribute leaves the ModelInfo value unchanged.
				// updateDimensions then runs after every field has been filled in.
				XmlAttribute lzNode = posiNode.Attributes["lengthz"];
				if (null != lzNode)  
					mInfo.lengthz = float.Parse(lzNode.Value);

				XmlAttribute wxNode = posiNode.Attributes["widthx"];
				if (null != wxNode)  
					mInfo.widthx = float.Parse(wxNode.Value);

				XmlAttribute hyNode = posiNode.Attributes["heighty"];
				if (null != hyNode)  
					mInfo.heighty = float.Parse(hyNode.Value);
			}
			
			// Every modeloper attribute is optional. A missing one keeps the ModelInfo default, so
			// an XML file only has to list the behaviours that model needs.
			XmlNode operNode = node.SelectSingleNode ("modeloper");
			if (null != operNode) {
				XmlAttribute animationAttr = operNode.Attributes["animation"];
				if (null != animationAttr)
					mInfo.animation = bool.Parse(animationAttr.Value);
				
				XmlAttribute modelspanAttr = operNode.Attributes["modelspan"];
				if(null != modelspanAttr)
					mInfo.modelspan = bool.Parse(modelspanAttr.Value);
				
				XmlAttribute drivingAttr = operNode.Attributes["cardriving"];
				if(null != drivingAttr)
					mInfo.cardriving = bool.Parse(drivingAttr.Value);
				
				XmlAttribute aidrivingAttr = operNode.Attributes["aicardriving"];
				if(null != aidrivingAttr)
					mInfo.aicardriving = bool.Parse(aidrivingAttr.Value);

				XmlAttribute planedrivingAttr = operNode.Attributes["planedriving"];
				if(null != planedrivingAttr)
					mInfo.planedriving = bool.Parse(planedrivingAttr.Value);
				
				XmlAttribute aiplanedrivingAttr = operNode.Attributes["aiplanedriving"];
				if(null != aiplanedrivingAttr)
					mInfo.aiplanedriving = bool.Parse(aiplanedrivingAttr.Value);
				
				XmlAttribute showplanedrivingAttr = operNode.Attributes["showplanedriving"];
				if (null != showplanedrivingAttr) 
					mInfo.showplanedriving = bool.Parse(showplanedrivingAttr.Value);
				
				XmlAttribute helicopterdrivingAttr = operNode.Attributes["helicopterdriving"];
				if(null != helicopterdrivingAttr)
					mInfo.helicopterdriving = bool.Parse(helicopterdrivingAttr.Value);
				
				XmlAttribute aihelicopterdrivingAttr = operNode.Attributes["aihelicopterdriving"];
				if(null != aihelicopterdrivingAttr)
					mInfo.aihelicopterdriving = bool.Parse(aihelicopterdrivingAttr.Value);
				
				XmlAttribute showhelicopterdrivingAttr = operNode.Attributes["showhelicopterdriving"];
				if (null != showhelicopterdrivingAttr)
					mInfo.showhelicopterdriving = bool.Parse(showhelicopterdrivingAttr.Value);

				XmlAttribute tankdrivingAttr = operNode.Attributes["tankdriving"];
				if(null != tankdrivingAttr)
					mInfo.tankdriving = bool.Parse(tankdrivingAttr.Value);	
				
				XmlAttribute aitankdrivingAttr = operNode.Attributes["aitankdriving"];
				if(null != aitankdrivingAttr)
					mInfo.aitankdriving = bool.Parse(aitankdrivingAttr.Value);	
				
				XmlAttribute motodrivingAttr = operNode.Attributes["motodriving"];
				if(null != motodrivingAttr)
					mInfo.motodriving = bool.Parse(motodrivingAttr.Value);	

				XmlAttribute aimotodrivingAttr = operNode.Attributes["aimotodriving"];
				if(null != aimotodrivingAttr)
					mInfo.aimotodriving = bool.Parse(aimotodrivingAttr.Value);	
				
				XmlAttribute animaldrivingAttr = operNode.Attributes["animaldriving"];
				if(null != animaldrivingAttr)
					mInfo.animaldriving = bool.Parse(animaldrivingAttr.Value);
				
				XmlAttribute aianimaldrivingAttr = operNode.Attributes["aianimaldriving"];
				if(null != aianimaldrivingAttr)
					mInfo.aianimaldriving = bool.Parse(aianimaldrivingAttr.Value);
				
				XmlAttribute animalridedrivingAttr = operNode.Attributes["animalridedriving"];
				if(null != animalridedrivingAttr)
					mInfo.animalridedriving = bool.Parse(animalridedrivingAttr.Value);
				
				XmlAttribute aianimalridedrivingAttr = operNode.Attributes["aianimalridedriving"];
				if(null != aianimalridedrivingAttr)
					mInfo.aianimalridedriving = bool.Parse(aianimalridedrivingAttr.Value);
				
				XmlAttribute humandrivingAttr = operNode.Attributes["humandriving"];
				if (null != humandrivingAttr)
					mInfo.humandriving = bool.Parse(humandrivingAttr.Value);
				
				XmlAttribute aihumandrivingAttr = operNode.Attributes["aihumandriving"];
				if (null != aihumandrivingAttr)
					mInfo.aihumandriving = bool.Parse(aihumandrivingAttr.Value);
				
				XmlAttribute humanarmedAttr = operNode.Attributes["humanarmed"];
				if (null != humanarmedAttr)
					mInfo.humanarmed = bool.Parse(humanarmedAttr.Value);
				
				// The XML name fpsviewtarget maps to modelFpsView, not to a field of the same
				// name.
				XmlAttribute fpstargetAttr = operNode.Attributes["fpsviewtarget"];
				if (null != fpstargetAttr)
					mInfo.modelFpsView = bool.Parse(fpstargetAttr.Value);
				
				XmlAttribute updownlightAttr = operNode.Attributes["updownlight"];
				if(null != updownlightAttr)
					mInfo.updownlight = bool.Parse(updownlightAttr.Value);
			}
			
			XmlNode changeColorNode = node.SelectSingleNode("changecolor");
			if (null != changeColorNode) {
				XmlNode colorPaneNode = changeColorNode.SelectSingleNode("colorpane");
				XmlNode changeBodyNode = changeColorNode.SelectSingleNode("changebody");
				XmlNode carpaintBodyNode = changeColorNode.SelectSingleNode("carpaintbody");
				
				//a color pane alone has nothing to paint
				if(null != colorPaneNode && (null != changeBodyNode || null != carpaintBodyNode)) {
					// colorPane and colorPaneID are parallel arrays of the same length: entry j
					// holds the colour text and the ID getColorID returns for it. An empty
					// colorpane leaves both arrays untouched.
					XmlNodeList listColor = colorPaneNode.SelectNodes("color");
					if (listColor.Count > 0) {
						mInfo.colorPane = new string[listColor.Count];
						mInfo.colorPaneID = new int[listColor.Count];
						for (int j = 0; j < listColor.Count; ++j) {
							mInfo.colorPane[j] = listColor[j].InnerText;
							mInfo.colorPaneID[j] = getColorID(mInfo.colorPane[j]);
						}
					}
					// Each bodypart text is stored in document order. An empty changebody leaves
					// changeBody untouched.
					if (null != changeBodyNode) {
						XmlNodeList listBody = changeBodyNode.SelectNodes("bodypart");
						if (listBody.Count > 0) {
							mInfo.changeBody = new string[listBody.Count];
							for (int j = 0; j < listBody.Count; ++j) {
								mInfo.changeBody[j] = listBody[j].InnerText;
							}
						}
					}
					if (null != carpaintBodyNode) {
						mInfo.carpaintBody = carpaintBodyNode.InnerText;
					}
				}
			}
			
			// Any multiplane element marks the model as multi-plane. Its planeheight child is
			// required, because listHeight is read from it without a null check.
			XmlNode multiPlaneNode = node.SelectSingleNode("multiplane");
			if (null != multiPlaneNode) {
				mInfo.multiPlane = true;
				XmlNode planeHeightNode = multiPlaneNode.SelectSingleNode("planeheight");
				XmlNode planeInitNode = multiPlaneNode.SelectSingleNode("planeinit");
				XmlNode planeHintNode = multiPlaneNode.SelectSingleNode("planehint");
				XmlNodeList listHeight = planeHeightNode.SelectNodes("height");
				if (listHeight.Count > 0) {
					mInfo.planeInfos = new PlaneInfo[listHeight.Count];
					// Each height element becomes one PlaneInfo. The element text is the plane
					// height and the optional x, z and hint attributes are stored as strings.
					// Index j is the plane index that initPlane and calculatexz refer to.
					for (int j = 0; j < listHeight.Count; ++j) {
						mInfo.planeInfos[j] = new PlaneInfo ();
						mInfo.planeInfos [j].planeHeight = listHeight [j].InnerText;
						if (null != listHeight[j].Attributes["x"]) {
							mInfo.planeInfos[j].planeX = listHeight[j].Attributes["x"].Value;
						}
						if (null != listHeight[j].Attributes["z"]) {
							mInfo.planeInfos[j].planeZ = listHeight[j].Attributes["z"].Value;
						}
						if (null != listHeight[j].Attributes["hint"]) {
							mInfo.planeInfos[j].hint= listHeight[j].Attributes["hint"].Value;
						}
					}
				}
				if (null != planeInitNode) {
					// initPlane must be a valid index into planeInfos, because createModel and
					// createModelInScene use it directly to read planeHeight and hint.
					mInfo.initPlane = int.Parse(planeInitNode.InnerText);
				}
				if (null != planeHintNode) {
					mInfo.planeHint = planeHintNode.InnerText;
				}
			}

			mInfo.updateDimensions();
			
			// Set by name, so a model whose earlier load found no prefab is read afresh.
			models[mInfo.name] = mInfo;
		}
		
	}

	/// <summary>
	/// Replaces the models table with three hard-coded models whose prefabs come from obj1, obj2
	/// and obj3, registering each through setModelInfo right after it is added. The Dodge colour
	/// pane pairs names with IDs in the same parallel-array form that xmlToModels builds.
	/// </summary>
	private void loadPreModelsInfoForTest() {
		models = new Hashtable();
		
		ModelInfo mSportBike = new ModelInfo("Preload_SportBike");
		mSportBike.objectName = "SportBike";
		mSportBike.initDistance = 2.5f;
		mSportBike.positiony = 0.5f;
		mSportBike.rotationy = 90.0f;
		mSportBike.loadObject = obj1;
		models.Add (mSportBike.name, mSportBike);
		setModelInfo("Preload_SportBike");

		ModelInfo mBmw = new ModelInfo("Preload_bmw");
		mBmw.objectName = "bmw";
		mBmw.scale = 0.3f;
		mBmw.positiony = 0.5f;
		mBmw.rotationx = -90f;
		mBmw.rotationy = 90.0f;
		mBmw.loadObject = obj2;
		models.Add (mBmw.name, mBmw);
		setModelInfo("Preload_bmw");

		ModelInfo mDodge = new ModelInfo("Preload_Dodge");
		mDodge.objectName = "Dodge";
		mDodge.scale = 0.03f;
		mDodge.positiony = 0.65f;
		mDodge.rotationy = 90.0f;
		mDodge.loadObject = obj3;
		
		mDodge.colorPane = new string[4];
		mDodge.colorPaneID = new int[4];
		mDodge.colorPane[0] = "own";
		mDodge.colorPaneID[0] = -1;
		mDodge.colorPane[1] = "red";
		mDodge.colorPaneID[1] = 0;
		mDodge.colorPane[2] = "blue";
		mDodge.colorPaneID[2] = 2;
		mDodge.colorPane[3] = "black";
		mDodge.colorPaneID[3] = 4;
		
		mDodge.changeBody = new string[4];
		mDodge.changeBody[0] = "body";
		mDodge.changeBody[1] = "body 1";
		mDodge.changeBody[2] = "body 2";
		mDodge.changeBody[3] = "body 3";
		models.Add (mDodge.name, mDodge);
		setModelInfo("Preload_Dodge");
	}
	
	
	
	/// <summary>
	/// Ends the SLAM session once the camera leaves a height band of plus or minus 1.5 ×
	/// initHeight. For example, with initHeight 1.0 a camera y above 1.5 or below -1.5 calls
	/// endSlam on the planeFinder's RestartSlam.
	/// </summary>
	private void checkSlamShift () {
		if (this.transform.position.y > initHeight*1.5 || this.transform.position.y < -initHeight*1.5) {
			planeFinder.GetComponent<RestartSlam>().endSlam();
		}
	}
	
	
	/// <summary>
	/// Logs the name and tag of whatever the first touch's screen ray hits. Only touch 0 is
	/// considered.
	/// </summary>
	private void testRayCastHit() {
		Debug.Log("testRayCastHit touch count is " + Input.touchCount);
		if (Input.touchCount > 0) {
			Ray ray = Camera.main.ScreenPointToRay (Input.GetTouch(0).position);
			Debug.Log("testRayCastHit touch position is " + Input.GetTouch(0).position.x + " " + Input.GetTouch(0).position.y);
			RaycastHit hit = new RaycastHit ();
			if (Physics.Raycast(ray, out hit)) {
				Debug.Log("testRayCastHit " + hit.transform.name);
				Debug.Log("testRayCastHit " + hit.transform.gameObject.name);
				Debug.Log("testRayCastHit " + hit.transform.gameObject.tag);
			}
		}
	}

	/// <summary>
	/// Chooses the moving-parameter update for the driven object at index drivingObject in the
	/// current scene. A plane that is not in show mode is checked first, so an object flagged as
	/// both plane and helicopter takes the plane path.
	/// </summary>
	private void setObjMovingParameter() {
		ObjectInfo[] infos = scenes[curScene].ToArray();
		ObjectInfo drivingObjectInfo = infos [drivingObject];
		if (drivingObjectInfo.isPlaneDriving && !drivingObjectInfo.isShowPlaneDriving) {
			setPlaneMovingParameter();
		} else if (drivingObjectInfo.isHelicopterDriving) {
			setHelicopterMovingParameter();
		} else if (drivingObjectInfo.isCarDriving) {
		}
	}
		
	void Update () {
		// Outside walk mode, and in walk mode without SLAM, the camera simply copies the position
		// and rotation fields.
		if (walkMode) {
			if (slamSupported) {
				if (!slamTrans) {
					// Without SLAM transform tracking the camera takes pitch and roll from
					// rotation but keeps its own yaw. The result is sent back as "x,y,z" Euler
					// angles formatted with the current culture.
					this.transform.position = position;
					this.transform.rotation = Quaternion.Euler (rotation.eulerAngles.x, this.transform.rotation.eulerAngles.y, rotation.eulerAngles.z);
					 string tmpstr = this.transform.rotation.eulerAngles.x.ToString() + ","
					+ this.transform.rotation.eulerAngles.y.ToString() + ","
					+ this.transform.rotation.eulerAngles.z.ToString();
					setSlamRotation(tmpstr);
					// Focus and animation status are refreshed once every 11 frames. updateCount
					// climbs from 0 to 10 over ten frames, and the eleventh frame runs the refresh
					// and resets it to 0.
					if (updateCount < 10) {
						++updateCount;
					} else {
						updateFocusObject ();
						updateAnimationStatus ();
						updateCount = 0;
					}
				} else {
					// While SLAM drives the camera, the pose flows the other way. The transform is
					// checked for drift and then sent to the host as "x,y,z,rx,ry,rz", each number with
					// a decimal point whatever the device's locale.
					checkSlamShift ();
					string tmpstr = this.transform.position.x.ToString(CultureInfo.InvariantCulture) + ","
					+ this.transform.position.y.ToString(CultureInfo.InvariantCulture) + ","
					+ this.transform.position.z.ToString(CultureInfo.InvariantCulture) + ","
					+ this.transform.rotation.eulerAngles.x.ToString(CultureInfo.InvariantCulture) + ","
					+ this.transform.rotation.eulerAngles.y.ToString(CultureInfo.InvariantCulture) + ","
					+ this.transform.rotation.eulerAngles.z.ToString(CultureInfo.InvariantCulture);
					
					setSlamTransform(tmpstr);
				}
			} else {
				if (updateCount < 10) {
					++updateCount;
				} else {
					updateFocusObject ();
					updateAnimationStatus ();
					updateCount = 0;
				}
				this.transform.position = position;
				this.transform.rotation = rotation;
			}
		} else {
			this.transform.position = position;
			this.transform.rotation = rotation;
		}

		// While an asynchronous load is pending, its progress value, from 0 to 1, is reported to
		// the host every frame.
		if(null != asynLoadRequest) {
			setLoadProgess (asynLoadRequest.progress.ToString ());
		}

		// While an object is being driven, its moving parameters are pushed every 31 frames: the
		// count reaches 31, exceeds 30, runs setObjMovingParameter and resets to 0.
		if (-1 != drivingObject) {
			++setParameterCount;
			if (setParameterCount > 30) {
				setObjMovingParameter ();
				setParameterCount = 0;
			}
		}
	}
	
	/// <summary>
	/// Steps the group-movement controller whose name equals mode. These names match the arscene
	/// children read by the xmlTo…Order methods, plus "pursue". Any other mode value does nothing.
	/// </summary>
	void FixedUpdate () {
		if (mode.Equals("pursue")) {
			if (null != purMode)
				purMode.update();
		} else if (mode.Equals("formation")) {
			if (null != forMode)
				forMode.update();
		} else if (mode.Equals("heliformation")) {
			if (null != heliforMode)
				heliforMode.update();
		} else if (mode.Equals("planeformation")) {
			planeforMode.update ();
		} else if (mode.Equals("arraylist")) {
			if (null != arrMode)
				arrMode.update();
		} else if (mode.Equals("animalgroup")) {
			aniMode.update ();
		}
	}

	/// <summary>
	/// Scales each object in the current scene up with its distance from the camera: scale × (1 +
	/// 0.01 × dist). For example, a base scale of 0.3 at 20 units becomes 0.3 × 1.2 = 0.36. Every
	/// entry must have an instanceObject.
	/// </summary>
	private void updateObjScale() {
		ObjectInfo[] infos = scenes[curScene].ToArray();
		foreach (ObjectInfo info in infos) {
			Vector3 ptrans = info.instanceObject.transform.position;
			float dist = (ptrans - this.transform.position).magnitude;
			float scale = info.scale * (1.0f + dist * 0.01f);
			info.instanceObject.transform.localScale = new Vector3(scale, scale, scale);
		}
	}
	
	/// <summary>
	/// inputs[2] to inputs[6] are read as base x, base z, distance, heading in degrees and incline
	/// in degrees; inputs[0] and inputs[1] are not used here. The method returns silently when
	/// there are no models or the name is unknown.
	/// </summary>
	public void createModel(String name, string[] inputs) {
		if (null == models) 
			return;
		if (0 == models.Count)	
			return;
		ModelInfo info = (ModelInfo)models[name];
		if (null == info)
			return;
		float posx;
		float posy;
		float posz;
		float rotatx;
		float rotatz;
		float rotaty;
		float basex = float.Parse (inputs [2]);
		float basez = float.Parse (inputs [3]);
		float distance = float.Parse (inputs [4]);
		float orientx = float.Parse (inputs [5]);
		float incline = float.Parse (inputs [6]);
		
		// The first multi-plane model placed in a scene that is not yet multi-plane uses an
		// absolute y, not the current plane height. It then switches the scene to multi-plane
		// mode, with the plane set by initPlane as the current level.
		if (!sceneInfos [curScene].multiPlane && info.multiPlane) {
			posx = basex + info.positionx;
			posy = info.positiony;
			posz = basez + info.positionz;
			rotatx = info.rotationx;
			rotaty = info.rotationy + orientx;
			rotatz = info.rotationz;
		
			ObjectInfo tInfo = new ObjectInfo(name);
			tInfo.instanceObject = Instantiate(info.loadObject, new Vector3(posx, posy, posz),
			                                               Quaternion.Euler(rotatx, rotaty, rotatz));
			tInfo.instanceObject.transform.localScale = new Vector3(info.scale, info.scale, info.scale);
			tInfo.positionx = posx;
			tInfo.positiony = posy;
			tInfo.positionz = posz;
			tInfo.rotationx = rotatx;
			tInfo.rotationy = rotaty;
			tInfo.rotationz = rotatz;
			tInfo.scale = info.scale;
			tInfo.multiPlane = true;
			tInfo.currentColor = 0;
			scenes[curScene].Add(tInfo);
			info.objectCount++;
			setCurrentModel (tInfo);
		
			sceneInfos [curScene].multiPlane = true;
			sceneInfos [curScene].mpModelName = name;
			sceneInfos [curScene].objposx = tInfo.positionx;
			sceneInfos [curScene].objposz = tInfo.positionz;
			sceneInfos [curScene].objroty = tInfo.rotationy;
			// The current plane height is the model's y offset plus the initial plane's height.
			// For example, positiony 0.5 with a planeHeight of "1.2" gives curPlaneY 1.7.
			sceneInfos [curScene].curPlaneY = info.positiony + float.Parse (info.planeInfos [info.initPlane].planeHeight);
			sceneInfos [curScene].curPlaneIndex = info.initPlane;
			string[] xz = calculatexz(info.initPlane);
			setCurrentSceneInfoWithMultiPlane (sceneInfos [curScene], 
				                               info.planeInfos [info.initPlane].hint, xz [0], xz [1]);
		} else {
			float tdist;
			if (info.initAzimuth) {
				// The horizontal distance is derived from the camera incline: tan(90 − incline) ×
				// distance, capped at initDistance. For example, incline 45 and distance 2 give 2.
				// Incline 30 gives about 3.46, which the cap of, say, 2.5 reduces to 2.5. An
				// incline outside (0, 90] uses initDistance directly.
				if (incline > 0.0f && incline <= 90.0f) {
					tdist = Mathf.Tan ((90.0f - incline) / 180.0f * Mathf.PI) * distance;
					if (tdist > info.initDistance)
						tdist = info.initDistance;
				} else {
					tdist = info.initDistance;
				}
				
				// sin drives x and cos drives z, so a heading of 0 places the object along +z and
				// 90 along +x. For example, tdist 2 at heading 90 gives posx = basex + 2 and posz
				// ≈ basez.
				posx = basex + tdist * Mathf.Sin (orientx / 180.0f * Mathf.PI);
				// Both placement branches add the scene's current plane height, so objects sit on
				// whichever plane is active.
				posy = info.positiony + sceneInfos [curScene].curPlaneY;
				posz = basez + tdist * Mathf.Cos (orientx / 180.0f * Mathf.PI);
				rotatx = info.rotationx;
				rotaty = info.rotationy + orientx;
				rotatz = info.rotationz;
				
			} else {
				posx = basex + info.positionx;
				posy = info.positiony + sceneInfos [curScene].curPlaneY;
				posz = basez + info.positionz;
				rotatx = info.rotationx;
				rotaty = info.rotationy + orientx;
				rotatz = info.rotationz;
			}
			
			ObjectInfo tInfo = new ObjectInfo(name);
			tInfo.instanceObject = Instantiate(info.loadObject, new Vector3(posx, posy, posz),
			                                               Quaternion.Euler(rotatx, rotaty, rotatz));
			tInfo.instanceObject.transform.localScale = new Vector3(info.scale, info.scale, info.scale);
			tInfo.positionx = posx;
			tInfo.positiony = posy;
			tInfo.positionz = posz;
			tInfo.rotationx = rotatx;
			tInfo.rotationy = rotaty;
			tInfo.rotationz = rotatz;
			tInfo.scale = info.scale;
			tInfo.currentColor = 0;
			scenes[curScene].Add(tInfo);
			info.objectCount++;
			setCurrentModel (tInfo);
		}
	}
	
	/// <summary>
	/// Places a model at the given transform's position and rotation, but with the template's own
	/// scale. It returns -1 when the models table is missing or empty or the name is unknown.
	/// </summary>
	public int createModelWithTransform(String mname, Transform objt) {
		if (null == models) 
			return -1;
		if (0 == models.Count)	
			return -1;
		ModelInfo info = (ModelInfo)models[mname];
		if (null == info) 
			return -1;
		
		ObjectInfo tInfo = new ObjectInfo(mname);
		tInfo.instanceObject = Instantiate(info.loadObject, 
		                                               new Vector3(objt.position.x, objt.position.y, objt.position.z),
		                                               Quaternion.Euler(objt.eulerAngles.x, objt.eulerAngles.y, objt.eulerAngles.z));
		tInfo.instanceObject.transform.localScale = new Vector3(info.scale, info.scale, info.scale);
		tInfo.positionx = objt.position.x;
		tInfo.positiony = objt.position.y;
		tInfo.positionz = objt.position.z;
		tInfo.rotationx = objt.eulerAngles.x;
		tInfo.rotationy = objt.eulerAngles.y;
		tInfo.rotationz = objt.eulerAngles.z;
		tInfo.scale = info.scale;
		tInfo.currentColor = 0;
		scenes[curScene].Add(tInfo);
		info.objectCount++;
		setCurrentModel (tInfo);
		// Returns the new object's index in the scene list. This is the same index that
		// changeObjTransform takes.
		return scenes[curScene].Count - 1;
	}
	
	/// <summary>
	/// index is a position in the current scene list, such as one returned by
	/// createModelWithTransform. An out-of-range index throws on the array access.
	/// </summary>
	public void changeObjTransform(int index, Transform ot) {
		ObjectInfo[] infos = scenes[curScene].ToArray();
		ObjectInfo info = infos [index];
		info.instanceObject.transform.position = ot.position;
		info.instanceObject.transform.rotation = ot.rotation;		
		info.positionx = ot.position.x;
		info.positiony = ot.position.y;
		info.positionz = ot.position.z;
		info.rotationx = ot.eulerAngles.x;
		info.rotationy = ot.eulerAngles.y;
		info.rotationz = ot.eulerAngles.z;
		updateModelTransform(info, index);
	}
	
	/// <summary>
	/// Rebuilds an object from a stored ObjectInfo, keeping its saved position, rotation and role
	/// as they are; no plane height is added. The multi-plane condition is tested twice, and both
	/// tests come before sceneInfos is changed at the end, so the object flag and the scene switch
	/// always agree.
	/// </summary>
	private void createModelInScene(ObjectInfo objinfo, ModelInfo info) {
		float posx = objinfo.positionx;
		float posy = objinfo.positiony;
		float posz = objinfo.positionz;
		float rotatx = objinfo.rotationx;
		float rotaty = objinfo.rotationy;
		float rotatz = objinfo.rotationz;
		string role = objinfo.role;
		
		ObjectInfo tInfo = new ObjectInfo(objinfo.modelName);
		tInfo.instanceObject = Instantiate(info.loadObject,
		                                               new Vector3 (posx, posy, posz),
		                                               Quaternion.Euler(rotatx, rotaty, rotatz));
		tInfo.instanceObject.transform.localScale = new Vector3 (info.scale, info.scale, info.scale);
		tInfo.positionx = posx;
		tInfo.positiony = posy;
		tInfo.positionz = posz;
		tInfo.rotationx = rotatx;
		tInfo.rotationy = rotaty;
		tInfo.rotationz = rotatz;
		tInfo.role = role;
		tInfo.scale = info.scale;
		if (!sceneInfos [curScene].multiPlane && info.multiPlane)
			tInfo.multiPlane = true;
		tInfo.currentColor = 0;
		scenes[curScene].Add(tInfo);
		info.objectCount++;
		setCurrentModel (tInfo);
		if (!sceneInfos [curScene].multiPlane && info.multiPlane) {
			sceneInfos [curScene].multiPlane = true;
			sceneInfos [curScene].mpModelName = objinfo.modelName;
			sceneInfos [curScene].objposx = tInfo.positionx;
			sceneInfos [curScene].objposz = tInfo.positionz;
			sceneInfos [curScene].objroty = tInfo.rotationy;
			
			sceneInfos [curScene].curPlaneY = info.positiony + float.Parse (info.planeInfos [info.initPlane].planeHeight);
			sceneInfos [curScene].curPlaneIndex = info.initPlane;
			string[] xz = calculatexz(info.initPlane);
			setCurrentSceneInfoWithMultiPlane (sceneInfos [curScene],
				                               info.planeInfos [info.initPlane].hint, xz [0], xz [1]);
		}
	}
	
	/// <summary>
	/// input is a yaw change in degrees for the object at gestureMovObject. The method does nothing
	/// when no object is selected or the object is fixed.
	/// </summary>
	private void changeObjectRot(string input) {
		if (-1 == gestureMovObject)
			return;
		float degrees = float.Parse(input);
		ObjectInfo[] infos = scenes[curScene].ToArray();
		ObjectInfo info = infos [gestureMovObject];
		if (info.isFixed)
			return;
		Vector3 rot = info.instanceObject.transform.eulerAngles;
		Quaternion quat = Quaternion.Euler(rot.x, rot.y + degrees, rot.z);
		info.instanceObject.transform.rotation = quat;
		info.rotationx = rot.x;
		// The stored yaw is the transform's current yaw plus the change, without wrapping. For
		// example, 350 + 20 is stored as 370 while the transform holds it as 10.
		info.rotationy = rot.y + degrees;
		info.rotationz = rot.z;
		updateModelTransform(info, gestureMovObject);
	}
	
	/// <summary>
	/// input is "step,angle". The angle is relative to the camera's yaw. The step grows with the
	/// square root of the horizontal camera-to-object distance, with that distance floored at 0.5.
	/// </summary>
	private void changeObjectPos (string input) {
		if (-1 == gestureMovObject)
			return;
		char[] split1 = {','};
		string[] results = input.Split (split1,2);
		float step = float.Parse(results[0]);
		float angle = float.Parse(results[1]) + this.transform.rotation.eulerAngles.y;
		ObjectInfo[] infos = scenes[curScene].ToArray();
		ObjectInfo info = infos [gestureMovObject];
		if (info.isFixed)
			return;
		float pposx = info.positionx;
		float pposz = info.positionz;
		float posx = transform.position.x;
		float posz = transform.position.z;
		float distance = Mathf.Sqrt ((posx - pposx) * (posx - pposx) + (posz - pposz) * (posz - pposz));
		if (distance <= 0.5f)
			distance = 0.5f;
		// For example, step 0.1 at a distance of 4 becomes 0.2. At a distance of 0.2 the floor
		// gives 0.1 × √0.5 ≈ 0.07.
		step = step * Mathf.Sqrt(distance);		
		float posy = info.positiony;
		// cos(90 − angle) equals sin(angle) and sin(90 − angle) equals cos(angle), so an angle of
		// 0 moves along +z and 90 along +x. This is the same heading convention createModel uses.
		// The move starts from the stored position, not from the transform.
		float nposx = step * Mathf.Cos ((90.0f - angle) / 180.0f * Mathf.PI) + pposx;
		float nposz = step * Mathf.Sin ((90.0f - angle) / 180.0f * Mathf.PI) + pposz;
		info.instanceObject.transform.position = new Vector3 (nposx, posy, nposz);
		info.positionx = nposx;
		info.positiony = posy;
		info.positionz = nposz;
		updateModelTransform(info, gestureMovObject);
		PrintModelPositionToAndroid (info.instanceObject.transform.position, info.instanceObject.transform.localScale.x);
	}
	
	/// <summary>
	/// Sets the focused object's direction to 1.0, which resumeObjectAnimation plays forward from
	/// the start of the clip.
	/// </summary>
	private void setAnimationDirectionLeft() {
		if (-1 == focusObject)
			return;
		ObjectInfo[] infos = scenes[curScene].ToArray();
		ObjectInfo info = infos [focusObject];
		if (null == info.instanceObject)
			return;
		info.animationDirection = 1.0f;
	}
	
	/// <summary>
	/// Sets the focused object's direction to -1.0, which resumeObjectAnimation plays from the end
	/// of the clip with aniSpeed -1.
	/// </summary>
	private void setAnimationDirectionRight() {
		if (-1 == focusObject)
			return;
		ObjectInfo[] infos = scenes[curScene].ToArray();
		ObjectInfo info = infos [focusObject];
		if (null == info.instanceObject)
			return;
		info.animationDirection = -1.0f;
	}
	
	/// <summary>
	/// Freezes the first Animator under the focused object at the start of the "Take 001" state,
	/// the third Play argument being normalized time, and sets its status to 0.
	/// </summary>
	private void startObjectAnimation() {
		if (-1 == focusObject)
			return;
		ObjectInfo[] infos = scenes[curScene].ToArray();
		ObjectInfo info = infos [focusObject];
		if (null == info.instanceObject)
			return;
		
		Component[] animations = info.instanceObject.GetComponentsInChildren(typeof(Animator));
		Animator animator = animations.Length > 0 ? (Animator) animations[0] : null;
		if (null == animator)
			return;
		
		animator.speed = 0.0f;
		animator.Play("Take 001",-1, 0f);
		info.animationStatus = 0;
	}
	
	/// <summary>
	/// Only a status of 1 can be paused. It stops the Animator at its current point and moves the
	/// status to 3.
	/// </summary>
	private void pauseObjectAnimation() {
		if (-1 == focusObject)
			return;
		ObjectInfo[] infos = scenes[curScene].ToArray();
		ObjectInfo info = infos [focusObject];
		if (null == info.instanceObject)
			return;
		
		Component[] animations = info.instanceObject.GetComponentsInChildren(typeof(Animator));
		Animator animator = animations.Length > 0 ? (Animator) animations[0] : null;
		if (null == animator)
			return;
		
		if (1 == info.animationStatus) {
			animator.speed = 0.0f;
			info.animationStatus = 3;
		}
	}
	
	/// <summary>
	/// Starts or continues the focused animation according to animationDirection and
	/// animationStatus, and leaves it at status 1. Status 3 continues from the paused point. Status
	/// 0 and 2 restart from normalized time 0 when the direction is 1.0, or from 1 when it is -1.0.
	/// A direction other than exactly 1.0 or -1.0 changes nothing.
	/// </summary>
	void resumeObjectAnimation() {
		if (-1 == focusObject)
			return;
		ObjectInfo[] infos = scenes[curScene].ToArray();
		ObjectInfo info = infos [focusObject];
		if (null == info.instanceObject)
			return;
		
		Component[] animations = info.instanceObject.GetComponentsInChildren(typeof(Animator));
		Animator animator = animations.Length > 0 ? (Animator) animations[0] : null;
		if (null == animator)
			return;
		
		if (1.0f == info.animationDirection) {
			if (0 == info.animationStatus) {
				animator.speed = animationSpeed;
				// The direction is passed into the Animator's float parameter aniSpeed, while
				// animationSpeed sets the overall playback rate.
				animator.SetFloat("aniSpeed", info.animationDirection);
				animator.Play("Take 001",-1, 0f);
				info.animationStatus = 1;
			} else if (2 == info.animationStatus) {
				animator.speed = 0.0f;
				animator.Play("Take 001",-1, 0f);
				animator.speed = animationSpeed;
				animator.SetFloat("aniSpeed", info.animationDirection);
				animator.Play("Take 001",-1, 0f);
				info.animationStatus = 1;
			} else if (3 == info.animationStatus) {
				animator.speed = animationSpeed;
				animator.SetFloat("aniSpeed", info.animationDirection);
				info.animationStatus = 1;				
			}
		} else if (-1.0f == info.animationDirection) {
			if (0 == info.animationStatus) {
				animator.speed = 0.0f;
				animator.Play("Take 001",-1, 1f);
				animator.speed = animationSpeed;
				animator.SetFloat("aniSpeed", info.animationDirection);
				animator.Play("Take 001",-1, 1f);
				info.animationStatus = 1;
			} else if (2 == info.animationStatus) {
				animator.speed = animationSpeed;
				animator.SetFloat("aniSpeed", info.animationDirection);
				animator.Play("Take 001",-1, 1f);
				info.animationStatus = 1;
			} else if (3 == info.animationStatus) {
				animator.speed = animationSpeed;
				animator.SetFloat("aniSpeed", info.animationDirection);
				info.animationStatus = 1;
			}
		}
	}
}
