/*
 * Lays out a row of scene models in front of a viewpoint and turns them into a convoy in which
 * each member follows the one ahead of it. A constructor copies the viewpoint pose and parses the
 * order string into a count and model names. It then computes each member's centre offset along
 * the row, pushes existing scene objects out of the way, and reuses or creates one object per
 * name. start switches every member after the first from user control to AI control aimed at its
 * predecessor. update keeps motorbike targets refreshed while status is true, and stop hands all
 * members back to user control and destroys the viewpoint object; amname, olp, aobjs and
 * aobjsindex share one index per member.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//判断是否是否触发某功能
public class ArrayListMode
{
	//是否是场景中预先布置，还是需要预先load多个对象。
	public bool inscene;
	//这三个参数代表当前隊列模式是否生效，需要调整的目标是什么，目标位置的坐标信息
	public bool status;
	
	/// <summary>
	/// Text of the form count,name;name;... parsed by getOrder; for "2,car;tank" the count is 2 and
	/// the names are car and tank.
	/// </summary>
	public string order;
	
	//总共有多少个例子，根据这个生成并且寻找需要移动的对象。
	private int anum;
	//每个物体的模型名字
	private string[] amname;
	//每个物体在长度方向的位置
	private float[] olp;
	//完整的object信息
	private ObjectInfo[] aobjs;
	//每个创建后的物体对应的索引号
	private int[] aobjsindex;
	
	/// <summary>
	/// A separate GameObject holding a copy of the viewpoint pose, so the layout uses the pose
	/// taken at construction time; stop destroys it.
	/// </summary>
	public Transform cameraPoint;

	CameraCSharp scene;
	/// <summary>
	/// Model library keyed by model name; each value is cast to ModelInfo to read size, type and
	/// control flags.
	/// </summary>
	Hashtable models;
	/// <summary>
	/// The scene's object list; the indices returned by findObjIndex and by the scene's create and
	/// transform calls point into it.
	/// </summary>
	List<ObjectInfo> objinfos;
	
	/// <summary>
	/// Y value used for the start of the row, so members are placed at this height.
	/// </summary>
	public float curPlaneHeight;//地面高度

    /// <summary>
    /// Distance from the viewpoint, along its horizontal forward direction, to the row's start
    /// point.
    /// </summary>
    private float lineDis = 8f; //放置的物体离自己多远
    /// <summary>
    /// Gap between members; calObjPosition may replace it with 2 or 0.65, depending on the first
    /// model.
    /// </summary>
    private float lSpace = 4f;  //排成一列，车与车之间的间距

    /// <summary>
    /// Index into the scene object list of the object placed for the first name, set in
    /// createObjsAtBegin.
    /// </summary>
    public int firstOne = 0;  //记录首位显示的物体是哪个。

	/// <summary>
	/// False in the constructor that takes pose and height from the scene, true in the one that is
	/// given them.
	/// </summary>
	private bool multiPlane = false;
    
    /// <summary>
    /// Takes the viewpoint pose and ground height from the scene camera. The calls below must keep
    /// their order: getOrder fills anum and amname, calObjPosition needs them to fill olp, and
    /// createObjsAtBegin needs olp and the model library read just above.
    /// </summary>
    public ArrayListMode(string order, CameraCSharp s, bool inscene)
	{
		this.inscene = inscene;
		multiPlane = false;
		this.order = order;
		scene = s;
		//设置一个虚拟相机位置
		cameraPoint = new GameObject().transform;
		cameraPoint.position = scene.gameObject.transform.position;
		cameraPoint.rotation = scene.gameObject.transform.rotation;
		//获取模型库
		models = scene.getModelsInfo();
		objinfos = scene.getObjList();
		//获取地面高度
		curPlaneHeight = scene.getCurPlaneHeight();
		//获取当前的输入成员及其对应的信息
		this.getOrder();
		//根据输入信息布局成员的物理位置
		this.calObjPosition();
		//根据位置信息开始创建目标
		this.createObjsAtBegin();
		// Members stay idle until start is called; update does nothing while this is false.
		status = false;
	}

	/// <summary>
	/// Same setup as the other constructor, but the row is laid out from the given transform and at
	/// the given plane height.
	/// </summary>
	public ArrayListMode(string order, CameraCSharp s, Transform clocation, float planeheight, bool inscene)
	{
		this.inscene = inscene;
		multiPlane = true;
		this.order = order;
		scene = s;
		//设置一个虚拟相机位置
		cameraPoint = new GameObject().transform;
		cameraPoint.position = clocation.position;
		cameraPoint.rotation = clocation.rotation;
		//获取模型库
		models = scene.getModelsInfo();
		objinfos = scene.getObjList();
		//获取地面高度
		curPlaneHeight = planeheight;
		//获取当前的输入成员及其对应的信息
		this.getOrder();
		//根据输入信息布局成员的物理位置
		this.calObjPosition();
		//根据位置信息开始创建目标
		this.createObjsAtBegin();
		status = false;
	}

	public float getPlaneHeight()
	{
		return curPlaneHeight;
	}
	/// <summary>
	/// Logs the parsed order and each per-member array as a comma-joined list, each starting from
	/// element 0.
	/// </summary>
	public void printVar()
	{
		Debug.Log("order is " + order);
		Debug.Log("arraylist num is " + anum);
		string amnames = amname[0];
		for(int i = 1; i < amname.Length; i++)
			amnames = amnames + "," + amname[i];
		Debug.Log("arraylist name is " + amnames);
		string obplace = olp[0].ToString();
		for(int i = 1; i < olp.Length; i++)
			obplace = obplace + "," + olp[i];
		Debug.Log("obj pos in length direction is " + obplace);
		string oindex = aobjsindex[0].ToString();
		for(int i = 1; i < aobjsindex.Length; i++)
			oindex = oindex + "," + aobjsindex[i];
		Debug.Log("obj index is " + oindex);
		string omname = aobjs[0].modelName;
		for(int i = 1; i < aobjs.Length; i++)
			omname = omname + "," + aobjs[i].modelName;
		Debug.Log("obj model name is " + omname);
	}
    //根据order，给予队列的数量和每个物体的名称
    private void getOrder()
	{
		string sep = ",";
		// A limit of 2 splits only at the first comma, so the names part keeps any further commas;
		// "3,car;tank;human" gives "3" and "car;tank;human".
		string[] orderout = order.Split(sep.ToCharArray(), 2);
		// int.Parse throws when the count is not an integer.
		anum = int.Parse(orderout[0]);
		sep = ";";
		// With at most anum pieces, the last name takes all remaining text, so "2,a;b;c" yields a
		// and "b;c".
		string[] namesplit = orderout[1].Split(sep.ToCharArray(), anum);
		amname = new string[anum];
		for(int i = 0; i < anum; i++)
		{
			amname[i] = namesplit[i];
		}
	}
	//根据命令，给出每个物体的位置
	private void calObjPosition()
	{
		// olp[i] is the centre of member i, measured along the row from its start point.
		olp = new float[anum];
		int index = 0;
		float currentplace = 0.0f;  //物体的连的累加距离
		// Spacing is chosen once, from the first member's model only, and applies to the whole
		// row.
		ModelInfo tmpmodel = (ModelInfo) models[amname[0]];
		if (tmpmodel.modelType.Equals("animal") || tmpmodel.animalridedriving || tmpmodel.animaldriving)
		{
			// An animal-type or animal-driven first member gets a gap of 2.
			lSpace = 2f;
		} 
		else if (tmpmodel.modelType.Equals("human") || tmpmodel.humandriving)
		{
			// A human first member gets a gap of 0.65; anything else keeps the default of 4.
			lSpace = 0.65f;
		}
		for(int i = 0; i < amname.Length; i++)
		{
			ModelInfo tmp = (ModelInfo) models[amname[i]];
			float tmpsize = tmp.lengthz;
			// Centre is the distance covered so far plus half this member's length. With lengths 4
			// and 2 and a gap of 4, the centres are 2 and 9, and the running distance ends at 14.
			olp[index] = currentplace + tmpsize * 0.5f;
			index ++;
			currentplace = currentplace + tmpsize + lSpace;
		}
	}


	//首先，需要将挡在摄像机前面的物体移走
	private void moveCurObjToBack()
	{
		// Works on an array copy of the list; only the positions of the instances change.
		ObjectInfo[] objinfolist = objinfos.ToArray();
		for(int i = 0; i < objinfolist.Length; i++)
		{
			// Objects flagged multiPlane are left where they are.
			if (objinfolist[i].multiPlane)
            {
				continue;
            }
			GameObject cobj = objinfolist[i].instanceObject;
			Vector3 oldpos = cobj.transform.position;
			// The same yaw, in degrees, is used for every object and comes from the stored
			// viewpoint.
			float eulerangley = cameraPoint.rotation.eulerAngles.y;
			float disratio = 100.0f;
			// Degrees become radians by /180*PI, and adding 180 makes (sin, 0, cos) point opposite
			// the viewpoint's horizontal forward; at yaw 0 the offset is (0, 0, -100).
			Vector3 offsetcenter = new Vector3(1*Mathf.Sin((eulerangley + 180)/180 * Mathf.PI),0,1*Mathf.Cos((eulerangley + 180)/180 * Mathf.PI)) * disratio;
			Vector3 newpos = oldpos + offsetcenter;
			// Each object keeps its height and is shifted 100 units back, clearing the area in
			// front where the row is built.
			cobj.transform.position = newpos;
		}
    }
    
    /// <summary>
    /// Returns the list index of the first object whose modelName equals name, searching only the
    /// first initObjNum entries and skipping multiPlane ones; returns -1 when none matches.
    /// </summary>
    private int findObjIndex(string name, int initObjNum)
	{
		int index = -1;
		ObjectInfo[] objinfolist = objinfos.ToArray();
		for(int i = 0; i < initObjNum; i++)
		{
			if (objinfolist[i].multiPlane)
			{
				continue;
			}
			if (objinfolist[i].modelName.Equals(name))
			{
				index = i;
				break;
			}
		}
		return index;
	}
    
    //按队列顺序放置对象：场景外的对象移动到位，其余对象新建
    private void createObjsAtBegin()
	{
		//首先创建一个对象数据结构
		aobjs = new ObjectInfo[anum];
		// Both arrays hold one slot per member, in the same order as amname.
		aobjsindex = new int[anum];
		//把挡在摄像机前的物体挪动此看不到
		this.moveCurObjToBack();
		//开始根据info创建对象新的对象，数目来源于amname
		int initObjNum = objinfos.Count;
		// Limiting the search to this count means only objects already in the list before the loop
		// can be reused.
		int aobjloca = 0;
		// Names whose existing object has already been reused; a later member with the same name
		// gets a new object.
		Hashtable objCreated = new Hashtable();
		float eulerangley = cameraPoint.rotation.eulerAngles.y;
		// Row start is the viewpoint's x and z at plane height, moved lineDis along its horizontal
		// forward; at yaw 0 and lineDis 8 that is 8 units along +z.
		Vector3 linestart = new Vector3(cameraPoint.position.x, curPlaneHeight, cameraPoint.position.z) + new Vector3(1*Mathf.Sin(eulerangley/180 * Mathf.PI), 0, 1*Mathf.Cos(eulerangley/180 * Mathf.PI))*lineDis;
		for(int i = 0; i < amname.Length; i++)
		{
			ModelInfo model = (ModelInfo) models[amname[i]];
			// Yaw+90 gives the viewpoint's right direction, so members line up to the right of the
			// start point at their olp centre distances.
			Vector3 offsetpos = linestart + new Vector3(1*Mathf.Sin((eulerangley+90)/180 * Mathf.PI),0,1*Mathf.Cos((eulerangley+90)/180 * Mathf.PI)) * olp[aobjloca];
			// Temporary object used only to pass a pose to the scene calls; it is destroyed at the
			// end of each pass.
			Transform newtransform = new GameObject().transform;
			newtransform.position = offsetpos;
			// Yaw+270 faces every member toward the viewpoint's left, back along the row toward
			// member 0, which start makes the others follow.
			newtransform.rotation = Quaternion.Euler(0, cameraPoint.eulerAngles.y + 270 , 0);
			
			int objindex = -1;

			ObjectInfo[] objinfolist = objinfos.ToArray();
			//如果不是场景中布置，需要在外部创建相应对象
			// The lookup gives -1 when no earlier, non-multi-plane object has this model name; the
			// member is then created below.
			if (!inscene && objCreated[amname[i]] == null
				&& (objindex = this.findObjIndex(amname[i], initObjNum)) != -1)
			{
				// Moves the existing object into the slot; the name is then marked as used.
				scene.changeObjTransform(objindex,newtransform);
				objCreated.Add(amname[i],"exist");
				//如果是骑人对象，就需要获取人的控制器对象了
				if (model.animalridedriving)
				{
					Transform humanTransform = null;
					Transform wagonTransform = null;
					// For a rideable member with a PullingHorses child, the human and wagon
					// transforms are moved directly.
					Component[] tmpHumans = objinfolist[objindex].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.HAP.PullingHorses));
					if(tmpHumans != null && tmpHumans.Length > 0)
					{
						humanTransform = tmpHumans[0].transform;
						Component[] tmpHumans1 = objinfolist[objindex].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.HAP.WagonController));
						if(tmpHumans1 != null && tmpHumans1.Length > 0)
						{
							wagonTransform = tmpHumans1[0].transform;
						}
						// The wagon's position relative to the human is computed before the human
						// moves, then added to the human's new position.
						Vector3 offsetHuman = humanTransform.InverseTransformPoint(wagonTransform.position);
						humanTransform.position = offsetpos;
						humanTransform.rotation = Quaternion.Euler(0, cameraPoint.eulerAngles.y + 270, 0);
						wagonTransform.position = humanTransform.position + offsetHuman;
						wagonTransform.rotation = Quaternion.Euler(0, cameraPoint.eulerAngles.y + 270, 0);
					}
					else
					{
						
						// Without PullingHorses, the first AnimalUserControl child is moved into
						// the slot instead.
						Component[] tmpHumans1 = objinfolist[objindex].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));
						if(tmpHumans1 != null && tmpHumans1.Length > 0)
						{
							Transform objtrans = tmpHumans1[0].transform;
							objtrans.position = offsetpos;
							objtrans.rotation = Quaternion.Euler(0, cameraPoint.eulerAngles.y + 270, 0);
						}
					}
				}

				//仅仅记录首位
				if (i == 0)
                    firstOne = objindex;
			}
			else
			{
				// Creates a new instance at the slot; objindex is its list index, or -1 when
				// nothing was created.
				objindex = scene.createModelWithTransform(amname[i],newtransform);

				// In scene, or when no object of the first name was there to reuse.
				if(inscene || objCreated[amname[i]] == null)
				{
					if (i == 0)
						firstOne = objindex;
				}
			}
			// The temporary pose object is no longer needed once the instance has been moved or
			// created.
			GameObject.Destroy(newtransform.gameObject);
			// Fetched again so that an index returned for a newly created object can be read.
			objinfolist = objinfos.ToArray();
			// When no object could be created (the model is not loaded), the slot stays null and is
			// read again in start, stop and update.
			if (objindex != -1)
			{
				aobjs[aobjloca] = objinfolist[objindex];
				aobjsindex[aobjloca] = objindex;
			}
			
			// The slot advances even when nothing was stored, keeping aobjs aligned with amname.
			aobjloca ++;
		}
	}
	
	/// <summary>
	/// Gives every member from index 1 onward an AI controller aimed at the member before it;
	/// member 0 keeps its current control and leads. Sets status at the end so update starts
	/// refreshing targets.
	/// </summary>
	public void start()
	{
		//给object添加运动的功能
		for(int i = 1; i < this.anum; i++)
		{
			ObjectInfo obj = aobjs[i];
			ModelInfo model = (ModelInfo) models[obj.modelName];
			Debug.Log("start obj " + obj.modelName + " with loc " + i );

			ObjectInfo prevobj = aobjs[i-1];
			ModelInfo prevmodel = (ModelInfo) models[prevobj.modelName];
			// The target is the previous member's root transform or, for a ride-driven
			// predecessor, its first AnimalUserControl child.
			Transform objTransform = aobjs[i-1].instanceObject.transform;
			if(prevmodel.animalridedriving)
			{
				Component[] tmpHumans1 = aobjs[i-1].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));
				if(tmpHumans1 != null)
				{
					objTransform = tmpHumans1[0].transform;
				}
			}
			//每一辆车的行为是一样的。可以细分成一类或者统一成一类。
			if (model.modelType.Equals("car") || model.cardriving)
            {
                // The first matching type wins, tested by modelType string or driving flag; each
                // branch disables the user controller before enabling the AI one.
                UnityStandardAssets.Vehicles.Car.CarAIControl carAI = obj.instanceObject.GetComponent<UnityStandardAssets.Vehicles.Car.CarAIControl>();
                UnityStandardAssets.Vehicles.Car.CarUserControl carUser = obj.instanceObject.GetComponent<UnityStandardAssets.Vehicles.Car.CarUserControl>();
                carUser.enabled = false;
                carAI.enabled = true;
                carAI.setBrakeCondition(UnityStandardAssets.Vehicles.Car.CarAIControl.BrakeCondition.TargetDirectionDifference);
                carAI.setLateralWanderDistance(1f);
                carAI.setPredictCollision(true);
                // The extra collision prediction distance applies only when modelType is exactly
                // "bigcar", which reaches this branch through the cardriving flag.
                if (model.modelType.Equals("bigcar"))
                    carAI.setPredictCollisionDis(4f);
                // Dimensions come from the model's length, width and height in the library.
                carAI.setDimensions(model.lengthz, model.widthx, model.heighty);
                carAI.SetTarget(objTransform);
            }
            else if (model.modelType.Equals("moto") || model.motodriving)
            {
                //这是电瓶车
                BikeAIControl bikeAI = obj.instanceObject.GetComponent<BikeAIControl>();
                BikeUserControl bikeUser = obj.instanceObject.GetComponent<BikeUserControl>();
                bikeUser.enabled = false;
                bikeAI.enabled = true;
                bikeAI.setBrakeCondition(BikeAIControl.BrakeCondition.TargetDirectionDifference);
                bikeAI.setLimitForwardSpeed(110);
                bikeAI.setPredictCollision(true);
                bikeAI.SetTarget(objTransform);
            }
            else if (model.modelType.Equals("tank") || model.tankdriving)
            {
                TankAIController tankAI = obj.instanceObject.GetComponent<TankAIController>();
                TankUserController tankUser = obj.instanceObject.GetComponent<TankUserController>();
                tankUser.enabled = false;
                tankAI.enabled = true;
                tankAI.setBrakeCondition(TankAIController.BrakeCondition.TargetDirectionDifference);
                tankAI.setCautiousSpeedFactor(0.15f);
                tankAI.setLateralWanderDistance(1f);
                tankAI.setPredictCollision(true);
                tankAI.setDimensions(model.lengthz, model.widthx, model.heighty);
                //添加后的确需要声音
                tankAI.startEngine();
                tankAI.SetTarget(objTransform, null, false);
            }
            else if (model.modelType.Equals("animal") || model.animaldriving || model.animalridedriving)
            {
                MalbersAnimations.AnimalAIControl animalAI = null;
                MalbersAnimations.AnimalUserControl animalUser = null;
                // Plain animals carry both controllers on the root object.
                if (model.animaldriving) //动物类
                {
                    animalAI = obj.instanceObject.GetComponent<MalbersAnimations.AnimalAIControl>();
                    animalUser = obj.instanceObject.GetComponent<MalbersAnimations.AnimalUserControl>();
                }
                else if (model.animalridedriving) //人模型植入动物
                {
                    // For ride-driven models, the nested controllers used are the ones on a child
                    // whose name contains the carriage horse name.
                    Component[] animalUserCs = obj.instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));

                    if (animalUserCs != null)
                    {
                        foreach (Component animalUserC in animalUserCs)
                        {
                            MalbersAnimations.AnimalUserControl auc = (MalbersAnimations.AnimalUserControl)animalUserC;
                            
                            if (auc.gameObject.name.Contains("Horse 2 Carriage Right"))
                            {
                                animalUser = auc;
                                break;
                            }
                        }
                    }

                    Component[] animalAIcs = obj.instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalAIControl));
                    if (animalAIcs != null)
                    {
                        foreach (Component animalAIc in animalAIcs)
                        {
                            MalbersAnimations.AnimalAIControl ac = (MalbersAnimations.AnimalAIControl)animalAIc;
                            
                            if (ac.gameObject.name.Contains("Horse 2 Carriage Right"))
                            {
                                animalAI = ac;
                                break;
                            }
                        }
                    }
                }

                
                animalUser.enabled = false;
                animalAI.enabled = true;
                animalAI.StoppingDistance = 1.5f;
                animalAI.AutoSpeed = true;
                // StoppingDistance and AutoSpeed are set before startAnimalAI is given the target.
                animalAI.startAnimalAI(objTransform);
            }
            else if (model.modelType.Equals("human") || model.humandriving)
            {
                GercStudio.USK.Scripts.RigidbodyAvatarAIController humanAI = obj.instanceObject.GetComponent<GercStudio.USK.Scripts.RigidbodyAvatarAIController>();
                GercStudio.USK.Scripts.RigidbodyAvatarUserController humanUser = obj.instanceObject.GetComponent<GercStudio.USK.Scripts.RigidbodyAvatarUserController>();
                humanUser.enabled = false;
                humanAI.enabled = true;
                humanAI.setAutoSpeed(true);
                humanAI.setIsPredictCollision(true, 0);
                humanAI.startAvatarAI();
                humanAI.SetTarget(objTransform);
            }
        }

        // Set only after all followers are configured; update reads it.
        status = true;
	}

	/// <summary>
	/// Returns every member, the leader included, to user control. Clears status, removes targets,
	/// brakes, and swaps which controller is enabled, then destroys the viewpoint object.
	/// </summary>
	public void stop()
	{
		// Cleared first so that update stops retargeting.
		status = false;
		for(int i = 0; i < this.anum; i++)
		{
			ObjectInfo obj = aobjs[i];
			ModelInfo model = (ModelInfo) models[obj.modelName];
			//每一辆车的行为是一样的。可以细分成一类或者统一成一类。
			if (model.modelType.Equals("car") || model.cardriving)
            {
                UnityStandardAssets.Vehicles.Car.CarAIControl carAI = obj.instanceObject.GetComponent<UnityStandardAssets.Vehicles.Car.CarAIControl>();
                UnityStandardAssets.Vehicles.Car.CarUserControl carUser = obj.instanceObject.GetComponent<UnityStandardAssets.Vehicles.Car.CarUserControl>();
                carAI.DelTarget();
                carAI.BrakeCar();
                carAI.enabled = false;
                //enable需要放在后面设置
                carUser.enabled = true;
            }
            else if (model.modelType.Equals("moto") || model.motodriving)
            {
                //这是电瓶车
                BikeAIControl bikeAI = obj.instanceObject.GetComponent<BikeAIControl>();
                BikeUserControl bikeUser = obj.instanceObject.GetComponent<BikeUserControl>();
                bikeAI.DelTarget();
                bikeAI.enabled = false;
                bikeUser.enabled = true;
                bikeAI.BrakeMoto();
                bikeAI = null;
            }
            else if (model.modelType.Equals("tank") || model.tankdriving)
            {
                TankAIController tankAI = obj.instanceObject.GetComponent<TankAIController>();
                TankUserController tankUser = obj.instanceObject.GetComponent<TankUserController>();
                tankAI.DelTarget();
                tankAI.stopEngine();
                tankAI.BrakeTank();
                tankAI.enabled = false;
                tankUser.enabled = true;
            }
            else if (model.modelType.Equals("animal") || model.animaldriving || model.animalridedriving)
            {
                
                MalbersAnimations.AnimalAIControl animalAI = null;
                MalbersAnimations.AnimalUserControl animalUser = null;
                if (model.animaldriving) //动物类
                {
                    animalAI = obj.instanceObject.GetComponent<MalbersAnimations.AnimalAIControl>();
                    animalUser = obj.instanceObject.GetComponent<MalbersAnimations.AnimalUserControl>();
                }
                else if (model.animalridedriving) //人模型植入动物
                {
                    Component[] animalUserCs = obj.instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));

                    if (animalUserCs != null)
                    {
                        foreach (Component animalUserC in animalUserCs)
                        {
                            MalbersAnimations.AnimalUserControl auc = (MalbersAnimations.AnimalUserControl)animalUserC;
                            
                            if (auc.gameObject.name.Contains("Horse 2 Carriage Right"))
                            {
                                animalUser = auc;
                                break;
                            }
                        }
                    }

                    Component[] animalAIcs = obj.instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalAIControl));
                    if (animalAIcs != null)
                    {
                        foreach (Component animalAIc in animalAIcs)
                        {
                            MalbersAnimations.AnimalAIControl ac = (MalbersAnimations.AnimalAIControl)animalAIc;
                            
                            if (ac.gameObject.name.Contains("Horse 2 Carriage Right"))
                            {
                                animalAI = ac;
                                break;
                            }
                        }
                    }
                }
                // The animal AI is stopped before the controllers swap, then braked.
                animalAI.stopAnimalAI();
                animalAI.enabled = false;
                animalUser.enabled = true;
                animalAI.BrakeAnimal();
                animalAI = null;
            }
            else if (model.modelType.Equals("human") || model.humandriving)
            {
                GercStudio.USK.Scripts.RigidbodyAvatarAIController humanAI = obj.instanceObject.GetComponent<GercStudio.USK.Scripts.RigidbodyAvatarAIController>();
                GercStudio.USK.Scripts.RigidbodyAvatarUserController humanUser = obj.instanceObject.GetComponent<GercStudio.USK.Scripts.RigidbodyAvatarUserController>();
                humanAI.DelTarget();
                humanAI.stopAvatarAI();
                humanAI.enabled = false;
                humanUser.enabled = true;
                humanAI.BrakeHuman();
                humanAI = null;
            }
        }
		// In this class cameraPoint is read only during construction, so start and update do not
		// depend on it.
		GameObject.Destroy(cameraPoint.gameObject);
	}
	
	/// <summary>
	/// While status is true, re-aims each motorbike follower at the member ahead; car, tank, animal
	/// and human followers keep the target set in start.
	/// </summary>
	public void update()
	{
		if (!status)
			return;
		for(int i = 1; i < this.anum; i++)
		{
			ObjectInfo obj = aobjs[i];
			ModelInfo model = (ModelInfo) models[obj.modelName];
			
			ObjectInfo prevobj = aobjs[i-1];
			ModelInfo prevmodel = (ModelInfo) models[prevobj.modelName];
			// Same target choice as in start, recomputed on each call.
			Transform objTransform = aobjs[i-1].instanceObject.transform;
			if(prevmodel.animalridedriving)
			{
				Component[] tmpHumans1 = aobjs[i-1].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));
				if(tmpHumans1 != null)
				{
					objTransform = tmpHumans1[0].transform;
				}
			}
			if (model.modelType.Equals("moto") || model.motodriving)
			{
				//这是电瓶车
				BikeAIControl bikeAI = obj.instanceObject.GetComponent<BikeAIControl>();
				bikeAI.SetTarget(objTransform);
			}
		}
	}

}
