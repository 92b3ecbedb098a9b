/*
 * Builds a block formation of scene models from an order string, places the models at the start of
 * parallel straight lines in front of a camera pose, and drives them along those lines with each
 * model type's AI controller. The constructors run a fixed chain: getOrder parses names and
 * counts, calFormationSetting sizes the block, calObjPosition gives every object a length and
 * width offset, calculateLine builds one waypoint line per object, and createObjsAtBegin moves or
 * spawns the objects. The per-object arrays olp, owp, wayps, fobjs, fobjsindex, targets and
 * progressNums share one index, ordered by model name and then by copy. After construction, start
 * hands the AI controllers their targets. Repeated update calls then advance the targets and, when
 * the lead row reaches the end, loop the formation back to the line start. stop gives control back
 * to the user controllers and destroys the helper objects.
 */
using GercStudio.USK.Scripts;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.Vehicles.Car;

/**
   This class calculate the coordinate of car in the formaiton. Then set the waypoint to each car, make under control or autonomous driving mode.
 */
public class FormationMode
{
    //variables relative to formation setting 
     
     public bool inscene;
     //controls the status
     public bool status;
     //variable relative to the received order
     public string order;
     /// <summary>
     /// Number of distinct model names in the order, read from the text before its first comma.
     /// </summary>
     private int anum;
     /// <summary>
     /// Model names from the order, one per row of the formation; amname[i] pairs with cnum[i].
     /// </summary>
     private string[] amname;
     /// <summary>
     /// How many copies of each model stand side by side in row i.
     /// </summary>
     private int[] cnum;
     /// <summary>
     /// Sum of cnum, which sizes every per-object array; with cnum {3, 2} it is 5.
     /// </summary>
     private int tnum;
     //variables to calculate the locations of objects
     private float flength;
     /// <summary>
     /// Width of the widest row, so that narrower rows can be centred against it in calObjPosition.
     /// </summary>
     private float fwidth;
     /// <summary>
     /// Per object, the distance from the formation's leading edge to the object's centre along the
     /// direction of travel; every copy in the first row gets half its model length.
     /// </summary>
     private float[] olp;
     /// <summary>
     /// Per object, the distance across the formation from its edge to the object's centre, after
     /// the row is centred; calculateLine adds lineDis to it, so it sets how far ahead of the
     /// camera that object's line lies.
     /// </summary>
     private float[] owp;
     /// <summary>
     /// Speed given to the car and bike AI; tanks get 1.53 times this, which is 30.6.
     /// </summary>
     private float fixedVelocity=20;
     //the coordinate of objects
     //variable relative to the objects in the fomation
     private ObjectInfo [] fobjs;
     /// <summary>
     /// Index of each formation object in the scene's object list, kept so that stop can report the
     /// object back through updateModelStatus.
     /// </summary>
     private int [] fobjsindex;
     //waypoints the line the camera moves
     private FormationWaypoint[] wayps;
     //targets of each object
     private Transform[] targets;
     //current target num
     private int[] progressNums;
     //the moving line of formation
     public Transform cameraPoint;
     //length of the line
     private float lineLength= 300;
     //space between two points in the line
     private float pointSpace=20;
     //distance between the first point in the line and the origin camera point
     private float lineDis =8;
     //length space
     private float lSpace = 4;
     //width space
     private float wSpace = 1.5f;
     //scene camera
     private CameraCSharp scene;
     //models in the scene
     private Hashtable models;
     //objects currently in the scene
     private List<ObjectInfo> objinfos;
     //end point of the line flag
     private bool atEndPoint = false;
     //error distance that takes the object as at the endpoint of the line of formation
     private float pointToPointThreshold = 5;
     // current plane height
     public float curPlaneHeight;
     /**
        FormationMode constructor
     */
     public FormationMode(string order, CameraCSharp s, bool inscene) {
        this.inscene = inscene;
        this.order = order;
        scene = s;

        // cameraPoint is a new GameObject that holds a copy of the camera's pose at this moment,
        // so the lines stay where they were built even if the camera moves later; stop destroys
        // it.
        cameraPoint = new GameObject().transform;
        cameraPoint.position = scene.gameObject.transform.position;
        cameraPoint.rotation = scene.gameObject.transform.rotation;

        // The scene supplies the model catalogue, keyed by model name, and the live object list;
        // createObjsAtBegin adds models through the scene, so it copies this list again after each
        // creation.
        models = scene.getModelsInfo();
        objinfos = scene.getObjList();
        curPlaneHeight = scene.getCurPlaneHeight();

        //calculate all the variables for the coordinates of objects
        getOrder();
        // The order of these calls matters because each reads fields set by the one before:
        // calFormationSetting needs amname and cnum, calObjPosition needs fwidth and lSpace,
        // calculateLine needs owp and the final lineLength, and createObjsAtBegin needs wayps and
        // olp.
        calFormationSetting();
        calObjPosition();
        calculateLine();

        //create all objects at the start position
        createObjsAtBegin();
        // The objects stand still until start is called, because update returns at once while
        // status is false.
        status = false;
    }

    /**
        FormationMode constructor with planeheight
     */
    public FormationMode(string order, CameraCSharp s, Transform clocation, float planeheight, bool inscene) {
        this.inscene = inscene;
        this.order = order;
        scene = s;

        // This runs the same chain as the other constructor, but it builds the lines from the
        // given transform's pose and the caller's plane height instead of the scene camera's.
        cameraPoint = new GameObject().transform;
        cameraPoint.position = clocation.position;
        cameraPoint.rotation = clocation.rotation;

        models = scene.getModelsInfo();
        objinfos = scene.getObjList();
        // curPlaneHeight becomes the y of every line start in calculateLine.
        curPlaneHeight = planeheight;

        //calculate all the variables for the coordinates of objects
        getOrder();
        calFormationSetting();
        calObjPosition();
        calculateLine();

        //create all objects at the start position
        createObjsAtBegin();
        status = false;
    }

