/*
 * Lays out a group of aircraft models in rows relative to a reference transform, then flies them
 * as a formation along one route per plane. The order string is parsed into rows of model name and
 * count. From these come the formation's overall depth and width and each plane's offsets, which
 * seed one PlaneFormationWaypoint route and one start transform per plane; each plane is placed by
 * reusing a scene object or creating one. start() builds per-plane targets and progress arrays and
 * hands the planes to their AI controllers, update() steers every plane each frame, and stop()
 * gives control back to the user input component. All per-plane arrays share one flat index that
 * runs row by row, and getArrayNum maps an index back to its row.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.Vehicles.Aeroplane;

public class PlaneFormationMode : MonoBehaviour
{
    //editor params
    public bool inscene;
    /// <summary>
    /// Set false by the constructors and true by start(); update() does nothing while it is false.
    /// </summary>
    public bool status;
    /// <summary>
    /// Parsed by parseOrder as a row count, a comma, then name;count pairs separated by semicolons.
    /// </summary>
    public string order;

    //main params
    //array num, array name, obj num in array
    private int anum;
    /// <summary>
    /// One entry per row: amname holds the model name used as a key into the model table, and cnum
    /// holds how many planes that row has.
    /// </summary>
    private string[] amname;
    /// <summary>
    /// True when every row names the same model as the row before it. It selects tighter pacing
    /// thresholds and skips the take-off hold in singleUpdate.
    /// </summary>
    private bool pureplane;
    private int[] cnum;
    //obj num in two arrays
    private int tnum;
    //formation space param
    private float flength;
    /// <summary>
    /// flength is the overall depth, meaning all row lengths plus an lSpace gap between rows, and
    /// fwidth is the width of the widest row. Both are set by calFormationSetting.
    /// </summary>
    private float fwidth;
    //obj pos in formation
    private float[] olp;
    /// <summary>
    /// Per-plane centre offsets along the depth (olp) and across the width (owp) of the formation,
    /// filled by calObjPosition.
    /// </summary>
    private float[] owp;
    //smooth mode
    private bool smoothRoute = true;
    //route from start to end route
    private PlaneFormationWaypoint[] wayps;
    //seperate points stands for pos for objs to be seperated into two arrays
    private Transform[] sepoints;
    /// <summary>
    /// fobjs holds each plane's scene object and fobjsindex its index in the scene list; a slot
    /// keeps its default value if no object could be placed.
    /// </summary>
    private ObjectInfo[] fobjs;
    private int[] fobjsindex;
    /// <summary>
    /// AI steering targets, one per plane, moved every frame by singleUpdate.
    /// </summary>
    private Transform[] targets;
    //hint point to update the pos of obj
    private float[] progressDistances;
    /// <summary>
    /// progressDistances is how far each plane has got along its route. progressPercents is the
    /// value derived from it, which rows are paced by and landing is triggered by.
    /// landingStartPercents is the progress at which each plane starts landing.
    /// </summary>
    private float[] progressPercents;
    private float[] landingStartPercents;
    private Vector3[] lastPositions;
    private bool[] mlandings;
    /// <summary>
    /// Shared by all planes: it starts true, start() clears it, and it is set again once every
    /// entry of mlandings is true.
    /// </summary>
    private bool m_landing=true;
    private float[] fobjspeeds;
    private int[] progressNums;
    /// <summary>
    /// Index of the waypoint each plane last reached in point-to-point mode, used when smoothRoute
    /// is false.
    /// </summary>
    private int[] p2pprogressNums;
    //between-object-space
    private float frontSpace = 5;
    //space between arrays
    private float lSpace = 40f;
    //space between objs in one array
    private float wSpace = 20f;

    //other status
    public Transform cameraPoint;
    private CameraCSharp scene;
    /// <summary>
    /// Model table keyed by model name; its ModelInfo values give size, model type and driving
    /// mode.
    /// </summary>
    private Hashtable models;
    private List<ObjectInfo> objinfos;

    //designed params
    public float curPlaneHeight;
    //test func
    public void printVar()
    {
        // Indexes element 0 of each array, so it needs at least one row and one placed plane.
        Debug.Log("order is " + order);
        Debug.Log("array num is " + anum);
        string arrayname = amname[0];
        for (int i = 1; i < amname.Length; i++)
            arrayname = arrayname + "," + amname[i];
        Debug.Log("array name is " + arrayname);
        string arraynum = cnum[0].ToString();
        for (int i = 1; i < cnum.Length; i++)
            arraynum = arraynum + "," + cnum[i].ToString();
        Debug.Log("array num is " + arraynum);
        Debug.Log("total num is " + tnum);
        Debug.Log("formation length is " + flength);
        Debug.Log("formation width is " + fwidth);
        string lp = olp[0].ToString();
        for (int i = 1; i < olp.Length; i++)
            lp = lp + "," + olp[i].ToString();
        Debug.Log("obj pos in length direction is " + lp);
        string wp = owp[0].ToString();
        for (int i = 1; i < owp.Length; i++)
            wp = wp + "," + owp[i].ToString();
        Debug.Log("obj pos in width direction is " + wp);
        string objIndex = fobjsindex[0].ToString();
        for (int i = 1; i < fobjsindex.Length; i++)
            objIndex = objIndex + "," + fobjsindex[i].ToString();
        Debug.Log("obj index is " + objIndex);
    }

    //init constructor
    public PlaneFormationMode(string order, CameraCSharp s, bool inscene)
    {
        // Copies the scene camera's pose into a new transform, so the formation's anchor is fixed
        // at construction. The setup steps must run in this order because each reads fields the
        // previous one filled: rows, then formation size, then offsets, then routes, then placed
        // objects.
        this.inscene = inscene;
        this.order = order;
        scene = s;
        cameraPoint = new GameObject().transform;
        cameraPoint.position = scene.gameObject.transform.position;
        cameraPoint.rotation = scene.gameObject.transform.rotation;
        models = scene.getModelsInfo();
        objinfos = scene.getObjList();
        curPlaneHeight = scene.getCurPlaneHeight();

        parseOrder();

        calFormationSetting();
        calObjPosition();

        calculateLine();
        createObjsAtBegin();
        status = false;

        printVar();
    }

    //auto fly to here constructor
    public PlaneFormationMode(string order, CameraCSharp s, Transform clocation, float planeheight, bool inscene)
    {
        // Same setup as the other constructor, but anchored at the given location and height
        // instead of the scene camera and its height, and without logging.
        this.inscene = inscene;
        this.order = order;
        scene = s;
        cameraPoint = new GameObject().transform;
        cameraPoint.position = clocation.position;
        cameraPoint.rotation = clocation.rotation;
        models = scene.getModelsInfo();
        objinfos = scene.getObjList();
        curPlaneHeight = planeheight;

        parseOrder();

        calFormationSetting();
        calObjPosition();

        calculateLine();
        createObjsAtBegin();
        status = false;
    }

    public float getPlaneHeight()
    {
        return curPlaneHeight;
    }

    private void parseOrder()
    {
        // Splits only at the first comma, then splits the rest into at most anum*2 semicolon
        // pieces read as name, count pairs. For "2,m1;3;m2;2" the result is anum 2, amname
        // {m1,m2}, cnum {3,2}, tnum 5 and pureplane false; with m1 in both rows it would be true.
        string split = ",";
        string[] parses = order.Split(split.ToCharArray(), 2);
        anum = int.Parse(parses[0]);
        split = ";";
        string[] parses2 = parses[1].Split(split.ToCharArray(), anum * 2);
        amname = new string[anum];
        cnum = new int[anum];
        tnum = 0;
        bool isPureplane = true;
        for (int i = 0; i < anum; i++)
        {
            amname[i] = parses2[i * 2];
            if(i > 0)
            {
                if(isPureplane)
                {
                    if (!amname[i].Equals(amname[i - 1]))
                        isPureplane = false;
                }
            }
            cnum[i] = int.Parse(parses2[i * 2 + 1]);
            tnum = tnum + cnum[i];
        }

        this.pureplane = isPureplane;
        Debug.Log(" plane is pure " + this.pureplane);
    }

    /// <summary>
    /// Gap between neighbouring planes in a row, chosen by the model's length: up to 15 gives 10,
    /// up to 25 gives wSpace (20), anything longer gives 25.
    /// </summary>
    private float getActualWSpace(ModelInfo minfo)
    {
        float actualwspace;
        if(minfo.lengthz <= 15)
        {
            actualwspace = 10;
        }
        else if(minfo.lengthz <= 25)
        {
            actualwspace = wSpace;
        }
        else
        {
            actualwspace = 25;
        }
        return actualwspace;
    }
    /// <summary>
    /// Example with rows of 3 and 2 planes of a model 12 long and 10 wide: the gap is 10, so the
    /// row widths are 3*10+2*10=50 and 2*10+10=30. flength is 12+40+12=64 and fwidth is 50.
    /// </summary>
    private void calFormationSetting()
    {
        this.flength = 0;
        this.fwidth = 0;
        float alengthSum = 0, rowWidth;
        for (int i = 0; i < amname.Length; i++)
        {
            ModelInfo modelInfo = (ModelInfo)models[amname[i]];
            float actualwSpace = getActualWSpace(modelInfo);
            float alength = modelInfo.lengthz;
            float awidth = modelInfo.widthx;
            rowWidth = awidth * cnum[i] + actualwSpace * (cnum[i] - 1);
            if (i == 0)
            {
                alengthSum = alength;
                this.flength = alengthSum;
                this.fwidth = rowWidth;
            }
            else
            {
                alengthSum = alengthSum + lSpace + alength;
                this.flength = alengthSum;
                if (this.fwidth < rowWidth)
                    this.fwidth = rowWidth;
            }
        }
    }

    /// <summary>
    /// Rows narrower than fwidth are centred by rowOffset. With the calFormationSetting example,
    /// row 0 gives owp 5, 25, 45 at olp 6. Row 1 starts at depth 52 with offset (50-30)/2=10,
    /// giving owp 15, 35 at olp 58.
    /// </summary>
    private void calObjPosition()
    {
        olp = new float[tnum];
        owp = new float[tnum];
        int objindex = 0;
        //left to right, red to blue
        float alengthSum = 0;
        //top to bottom, first plane to last plane;
        float rowOffset;
        float rowWidth;
        for (int i = 0; i < amname.Length; i++)
        {
            ModelInfo modelInfo = (ModelInfo)models[amname[i]];
            float actualwSpace = getActualWSpace(modelInfo);
            float alength = modelInfo.lengthz;
            float awidth = modelInfo.widthx;
            rowWidth = awidth * cnum[i] + actualwSpace * (cnum[i] - 1);
            if (rowWidth < fwidth)
                rowOffset = (fwidth - rowWidth) * 0.5f;
            else
                rowOffset = 0;
            for (int j = 0; j < cnum[i]; j++)
            {
                olp[objindex] = alengthSum + alength * 0.5f;
                owp[objindex] = rowOffset + (awidth + actualwSpace) * j + awidth * 0.5f;
                objindex++;
            }
            alengthSum = alengthSum + alength + lSpace;
        }
    }

    /// <summary>
    /// Returns the row holding a flat index by summing row counts. With cnum {3,2}, index 3 is not
    /// below 3 but is below 5, so it gives row 1; an index past the last row gives 0.
    /// </summary>
    private int getArrayNum(int index)
    {
        int arrayNum = 0;
        int cnumAccu = 0;
        for (int i = 0; i < cnum.Length; i++)
        {
            cnumAccu += cnum[i];
            if (index < cnumAccu)
            {
                arrayNum = i;
                break;
            }
        }
        return arrayNum;
    }

    /// <summary>
    /// Returns the index minus the row's last flat index. With cnum {3,2}, indices 0, 1, 2 give -2,
    /// -1, 0 and indices 3, 4 give -1, 0, so the last plane of each row is 0 and earlier ones are
    /// negative.
    /// </summary>
    private int getArraySeqo(int index)
    {
        int arrayNum = getArrayNum(index);
        if (arrayNum < 0)
            arrayNum = 0;
        int left = 0;
        int right = 0;
        for (int i = 0; i < arrayNum; i++)
        {
            left = left + cnum[i];
        }

        right = left + cnum[arrayNum] - 1;
        return (index-right);
    }
    //calculation
    private void calculateLine()
    {
        // initial point of obj is C(0,0)
        //  map X => height, Y => dist, Z => width in formation param
        //  map X => height, Y => left-right,  Z => forward-back in device param
        wayps = new PlaneFormationWaypoint[tnum];
        //for each obj generate a route to follow, the routes are rotated C(0,0) points
        for (int i = 0; i < tnum; i++)
        {
            // Every route shares the same front space, formation size and anchor; only the plane's
            // own width and depth offsets differ between routes.
            PlaneFormationWaypoint myWaypoint = new PlaneFormationWaypoint(frontSpace, flength, fwidth, cameraPoint);
            myWaypoint.createWaypoint(curPlaneHeight, owp[i], olp[i]);
            wayps[i] = myWaypoint;
        }
    }

    /// <summary>
    /// Searches only the first initObjNum scene entries and skips multiPlane ones. It returns the
    /// first entry whose model name matches, or -1 if none does.
    /// </summary>
    private int findObjIndex(string name, int initObjNum)
    {
        int index = -1;
        ObjectInfo[] objs = objinfos.ToArray();
        for (int i = 0; i < initObjNum; i++)
        {
            if (objs[i].multiPlane)
                continue;
            if (objs[i].modelName.Equals(name))
            {
                index = i;
                break;
            }
        }
        return index;
    }

    //place the objs at their start points in formation
    private void createObjsAtBegin()
    {
        // initObjNum is taken before any creation, so findObjIndex never matches a plane created
        // in this loop.
        sepoints = new Transform[tnum];
        fobjs = new ObjectInfo[tnum];
        fobjsindex = new int[tnum];
        int initObjNum = objinfos.Count;
        int seqo = 0;
        Hashtable usedModels = new Hashtable();
        Vector3 basePosition = new Vector3(cameraPoint.position.x, curPlaneHeight, cameraPoint.position.z);
        // Only the yaw is kept, so headTransform's forward and right are level axes of the
        // camera's heading, whatever its pitch.
        float heading = cameraPoint.eulerAngles.y;
        Transform headTransform = new GameObject().transform;
        headTransform.position = new Vector3(0, 0, 0);
        headTransform.rotation = Quaternion.Euler(0, heading, 0);
        // The corner the offsets are measured back from: fwidth ahead along the heading and
        // frontSpace to its left. With heading 0 it is (x - 5, height, z + fwidth).
        Vector3 origin = basePosition + headTransform.forward * 1f * fwidth - headTransform.right * frontSpace;
        for (int i = 0; i < amname.Length; i++)
        {
            for (int j = 0; j < cnum[i]; j++)
            {
                Transform startPoint = new GameObject().transform;
                // The width offset moves a plane back along forward and the depth offset moves it
                // along -right, so later rows sit further left. At heading 0 a plane ends up at (x
                // - 5 - olp, height, z + fwidth - owp).
                startPoint.position = origin - headTransform.forward * owp[seqo] - headTransform.right * olp[seqo];
                // Planes face 90 degrees clockwise of the heading, which is the +right direction,
                // so row 0 is the front row.
                startPoint.rotation = Quaternion.Euler(0, heading + 90, 0);
                int objIndex = -1;
                // Outside inscene mode, the first plane of each model reuses an existing scene
                // object of that model, if there is one. usedModels makes every later one a new
                // instance.
                if (!inscene && usedModels[amname[i]] == null
                    && (objIndex = findObjIndex(amname[i], initObjNum)) != -1)
                {
                    scene.changeObjTransform(objIndex, startPoint);
                    usedModels.Add(amname[i], "exist");
                }
                else
                {
                    objIndex = scene.createModelWithTransform(amname[i], startPoint);
                }
                // Read after the reuse or creation so that a newly added entry is in the array.
                ObjectInfo[] objs = objinfos.ToArray();
                // When objIndex is -1 the slots keep their defaults, but seqo still advances so
                // indices stay aligned with olp and owp.
                if (objIndex != -1)
                {
                    sepoints[seqo] = startPoint;
                    fobjs[seqo] = objs[objIndex];
                    fobjs[seqo].automode = true;
                    scene.updateModelStatus(objs[objIndex], objIndex);
                    fobjsindex[seqo] = objIndex;
                }
                seqo++;
            }
        }
        // Only the helper transform is destroyed; the start transforms stay alive because sepoints
        // keeps them for landing heights.
        GameObject.Destroy(headTransform.gameObject);
    }

    //params fetch from past arrangement
    public void start()
    {
        // Targets and progress arrays are rebuilt on each start, so a restart begins every plane
        // at progress 0. Landing is armed only when every plane has looped again.
        this.setStartTarget();
        this.m_landing = false;

        this.status = true;
    }

    //params fetch from past arrangement
    public void stop()
    {
        // Hands each plane or plane-driving model back to user control with its AI target cleared.
        // Every route's waypoints are cleared and every object leaves automatic mode.
        this.status = false;
        for (int i = 0; i < tnum; i++)
        {
            ObjectInfo fobj = fobjs[i];
            ModelInfo modelInfo = (ModelInfo)models[fobj.modelName];
            if (modelInfo.modelType.Equals("plane") || modelInfo.planedriving)
            {
                AeroplaneAiControl controllerAi =
                    fobj.instanceObject.GetComponent<AeroplaneAiControl>();
                AeroplaneAudio aeroplaneAudio =
                    fobj.instanceObject.GetComponent<AeroplaneAudio>();
                AeroplaneUserControl4Axis userControl =
                    fobj.instanceObject.GetComponent<AeroplaneUserControl4Axis>();
                aeroplaneAudio.stopSound();
                controllerAi.SetTarget(null);
                controllerAi.enabled = false;
                userControl.enabled = true;
            }
            wayps[i].ClearWaypoint();

            fobj.automode = false;
            scene.updateModelStatus(fobj, fobjsindex[i]);
        }
    }

    /// <summary>
    /// Looks at the row before t's row, or at row 0 itself when t is in row 0. As in the other row
    /// helpers, left is the row's first flat index and right its last.
    /// </summary>
    private float getLastPreArray(int t)
    {
        float ret = float.MaxValue;
        int arrayNum = getArrayNum(t) - 1;
        if (arrayNum < 0)
            arrayNum = 0;
        int left = 0;
        int right = 0;
        for (int i = 0; i < arrayNum; i++)
        {
            left = left + cnum[i];
        }

        right = left + cnum[arrayNum] - 1;
        for (int i = left; i <= right; i++)
        {
            // The result is the row's lowest progress, however far along the route it is.
            if (ret >= this.progressPercents[i])
                ret = this.progressPercents[i];
        }
        return ret;
    }

    /// <summary>
    /// Highest progress in row an. The scan starts from 0, so an all-negative row would read as 0;
    /// a negative an reads row 0.
    /// </summary>
    private float getFirstInArray(int an)
    {
        float ret = 0;
        if (an < 0)
            an = 0;
        int left = 0;
        int right = 0;
        for (int i = 0; i < an; i++)
        {
            left = left + cnum[i];
        }

        right = left + cnum[an] - 1;
        for (int i = left; i <= right; i++)
        {
            if (ret <= this.progressPercents[i])
                ret = this.progressPercents[i];
        }
        return ret;
    }

    /// <summary>
    /// singleUpdate paces each row against this value for the row ahead, so a row responds to the
    /// slowest plane in front of it.
    /// </summary>
    private float getLastInArray(int an)
    {
        // Lowest progress in the row, however far along the route it is.
        float ret = float.MaxValue;
        if (an < 0)
            an = 0;
        int left = 0;
        int right = 0;
        for (int i = 0; i < an; i++)
        {
            left = left + cnum[i];
        }

        right = left + cnum[an] - 1;
        for (int i = left; i <= right; i++)
        {
            if (ret >= this.progressPercents[i])
                ret = this.progressPercents[i];
        }
        return ret;
    }
    /// <summary>
    /// True only when every plane in the row reports it has taken off; a single plane still on the
    /// ground makes it false.
    /// </summary>
    private bool getTakenOffInArray(int an)
    {
        if (an < 0)
            an = 0;
        int left = 0;
        int right = 0;
        for (int i = 0; i < an; i++)
        {
            left = left + cnum[i];
        }
        right = left + cnum[an] - 1;
        bool ret = true;
        AeroplaneAiControl controllerai;
        for (int i = left; i <= right; i++)
        {
            controllerai = fobjs[i].instanceObject.GetComponent<AeroplaneAiControl>();
            if (!controllerai.getTakenOff())
                ret = false;
        }
        return ret;
    }

    /// <summary>
    /// How far plane t is ahead of (positive) or behind (negative) its row's average progress.
    /// </summary>
    private float getOffsetInArray(int t)
    {
        int an = getArrayNum(t);
        float apercent = getArrayProgressPercent(an);
        return (this.progressPercents[t] - apercent);
    }

    /// <summary>
    /// Mean progress of row an. For progresses 2, 4 and 6 the mean is 4.
    /// </summary>
    private float getArrayProgressPercent(int an)
    {
        if (an < 0)
            an = 0;
        int left = 0;
        int right = 0;
        for (int i = 0; i < an; i++)
        {
            left = left + cnum[i];
        }

        right = left + cnum[an] - 1;
        float percentage = 0;
        for (int i = left; i <= right; i++)
        {
            percentage += this.progressPercents[i];
        }
        return percentage / cnum[an];
    }

    //update the state
    private void singleUpdate(int i)
    {
        // Look-ahead defaults, used when the plane has no WaypointPlaneShower. The method runs the
        // landing phase or loop tracking, then the take-off hold, then pacing against the row
        // ahead, then moves the target along the route.
        float lookAheadForTargetOffset = 5;
        float lookAheadForTargetFactor = 0.1f;
        float lookAheadForSpeedOffset = 10;
        float lookAheadForSpeedFactor = 0.2f;
        float thre = 4;
        AeroplaneController controller = fobjs[i].instanceObject.GetComponent<AeroplaneController>();
        AeroplaneAiControl controllerAi = fobjs[i].instanceObject.GetComponent<AeroplaneAiControl>();
        WaypointPlaneShower shower = fobjs[i].instanceObject.GetComponent<WaypointPlaneShower>();
        // A shower component on the plane replaces all five tuning values.
        if (shower != null)
        {
            lookAheadForTargetOffset = shower.getLookAheadForTargetOffset();
            lookAheadForTargetFactor = shower.getLookAheadForTargetFactor();
            lookAheadForSpeedOffset = shower.getLookAheadForSpeedOffset();
            lookAheadForSpeedFactor = shower.getLookAheadForSpeedFactor();
            thre = shower.getPointToPointThreshold();
        }
        // Once landing has begun for a plane, nothing else is updated for it. Before its landing
        // percent is reached it keeps flying the route below.
        if (m_landing)
        {
            if (controllerAi.getLanding())
            {
                return;
            }
            else
            {
                if (this.progressPercents[i] > this.landingStartPercents[i])
                {
                    GameObject landingTarget = new GameObject();
                    // The landing target is above the route's first waypoint, at the height of the
                    // plane's start point, and uses that waypoint's rotation.
                    landingTarget.transform.position = new Vector3(wayps[i].getWayPoint(0).position.x, sepoints[i].position.y, wayps[i].getWayPoint(0).position.z);
                    landingTarget.transform.rotation = wayps[i].getWayPoint(0).rotation;
                    controllerAi.SetTarget(landingTarget.transform);
                    controllerAi.setLanding(m_landing, sepoints[i].position.y);
                    return;
                }
            }
        }
        else
        {
            // A plane is marked once its route reports at least one completed loop. The mark is
            // never cleared until the next start().
            int laps = wayps[i].getLoopSequo(this.progressDistances[i]);
            if (laps > 0)
                this.mlandings[i] = true;
            bool allLooped = true;
            for (int j = 0; j < tnum; j++)
            {
                if (!this.mlandings[j])
                {
                    allLooped = false;
                    break;
                }
            }
            // The flag is shared, so planes later in this same update pass already take the
            // landing branch.
            if (allLooped)
                this.m_landing = true;
        }
        int an = getArrayNum(i);
        // Mixed-model formations only: a plane in a later row that has not taken off gets full
        // throttle only once every plane in the row ahead is airborne, and zero throttle before
        // that.
        if (!this.pureplane)
        {
            float throttle;
            if (an > 0)
            {
                if (!controllerAi.getTakenOff())
                {
                    if (getTakenOffInArray(an - 1))
                    {
                        throttle = 1f;
                    }
                    else
                    {
                        throttle = 0f;
                    }
                    controllerAi.throttleRatio = throttle;
                }
            }
        }

        //analysis speed of plane
        //throttle enginepower
        int proposal = 0;
        // Pure formations use tighter bands: 0.1 and 0.25 instead of 0.5 and 1.0.
        float fthre = 0.5f;
        if (pureplane)
            fthre = 0.1f;
        float athre = 1.0f;
        if (pureplane)
            athre = 0.25f;
        // Rows after the first are paced against the slowest plane of the row ahead. Example with
        // mixed models and that plane at 10: progress 9.7 is above 9.5, so power drops to 0.9; 8.8
        // is below 9, so power rises to 1.1; 9.2 keeps 1. A plane with no progress yet keeps 1.
        if (an > 0)
        {
            float lastInPreArray = getLastInArray(an - 1);
            float progress = this.progressPercents[i];
            if (progress > 0)
            {
                if (progress > lastInPreArray - fthre)
                {
                    proposal = 1;
                }
                else if (progress < lastInPreArray - athre)
                {
                    proposal = -1;
                }
                else
                {
                    proposal = 0;
                }
            }

            float powerRatio = 1f;
            if (proposal == 1)
            {
                powerRatio = 0.9f;
            }
            else if (proposal == -1)
            {
                powerRatio = 1.1f;
            }
            else
            {
                powerRatio = 1f;
            }
            controller.enginePowerRatio = powerRatio;
        }
        if (this.smoothRoute)
        {
            //update the speed
            if (Time.deltaTime > 0)
            {
                // Smoothed speed estimate: the frame's displacement over deltaTime, blended in by
                // deltaTime so that single-frame spikes are damped.
                fobjspeeds[i] = Mathf.Lerp(fobjspeeds[i], (this.lastPositions[i] - fobjs[i].instanceObject.transform.position).magnitude / Time.deltaTime, Time.deltaTime);
            }
            //accomodate the point by adjusting two parameters, aheadDist + aheadSpeed
            //lookAheadForTargetOffset, lookAheadForTargetFactor, lookAheadForSpeedOffset, lookAheadForSpeedFactor 
            float aheadDist = lookAheadForTargetOffset + lookAheadForTargetFactor * fobjspeeds[i];
            // Faster planes look further ahead. With the defaults at a speed of 50, the target is
            // 5+0.1*50=10 ahead and the heading sample is 10+0.2*50=20 ahead.
            float aheadSpeed = lookAheadForSpeedOffset + lookAheadForSpeedFactor * fobjspeeds[i];

            // The target is positioned at the near look-ahead point and oriented along the route
            // direction at the far one.
            PlaneFormationWaypoint.RoutePoint target = this.wayps[i].GetRoutePoint(this.progressDistances[i] + aheadDist);
            PlaneFormationWaypoint.RoutePoint speedAhead = this.wayps[i].GetRoutePoint(this.progressDistances[i] + aheadSpeed);
            this.targets[i].position = target.position;
            this.targets[i].rotation = Quaternion.LookRotation(speedAhead.direction);

            // update progressDistance based on the planes position.
            PlaneFormationWaypoint.RoutePoint progressPoint = this.wayps[i].GetRoutePoint(this.progressDistances[i]);
            Vector3 progressDelta = progressPoint.position - fobjs[i].instanceObject.transform.position;
            // A negative dot product means the progress point lies behind the plane along the
            // route, so progress moves forward.
            if (Vector3.Dot(progressDelta, progressPoint.direction) < 0f)
            {
                // Advancing by only half the gap makes progress close in over several frames
                // instead of jumping.
                this.progressDistances[i] += progressDelta.magnitude * 0.5f;
                // Only this branch updates progressPercents, which pacing and the landing trigger
                // read.
                this.progressPercents[i] = wayps[i].getNextWaypointPercent(this.progressDistances[i]);
            }

            //store last position
            this.lastPositions[i] = fobjs[i].instanceObject.transform.position;
        }
        else
        {
            // Point-to-point mode: within thre (default 4) of the target, the plane moves on to
            // the next waypoint, wrapping back to 0 after the last.
            if ((this.targets[i].position - fobjs[i].instanceObject.transform.position).magnitude < thre)
            {
                this.p2pprogressNums[i] = (this.p2pprogressNums[i] + 1) % wayps[i].getWayPointNum();
            }

            // The target is always the waypoint after the current index.
            this.targets[i].position = wayps[i].getWayPoint(this.p2pprogressNums[i] + 1).position;
            this.targets[i].rotation = wayps[i].getWayPoint(this.p2pprogressNums[i] + 1).rotation;
            PlaneFormationWaypoint.RoutePoint progressPoint = this.wayps[i].GetRoutePoint(this.progressDistances[i]);
            Vector3 progressDelta = progressPoint.position - fobjs[i].instanceObject.transform.position;
            if (Vector3.Dot(progressDelta, progressPoint.direction) < 0f)
            {
                // Here the full gap is added and progressPercents is left unchanged.
                this.progressDistances[i] += progressDelta.magnitude;
            }
            //store last position
            this.lastPositions[i] = fobjs[i].instanceObject.transform.position;
        }
    }

    /// <summary>
    /// Each start allocates fresh per-plane arrays of length tnum, creates new target transforms,
    /// and switches every plane or plane-driving model from user control to the AI controller.
    /// </summary>
    private void setStartTarget()
    {
        this.targets = new Transform[tnum];
        //store current progress
        this.progressDistances = new float[tnum];
        this.progressPercents = new float[tnum];
        this.landingStartPercents = new float[tnum];
        this.mlandings = new bool[tnum];
        this.lastPositions = new Vector3[tnum];
        this.fobjspeeds = new float[tnum];
        this.progressNums = new int[tnum];
        this.p2pprogressNums = new int[tnum];
        for (int i = 0; i < tnum; i++)
        {
            //set position of the target creat sequence are in one same time 
            //avoid jam by smoothRoute
            if (this.smoothRoute)
            {
                this.targets[i] = new GameObject().transform;
                // Smooth mode starts each target just 0.1 along the route, which puts every
                // plane's first target directly ahead of its own start.
                this.targets[i].position = this.wayps[i].GetRoutePoint(0.1f).position;
                this.targets[i].rotation = Quaternion.LookRotation(this.wayps[i].GetRoutePoint(0.1f).direction);
            }
            else
            {
                this.targets[i] = new GameObject().transform;
                this.targets[i].position = this.wayps[i].getWayPoint(1).position;
                this.targets[i].rotation = this.wayps[i].getWayPoint(1).rotation;
            }
            // Computed here because the routes must already exist.
            this.landingStartPercents[i] = calculateLandingPercent(i);
            Debug.Log(i + " plane landing percent is " + this.landingStartPercents[i]);
            this.progressDistances[i] = 0;
            this.progressPercents[i] = 0;
            this.mlandings[i] = false;
            // The first speed is then measured from where the plane stands.
            this.lastPositions[i] = fobjs[i].instanceObject.transform.position;
            this.fobjspeeds[i] = 0;
            this.progressNums[i] = 0;
            this.p2pprogressNums[i] = 0;
            // Zero for the last plane in a row and negative for earlier ones; see getArraySeqo.
            int orderInArray = getArraySeqo(i);
            ObjectInfo fobj = fobjs[i];
            ModelInfo modelInfo = (ModelInfo)models[fobj.modelName];
            if (modelInfo.modelType.Equals("plane") || modelInfo.planedriving)
            {
                AeroplaneController aeroplaneController =
                    fobj.instanceObject.GetComponent<AeroplaneController>();
                // The power offset is proportional to the plane's place in its row. In a row of 3
                // with a max power of 40, the offsets are -2.5, -1.25 and 0.
                aeroplaneController.maxEnginePowerOffset = orderInArray * 1.25f / 40 * aeroplaneController.getMaxEnginePower();
                AeroplaneAiControl controllerAi =
                    fobj.instanceObject.GetComponent<AeroplaneAiControl>();
                AeroplaneAudio aeroplaneAudio =
                    fobj.instanceObject.GetComponent<AeroplaneAudio>();
                AeroplaneUserControl4Axis userControl =
                    fobj.instanceObject.GetComponent<AeroplaneUserControl4Axis>();
                userControl.enabled = false;
                controllerAi.enabled = true;
                aeroplaneAudio.startSound();
                // Each plane's AI follows its own target, which singleUpdate moves every frame.
                controllerAi.SetTarget(this.targets[i]);
                controllerAi.setLanding(false);
            }
        }
    }

    /// <summary>
    /// The landing point is further along the route for rows nearer the front. It is the route's
    /// getDistance(15) plus 50, plus 125 for each row behind this one. With 3 rows, row 0 adds 250
    /// and row 2 adds 0; the total is then turned into a progress percent.
    /// </summary>
    private float calculateLandingPercent(int index)
    {
        int arrayNum = getArrayNum(index);
        float transitionDist = wayps[index].getDistance(15) + 50f;
        transitionDist += (anum - 1 - arrayNum) * 125f;
        float startLoopPercent = wayps[index].getNextWaypointPercent(transitionDist);
        return startLoopPercent;
    }

    /// <summary>
    /// Called from outside once per frame. It does nothing until start(), and updates planes in
    /// flat index order.
    /// </summary>
    public void update()
    {
        if (!status)
            return;
        for (int i = 0; i < tnum; i++)
        {
            singleUpdate(i);
        }
    }
}
