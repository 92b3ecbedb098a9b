/*
 * Arranges the aircraft named in an order string into a rectangular formation of groups placed one
 * behind another. Each aircraft gets its own route, and the aircraft are steered along those
 * routes frame by frame. Both constructors run the same chain: parse, size the formation, place
 * each aircraft, build the routes, then reuse or create scene objects. Each step reads the arrays
 * the previous one filled. start hands helicopter models to their AI controller. update then
 * steers each aircraft until stop gives control back and destroys the helper objects.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class HeliFormationMode
{
    bool smoothRoute = true;

    public bool inscene;
    public bool status;
    public string order;
    /// <summary>
    /// anum is the group count. amname and cnum hold each group's model name and aircraft count,
    /// and tnum is their total. Aircraft are indexed group by group.
    /// </summary>
    int anum;
    string[] amname;
    int[] cnum;
    int tnum;

    /// <summary>
    /// flength runs along the line of groups, and fwidth is the width of the widest group.
    /// </summary>
    float flength;
    float fwidth;
    bool m_landing=true;

    /// <summary>
    /// frontSpace shifts the formation back from the start point. lSpace separates the groups,
    /// wSpace is the side gap for mid-length models, and hSpace lifts odd-numbered groups.
    /// </summary>
    float frontSpace = 3.0f;
    float lSpace = 10.0f;
    float wSpace = 8.0f;
    float hSpace = 5.0f;
    /// <summary>
    /// Each aircraft's slot centre: olp along the formation's length, owp across its width.
    /// </summary>
    float[] olp;
    float[] owp;

    HeliFormationWaypoint[] wayps;
    /// <summary>
    /// Each aircraft's start transform, used again as its landing target.
    /// </summary>
    Transform[] sepoints;

    ObjectInfo[] fobjs;
    /// <summary>
    /// Each aircraft's index in the scene list, used for status updates.
    /// </summary>
    int[] fobjsindex;
    Transform[] targets;
    float[] progressDistances;
    Vector3[] lastPositions;
    float[] fobjspeeds;

    /// <summary>
    /// progressNums is the last waypoint an aircraft has marked. p2pprogressNums is the point index
    /// used when smoothRoute is off.
    /// </summary>
    int[] progressNums;
    int[] p2pprogressNums;
    //标志编队航线上的某个目标点已经被某个模型航过，
    //当signalnum[i]=progressnum时，要将所有大于progressnum的signal设置为-1
    int[] signalNums;
    /// <summary>
    /// wrongways counts frames spent without passing the progress point, and tempstays is a
    /// countdown that pauses that counting.
    /// </summary>
    int[] wrongways;
    int[] tempstays;
    //显示编队末尾航路点的摄像头位置
    public Transform cameraPoint;
    CameraCSharp scene;
    Hashtable models;
    List<ObjectInfo> objinfos;


    public float curPlaneHeight;
    /// <summary>
    /// The start pose comes from the scene object and the height from the scene. The five calls
    /// must stay in this order, because each reads what the one before it filled.
    /// </summary>
    public HeliFormationMode(string order, CameraCSharp s,bool inscene )
    {
        this.inscene = inscene;
        this.order = order;

        scene = s;
        cameraPoint = (new GameObject()).transform;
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

       status=false;
    }

    /// <summary>
    /// Same chain as the other constructor, but with an explicit start pose and flight height.
    /// </summary>
    public HeliFormationMode(string order, CameraCSharp s,Transform clocation,float planeheight, bool inscene)
    {
        this.inscene = inscene;
        this.order = order;

        scene = s;
        cameraPoint = (new GameObject()).transform;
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

    public void printVar()
    {
        Debug.Log("order is " + order);
        Debug.Log("array num is " + anum);
        string name = amname[0];
        for (int i = 1; i < amname.Length; i++)
            name = name + "," + amname[i];
        Debug.Log("array name is " + name);

        string numa = cnum[0].ToString();
        for (int i = 1; i < cnum.Length; i++)
            numa = numa + "," + cnum[i].ToString();
        Debug.Log("array num is " + numa);
        Debug.Log("total num is " + tnum);
        Debug.Log("formation length is " + flength);
        Debug.Log("formation width is " + fwidth);

        string locla = olp[0].ToString();
        for (int i = 1; i < olp.Length; i++)
            locla = locla + "," + olp[i].ToString();
        Debug.Log("obj pos in length direction is " + locla);

        string locwa = owp[0].ToString();
        for (int i = 1; i < owp.Length; i++)
            locwa = locwa + "," + owp[i].ToString();
        Debug.Log("obj pos in width direction is " + locwa);

        string oindex = fobjsindex[0].ToString();
        for (int i = 1; i < fobjsindex.Length; i++)
            oindex = oindex + "," + fobjsindex[i].ToString();
        Debug.Log("obj index is " + oindex);
    }
    public float getPlaneHeight()
    {
        return curPlaneHeight;
    }
    /// <summary>
    /// The order is the group count, a comma, then name;count pairs. For 2,A;3;B;2 this gives anum
    /// 2, amname A and B, cnum 3 and 2, and tnum 5.
    /// </summary>
    private void parseOrder()
    {
        string pattern = ",";
        string[] sArray = order.Split(pattern.ToCharArray(), 2);  //序队列中的队列个数
        anum = int.Parse(sArray[0]);

        pattern = ";";
        // The split limit leaves any text after the last count attached to it, so a trailing ';'
        // makes int.Parse throw.
        string[] sArray1 = sArray[1].Split(pattern.ToCharArray(), anum * 2);
        amname = new string[anum];
        cnum = new int[anum];
        tnum = 0;
        for (int i = 0; i < anum; i++)
        {
            amname[i] = sArray1[i * 2];
            cnum[i] = int.Parse(sArray1[i * 2 + 1]);

            tnum = tnum + cnum[i];
        }

    }

    //计算横向空间.有最小值和最大值
    private float getActualWSpace(ModelInfo minfo)
    {
        // A model length up to 10 gives a gap of 8, up to 20 gives wSpace, and anything longer
        // gives 15.
        float actualWSpace;
        if (minfo.lengthz <= 10.0f)
        {
            actualWSpace = 8.0f;
        }
        else if (minfo.lengthz <= 20.0f)
        {
            actualWSpace = wSpace;
        }
        else
        {
            actualWSpace = 15.0f;//最大空间为15
        }
        return actualWSpace;
    }
    /// <summary>
    /// Take group A with three aircraft of width 4 and length 12, and group B with two of width 6
    /// and length 8, both with a gap of 8. A spans 4*3 + 8*2 = 28 and B spans 20, so fwidth is 28
    /// and flength is 12 + 10 + 8 = 30.
    /// </summary>
    private void calFormationSetting()
    {
        flength = 0.0f;
        fwidth = 0.0f;

        float al = 0.0f;
        float aw = 0.0f;
        for (int i = 0; i < amname.Length; i++)
        {
            ModelInfo m = (ModelInfo)models[amname[i]];
            float actualWSpace = getActualWSpace(m);

            float lvalue = m.lengthz;
            float wvalue = m.widthx;

            aw = wvalue * cnum[i] + actualWSpace * (cnum[i] - 1);
            if (i == 0)
            {
                al = lvalue;
                flength = al;
                fwidth = aw;
            }
            else
            {
                al = al + lSpace + lvalue;
                flength = al;

                if (fwidth < aw)
                    fwidth = aw;
            }
        }
    }

    /// <summary>
    /// Narrower groups are centred by w. In the example above, A's aircraft sit at length 6 and
    /// widths 2, 14 and 26. B starts at 22 with w = 4, so its aircraft sit at length 26 and widths
    /// 7 and 21.
    /// </summary>
    private void calObjPosition()
    {
        olp = new float[tnum];
        owp = new float[tnum];

        int objindex = 0;

        float l = 0.0f;
        float w = 0.0f;
        for (int i = 0; i < amname.Length; i++)
        {
            ModelInfo m = (ModelInfo)models[amname[i]];
            float actualWSpace = getActualWSpace(m);
            float lvalue = m.lengthz;
            float wvalue = m.widthx;
            float aw = wvalue * cnum[i] + actualWSpace * (cnum[i] - 1);
            if (aw < fwidth)
                w = (fwidth - aw) * 0.5f;
            else
                w = 0.0f;

            for (int j = 0; j < cnum[i]; j++)
            {
                olp[objindex] = l + lvalue * 0.5f;
                owp[objindex] = w + (wvalue + actualWSpace) * j + wvalue * 0.5f;

                objindex++;
            }
            l = l + lvalue + lSpace;

        }
    }

   /// <summary>
   /// Maps an aircraft index to its group by running totals of cnum. With cnum 3 and 2, indexes 0
   /// to 2 give 0 and indexes 3 and 4 give 1. An index past the total also gives 0.
   /// </summary>
   private int getArrayNum(int index)
    {
        int arraynum = 0;
        int max = 0;
        for (int i = 0; i < cnum.Length; i++)
        {
            max = max + cnum[i];
            if (index < max)
            {
                arraynum = i;
                break;
            }
        }
        return arraynum;

    }
    /// <summary>
    /// Each aircraft gets its own HeliFormationWaypoint, built from its slot offsets, the formation
    /// size and cameraPoint.
    /// </summary>
    void calculateLine()
    {
        wayps = new HeliFormationWaypoint[tnum];
        for (int i = 0; i < tnum; i++)
        {
            HeliFormationWaypoint HelifWP = new HeliFormationWaypoint(frontSpace, flength, fwidth,cameraPoint);
            //计算第偶数列，飞机高度加5
            int an = getArrayNum(i);
            float currentHeight = curPlaneHeight;
            if (an % 2 == 1)
            {
                currentHeight = curPlaneHeight + hSpace;
            }
            HelifWP.createWaypoint(currentHeight, owp[i], olp[i]);
            wayps[i] = HelifWP;
        }
    }
    //检索模型名称的index,只检索单体模型
    private int findObjIndex(string name, int initObjNum)
    {
        // Only the first initObjNum entries are searched, so objects this formation created are
        // not matched. Returns -1 when no single-model object has that name.
        int selNum = -1;
        ObjectInfo[] objs = objinfos.ToArray();
        for (int j = 0; j < initObjNum; j++)
        {
            if (objs[j].multiPlane)
            {//为车辆组合时，不加入搜索序列
                continue;
            }
            if (objs[j].modelName.Equals(name))
            {
                selNum = j;
                break;
            }
        }

        return selNum;
    }

    /// <summary>
    /// Group 0 stands in front. Each later group sits further back along the camera's right axis,
    /// and all aircraft face that axis (yaw + 90).
    /// </summary>
    private void createObjsAtBegin()
    {
        sepoints = new Transform[tnum];
        fobjs = new ObjectInfo[tnum];
        fobjsindex = new int[tnum];

        int initObjNum = objinfos.Count;
        int objindex = 0;

        Hashtable existObj = new Hashtable();
        //起始点为全员队列的摄像头发射点
        Vector3 initLocation = new Vector3(cameraPoint.position.x, curPlaneHeight, cameraPoint.position.z);
        float angle = cameraPoint.eulerAngles.y;
        // This temporary transform supplies the yawed forward and right axes, and it is destroyed
        // at the end.
        Transform dir = (new GameObject()).transform;
        dir.position=new Vector3(0.0f,0.0f,0.0f);
        dir.rotation = Quaternion.Euler(0, angle, 0);

        // Aircraft end up at initLocation + forward * (fwidth - owp) - right * (frontSpace + olp).
        // For example, owp 2 in a width of 28 lies 26 along forward.
        Vector3 loc1 = initLocation + dir.forward * 1.0f * fwidth - dir.right * frontSpace;

        for (int i = 0; i < amname.Length; i++)
        {
            ModelInfo m = (ModelInfo)models[amname[i]];
            for (int j = 0; j < cnum[i]; j++)
            {
                Transform t1 = (new GameObject()).transform;
                t1.position = loc1 - dir.forward * owp[objindex] - dir.right * olp[objindex];
                t1.rotation = Quaternion.Euler(0, angle + 90, 0);

                int sel = -1;
                // Outside a prepared scene, the first aircraft of each model name reuses the
                // existing scene object, if there is one. Every other one is newly created.
                if (!inscene && existObj[amname[i]] == null
                    && (sel = findObjIndex(amname[i], initObjNum)) != -1)
                {
                    scene.changeObjTransform(sel, t1);

                    existObj.Add(amname[i], "exist");
                }
                else
                {
                    sel = scene.createModelWithTransform(amname[i], t1);
                }
                // The list is read after any creation, because a model created above only appears
                // in a fresh copy.
                ObjectInfo[] objs = objinfos.ToArray();
                // If no object could be reused or created, this aircraft's slots stay null and 0.
                if (sel != -1)
                {
                    sepoints[objindex] = t1;
                    fobjs[objindex] = objs[sel];
                    fobjs[objindex].automode = true;
                    scene.updateModelStatus(objs[sel], sel);
                    fobjsindex[objindex] = sel;
                }

                objindex++;
            }
        }
        GameObject.Destroy(dir.gameObject);
    }

    /// <summary>
    /// Allocates the per-aircraft steering state. It also creates one target per aircraft, placed
    /// 0.1 along the route or at point 1. Helicopter-typed or helicopterdriving models switch from
    /// user control to the AI controller. Landing is cleared so they fly the route first.
    /// </summary>
    void setStartTarget()
    {
        targets = new Transform[tnum];
        progressDistances = new float[tnum];
        lastPositions = new Vector3[tnum];
        fobjspeeds = new float[tnum];
        progressNums = new int[tnum];
        p2pprogressNums = new int[tnum];
        signalNums = new int[tnum];
        wrongways = new int[tnum];
        tempstays = new int[tnum];

        for (int i = 0; i < tnum; i++)
        {
            if (smoothRoute)
            {
                targets[i] = (new GameObject()).transform;
                targets[i].position = wayps[i].GetRoutePoint(0.1f).position;
                targets[i].rotation = Quaternion.LookRotation(wayps[i].GetRoutePoint(0.1f).direction);
            }
            else
            {
                targets[i] = (new GameObject()).transform;
                targets[i].position = wayps[i].getWayPoint(1).position;
                targets[i].rotation = wayps[i].getWayPoint(1).rotation;
            }

            progressDistances[i] = 0.0f;
            // The first speed is then measured from where the aircraft stands.
            lastPositions[i] = fobjs[i].instanceObject.transform.position;
            fobjspeeds[i] = 0.0f;
            progressNums[i] = 0;
            p2pprogressNums[i] = 0;
            // -1 means no waypoint has been marked, so the aircraft is free to move.
            signalNums[i] = -1;
            wrongways[i] = 0;
            tempstays[i] = 0;

            ObjectInfo oi = fobjs[i];
            ModelInfo m = (ModelInfo)models[oi.modelName];
            if (m.modelType.Equals("helicopter") || m.helicopterdriving)
            {
                HelicopterAIController controllerAi = oi.instanceObject.GetComponent<HelicopterAIController>();
                HelicopterUserControl uc = oi.instanceObject.GetComponent<HelicopterUserControl>();
                uc.enabled = false;
                controllerAi.enabled = true;
                controllerAi.SetTarget(targets[i]);
                controllerAi.setLanding(false);
            }
        }
    }
    /// <summary>
    /// update does nothing until this has run. Calling it again reallocates the state and creates
    /// new targets.
    /// </summary>
    public void start()
    {
        setStartTarget();
        status = true;
    }

    /// <summary>
    /// Needs start to have run, because targets is created only there.
    /// </summary>
    public void stop()
    {
        status = false;
        for (int i = 0; i < tnum; i++)
        {
            ObjectInfo oi = fobjs[i];
            ModelInfo m = (ModelInfo)models[oi.modelName];
            if (m.modelType.Equals("helicopter") || m.helicopterdriving)
            {
                HelicopterAIController controllerAi = oi.instanceObject.GetComponent<HelicopterAIController>();
                HelicopterUserControl uc = oi.instanceObject.GetComponent<HelicopterUserControl>();
                controllerAi.SetTarget(null);
                controllerAi.enabled = false;
                uc.enabled = true;
            }
            wayps[i].ClearWaypoint();
            // The aircraft's target and start pad go with the formation.
            GameObject.Destroy(targets[i].gameObject);
            GameObject.Destroy(sepoints[i].gameObject);
            oi.automode = false;
            scene.updateModelStatus(oi, fobjsindex[i]);
        }
        GameObject.Destroy(cameraPoint.gameObject);
    }

    /// <summary>
    /// True when every aircraft in t's group has marked progressNum. The range starts at the sum of
    /// earlier counts and spans the group's own count. With cnum 3 and 2, aircraft 4 gives indexes
    /// 3 to 4.
    /// </summary>
    private bool isArrayLine(int t, int progressNum)
    {
        //找到对应列的位置
        int an = getArrayNum(t);
        int tmax = 0;
        int tmin = 0;
        for (int i = 0; i < an; i++)
        {
            tmin = tmin + cnum[i];

        }
        tmax = tmin + cnum[an]-1;
        bool allMarked = true;
        for (int i = tmin; i <= tmax; i++)
        {
            if (signalNums[i] != progressNum)
            {
                allMarked = false;
                break;
            }
        }
        return allMarked;
    }
    /// <summary>
    /// Clears every mark in the group at once, so all members move on together.
    /// </summary>
    private void resetArrayLine(int t)
    {
        //找到对应列的位置
        int an = getArrayNum(t);
        int tmax = 0;
        int tmin = 0;
        for (int i = 0; i < an; i++)
        {
            tmin = tmin + cnum[i];

        }
        tmax = tmin + cnum[an]-1;
        for (int i = tmin; i <= tmax; i++)
        {
            signalNums[i] = -1;

        }
    }
    //获取前一列中各点运动的最小比例
    private float getLastPreArray(int t)
    {
        // The least progress in the group in front, however far along the route it is.
        float min = float.MaxValue;
        // For group 0 this reads group 0 itself, but singleUpdate calls it only for later groups.
        int an = getArrayNum(t);
        an = an - 1;
        if (an < 0)
            an = 0;
        int tmax = 0;
        int tmin = 0;
        for (int i = 0; i < an; i++)
        {
            tmin = tmin + cnum[i];

        }
        tmax = tmin + cnum[an]-1;
        for (int i = tmin; i <= tmax; i++)
        {
           if(min>wayps[i].getNextWaypointPercent(progressDistances[i]))
                min = wayps[i].getNextWaypointPercent(progressDistances[i]);

        }
        return min;
    }
    //针对编队二重叠航线问题
    private void resetPreArrayLine(int index, int progressnum)
    {
        //找到对应列的位置
        int an = getArrayNum(index);
        int tmax = 0;
        int tmin = 0;
        for (int i = 0; i < an; i++)
        {
            tmin = tmin + cnum[i];

        }
        tmax = tmin + cnum[an]-1;
        for (int i = tmin; i <= tmax; i++)
        {
            if (i != index)
            {
                if (signalNums[i] != -1 && signalNums[i] < progressnum)
                    signalNums[i] = -1;
            }
        }
    }
    /// <summary>
    /// Steers aircraft i for one frame. Steps: landing hand-off, waiting for group-mates and for
    /// the group in front, then moving the target and progress along the route. The controller gets
    /// its target back only at the end, when no hold applies. A target cleared earlier in the frame
    /// therefore stays null.
    /// </summary>
    private void singleUpdate(int i)
    {
        // Look-ahead grows with speed. At a smoothed speed of 50, the target sits 100 + 5 = 105
        // along the route, and its heading is taken 10 + 5 = 15 along.
        float lookAheadForTargetOffset = 100.0f;
        float lookAheadForTargetFactor = 0.1f;
        float lookAheadForSpeedOffset = 10.0f;
        float lookAheadForSpeedFactor = 0.1f;

        float pointToPointThreshold = 4.0f;
        bool anyarray = false;
        bool uplineexist = false;
        HelicopterAIController controllerAi = fobjs[i].instanceObject.GetComponent<HelicopterAIController>();
        // m_landing is assigned only where it is declared, so this check runs every frame. Once
        // the controller reports landing, nothing else is updated for this aircraft.
        if (m_landing)
        {
            //到达着陆开始点后就开始降落
            int nextWaypoint = wayps[i].GetNextWaypoint(progressDistances[i]);
            int landingStartPoint = wayps[i].getLandingStartPoint();
            if (controllerAi.getLanding())
            {
                return;
            }
            else
            {
                // Passing the landing start point sends the aircraft back to its own start
                // transform in landing mode.
                if (nextWaypoint > landingStartPoint)
                {
                    controllerAi.SetTarget(sepoints[i]);
                    controllerAi.setLanding(m_landing);
                    return;
                }
            }
        }
        {
            int progressnum;
            if (signalNums[i] != -1)
            {
                anyarray = true;
            }
            else
            {
                // progressnum is the next waypoint ahead, and progressnum - 1 is the one just
                // passed.
                if (smoothRoute)
                    progressnum = wayps[i].GetNextWaypoint(progressDistances[i]);
                else
                    progressnum = p2pprogressNums[i] + 1;
                // A newly passed waypoint is marked and the target is cleared. If this mark
                // completes the group, every mark is cleared and the members resume next frame.
                // For example, with three group-mates, the first two to pass waypoint 2 wait, and
                // the third one's mark releases all three.
                if (progressnum - 1 > progressNums[i])
                {
                    signalNums[i] = progressnum - 1;
                    progressNums[i] = progressnum - 1;
                    resetPreArrayLine(i, signalNums[i]);
                    controllerAi.SetTarget(null);
                    anyarray = true;
                    if (isArrayLine(i, progressNums[i]))
                    {
                        resetArrayLine(i);
                    }
                }
                else
                {
                    anyarray = false;
                }
            }
        }
        // A later group holds unless its own value is at least 0.15 below the lowest value in the
        // group in front, which keeps a gap behind that group.
        if (getArrayNum(i) > 0)
        {
            float lp = getLastPreArray(i);
            float cur = wayps[i].getNextWaypointPercent(progressDistances[i]);
            if (cur > lp - 0.15f)
            {
               controllerAi.SetTarget(null);
                uplineexist = true;
            }
            else
            {
                uplineexist = false;
            }
        }
        if (tempstays[i] > 0)
        {
            tempstays[i] = tempstays[i] - 1;
        }
        //判断是否正向运动，如果反向运动，则修正。
        if (smoothRoute)
        {
            if (Time.deltaTime > 0.0f)
            {
                // The speed is a running average weighted by frame time. Moving 2 units in 0.02 s
                // samples 100, so from 0 the estimate becomes 100 * 0.02 = 2. Frames with zero
                // deltaTime are skipped so the division cannot be by zero.
                fobjspeeds[i] = Mathf.Lerp(fobjspeeds[i], (lastPositions[i] - fobjs[i].instanceObject.transform.position).magnitude / Time.deltaTime, Time.deltaTime);
            }
            
            float lDistance = lookAheadForTargetOffset + lookAheadForTargetFactor * fobjspeeds[i];
            float llDistance = lookAheadForSpeedOffset + lookAheadForSpeedFactor * fobjspeeds[i];
            HeliFormationWaypoint.RoutePoint rp = wayps[i].GetRoutePoint(progressDistances[i] + lDistance);
            HeliFormationWaypoint.RoutePoint rpp = wayps[i].GetRoutePoint(progressDistances[i] + llDistance);
            targets[i].position = rp.position;
            targets[i].rotation = Quaternion.LookRotation(rpp.direction);
            HeliFormationWaypoint.RoutePoint progressPoint = wayps[i].GetRoutePoint(progressDistances[i]);
            Vector3 progressDelta = (progressPoint.position - fobjs[i].instanceObject.transform.position);
            // A negative dot product means the progress point lies behind the aircraft along the
            // route, so progress moves ahead by half the gap.
            if (Vector3.Dot(progressDelta, progressPoint.direction) < 0.0f)
            {
                progressDistances[i] = progressDistances[i] + progressDelta.magnitude * 0.5f;
                if (wrongways[i] > 0)
                    wrongways[i] = 0;
            }
            else
            {
                // After more than 1000 counted frames without passing the progress point, progress
                // jumps half the look-ahead distance and counting pauses for 500 frames.
                if (tempstays[i] == 0)
                {
                    wrongways[i] = wrongways[i] + 1;
                    if (wrongways[i] > 1000)
                    {
                        tempstays[i] = 500;
                        wrongways[i] = 0;
                        progressDistances[i] = progressDistances[i] + 0.5f * lDistance;
                    }
                }
            }
            lastPositions[i] = fobjs[i].instanceObject.transform.position;
        }
        else
        {
            // In point-to-point mode the target is the next route point, and progress catches up
            // by the full gap rather than half.
            if ((targets[i].position - fobjs[i].instanceObject.transform.position).magnitude < pointToPointThreshold)
            {
                // Arriving within pointToPointThreshold advances the index, wrapping round the
                // route's point count.
                p2pprogressNums[i] = (p2pprogressNums[i] + 1) % wayps[i].getWayPointNum();
            }
            targets[i].position = wayps[i].getWayPoint(p2pprogressNums[i] + 1).position;
            targets[i].rotation = wayps[i].getWayPoint(p2pprogressNums[i] + 1).rotation;
            HeliFormationWaypoint.RoutePoint progressPoint = wayps[i].GetRoutePoint(progressDistances[i]);
            Vector3 progressDelta = (progressPoint.position - fobjs[i].instanceObject.transform.position);
            if (Vector3.Dot(progressDelta, progressPoint.direction) < 0.0f)
            {
                progressDistances[i] = progressDistances[i] + progressDelta.magnitude;
            }
            lastPositions[i] = fobjs[i].instanceObject.transform.position;
        }

        //普通的
        if (getArrayNum(i) > 0)
        {
            if (!anyarray && !uplineexist)
                controllerAi.SetTarget(targets[i]);
        }
        else
        {
            if (!anyarray)
                controllerAi.SetTarget(targets[i]);
        }
    }
    //编队管理的更新函数
    public void update()
    {
        // Does nothing until start sets status; stop clears it again.
        if (!status)
            return;

        for (int i = 0; i < tnum; i++)
        {
            singleUpdate(i);
        }
    }
}
