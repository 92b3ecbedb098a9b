/*
 * Builds a straight route of evenly spaced waypoints ahead of a start transform, then answers
 * position queries along it by travelled distance. setWaypoints creates the points and fills the
 * cached position and cumulative-distance arrays through CachePositionsAndDistances.
 * GetRoutePosition, GetRoutePoint and getNextTarget read only those caches, so they need
 * setWaypoints first and fail after ClearWaypoint. Point 0 is the caller's own transform; only the
 * points created here are destroyed on a rebuild or a clear.
 */
using System;
using UnityEngine;

public class FormationWaypoint
{
    public struct RoutePoint
    {
        public Vector3 position;
        public Vector3 direction;

        public RoutePoint(Vector3 position, Vector3 direction)
        {
            this.position = position;
            this.direction = direction;
        }
    }

    private Transform startWayPoint;    //开始点
    private int lineDistance;   //线路全程
    private int step;           //间隔
    private float oriAngle;     //角度
    private Transform[] wayDatas;


    /// <summary>
    /// 创建航路点，以船舶当前位置为第一个航路点，沿船舶当前朝向前进
    /// </summary>
    /// <param name="s">船船初始化航路点</param>
    /// <param name="ld">总航路距离</param>
    /// <param name="stp">航路步长</param>
    public void setWaypoints(Transform s, int ld, int stp)
    {
        // The points of an earlier route (all but the caller's point 0) go first.
        for (int n = 1; wayDatas != null && n < wayDatas.Length; n++)
            GameObject.Destroy(wayDatas[n].gameObject);
        startWayPoint = s;
        lineDistance = ld;
        step = stp;

        // Integer division drops any remainder. For example, ld 100 and stp 30 give 3 + 1 = 4
        // points, at 0, 30, 60 and 90 along the heading. An stp of 0 throws DivideByZeroException.
        numPoints = ld / step + 1;

        wayDatas = new Transform[numPoints];
        wayDatas[0] = startWayPoint;
        //获取当前船舶沿着X-Z平面的角度信息
        oriAngle = startWayPoint.rotation.eulerAngles.y;
        for (int i = 1; i < numPoints; i++)
        {
            Quaternion rotation = Quaternion.Euler(startWayPoint.eulerAngles.x, startWayPoint.eulerAngles.y, startWayPoint.eulerAngles.z);
            float xPos, zPos;
            float dis=step*i;
            // Yaw is measured from +Z toward +X, so 0 degrees steps along +Z and 90 degrees steps
            // along +X. Every point keeps the start's height and rotation.
            xPos = startWayPoint.position.x + dis * Mathf.Sin((oriAngle)/180.0f*Mathf.PI);
            zPos = startWayPoint.position.z + dis * Mathf.Cos((oriAngle)/180.0f*Mathf.PI);
            Vector3 newPosition = new Vector3(xPos,startWayPoint.position.y, zPos);
            wayDatas[i] = new GameObject().transform;
            wayDatas[i].position = newPosition;
            wayDatas[i].rotation = rotation;
        }
        CachePositionsAndDistances();
    }

    public Transform[] getWaypoints()
    {
        return wayDatas;
    }
    //获取某个航路点，基于索引
    public Transform getWaypoint(int index)
    {
        return wayDatas[index];
    }

    /// <summary>
    /// Returns the index of the first waypoint whose cumulative distance is at least dis, clamped
    /// to 0 and the last index. With distances 0, 30, 60 and 90, dis 45 gives 2 and dis 95 gives 3.
    /// </summary>
    public int getNextTarget(float dis)
    {
        if (dis <= 0)
            return 0;
        else if (dis >= distances[distances.Length - 1])
            return numPoints-1;

        int i = 0;
        // Length is filled on the first in-range lookup and kept until the route is rebuilt.
        if (Length == 0)
        {
            Length = distances[distances.Length - 1];
        }
        // dis already lies inside (0, Length) here, so the wrap leaves it unchanged.
        dis = Mathf.Repeat(dis, Length);
        while (distances[i] < dis)
        {
            i++;
        }

        return i;
    }
    public float Length { get; private set; }

    private Transform initPoint;
    public void setInitWaypoint(Transform p)
    {
        initPoint = p; 
    }

    public Transform getInitWaypoint()
    {
        return initPoint;
    }

    // caching
    private Vector3[] points;
    private float[] distances;
    private int numPoints;

    /// <summary>
    /// 缓存航路点与航路距离信息
    /// </summary>
    private void CachePositionsAndDistances()
    {
        // A new route has a new length, taken again on the next lookup.
        Length = 0;
        // transfer the position of each point and distances between points to arrays for
        // speed of lookup at runtime
        points = new Vector3[wayDatas.Length];
        distances = new float[wayDatas.Length];

        float accumulateDistance = 0;
        points[0] = wayDatas[0].position;
        distances[0] = accumulateDistance;
        for (int i = 1; i < points.Length; i++)
        {
            Transform t0 = wayDatas[i - 1];
            Transform t1 = wayDatas[i];
            if (t0 != null && t1 != null)
            {
                Vector3 p0 = t0.position;
                Vector3 p1 = t1.position;
                points[i] = wayDatas[i].position;
                accumulateDistance += ((p1 - p0).magnitude);
                distances[i] = accumulateDistance;
            }
        }
    }

    /// <summary>
    /// Point 0 belongs to the caller and survives. Length and numPoints keep their old values until
    /// the next setWaypoints.
    /// </summary>
    public void ClearWaypoint()
    {
        for (int n = 1; wayDatas != null && n < wayDatas.Length; n++)
            GameObject.Destroy(wayDatas[n].gameObject);
        startWayPoint = null;
        wayDatas = null;
        initPoint = null;

      points = null;
      distances = null;
    }


    // this being here will save GC allocs
    private int p1n;
    private int p2n;
    private float i;

    /// <summary>
    /// The heading is the unit vector toward the position 0.1 further on. At or past the route's
    /// end, both samples are the last point, so the direction is zero.
    /// </summary>
    public RoutePoint GetRoutePoint(float dist)
    {
        Vector3 p1 = GetRoutePosition(dist);
        Vector3 p2 = GetRoutePosition(dist + 0.1f);
        Vector3 delta = p2 - p1;
        return new RoutePoint(p1, delta.normalized);
    }

    /// <summary>
    /// Needs setInitWaypoint first. It gives the straight-line gap to point 0, not a distance along
    /// the route.
    /// </summary>
    public float GetInitDistance()
    {
        return (initPoint.position - wayDatas[0].position).magnitude;
    }

    /// <summary>
    /// Blends the two cached points on either side of dist. With distances 0, 30, 60 and 90, dist
    /// 45 stops at index 2, so the result lies halfway (0.5) between points 1 and 2. Because dist
    /// is above 0 here, index is at least 1 and p1n is not negative.
    /// </summary>
    public Vector3 GetRoutePosition(float dist)
    {
        if (dist <= 0)
            return points[0];
        else if (dist >= distances[distances.Length - 1])
            return points[points.Length - 1];

        int index = 0;
        if (Length == 0)
        {
            Length = distances[distances.Length - 1];
        }
        dist = Mathf.Repeat(dist, Length);
        while (distances[index] < dist)
        {
            index++;
        }

        p1n = index - 1;
        p2n = index;

        i = Mathf.InverseLerp(distances[p1n], distances[p2n], dist);

        return Vector3.Lerp(points[p1n], points[p2n], i);
    }
}