    /*
     test value
     */
    public void printVar() {
        // Debug dump of the parsed order and the derived layout. Each array is read from element
        // 0, so it needs a non-empty order and must run after the constructor has filled
        // progressNums.
        Debug.Log("order is " + order);
        Debug.Log("array num is " + anum);
        string names = amname[0];
        for (int i = 1; i < amname.Length; i++) {
           names = names + "," + amname[i];
        }
        Debug.Log("array name is " + names);
        string cnums = cnum[0].ToString();
        for (int i = 1; i < cnum.Length; i++) {
            cnums = cnums + "," + cnum[i].ToString();
        }
        Debug.Log("array num is " + cnums);
        Debug.Log("total num is " + tnum);
        Debug.Log("formation length is " + flength);
        Debug.Log("formation width is " + fwidth);
        string olps = olp[0].ToString();
        for (int i = 1; i < olp.Length; i++) {
            olps = olps + "," + olp[i].ToString() ;
        }
        Debug.Log("obj pos in length direction is " + olps);
        string owps = owp[0].ToString();
        for (int i = 1; i < owp.Length; i++) {
            owps = owps + "," + owp[i].ToString();
        }
        Debug.Log("obj pos in width direction is " + owps);
        string objn = fobjsindex[0].ToString();
        for (int i = 1; i < fobjsindex.Length; i++) {
            objn = objn + "," + fobjsindex[i].ToString();
        }
        Debug.Log("obj index is " + objn);
        string lpn = progressNums[0].ToString();
        for (int i = 1; i < progressNums.Length; i++) {
            lpn = lpn + "," + progressNums[i].ToString();
        }
        Debug.Log("line process num is " + lpn);
    }

    /*
     Get the current height of the assistance plane.
     */
    public float getPlaneHeight() {
        return curPlaneHeight;
    }

    /*
     split the message into 3 parts
     part 1: the num of different moving object
     part 2: the names of those different moving objects
     part 3: the total num of same moving objects
    */
    private void getOrder() {
        // Parses an order such as "2,car;3;tank;2". The comma split with limit 2 gives "2" and
        // "car;3;tank;2", so anum is 2. The semicolon split gives car, 3, tank and 2, so amname is
        // {car, tank}, cnum is {3, 2} and tnum is 5.
        string sep = "," ;
        string[] os = order.Split(sep.ToCharArray(),2);
        anum = int.Parse(os[0]);
        sep = ";";
        // With a split limit of anum*2, any text after the last expected field stays attached to
        // the final count, so the order must end with that count; a count that is not a number
        // makes int.Parse throw a FormatException out of the constructor.
        string[] apos = os[1].Split(sep.ToCharArray(),anum * 2);
        amname = new string[anum];
        cnum = new int[anum];
        tnum = 0;
        for (int i = 0; i < anum; i++) {
            amname[i] = apos[i * 2];
            cnum[i] = int.Parse(apos[i * 2 + 1]);
            tnum = tnum + cnum[i];
        }

    }


    /// <summary>
    /// Scales the base gap between neighbours in one row by model type. With wSpace at 1.5, a
    /// cardriving model of type car gets 2.25, a cardriving bigcar 3, a tank 3 and a human 0.375.
    /// Everything else keeps 1.5, including a car model without cardriving. The cardriving test
    /// comes first, so a model with that flag set never reaches the moto, tank or human branches.
    /// </summary>
    private float getActualWSpace(ModelInfo minfo, float bwspace) {
        float aswspace = bwspace;

        if (minfo.cardriving) {
            if (minfo.modelType.Equals("car")) aswspace = 1.5f * aswspace;
            else if (minfo.modelType.Equals("bigcar")) aswspace = 2f * aswspace;
        }
        else if (minfo.modelType.Equals("moto") || minfo.motodriving) aswspace = 1f * aswspace;
        else if (minfo.modelType.Equals("tank") || minfo.tankdriving) aswspace = 2f * aswspace;
        else if (minfo.modelType.Equals("human") || minfo.humandriving) aswspace = 0.25f * aswspace;

        return aswspace;
    }

