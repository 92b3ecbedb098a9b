/*
 * Spawns a group of animals or humans and steers it as a herd. The constructor parses an order
 * string and places a head member and the other members around a start point in front of a camera
 * pose. For each member it records the scene object, the transform that moves and the controllers.
 * After start() switches the members to AI control, update() must be called each frame. It runs
 * singleUpdate for the head first and then for each follower; the head heads for generated
 * targets, and followers join moving neighbours by targeting a point beside a leader. The arrays
 * follows, targetsindex, targets and targetoffset hold the shared follow state, indexed by member
 * with index 0 as the head, and stop() hands members back to their user controllers and clears
 * that state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MalbersAnimations;
using GercStudio.USK.Scripts;

public class AnimalGroupMode : MonoBehaviour
{
    const float PI = Mathf.PI;

    /// <summary>
    /// When true, createObjsAtBegin never moves an object that is already in the scene and creates
    /// every member afresh. When false, the first existing object of each model name is moved into
    /// place and reused.
    /// </summary>
    public bool inscene;
    /// <summary>
    /// Gates update(): the constructors and stop() set it false, and start() sets it true.
    /// </summary>
    public bool status;  // true if it is in walking 

    /// <summary>
    /// Set only from the first model name in the order. The stop, wander and follow code picks
    /// animal or human controllers by this value.
    /// </summary>
    public string type; // human, animal
    /// <summary>
    /// Expected format is "tnum;modelCount;isAuto,name1;name2;...", parsed by getOrder, for example
    /// "6;2;true,A;B".
    /// </summary>
    public string order; //control number of count

    /// <summary>
    /// When true, AI also drives the head toward generated targets. When false, the head stays on
    /// its user controller and only the followers are AI-driven.
    /// </summary>
    private bool isAuto;

    //final world jobs
    //target generation: set targetsindex,targetoffset,targets, simulator:setting MalbersAnimation:AnimalAIControl parameters
    //playmode adjust animal movemet and left right deviation

    private int tnum; // total animal number
    /// <summary>
    /// Model names parsed from the order, kept in order; each gets a share of tnum members in
    /// createObjsAtBegin.
    /// </summary>
    private string[] gmname; // all modelname
    /// <summary>
    /// Scene object info per member, with index 0 as the head. A slot stays null when the scene
    /// returned -1 for that member.
    /// </summary>
    private ObjectInfo[] gobjs; // all objectInfo
    /// <summary>
    /// Each member's index into the scene's object list, passed back to scene.updateModelStatus.
    /// </summary>
    private int[] gobjsindex; // the index of objects in scene ;

    // used in AnimalGroupMode
    private Transform[] gobjtrans;

    // get the AnimalAIControl conponents of each model instantiated 
    private AnimalAIControl[] poAnimalControls;
    /// <summary>
    /// setStartController fills the four controller arrays. Each member gets entries in the animal
    /// pair or the human pair, chosen by its own model info.
    /// </summary>
    private AnimalUserControl[] userpoAnimalControls;
    private RigidbodyAvatarAIController[] poHumanControls;
    private RigidbodyAvatarUserController[] userpoHumanControls;

    // animals following each other 
    private int[] follows; // animal[i] is followed by follows[i] times

    /// <summary>
    /// Index of the member that member i follows, or -1 when it has no leader. A follower at -1 can
    /// still hold a targets entry, which is then a one-off catch-up point rather than a leader.
    /// </summary>
    private int[] targetsindex; // target i -1
    /// <summary>
    /// For a follower this is either the leader's own transform or a standalone catch-up point; for
    /// the head it is a generated destination. Null means a new target is sought on the next
    /// update.
    /// </summary>
    private Transform[] targets; // targets[i] is target for animal i  : simulator
    /// <summary>
    /// Created lazily by getTargetPoint and then reused, so no object is made per frame while
    /// tracking.
    /// </summary>
    private Transform[] targetpoints; // the point behind its leader that animal i walks to
    /// <summary>
    /// Drawn in [-2, 2) when a leader is chosen. It sets the sideways shift of the follow point and
    /// scales its forward shift.
    /// </summary>
    private float[] targetoffset; // the offset small than 0.5

    // head control 
    private float hdiccount;
    /// <summary>
    /// hdiccount and hvelcount are countdown timers in seconds used by freeRunUpdateByUserControl.
    /// One runs until the head's next heading choice and the other until its next speed choice.
    /// start() zeroes both, so the first call picks at once.
    /// </summary>
    private float hvelcount;

    // start point
    public Transform cameraPoint;

    //scene
    private CameraCSharp scene;

    // the camera view info
    private Hashtable models; //  modelname in scene 
    /// <summary>
    /// The scene's object list. It is copied with ToArray where indexed, and copied again after a
    /// model is created so that the returned index can be read.
    /// </summary>
    private List<ObjectInfo> objinfos; // id (string) string as model name and size

    // ground info
    public float curPlaneHeight;

    // base and start point of the group
    private Vector3 basePoint;
    /// <summary>
    /// basePoint is the camera position lowered to the plane height. startPoint lies tnum units
    /// ahead of it along the camera's yaw and is the centre for spawning followers and for the auto
    /// head's random targets.
    /// </summary>
    private Vector3 startPoint;
    /// <summary>
    /// Radius around startPoint for the auto head's random targets. Human groups cut it to 60.
    /// </summary>
    private float sceneradius = 200f;

    /// <summary>
    /// Copies the scene camera's pose into a new GameObject, so later camera movement does not
    /// shift the spawn point, then parses the order and creates the members. The group does nothing
    /// until start() is called.
    /// </summary>
    public AnimalGroupMode(string order, CameraCSharp s, bool inscene)
    {

        this.inscene = inscene;
        this.order = order;

        scene = s;

        cameraPoint = new GameObject().transform;
        cameraPoint.position = scene.gameObject.transform.position;
        cameraPoint.rotation = scene.gameObject.transform.rotation;

        // models maps a model name to its ModelInfo, which is read for the model type, scale and
        // driving flags.
        models = scene.getModelsInfo();

        objinfos = scene.getObjList();
        curPlaneHeight = scene.getCurPlaneHeight();
        type = "empty";

        // getOrder must run before createObjsAtBegin, because every array there is sized from tnum
        // and gmname.
        getOrder();
        createObjsAtBegin();

        status = false;
    }

     /// <summary>
     /// Same as the other constructor, but the spawn pose and the plane height come from the caller
     /// instead of the scene camera.
     /// </summary>
     public AnimalGroupMode(string order, CameraCSharp s , Transform clocation , float planeheight, bool inscene)
    {
        this.inscene = inscene;
        this.order = order;

        scene = s;

        cameraPoint = new GameObject().transform;
        cameraPoint.position = clocation.position;
        cameraPoint.rotation = clocation.rotation;

        models = scene.getModelsInfo();

        objinfos = scene.getObjList();
        curPlaneHeight = planeheight;
        type = "empty";

        getOrder();
        createObjsAtBegin();

        status = false;
    }

    public void printVar()
    {

    }

    /// <summary>
    /// Splits the order at its first comma into a count part and a name part. The count part gives
    /// tnum, the number of names and isAuto.
    /// </summary>
    private void getOrder()
    {
        Debug.Log("animal group order is " + order);

        string[] divopt = { "," };
        string[] divprimary = order.Split(divopt, 2, System.StringSplitOptions.None);


        divopt = new string[] { ";" };
        string[] calinfo = divprimary[0].Split(divopt, 3, System.StringSplitOptions.None);

        // int.Parse and bool.Parse throw on malformed fields, so a bad order string makes the
        // constructor fail.
        tnum = int.Parse(calinfo[0]);
        int gmnum = int.Parse(calinfo[1]);
        isAuto = bool.Parse(calinfo[2]);

        gmname = new string[gmnum];
        // The split is limited to gmnum pieces, so extra names stay joined to the last entry:
        // "7;2;false,A;B;C" gives {"A", "B;C"}. Fewer names than gmnum leave mnames too short, and
        // the copy loop then throws.
        string[] mnames = divprimary[1].Split(divopt, gmnum, System.StringSplitOptions.None);
        for (int i = 0; i < gmnum; i++)
        {
            gmname[i] = mnames[i];
        }
    }

    /// <summary>
    /// Returns the first of the first initObjNum entries whose model name matches and which is not
    /// multiPlane, or -1 if there is none. Because the search stops at the count taken before
    /// spawning, members created by this group are never matched.
    /// </summary>
    private int findObjIndex(string name , int initObjNum)
    {
        int rindex = -1;

        ObjectInfo[] wobj = objinfos.ToArray();
        for (int i = 0; i < initObjNum; i++)
        {
          if (wobj[i].multiPlane)
                continue;
            if (wobj[i].modelName.Equals(name))
            {
                rindex = i;
                break;
            }
        }
       
        return rindex;
    }

    /// <summary>
    /// Splits tnum across the model names, places each member, then reuses or creates its scene
    /// object and records its info, index and moving transform. Members are numbered in gmname
    /// order, so the head is the first unit of the first name that receives a share.
    /// </summary>
    private void createObjsAtBegin()
    {
        // owner create tnum objs

        int[] alothrnum = new int[this.gmname.Length];

        int alothr = 0;
        int wi;
        // Every name except the last gets tnum / count units and the last takes the rest. For
        // example, tnum 7 with 3 names gives 2, 2 and 3.
        for (wi = 0; wi < gmname.Length - 1; wi++)
        {
            alothrnum[wi] = this.tnum / gmname.Length;
            alothr = alothr + alothrnum[wi];
        }
        alothrnum[gmname.Length - 1] = tnum - alothr;

        // ordered object index in objinfos
        gobjs = new ObjectInfo[tnum];
        gobjsindex = new int[tnum];

        gobjtrans = new Transform[tnum];

        poAnimalControls = new AnimalAIControl[tnum];
        userpoAnimalControls = new AnimalUserControl[tnum];
        poHumanControls = new RigidbodyAvatarAIController[tnum];
        userpoHumanControls = new RigidbodyAvatarUserController[tnum];
        follows = new int[tnum];
        targetoffset = new float[tnum];
        targets = new Transform[tnum];
        targetpoints = new Transform[tnum];
        targetsindex = new int[tnum];

        // Counted before any member is created, so findObjIndex only considers objects that
        // existed beforehand.
        int initobjs = objinfos.Count;

        // calculate the base positon and direction
        int objindex = 0;
        Hashtable hr = new Hashtable();

        basePoint = new Vector3(cameraPoint.position.x, curPlaneHeight, cameraPoint.position.z);
        // Only the camera's yaw is kept. tway is a level transform used just to get the forward
        // vector for that yaw.
        float degree = cameraPoint.eulerAngles.y;

        Transform tway = new GameObject().transform;
        tway.position = new Vector3(0, 0, 0);
        tway.rotation = Quaternion.Euler(0, degree, 0);

        // Example: tnum 10 puts startPoint 10 units ahead of basePoint, and the head spawns
        // halfway there, 5 units ahead.
        startPoint = basePoint + tway.forward * 1.0f * this.tnum;

        // The group type is taken from gmname[0] only. A name that is missing from models gives a
        // null entry, and the property reads below then throw.
        ModelInfo wmodel = (ModelInfo)models[gmname[0]];

        if (wmodel.modelType.Equals("animal") || wmodel.animaldriving || wmodel.animalridedriving)
        {
            if (type.Equals("empty"))
            {
                type = "animal";
            }

        }
        else if (wmodel.modelType.Equals("human") || wmodel.humandriving)
        {
            if (type.Equals("empty"))
            {
                type = "human";
            }

            // Human groups use a smaller area: the auto head's random targets come from within 60
            // units instead of 200.
            this.sceneradius = 60;
        }

        for (int j = 0 ;j < gmname.Length ; j++)
        {
            ModelInfo wm = (ModelInfo)models[gmname[j]];

            for (int k = 0; k < alothrnum[j]; k++)
            {
                // generate startpoint
                Transform cobjt = new GameObject().transform;
                // The head is placed tnum/2 units ahead of the camera, turned 90 degrees from the
                // camera's yaw, at the plain model scale.
                if (objindex==0)
                {
                    cobjt.position = basePoint + tway.forward * 0.5f *tnum;
                    cobjt.rotation = Quaternion.Euler(0, degree+90, 0);
                    cobjt.localScale = new Vector3(wm.scale, wm.scale, wm.scale);
                }
                else
                {
                    // Each follower gets a random radius in [0, tnum] and a random angle around
                    // startPoint. Random.value*360/180*PI converts a random number of degrees into
                    // radians.
                    float initR = UnityEngine.Random.value * tnum;
                    float initangle = UnityEngine.Random.value * 360 / 180 * PI;
                    Vector3 offsetposition = new Vector3(initR * Mathf.Cos(initangle), 0, initR * Mathf.Sin(initangle));
                    cobjt.position = startPoint + offsetposition;
                    cobjt.rotation = Quaternion.Euler(0,UnityEngine.Random.value*360,0);

                    // Animals get a size factor in [0.85, 1.1] so the herd varies in size; humans
                    // keep the model scale.
                    float tmpscale = 1.0f;
                    if (type.Equals("animal"))
                        tmpscale = UnityEngine.Random.value / 4.0f + 0.85f;
                    else
                    { tmpscale = 1.0f; }
           
                    cobjt.localScale = new Vector3(wm.scale * tmpscale, wm.scale * tmpscale, wm.scale * tmpscale);

                }

                // generate corresponding objects
                int index = -1;
                ObjectInfo[] objs = objinfos.ToArray();

                // check whether this object has been create ? An object of the name that is not
                // in the scene yet (the lookup gives -1) is created below.
                if (inscene==false && hr[gmname[j]] == null
                    && (index = findObjIndex(gmname[j], initobjs)) != -1)
                {
                    // The hr table records names already reused, so at most one existing object
                    // per model name is moved here. Every later unit of that name, and every name
                    // new to the scene, is created in the else branch.
                    scene.changeObjTransform(index, cobjt);
                    hr.Add(gmname[j], "exist");
                    // active the rider
                    if (wm.animalridedriving)
                    {
                        Transform wc = null;
                        Transform wbody = null;
                        // For a ride-driving model the moving part is a child object. The child
                        // with PullingHorses is moved when there is one, otherwise the
                        // AnimalUserControl child, instead of the root.
                        Component[] wr = objs[index].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.HAP.PullingHorses));
                        if (wr != null && wr.Length > 0)
                        {
                            wc = ((MalbersAnimations.HAP.PullingHorses)wr[0]).transform;

                            Component[] wr1 = objs[index].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.HAP.WagonController));
                            if (wr1 != null && wr1.Length > 0 )
                            {
                                wbody = ((MalbersAnimations.HAP.WagonController)wr1[0]).transform;
                            }

                            // The wagon's position is read in the puller's local space before the
                            // puller moves, and that offset is added to the puller's new position.
                            Vector3 relativeoffset = wc.InverseTransformPoint(wbody.position);

                            wc.position = cobjt.position;
                            wc.rotation = cobjt.rotation;

                            wbody.position = wc .position + relativeoffset;
                            wbody.rotation = cobjt.rotation;

                        }
                        else
                        {
      
                            Component[] wrhorse = objs[index].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));
                            if (wrhorse != null && wrhorse.Length > 0)
                            {
                                Transform twhorse = ((MalbersAnimations.AnimalUserControl)wrhorse[0]).transform;
                                twhorse.position = cobjt.position;
                                twhorse.rotation = cobjt.rotation;
                            }
                        }
                    }

                }
                else
                {
                    // The scene builds the model at cobjt and returns its index, or -1.
                    index = scene.createModelWithTransform(gmname[j], cobjt);
                }

                // backup it , tagart is Viewpoint and is instantiated
                objs = objinfos.ToArray();
                // When the scene returned -1, this member's slots stay null, but objindex still
                // advances.
                if (index != -1)
                {
                    gobjs[objindex] = objs[index];
                    // need to scale ?
                    gobjs[objindex].instanceObject.transform.localScale = cobjt.localScale;
                    // Every member is marked in the scene with the group's isAuto flag.
                    gobjs[objindex].automode = isAuto;
                    scene.updateModelStatus(objs[index], index);
                    gobjsindex[objindex] = index;

                    // gobjtrans holds the transform that actually moves: the puller or horse child
                    // for ride-driving models, and the root otherwise. Every distance, angle and
                    // Rigidbody check in the radar methods reads these transforms.
                    if (wm.animalridedriving)
                    {
                        Component[] wr = objs[index].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.HAP.PullingHorses));
                        if (wr != null && wr.Length > 0)
                        {
                            gobjtrans[objindex] = ((MalbersAnimations.HAP.PullingHorses)wr[0]).transform;
                        }
                        else
                        {
                            Component[] wrhorse = objs[index].instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));
                            if (wrhorse != null && wrhorse.Length > 0)
                            {
                                gobjtrans[objindex] = ((MalbersAnimations.AnimalUserControl)wrhorse[0]).transform;
                            }
                        }
                     }
                    else
                    {
                        gobjtrans[objindex] = gobjs[objindex].instanceObject.transform;
                    }
                       
                }

                objindex++;

            }

        }
            

    }

    /// <summary>
    /// Returns the head's scene index; createObjsAtBegin sets it only when the head received an
    /// object.
    /// </summary>
    public int getHeadAnimal()
    {
        return gobjsindex[0];
    }

public bool getAuto()
    {
        return this.isAuto;
    }

    /// <summary>
    /// Binds each member's AI and user controllers using its own model info, resets its follow
    /// state, and switches every follower from user to AI control, and the head too when isAuto. In
    /// manual mode the head keeps its user controller, which freeRunUpdateByUserControl drives.
    /// </summary>
    private void setStartController()
    {
        AnimalAIControl wp = null;
        AnimalUserControl wup = null;
        RigidbodyAvatarAIController wpr = null;
        RigidbodyAvatarUserController wupr = null;

        for (int i = 0; i < tnum; i++)
        {
            ObjectInfo ou = gobjs[i];

            ModelInfo mou = (ModelInfo)models[ou.modelName];

            if (mou.modelType.Equals("animal") || mou.animaldriving || mou.animalridedriving)
            {

                // A plain animal model has its controllers on the root, as a driven one does.
                if (mou.animaldriving || !mou.animalridedriving)
                {
                    wp = ou.instanceObject.GetComponent<AnimalAIControl>();
                    wup = ou.instanceObject.GetComponent<AnimalUserControl>();
                }
                else if (mou.animalridedriving)
                {
                    // A ride-driving model holds several AnimalUserControl and AnimalAIControl
                    // children. The ones whose GameObject name contains "Horse 2 Carriage Right"
                    // are taken as the member's controller pair.
                    Component[] rr = ou.instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalUserControl));
                    if (rr != null)
                    {
                        foreach (Component bu in rr)
                        {
                            AnimalUserControl cu = (AnimalUserControl)bu;
                            if (cu.gameObject.name.Contains("Horse 2 Carriage Right"))
                            {
                                wup = cu;
                                break;
                            }
                        }

                    }
                  
                    Component[] rrp = ou.instanceObject.GetComponentsInChildren(typeof(MalbersAnimations.AnimalAIControl));
                    if (rrp != null) {
                        foreach (Component bu in rrp) {
                            AnimalAIControl cp = (AnimalAIControl)bu;
                            if (cp.gameObject.name.Contains("Horse 2 Carriage Right"))
                            {
                                wp = cp;
                                break;
                            }
                        }
                    }
                }

                poAnimalControls[i] = wp;
                userpoAnimalControls[i] = wup;
                // for simulator
                follows[i] = 0;

                targetoffset[i] = 0.0f;
                // parameter for behavior
                targets[i] = null;
                targetsindex[i] = -1;

                if (i > 0 || isAuto)
                {
                    wup.enabled = false;
                    wp.enabled = true;
                    // Animal AI stops within 1.5 units of its target and picks its own speed;
                    // ToTrot is set to 3 and ToRun to 4.
                    wp.StoppingDistance = 1.5f;
                    wp.AutoSpeed = true;
                    wp.ToTrot = 3;
                    wp.ToRun = 4;
                }

            }
            else if (mou.modelType.Equals("human")|| mou.humandriving)
            {
                wpr = ou.instanceObject.GetComponent<RigidbodyAvatarAIController>();
                wupr = ou.instanceObject.GetComponent<RigidbodyAvatarUserController>();

                poHumanControls[i] = wpr;
                userpoHumanControls[i] = wupr;
                // for simulator
                follows[i] = 0;

                targetoffset[i] = 0.0f;
                // parameter for behavior
                targets[i] = null;
                targetsindex[i] = -1;

                if (i > 0 || isAuto)
                {
                    wupr.enabled = false;
                    wpr.enabled = true;
                    // Human AI stops within 1 unit, with auto speed, the walking flag and
                    // collision prediction all off. startAvatarAI then activates it.
                    wpr.setStoppingDistance(1);
                    wpr.setAutoSpeed(false);
                    wpr.setIsWalking(false);
                    wpr.setIsPredictCollision(false, 0);
                    wpr.startAvatarAI();
                }

            }
        }

    }

    /// <summary>
    /// Must come after construction and before update(). It binds the controllers, zeroes the
    /// wander timers and only then sets status, so update() begins driving an already prepared
    /// group.
    /// </summary>
    public void start()
    {
        setStartController();
        hdiccount = 0.0f;
        hvelcount = 0.0f;
        status = true;
    }

    /// <summary>
    /// Hands members back to their user controllers and clears follow state for followers. When the
    /// head is manual, only its inputs are zeroed; when it is auto, its AI is stopped, disabled and
    /// braked.
    /// </summary>
    private void setStopController()
    {
        // only setting speed 0 in user mode
        gobjs[0].automode = false;
        // The head is marked manual in the scene before its controllers are switched.
        scene.updateModelStatus(gobjs[0], this.gobjsindex[0]);
     
        // The type check and the non-null first controller skip the controller part when
        // setStartController never bound any controllers.
        if (type.Equals("animal") && poAnimalControls.Length> 0&& poAnimalControls[0]!=null)
        {
            if (!isAuto)
            {
                // In manual mode the head's AI was never enabled by setStartController, so zeroing
                // its user input is enough.
                userpoAnimalControls[0].setAnimalUserControl(0f, 0f);
                Debug.Log(" head animal close in unauto mode");
            }
            else
            {
                poAnimalControls[0].stopAnimalAI();
                poAnimalControls[0].enabled = false;
                userpoAnimalControls[0].enabled = true;
                poAnimalControls[0].BrakeAnimal();
                Debug.Log(" head animal close in auto mode");
            }

            // After start() every follower is AI-driven, so each one is stopped, braked, returned
            // to user control, marked manual in the scene and released from its leader.
            for (int i = 1; i < tnum; i++)
            {
                // only setting speed 0

                poAnimalControls[i].stopAnimalAI();
                poAnimalControls[i].enabled = false;
                userpoAnimalControls[i].enabled = true;
                poAnimalControls[i].BrakeAnimal();

                gobjs[i].automode = false;
                scene.updateModelStatus(gobjs[i], this.gobjsindex[i]);

                follows[i] = 0;
                // parameter for behavior
                targetoffset[i] = 0.0f;
                targets[i] = null;
                targetsindex[i] = -1;
            }
        }
        else if(type.Equals("human")&&poHumanControls.Length> 0 && poHumanControls[0]!=null)
        {
            if (!isAuto)
            {
                userpoHumanControls[0].setUserControl(0, 0,0,0);
            }
            else
            {
                poHumanControls[0].DelTarget();
                poHumanControls[0].stopAvatarAI();
                poHumanControls[0].enabled = false;
                userpoHumanControls[0].enabled = true;
                poHumanControls[0].BrakeHuman();
            }

            for (int i = 1; i < tnum; i++)
            {
                // only setting speed 0

                poHumanControls[i].DelTarget();
                poHumanControls[i].stopAvatarAI();
                poHumanControls[i].enabled = false;
                userpoHumanControls[i].enabled = true;
                poHumanControls[i].BrakeHuman();

                gobjs[i].automode = false;
                scene.updateModelStatus(gobjs[i], this.gobjsindex[i]);

                follows[i] = 0;
                // parameter for behavior
                targetoffset[i] = 0.0f;
                targets[i] = null;
                targetsindex[i] = -1;

            } 
        }

     }

    /// <summary>
    /// status is cleared first, so update() returns at once from then on.
    /// </summary>
    public void stop()
    {
        status = false;
        setStopController();
    }

    // check the target for animal, just a single one
    private int singleRadarForTarget(int index, List<int> group)
    {
        // Picks, from the neighbours in group, the one farthest from member index that has fewer
        // than four followers, or -1 if none qualifies. Example: distances 3, 8 and 12 with
        // follower counts 0, 4 and 1 choose the neighbour at 12. The cap of four spreads followers
        // over several leaders.
        Transform u = gobjtrans[index];

        float maxdis = 0.0f;
        int bestindex = -1;

        foreach (int k in group.ToArray())
        {
            Transform ufo = gobjtrans[k];

            {
                if (follows[k] < 4)
                {
                    float dis = (ufo.position - u.position).magnitude;

                    if (dis > maxdis)
                    {
                        bestindex = k;
                        maxdis = dis;
                    }
                }
            }

        }

        return bestindex;
    }

    // check whether it need to  follow,just a single one
    private List<int> singleRadar(int index)
    {
        // Collects the members this one could join. Each must not be multiPlane, must be within 60
        // degrees of this member's forward direction, must be moving faster than 0.5 by its
        // Rigidbody velocity, and must be between 2 and 20 units away. The head can be in the
        // list, so a follower may take the head as its leader.
        List<int> group = new List<int>();

        float rangemin = 2.0f;
        float rangemax = 20.0f;

        Transform u = gobjtrans[index];
        for (int j = 0; j < tnum; j++)
        {
            if (j == index)
            {
                continue;
            }

            ObjectInfo wo = gobjs[j];
            Transform tj = gobjtrans[j];

            if (wo.multiPlane)
            {
                continue;
            }

            // see the animal ?
            if (Vector3.Angle(u.forward, tj.position - u.position) < 60)
            {
                // GetComponent is called on the GameObject of the moving transform, so that object
                // needs a Rigidbody.
                Rigidbody rb = tj.gameObject.GetComponent<Rigidbody>();
                if (rb.velocity.magnitude > 0.5f)
                {
                    float dis = (tj.position - u.position).magnitude;
                    if (dis <= rangemax && dis >= rangemin)
                    {
                        group.Add(j);
                    }
                }

            }
        }

        return group;
    }

    // get mid position
    private Vector3 getMidPosition(List<int> group)
    {
        // Plain average of the member positions. An empty list would divide by zero and give a NaN
        // vector, so singleUpdate calls it only for a non-empty group.
        Vector3 midpoint = new Vector3(0, 0, 0);

        int[] gint = group.ToArray();
        for (int j = 0; j < gint.Length; j++)
        {
            int ide = gint[j];

            Vector3 sposition = gobjtrans[ide].position;

            midpoint = midpoint + sposition;
        }

        midpoint = midpoint / gint.Length;

        return midpoint;
    }

    // get unidirection
    private Vector3 getUniDirection(List<int> group)
    {
        // Sums the members' forward vectors and normalizes the sum. When the headings cancel out,
        // Unity's Normalize leaves a zero vector.
        Vector3 unidirect = new Vector3(0, 0, 0);

        int[] gint = group.ToArray();
        foreach (int j in gint)
        {
            Vector3 fw = gobjtrans[j].forward;

            unidirect = unidirect + fw;
        }

        unidirect.Normalize();

        return unidirect;
    }

    // check the target for animal, just a single one
    private int singleRadarForHead()
    {

        // Finds the nearest non-multiPlane follower within 45 degrees of the head's forward
        // direction and returns it only if it is within 10 units, otherwise -1. The start value
        // 1000 is only an upper bound for the search.
        float mindis = 1000.0f;
        int bestindex = -1;

        Transform u = gobjtrans[0];

        for (int k = 1; k < tnum; k++)
        {
            ObjectInfo wfo = gobjs[k];
            Transform ufo = gobjtrans[k];

            if (!wfo.multiPlane)
            {
                if (Vector3.Angle(u.forward,ufo.position-u.position)<45.0f)
                {
                    float dis = (ufo.position - u.position).magnitude;

                    if (dis < mindis)
                    {
                        bestindex = k;
                        mindis = dis;
                    }
                }
        
            } 
        }

        if (mindis > 10.0f)
            bestindex = -1;

        return bestindex;
    }


    // when one is nearby ,change the user policy

    // change the user policy and wait for target update, now is identity with update rule 
    private void freeRunUpdateByUserControl()
    {
        // Steers the head through its user controller. A follower within 10 units ahead makes it
        // turn at random for 1 second at speed level 2; otherwise it picks a new heading when
        // hdiccount runs out and a new speed when hvelcount runs out. The timers count down only
        // on frames with nothing ahead, so while blocked they stay at their reset values.
        AnimalUserControl wup = null;
        RigidbodyAvatarUserController wupr = null;
        if (type.Equals("animal"))
            wup = userpoAnimalControls[0];
        else if (type.Equals("human"))
            wupr = userpoHumanControls[0];

        // head min distance
        int index = singleRadarForHead();

        // turn 
        if (type.Equals("animal"))
        {
            if (index >= 0)
            {
                hdiccount = 1.0f;
                // Random.value - 0.5 is at or below 0 about half the time, which gives a
                // horizontal input of -0.75 or +0.75 with forward input 0.75.
                float roat = UnityEngine.Random.value - 0.5f;
                if (roat <= 0)
                    wup.setAnimalUserControl(-0.75f, 0.75f);
                else
                    wup.setAnimalUserControl(0.75f, 0.75f);

                // reset minimun speed
                hvelcount = 5.0f;
                wup.setAnimalSpeedLevel(2);
            }
            else
            {

                if (hdiccount <= 0.0f)
                {
                    wup.setAnimalUserControl(0.0f, 0.0f);

                    // run 60% straightly ahead , and 40% left or right
                    float rdic = UnityEngine.Random.value;

                    // An rdic value strictly between 0.2 and 0.8 covers 60% of draws and means
                    // straight ahead for 10 seconds; the other 40% turn for 1 second.
                    if (rdic > 0.20 && rdic < 0.8)
                    {
                        hdiccount = 10.0f;
                        wup.setAnimalUserControl(0.0f, 0.75f);
                    }
                    else
                    {
                        hdiccount = 1.0f;
                        float roat = UnityEngine.Random.value - 0.5f;
                        if (roat <= 0)
                            wup.setAnimalUserControl(-0.75f, 0.75f);
                        else
                            wup.setAnimalUserControl(0.75f, 0.75f);

                    }


                }

                if (hvelcount <= 0.0f)
                {
                    // Speed level: 10% of draws give 1, 60% give 3 and the remaining 30% give 2,
                    // each held for 20 seconds.
                    float rsp = UnityEngine.Random.value;
                    hvelcount = 20.0f;
                    if (rsp < 0.1)
                    {
                        wup.setAnimalSpeedLevel(1);
                    }
                    else if (rsp < 0.7)
                    {
                        wup.setAnimalSpeedLevel(3);
                    }
                    else
                    {
                        wup.setAnimalSpeedLevel(2);
                    }
                }

                hdiccount = hdiccount - Time.deltaTime;
                hvelcount = hvelcount - Time.deltaTime;
            }
        }
        else if(type.Equals("human"))
        {
            if (index >= 0)
            {
                hdiccount = 1.0f;
                float roat = UnityEngine.Random.value - 0.5f;
                // Human heads turn with a horizontal input of ±2 instead of ±0.75, with the same
                // timing as the animal branch.
                if (roat <= 0)
                    wupr.setUserControl(-2.0f, 0.75f, 0, 0);
                else
                    wupr.setUserControl(2.0f, 0.75f, 0, 0);

                // reset minimun speed
                hvelcount = 5.0f;
                wupr.setIsWalking(false);
            }
            else
            {

                if (hdiccount <= 0.0f)
                {
                    wupr.setUserControl(0.0f, 0.0f, 0, 0);

                    // run 60% straightly ahead , and 40% left or right
                    float rdic = UnityEngine.Random.value;

                    if (rdic > 0.20 && rdic < 0.8)
                    {
                        hdiccount = 10.0f;
                        wupr.setUserControl(0.0f, 0.75f, 0, 0);
                    }
                    else
                    {
                        hdiccount = 1.0f;
                        float roat = UnityEngine.Random.value - 0.5f;
                        if (roat <= 0)
                            wupr.setUserControl(-2.0f, 0.75f, 0, 0);
                        else
                            wupr.setUserControl(2.0f, 0.75f, 0, 0);

                    }


                }

                if (hvelcount <= 0.0f)
                {
                    float rsp = UnityEngine.Random.value;
                    hvelcount = 20.0f;
                    // Only 10% of draws set the walking flag; the other two branches both clear
                    // it.
                    if (rsp < 0.1)
                    {
                        wupr.setIsWalking(true);
                    }
                    else if (rsp < 0.7)
                    {
                        wupr.setIsWalking(false);
                    }
                    else
                    {
                        wupr.setIsWalking(false);
                    }
                }

                hdiccount = hdiccount - Time.deltaTime;
                hvelcount = hvelcount - Time.deltaTime;
            }
           
        }
        
    }

    private int getFreeOne()
    {

        // Picks a random follower with no leader that lies within 135 degrees of the head's
        // forward direction, for the auto head to go toward. It returns -1 unless more than 15% of
        // tnum is free: with tnum 10, two free members (20%) qualify but one (10%) does not. It
        // makes c random draws with replacement, so it can miss a member that qualifies and return
        // -1.
        int index = -1;

        // find the unusedanimal
        int c = 0;
        // Sized tnum - 1 because the head, index 0, is never a candidate. With tnum 1 the array is
        // empty and c stays 0.
        int[] cs = new int[tnum - 1];
        int k;
        for (k = 1; k < tnum; k++)
        {
            if (targetsindex[k] == -1)
            {
                cs[c] = k;
                c++;
            }
        }

        // only if more than 15% free or > 0
        float freeRate = (float)c / (float)tnum;
        if (c > 0 && freeRate > 0.15f)
        {
            // select one from frees
            int no;
            int i = 0;

            // tany is a scratch transform that holds the candidate position and is destroyed once
            // the search ends.
            Transform tany = new GameObject().transform;
            while (i < c)
            {
                // Random.value can return exactly 1, which would make no equal c, so no is clamped
                // to the last slot.
                no = (int)(UnityEngine.Random.value * c);
                if (no == c)
                    no = c - 1;

                index = cs[no];

                tany.position = gobjtrans[index].position;

                if (Vector3.Angle(gobjtrans[0].forward, tany.position - gobjtrans[0].transform.position) < 135.0f)
                    break;

                index = -1;
                i++;
            }
            GameObject.Destroy(tany.gameObject);

        }

        return index;
    }

    /// <summary>
    /// The point that member i's AI walks to behind its leader: made on first use, then moved.
    /// </summary>
    private Transform getTargetPoint(int i)
    {
        if (targetpoints[i] == null)
            targetpoints[i] = new GameObject().transform;
        return targetpoints[i];
    }

    private bool isFollowHead(int i)
    {
        // Walks the leader chain through targetsindex starting at member i. Reaching an entry of 0
        // means the chain ends at the head and returns true; reaching -1 returns false. Example:
        // targetsindex[5] = 3 and targetsindex[3] = 0 give true for i = 5. For i = 0 the loop is
        // skipped, and p == 0 returns true.
        bool re = false;
        int p = i;
        while (p > 0)
        {
            if (targetsindex[p] == 0)
            {
                re = true;
                break;
            }

            if (targetsindex[p] == -1)
            {
                re = false;
                break;
            }
            p = targetsindex[p];

        }

        if (p == 0)
            re = true;
        else if (p == -1)
            re = false;

        return re;
    }

    // manage the behavior alone
    private void singleUpdate(int i)
    {
        
        // The head does nothing here unless isAuto. Followers run the join-or-track logic in the
        // else branch.
        if (i == 0)  //  head
        {
            if (isAuto)
            {
                // make target of the head obj mannually
                if (targets[0] == null)
                {
                    // get one free one
                    int find = getFreeOne();
                    // The auto head first aims at a free follower. The point is within 2 units to
                    // either side of that follower and up to 15 units ahead along the follower's
                    // heading.
                    if (find != -1)
                    {
                        Transform frp = new GameObject().transform;
                        frp.position = gobjtrans[find].position;
                        frp.rotation = gobjtrans[find].rotation;

                        // generate targetpoint for head
                        frp.position = frp.position + frp.right * (UnityEngine.Random.value * 4 - 2) + frp.forward * (UnityEngine.Random.value * 15.0f);

                        if (type.Equals("animal"))
                          poAnimalControls[0].startAnimalAI(frp);
                        else if (type.Equals("human"))
                           poHumanControls[0].SetTarget(frp);

                        targets[0] = frp;

                    }
                    else
                    {

                        Transform frp = new GameObject().transform;

                        // Fallback: a random point within sceneradius of startPoint. It is
                        // accepted only if it lies within 135 degrees of the head's forward
                        // direction; otherwise it is destroyed and another is tried next frame, so
                        // the head never turns into the 45-degree cone behind it.
                        float initR = UnityEngine.Random.value * this.sceneradius;
                        float initangle = UnityEngine.Random.value * 360 / 180 * PI;
                        Vector3 offsetposition = new Vector3(initR * Mathf.Cos(initangle), 0, initR * Mathf.Sin(initangle));
                        frp.position = startPoint + offsetposition;

                        // give one random move
                        if (Vector3.Angle(gobjtrans[0].forward, frp.position - gobjtrans[0].transform.position) < 135.0f)
                        {
                            if (type.Equals("animal"))
                              poAnimalControls[0].startAnimalAI(frp);
                            else if (type.Equals("human"))
                              poHumanControls[0].SetTarget(frp);
                            targets[0] = frp;
                        }
                        else
                        {
                            GameObject.Destroy(frp.gameObject);
                        }

                    }
                }
                else
                {
                    if (type.Equals("animal"))
                    {
                        // Clearing targets[0] once the controller reports pre-arrival makes the
                        // next frame choose a fresh destination.
                        if (poAnimalControls[0].getPreArrived())
                        {
                            targets[0] = null;
                            Debug.Log("head animal delete target ");
                        }
                    }
                    else if (type.Equals("human"))
                    {
                        if (poHumanControls[0].getPreArrived())
                        {
                            targets[0] = null;
                        }
                    }
                }
            }
        }
        else
        {
            // check whether there is a target
            if (targets[i] == null)
            {
                // get all the animals in the range
                // all animal in group is prepared to flee
                List<int> group = singleRadar(i);

                // and all animal directions are heading to the  same target
                if (group.Count > 0)
                {
                    Vector3 midPosition = getMidPosition(group);
                    Vector3 unidir = getUniDirection(group);

                    Vector3 anxy = gobjtrans[i].position;

                    // unidir is the group's shared heading, and midPosition - anxy points from
                    // this member to the group. Under 90 degrees the group is ahead along its own
                    // heading, and the member follows one of them. When the group is behind it,
                    // the else-if branch sets a one-off point and leaves targetsindex at -1.
                    if (Vector3.Angle(unidir, midPosition - anxy) < 90)
                    {
                        // located Target point for one of group
                        int target = singleRadarForTarget(i, group);
                        if (target >= 0)
                        {
                            Debug.Log(i + " animal set target " + target + " animal");
                            // set Target
                            follows[target]++;

                            targetsindex[i] = target;
                            targets[i] = gobjtrans[target];

                            // The follow point below is shifted sideways by the offset and forward
                            // by the offset times a factor in [-0.4, 0.1]. Example: offset 1.5 and
                            // Random.value 0.2 give a factor of -0.3, so the point is 1.5 units to
                            // the leader's right and 0.45 units behind it.
                            targetoffset[i] = UnityEngine.Random.value * 4 - 2;

                            // the target position may changed
                            Transform tft = getTargetPoint(i);
                            tft.position = targets[i].position;
                            tft.rotation = targets[i].rotation;
                            tft.position = tft.position + tft.right * targetoffset[i] + tft.forward * targetoffset[i] * (UnityEngine.Random.value / 2 - 0.4f);

                            if (type.Equals("animal"))
                              poAnimalControls[i].startAnimalAI(tft);
                            else if (type.Equals("human"))
                               poHumanControls[i].SetTarget(tft);

                        }
                    }
                    else if (Vector3.Angle(unidir, anxy -midPosition) < 90)
                    {
                        // back to left or right of mid -4 ,4
                        Transform frp = new GameObject().transform;

                        // bv is unidir turned 90 degrees in the horizontal plane. The point is 1
                        // unit along the heading and shifted along bv by an amount in [-4, 4].
                        Vector3 bv = new Vector3(-unidir.z, 0, unidir.x);
                        frp.position = anxy + unidir * 1.0f + bv* (UnityEngine.Random.value * 8 - 4);

                        targets[i] = frp;

                        if (type.Equals("animal"))
                           poAnimalControls[i].startAnimalAI(frp);
                        else if (type.Equals("human"))
                           poHumanControls[i].SetTarget(frp);
                    }
                }
            }
            else
            {
                // check whether it has arrived your target before it starts behavior
                if (targetsindex[i] != -1)
                {
                    // it has a target
                    bool arr = false;
                    // A follower counts as arrived only when its controller reports arrival and
                    // its Rigidbody speed is below 0.25. A follower still moving with its leader
                    // therefore keeps tracking.
                    bool aftzero = false;
                    if (type.Equals("animal"))
                        arr = poAnimalControls[i].getArrived();
                    else if (type.Equals("human"))
                        arr = poHumanControls[i].getArrived();
                    
                    Transform ut = gobjtrans[i];
                    Rigidbody rb = ut.gameObject.GetComponent<Rigidbody>();

                    if (rb.velocity.magnitude < 0.25f)
                        aftzero = true;

                    // ideally reached
                    if (arr == true && aftzero!= false)
                    {
                        // animal cease to move
                        if (type.Equals("animal"))
                        {// delete target and reset offset
                            poAnimalControls[i].stopAnimalAI();

                            targetoffset[i] = 0.0f;
                            targets[i] = null;
                            // Releasing the leader lowers its follower count, and this member
                            // becomes free for getFreeOne and for joining a group on a later
                            // frame.
                            int targeti = targetsindex[i];
                            follows[targeti]--;
                            targetsindex[i] = -1;
                        }
                        else if (type.Equals("human"))
                        {

                            // A human follower whose chain leads to the head keeps following after
                            // arrival and only has its point refreshed. Any other human follower
                            // releases its leader, as animals do.
                            bool followsHead = isFollowHead(i);

                            Debug.Log(i + " model isFollowHead " + followsHead);
                            if (!followsHead)
                            {
                                poHumanControls[i].DelTarget();

                                targetoffset[i] = 0.0f;
                                targets[i] = null;
                                int targeti = targetsindex[i];
                                follows[targeti]--;
                                targetsindex[i] = -1;
                            }
                            else
                            {
                                Transform tft = getTargetPoint(i);
                                tft.position = targets[i].position;
                                tft.rotation = targets[i].rotation;
                                tft.position = tft.position + tft.right * targetoffset[i] + tft.forward * targetoffset[i] * (UnityEngine.Random.value / 2 - 0.4f);

                                poHumanControls[i].SetTarget(tft);
                            }
                           
                        }
                    }
                    else
                    {
                        // the target position may changed
                        Transform tft = getTargetPoint(i);
                        // The leader keeps moving, so the follow point is rebuilt from its current
                        // pose every frame and the AI target is sent again. The forward factor is
                        // redrawn each time, so the point shifts along the leader's heading from
                        // frame to frame.
                        tft.position = targets[i].position;
                        tft.rotation = targets[i].rotation;
                        tft.position = tft.position + tft.right * targetoffset[i] + tft.forward * targetoffset[i] * (UnityEngine.Random.value / 2 - 0.4f);

                        if (type.Equals("animal"))
                           poAnimalControls[i].startAnimalAI(tft);
                        else if (type.Equals("human"))
                           {
                            poHumanControls[i].SetTarget(tft);
                         }

                    }

                                    
                }
                else
                {
                    // the target is the previous area ,need to pull back
                    if (type.Equals("animal"))
                    {
                        // This is the one-off catch-up point from the branch where the group was
                        // behind. Once it is reached, the AI stops and the target is cleared, so
                        // the member can look for a group again.
                        if (poAnimalControls[i].getArrived())
                        {
                            poAnimalControls[i].stopAnimalAI();
                            targets[i] = null;
                        }
                    }
                    else if (type.Equals("human"))
                    {
                        if (poHumanControls[i].getArrived())
                        {
                            poHumanControls[i].DelTarget();
                            targets[i] = null;
                        }
                    }
                }
            }
        }
        
    }


    /// <summary>
    /// Call once per frame after start(). Members update in index order, so each follower sees the
    /// head's choices from the same frame and the follow counts set by lower-numbered followers.
    /// </summary>
    public void update()
    {
        if (status == false)
            return;

        for (int i = 0; i < tnum; i++)
        {
            singleUpdate(i);
        }
    }
}