    /*
     Calculate the width and length of formation.
     @Param amname num of different type of object
     @Param cnum num of same type of object
     flength the length of formation
     fwidth the width of formation
     */
    private void calFormationSetting() {
        // Rows are laid one behind another in amname order, each holding cnum[i] copies side by
        // side. So flength is the sum of the model lengths plus lSpace between rows, and fwidth is
        // the widest row.
        flength = 0f;
        fwidth = 0f;
        float ml = 0f;
        float mw = 0f;


        // The row gap is chosen once, from the first model only: 2 for animals, 1 for humans, and
        // otherwise the field keeps 4. It is stored in the lSpace field, which calObjPosition
        // reads afterwards.
        ModelInfo mobj = (ModelInfo) models[amname[0]];
        if (mobj.modelType.Equals("animal") || mobj.animalridedriving || mobj.animaldriving) {
            lSpace = 2;
        }
        else if (mobj.modelType.Equals("human") || mobj.humandriving) {
            lSpace = 1;
        }


        //measure the length of the formation
        for (int i = 0; i < amname.Length; i++) {
            ModelInfo minfo = (ModelInfo) models[amname[i]];

            float aswspace = getActualWSpace(minfo, wSpace);

            float single_length = minfo.lengthz;
            float single_width = minfo.widthx;
            // A row's width is the copies' widths plus one gap between each neighbouring pair;
            // with widthx 2, three copies and a gap of 2.25 it is 6 + 4.5 = 10.5.
            mw = single_width * cnum[i] + aswspace * (cnum[i] - 1);
            // The first row sets both totals directly; a later row only changes fwidth if it is
            // wider.
            if (i == 0) {
                ml = single_length;
                flength = ml;
                fwidth = mw;
                
            }
            else {
                // Each further row adds the gap plus its own length; a row of length 6 behind a
                // row of length 4 gives 4 + 4 + 6 = 14.
                ml = ml + lSpace + single_length;
                flength = ml;
                if (fwidth < mw) fwidth = mw;
                
            }
         }

         // When the formation is longer than half the line, lineLength grows to a whole multiple
         // of its starting 300, at least twice that. For example, flength 200 gives (int)(200/300)
         // + 2 = 2 and a 600 line, and flength 400 gives 3 and 900. The waypoint count in
         // calculateLine grows with it, to 30 for 600.
         if ( flength > (lineLength / 2)) {
            int nl = (int)(flength / lineLength) + 2;
            lineLength *= nl;
        }

     }
 
    /*
     Calculate the each object position (coordinate) in one formation.
     The origic point of wh coordinate is the rightback car in the formation.
     */
    private void calObjPosition() {
         // Fills olp and owp in the same order as the later per-object arrays: all copies of
         // amname[0] first, then those of amname[1], and so on. So count here equals j in
         // createObjsAtBegin.
         olp = new float[tnum];
         owp = new float[tnum];
         int count = 0;
         float firstl = 0f;
         float firstw = 0f;
 

         for (int i = 0; i < amname.Length; i++) {
             ModelInfo minfo = (ModelInfo) models[amname[i]];

            float aswspace = getActualWSpace(minfo, wSpace);

             float length = minfo.lengthz;
             float width = minfo.widthx;
             float iwidth = width * cnum[i] + aswspace * (cnum[i] - 1);
             // A row narrower than fwidth is shifted in by half the difference so that it sits
             // centred; a tank row of width 9 in a formation 10.5 wide starts at 0.75.
             if (iwidth < fwidth) firstw = (fwidth - iwidth) * 0.5f;
             else firstw = 0;

             for (int j = 0; j <cnum[i];j++) {

                 // Every copy in a row shares one olp: the row's start plus half the model length.
                 // With a first row of length 4 that is 2, and with lSpace 4 a second row of
                 // length 6 gets 4 + 4 + 3 = 11.
                 olp[count] = firstl + length * 0.5f; 
                 // Copies step across by width plus gap from the row's centred start; width 2 and
                 // gap 2.25 give 1, 5.25 and 9.5.
                 owp[count] = firstw + (width + aswspace) * j + width * 0.5f;

                 count++;
             }
             // firstl moves past this row and the row gap, to where the next row begins.
             firstl = firstl + length + lSpace;
            Debug.Log(" calObjPosition als is " + firstl+",ml is "+length+",lspace is"+ lSpace);
        }

     }

    /*
     Calculate the waypoints of the linear line. 
    */
    private void calculateLine() {
         // Builds one straight waypoint line per object, all at the plane height and parallel to
         // each other, so each object keeps its place in the block while following its own line.
         wayps = new FormationWaypoint[tnum];

         for (int i = 0; i < tnum; i++) {
             // width is how far ahead of the camera this object's line lies: lineDis 8 plus owp,
             // so 8 + 1 = 9 for an owp of 1. length is half the line, 150 for a 300 line.
             float width = lineDis + owp[i];
             float length = lineLength * 0.5f;
 
             // dis and th1 put the forward offset and the sideways half-line offset into polar
             // form; for 9 and 150, dis is about 150.3 and th1 about 86.6 degrees.
             float dis = Mathf.Sqrt(width * width + length * length);
             FormationWaypoint point = new FormationWaypoint();

             //among (0,90)
             float th1 = Mathf.Atan(length / width) * 180 / Mathf.PI;
             // Adding the camera's yaw and using sine for x and cosine for z follows Unity's yaw
             // convention. So the start point lands width units ahead of the camera and length
             // units to its right. Camera pitch and roll are ignored.
             float th2 = cameraPoint.eulerAngles.y + th1;
             float ax = cameraPoint.position.x + dis * Mathf.Sin(th2 / 180 * Mathf.PI);
             // The height comes from the plane, not from the camera, so every line start sits at
             // curPlaneHeight.
             float ay = curPlaneHeight;
             float az = cameraPoint.position.z + dis * Mathf.Cos(th2 / 180 * Mathf.PI);
             float gix = 0f;
             // Yaw plus 270 degrees turns the start point to face the camera's left, the same
             // heading that createObjsAtBegin and moveFormationAtStart give the objects.
             float giy = cameraPoint.eulerAngles.y + 270f;
             float giz = 0f;
             // A new GameObject for each line carries the start pose into setWaypoints; stop later
             // destroys waypoint 0 of each line.
             Transform mfp = new GameObject().transform;
             mfp.position = new Vector3(ax,ay,az);
             mfp.rotation = Quaternion.Euler(gix, giy, giz);

             // The line is lineLength long and is cut into lineLength/pointSpace waypoints, which is
             // 15 for 300 and 20.
             point.setWaypoints(mfp, (int)lineLength, (int)(lineLength / pointSpace));

             wayps[i] = point;
         }

     }

    /* 
     Find the object index in the whole models's list of current scene. 
    */
    private int findObjIndex(string name,int initObjNum) {
        // Scans only the first initObjNum entries of the object list, skipping multiPlane ones,
        // and returns the first index whose modelName matches, or -1. Callers pass the count taken
        // before any formation object was spawned, so a copy created earlier in the same run is
        // never picked for reuse.
        int result = -1;
        ObjectInfo[] objs = objinfos.ToArray();
        for (int i = 0; i < initObjNum; i++) {
            if (objs[i].multiPlane == true) continue;
            if (objs[i].modelName.Equals(name)) {
                result = i;
                break;
            }
        }
        return result;
    }

    /*
     Create objects at the position of start of the line
     */
    private void createObjsAtBegin() {
         // Runs once, from the constructor. It moves or spawns tnum objects along the lines and
         // fills fobjs, fobjsindex, targets and progressNums at the same index as olp and wayps.
         fobjs = new ObjectInfo[tnum];
         fobjsindex = new int[tnum];
         targets = new Transform[tnum];
         progressNums = new int[tnum];

         // Objects start 50 beyond half of the line, measured back from its end. If the formation
         // would not fit, the offset is cut to lineLength - flength.
         float dis = lineLength * 0.5f + 50;
         if (flength > (lineLength - dis)) dis = lineLength - flength;

         // The list size before any spawning is what limits findObjIndex to objects that already
         // existed.
         int initobjNum = objinfos.Count;
         int j = 0;
         // Holds the names whose existing scene object has already been moved into the formation,
         // so each name reuses at most one object.
         Hashtable hashtable = new Hashtable();
         for (int i = 0; i < amname.Length; i++) {
             ModelInfo minfo = (ModelInfo) models[amname[i]];
             for (int k = 0; k < cnum[i]; k++) {
                 // onep is the distance along the object's own line. With lineLength 300, dis 200
                 // and olp 2, onep = 98. A larger olp gives a smaller onep, so the first row ends
                 // up furthest along the line, in front.
                 float onep = lineLength - (dis + olp[j]);
                 // GetRoutePosition turns a distance along this object's own line into a world
                 // position; the tank row, with olp 11, gets onep 300 - 211 = 89, nine units
                 // behind the cars at 98.
                 Vector3 pos = wayps[j].GetRoutePosition(onep);

                 // A temporary transform carries the pose into changeObjTransform or
                 // createModelWithTransform and is destroyed straight after.
                 Transform tmpl = new GameObject().transform;
                 tmpl.position = pos;
                 tmpl.rotation = Quaternion.Euler(0f, cameraPoint.eulerAngles.y + 270f, 0f);
                 int objn = -1;
                 ObjectInfo[] objs = objinfos.ToArray();
                 // When not in scene mode, the first object of each name reuses the model already
                 // in the scene by moving it, if there is one. Every other object is a new instance.
                 if (! inscene && hashtable[amname[i]] == null
                     && (objn = findObjIndex(amname[i], initobjNum)) != -1) {
                     // The existing object is moved to the formation pose through the scene
                     // instead of being created again.
                     scene.changeObjTransform(objn, tmpl);
                     hashtable.Add(amname[i], "exist");
                     //for horse carriage 
                     if (minfo.animalridedriving) {
                         Transform tobj = null;
                         Transform cobj = null;
                        Component[] tobjsc = objs[objn].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.HAP.PullingHorses));
                         if (tobjsc != null && tobjsc.Length > 0) {
                             //get the target object
                             tobj = tobjsc[0].transform;
                             //get the caeritage object
                             Component[] cobjsc = objs[objn].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.HAP.WagonController));
                             if (cobjsc != null && cobjsc.Length > 0) {
                                 cobj = cobjsc[0].transform;
                             }
                             //adjust the target pos of caeritage
                             Vector3 relativePos = tobj.InverseTransformPoint(cobj.position);
                             //set up the transform for target object 
                             tobj.position = pos;
                             tobj.rotation = Quaternion.Euler(0f, cameraPoint.eulerAngles.y + 270f, 0f);
                             //update the transform for carriage accruing to the target
                             cobj.position = tobj.position + relativePos;
                             cobj.rotation = Quaternion.Euler(0f, cameraPoint.eulerAngles.y + 270f, 0f);
                         }
                         else {
                             Component[] objsc = objs[objn].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));
                             if (objsc != null && objsc.Length > 0) {
                                 Transform aobj = objsc[0].transform;
                                 aobj.position = pos;
                                 aobj.rotation = Quaternion.Euler(0f, cameraPoint.eulerAngles.y + 270f, 0f);
                             }
                        }
                     }
                 }
 
                 else {
                     // Every object that is not reused is spawned at the pose; the returned index
                     // points into the scene's object list.
                     objn = scene.createModelWithTransform(amname[i], tmpl);
                 }
                 GameObject.Destroy(tmpl.gameObject);
                 // The list is copied again because ToArray returns a snapshot, and a model
                 // created just above is not in the earlier copy.
                 objs = objinfos.ToArray();
                 // If no object was found or created, objn stays -1 and this slot of fobjs and
                 // fobjsindex is left unset.
                 if (objn != -1) {
                     fobjs[j] = objs[objn];
                     // Setting automode and passing the object with its index to updateModelStatus
                     // marks it as under formation control in the scene; stop reverses both.
                     fobjs[j].automode = true;
                     scene.updateModelStatus(objs[objn], objn);
                     fobjsindex[j] = objn;
                 }
                 // Each object gets its own target transform, which start hands to the object's AI
                 // controller and which singleUpdate later moves from waypoint to waypoint.
                 targets[j] = new GameObject().transform;
                 // The first target is the waypoint that getNextTarget returns for a point 10
                 // units further along the line than the object itself.
                 progressNums[j] = wayps[j].getNextTarget(onep + 10);
                targets[j].position = wayps[j].getWaypoint(progressNums[j]).position;
                targets[j].rotation = wayps[j].getWaypoint(progressNums[j]).rotation;
                 j++;
             }

         }

     }

    /*
     Make all objects in the driving mode.
     */
    private void setStartTarget() {
        // Switches every formation object from user control to AI control and aims the AI at its
        // target. The branches are tried in order, so a model with cardriving set is handled as a
        // car whatever its modelType. A bigcar reaches the car branch only through cardriving,
        // which is also the only way its 4-unit collision distance gets applied.
        CarAIControl carAI;
        CarUserControl carUser;
        BikeAIControl bikeAI;
        BikeUserControl bikeUser;
        TankAIController tankAI;
        TankUserController tankUser;
        MalbersAnimations.AnimalAIControl animalAI = null;
        MalbersAnimations.AnimalUserControl animalUser = null;
        RigidbodyAvatarAIController humanAI = null;
        RigidbodyAvatarUserController humanUser = null;

         for (int i = 0; i < tnum; i++) {
             ObjectInfo obj = fobjs[i];
            ModelInfo minfo = (ModelInfo)models[obj.modelName];
            if (minfo.modelType.Equals("car")|| minfo.cardriving) {
                carAI = obj.instanceObject.GetComponent<CarAIControl>();
                carUser = obj.instanceObject.GetComponent<CarUserControl>();
                carUser.enabled = false;
                carAI.enabled = true;
                // Braking by target distance, the fixed speed, lateral wander, collision
                // prediction and the model's size are all set before SetTarget hands over
                // targets[i].
                carAI.setBrakeCondition(CarAIControl.BrakeCondition.TargetDistance);
                carAI.setFixedVelocity(fixedVelocity);
                carAI.setLateralWanderDistance(1f);
                carAI.setPredictCollision(true);
                if (minfo.modelType.Equals("bigcar")) carAI.setPredictCollisionDis(4f);
                carAI.setDimensions(minfo.lengthz, minfo.widthx, minfo.heighty);
                carAI.SetTarget(targets[i]);
 

            }
            else if (minfo.modelType.Equals("moto")|| minfo.motodriving){
                bikeAI = obj.instanceObject.GetComponent<BikeAIControl>();
                bikeUser = obj.instanceObject.GetComponent<BikeUserControl>();
                bikeUser.enabled = false;
                bikeAI.enabled = true;
                bikeAI.setBrakeCondition(BikeAIControl.BrakeCondition.TargetDistance);
                bikeAI.setFixedVelocity(fixedVelocity);
                bikeAI.setPredictCollision(true);
                bikeAI.SetTarget(targets[i]);
                
            }
            else if (minfo.modelType.Equals("tank")|| minfo.tankdriving) {
                tankAI = obj.instanceObject.GetComponent<TankAIController>();
                tankUser = obj.instanceObject.GetComponent<TankUserController>();
                tankUser.enabled = false;
                tankAI.enabled = true;
                tankAI.setBrakeCondition(TankAIController.BrakeCondition.TargetDistance);
                // Tanks run at 1.53 times the shared speed, and their engine is started before the
                // target is set; stop turns the engine off again.
                tankAI.setFixedVelocity(fixedVelocity*1.53f);
                tankAI.setLateralWanderDistance(1f);
                tankAI.setPredictCollision(true);
                tankAI.setDimensions(minfo.lengthz, minfo.widthx, minfo.heighty);
                tankAI.startEngine();
                tankAI.SetTarget(targets[i], null, false);
 

            }
            else if (minfo.modelType.Equals("animal") || minfo.animaldriving || minfo.animalridedriving) {
                // A plain animal has both controllers on its root object. For a ridden carriage,
                // the code searches all child controllers and takes the first one whose GameObject
                // name contains "Horse 2 Carriage Right"; setStopFormation, moveFormationAtStart
                // and stop repeat the same search.
                if (minfo.animaldriving) {
                    animalAI = obj.instanceObject.GetComponent<MalbersAnimations.AnimalAIControl>();
                    animalUser = obj.instanceObject.GetComponent<MalbersAnimations.AnimalUserControl>();
                }
                else if (minfo.animalridedriving){
                    Component[] tc1 = obj.instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));
                    if (tc1 != null) {
                         foreach (Component t in tc1) {
                            MalbersAnimations.AnimalUserControl uc = (MalbersAnimations.AnimalUserControl)t;
                            if (uc.gameObject.name.Contains("Horse 2 Carriage Right")) {
                                animalUser = uc;
                                break;
                            }
                        }
                    }
                    Component[] tc2 = obj.instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalAIControl));
                    if (tc2 != null) {
                        foreach (Component t in tc2) {
                            MalbersAnimations.AnimalAIControl ac = (MalbersAnimations.AnimalAIControl)t;
                            if (ac.gameObject.name.Contains("Horse 2 Carriage Right")) {
                                animalAI = ac;
                                break;
                            }
                        }
                    }
                }

                animalUser.enabled = false;
                animalAI.enabled = true;
                // The animal AI stops within 3 units of its target; automatic speed is off, and
                // speed level 2 is set after the AI is started.
                animalAI.StoppingDistance = 3f;
                animalAI.AutoSpeed = false;
                animalAI.startAnimalAI(targets[i]);
                animalAI.setAnimalSpeed(2);
 

            }
            else if (minfo.modelType.Equals("human") || minfo.humandriving) {
                humanAI = obj.instanceObject.GetComponent<RigidbodyAvatarAIController>();
                humanUser = obj.instanceObject.GetComponent<RigidbodyAvatarUserController>();
                humanUser.enabled = false;
                humanAI.enabled = true;
                // Humans get a fixed speed and collision prediction, and armed ones switch to
                // weapon slot 0 before the target is set.
                humanAI.setAutoSpeed(false);
                humanAI.setIsPredictCollision(true,0);
                humanAI.startAvatarAI(true);
                if (minfo.humanarmed) {
                    humanAI.setActiveWeapon(0);
                }
                humanAI.SetTarget(targets[i]);
 

            }
        }

    }

    /*
     Make all current objects in the end point state.
     */
    private void setStopFormation() {
        // Puts every AI into its stop state without giving control back, then sets atEndPoint so
        // that the next update call moves the formation back to the line start.
        CarAIControl carAI;
        BikeAIControl bikeAI;
        TankAIController tankAI;
        MalbersAnimations.AnimalAIControl animalAI = null;
        RigidbodyAvatarAIController humanAI = null;
        for (int i = 0; i < tnum; i++) {
            ObjectInfo obj = fobjs[i];
            ModelInfo minfo = (ModelInfo)models[obj.modelName];
            if (minfo.modelType.Equals("car") || minfo.cardriving) {
                carAI = obj.instanceObject.GetComponent<CarAIControl>();
                carAI.SetStop();
            }
            else if (minfo.modelType.Equals("moto") || minfo.motodriving) {
                bikeAI = obj.instanceObject.GetComponent<BikeAIControl>();
                bikeAI.SetStop();
            }
            else if (minfo.modelType.Equals("tank") || minfo.tankdriving) {
                tankAI = obj.instanceObject.GetComponent<TankAIController>();
                tankAI.SetStop();
            }
            else if (minfo.modelType.Equals("animal") || minfo.animaldriving || minfo.animalridedriving) {
                // For a ridden carriage, the AI is found by the same child-name search as in
                // setStartTarget.
                if (minfo.animaldriving) {
                    animalAI = obj.instanceObject.GetComponent<MalbersAnimations.AnimalAIControl>();
                }
                else {
                    Component[] tc1 = obj.instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalAIControl));
                    if (tc1 != null) {
                        foreach (Component t in tc1) {
                            MalbersAnimations.AnimalAIControl ac = (MalbersAnimations.AnimalAIControl)t;
                            if (ac.gameObject.name.Contains("Horse 2 Carriage Right")) {
                                animalAI = ac;
                                break;
                            }
                        }
                    }
                }
                animalAI.SetStop();

            }
            else if (minfo.modelType.Equals("human") || minfo.humandriving) {
                humanAI = obj.instanceObject.GetComponent<RigidbodyAvatarAIController>();
                humanAI.SetStop();
            }
        }
        atEndPoint = true;
    }

    /*
     Move all objects in the formation and move back at the start point if its at the end point.
     Reset the states of all current objects. 
     */
    private void moveFormationAtStart(float dis) { 
        // With dis 0, onedis is lineLength - flength and onep becomes flength - olp. Each row goes
        // back to where it would stand if the rear edge of the formation sat at the line's start.
        float onedis = lineLength - dis - flength;
        // With lineLength 300, flength 14 and dis 0, onedis is 286, so the car row with olp 2 goes
        // to 12 along its line and the tank row with olp 11 goes to 3.
        for (int i = 0; i < tnum; i++) {
            float onep = lineLength - (onedis + olp[i]);
            Vector3 pos = wayps[i].GetRoutePosition(onep);
            ObjectInfo obj = fobjs[i];
            ModelInfo minfo = (ModelInfo)models[obj.modelName];
            // Ordinary objects are moved by their root transform, set directly rather than through
            // changeObjTransform; a ridden carriage is moved part by part, as in
            // createObjsAtBegin.
            if (! minfo.animalridedriving) {
                Transform tmpl = fobjs[i].instanceObject.transform;
                tmpl.position = pos;
                tmpl.rotation = Quaternion.Euler(0f, cameraPoint.eulerAngles.y + 270f, 0f);
            }
            else {
                Transform tobj = null;
                Transform cobj = null;
                Component[] tobjsc = fobjs[i].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.HAP.PullingHorses));
                if (tobjsc != null && tobjsc.Length > 0) {
                    //get the target object
                    tobj = tobjsc[0].transform;
                    //get the caeritage object
                    Component[] cobjsc = fobjs[i].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.HAP.WagonController));
                    if (cobjsc != null && cobjsc.Length > 0) {
                        cobj = cobjsc[0].transform;
                    }
                    //adjust the target pos of caeritage
                    Vector3 relativePos = tobj.InverseTransformPoint(cobj.position);
                    //set up the transform for target object 
                    tobj.position = pos;
                    tobj.rotation = Quaternion.Euler(0f, cameraPoint.eulerAngles.y + 270f, 0f);
                    //update the transform for carriage accruing to the target
                    cobj.position = tobj.position + relativePos;
                    cobj.rotation = Quaternion.Euler(0f, cameraPoint.eulerAngles.y + 270f, 0f);
                }
                else {
                    Component[] objsc = fobjs[i].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));
                    if (objsc != null && objsc.Length > 0) {
                        Transform aobj = objsc[0].transform;
                        aobj.position = pos;
                        aobj.rotation = Quaternion.Euler(0f, cameraPoint.eulerAngles.y + 270f, 0f);
                    }
                }
            }
        }

        //target should re-confirm
        for (int i = 0; i < tnum; i++) {
            // The targets are recomputed from the new positions with the same 10-unit lookahead as
            // createObjsAtBegin; otherwise progressNums would still hold the index reached at the
            // line's end.
            float onep = lineLength - (onedis + olp[i]);
            progressNums[i] = wayps[i].getNextTarget(onep + 10);
            targets[i].position = wayps[i].getWaypoint(progressNums[i]).position;
            targets[i].rotation = wayps[i].getWaypoint(progressNums[i]).rotation;
         }

        // DelStop releases the stop set in setStopFormation, and clearing atEndPoint lets the next
        // update call move targets again.
        CarAIControl carAI;
        BikeAIControl bikeAI;
        TankAIController tankAI;
        MalbersAnimations.AnimalAIControl animalAI = null;
        RigidbodyAvatarAIController humanAI = null;
        for (int i = 0; i < tnum; i++) {
            ObjectInfo obj = fobjs[i];
            ModelInfo minfo = (ModelInfo)models[obj.modelName];
            if (minfo.modelType.Equals("car") || minfo.cardriving) {
                carAI = obj.instanceObject.GetComponent<CarAIControl>();
                carAI.DelStop();
            }
            else if (minfo.modelType.Equals("moto") || minfo.motodriving) {
                bikeAI = obj.instanceObject.GetComponent<BikeAIControl>();
                bikeAI.DelStop();
            }
            else if (minfo.modelType.Equals("tank") || minfo.tankdriving) {
                tankAI = obj.instanceObject.GetComponent<TankAIController>();
                tankAI.DelStop();
            }
            else if (minfo.modelType.Equals("animal") || minfo.animaldriving || minfo.animalridedriving) {
                if (minfo.animaldriving) {
                    animalAI = obj.instanceObject.GetComponent<MalbersAnimations.AnimalAIControl>();
                }
                else {
                    Component[] tc1 = obj.instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalAIControl));
                    if (tc1 != null) {
                        foreach (Component t in tc1) {
                            MalbersAnimations.AnimalAIControl ac = (MalbersAnimations.AnimalAIControl)t;
                            if (ac.gameObject.name.Contains("Horse 2 Carriage Right")) {
                                animalAI = ac;
                                break;
                            }
                        }
                    }
                }
                animalAI.DelStop();

            }
            else if (minfo.modelType.Equals("human") || minfo.humandriving) {
                humanAI = obj.instanceObject.GetComponent<RigidbodyAvatarAIController>();
                humanAI.DelStop();
            }
        }
        atEndPoint = false;
    }

    /*
     Check whether reach the end point.
     If all the objects is less than pointToPointThreshold meters, make all objects in the formation in the state of the end point.
    */
    private bool checkEndofLine() {
        // Only the first cnum[0] objects, the row of amname[0], are checked; that row has the
        // smallest olp and so stands furthest along the line. The first of them to come within
        // pointToPointThreshold, 5, of its line's last waypoint stops the whole formation.
        bool res = false;
        // calculate the distance bewteen objects and target point
        ObjectInfo obj1 = fobjs[0];
        ModelInfo minfo = (ModelInfo)models[obj1.modelName];
        bool hcflag = false;
        // The carriage flag is read once, from fobjs[0], whose model is shared by the whole first
        // row. For a carriage, distance is measured from the first AnimalUserControl child instead
        // of the root.
        if (minfo.animalridedriving) hcflag = true;
        for (int i = 0; i < cnum[0]; i++) {
            Transform tobj = fobjs[i].instanceObject.transform;
            if (hcflag) {
                Component[] objsc = fobjs[i].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));
                if (objsc != null) {
                    tobj = objsc[0].transform;
                }
            }
            Transform[] way = wayps[i].getWaypoints();
            Transform etarget = way[way.Length - 1];
            if ((etarget.position - tobj.position).magnitude < pointToPointThreshold) {
                res = true;
                break;
            }
        }
        if (res) {
            setStopFormation();
        }
        return res;
    }

    /*
     Start the mode, call setStartTarget().
     */
    public void start() {
        // Must follow construction, which created the objects and targets; the AI is set up first,
        // and only then is update allowed to run.
        setStartTarget();
        status = true;
    }

    /*
     Stop the mode, make all objects to controll mode and reset the relative variables.
     */
    public void stop() {
        // Hands each object back to its user controller and takes it out of auto mode. It also
        // destroys the per-object lines, targets and cameraPoint, so this instance has no lines or
        // targets left to run with.
        CarAIControl carAI;
        CarUserControl carUser;
        BikeAIControl bikeAI;
        BikeUserControl bikeUser;
        TankAIController tankAI;
        TankUserController tankUser;
        MalbersAnimations.AnimalAIControl animalAI= null;
        MalbersAnimations.AnimalUserControl animalUser = null;
        RigidbodyAvatarAIController humanAI = null;
        RigidbodyAvatarUserController humanUser = null;
        // status is cleared first, so any later update call returns at once.
        status = false;
        for (int i = 0; i < tnum; i++) {
            ObjectInfo obj = fobjs[i];
            ModelInfo minfo = (ModelInfo)models[obj.modelName];
             if (minfo.modelType.Equals("car") || minfo.cardriving) {
                carAI = obj.instanceObject.GetComponent<CarAIControl>();
                carUser = obj.instanceObject.GetComponent<CarUserControl>();
                // Each type's AI drops its target and brakes, the AI is disabled and the user
                // controller enabled; tanks also have their engine stopped.
                carAI.DelTarget();
                carAI.BrakeCar();
                carAI.enabled = false;
                carUser.enabled = true;
            }
            else if (minfo.modelType.Equals("moto") || minfo.motodriving) {
                bikeAI = obj.instanceObject.GetComponent<BikeAIControl>();
                bikeUser = obj.instanceObject.GetComponent<BikeUserControl>();
                bikeAI.DelTarget();
                bikeAI.enabled = false;
                bikeUser.enabled = true;
                bikeAI.BrakeMoto();
                bikeAI = null;
            }
            else if (minfo.modelType.Equals("tank") || minfo.tankdriving) {
                tankAI = obj.instanceObject.GetComponent<TankAIController>();
                tankUser = obj.instanceObject.GetComponent<TankUserController>();
                tankAI.DelTarget();
                tankAI.stopEngine();
                tankAI.BrakeTank();
                tankAI.enabled = false;
                tankUser.enabled = true;

            }
            else if (minfo.modelType.Equals("animal") || minfo.animaldriving || minfo.animalridedriving) {
                if (minfo.animaldriving) {
                    animalAI = obj.instanceObject.GetComponent<MalbersAnimations.AnimalAIControl>();
                    animalUser = obj.instanceObject.GetComponent<MalbersAnimations.AnimalUserControl>();
               }
                else if (minfo.animalridedriving) {

                    Component[] tc1 = obj.instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));
                    if (tc1 != null) {
                        foreach (Component t in tc1) {
                            MalbersAnimations.AnimalUserControl uc = (MalbersAnimations.AnimalUserControl)t;
                            if (uc.gameObject.name.Contains("Horse 2 Carriage Right")) {
                                animalUser = uc;
                                break;
                            }
                        }
                    }
                    Component[] tc2 = obj.instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalAIControl));
                    if (tc2 != null) {
                        foreach (Component t in tc2) {
                            MalbersAnimations.AnimalAIControl ac = (MalbersAnimations.AnimalAIControl)t;
                            if (ac.gameObject.name.Contains("Horse 2 Carriage Right")) {
                                animalAI = ac;
                                break;
                            }
                        }
                    }
                }
                animalAI.stopAnimalAI();
                animalAI.enabled = false;
                animalUser.enabled = true;
                animalAI.BrakeAnimal();
                animalAI = null;

            }
            else if (minfo.modelType.Equals("human") || minfo.humandriving) {
                humanAI = obj.instanceObject.GetComponent<RigidbodyAvatarAIController>();
                humanUser = obj.instanceObject.GetComponent<RigidbodyAvatarUserController>();
                humanAI.DelTarget();
                humanAI.stopAvatarAI();
                humanAI.enabled = false;
                humanUser.enabled = true;
                humanAI.BrakeHuman();
                humanAI = null;

            }
            // Leaving auto mode is reported to the scene through the index stored when the object
            // was placed. The line's start point and the object's target go with the formation.
            GameObject.Destroy(wayps[i].getWaypoint(0).gameObject);
            wayps[i].ClearWaypoint();
            GameObject.Destroy(targets[i].gameObject);
            obj.automode = false;
            scene.updateModelStatus(obj,fobjsindex[i]);
        }
        // cameraPoint was created in the constructor only to place the lines, which are now gone.
        GameObject.Destroy(cameraPoint.gameObject);

    }

    /**
     Update the target of an object.
     */
    private void singleUpdate(int i) {
        // Moves one object's target along its line. When the object is within 5 units of the
        // current target, progressNums goes up by one and the target is set to that waypoint. At
        // most one step is taken per call, and once the index passes the last waypoint the target
        // stays where it was.
        ObjectInfo obj = fobjs[i];
        ModelInfo minfo = (ModelInfo)models[obj.modelName];
        Transform tobj = fobjs[i].instanceObject.transform;
        // For a ridden carriage, distance is measured from the first AnimalUserControl child, as
        // in checkEndofLine.
        if (minfo.animalridedriving) {
            Component[] objsc = fobjs[i].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));
            if (objsc != null) {
                tobj = objsc[0].transform;
            }
        }
        if ((targets[i].position - tobj.position).magnitude < pointToPointThreshold) {
            progressNums[i] = progressNums[i] + 1;
        }
        Transform [] way = wayps[i].getWaypoints();
        if (progressNums[i] < way.Length) {
            // The same Transform object that setStartTarget passed to the AI controllers is moved
            // in place; no new SetTarget call is made.
            targets[i].position = way[progressNums[i]].position;
            targets[i].rotation = way[progressNums[i]].rotation;
        }
     }


    /**
        Ctrl the formation mode
     */
    public void update() {
        // Meant to be called over and over while the mode runs. On the call after the lead row
        // reaches the end, the formation is moved back to the start and nothing else happens.
        // Otherwise the end check runs before any target moves, and the call that detects the end
        // moves no targets.
        if (!status) return;
        if (atEndPoint) {
            moveFormationAtStart(0);
            return;
        }
        if (checkEndofLine()) return;
        // Each object's target advances on its own, so objects in one row may reach their
        // waypoints on different calls.
        for (int i = 0; i < tnum; i++) {
            singleUpdate(i);
        }
     }


}
