using UnityEngine;

/// <summary>
/// Route of one plane in a plane formation. It is the helicopter formation's closed loop, built the
/// same way from the same arguments: point 0 is the plane's parking spot, the start pose that
/// PlaneFormationMode gives the plane, and the loop is laid at the height given to createWaypoint.
/// Positions and waypoint percents wrap per lap. Adds lap counting and the distance to a route
/// point, which the formation uses to decide when its planes land.
/// </summary>
public class PlaneFormationWaypoint : HeliFormationWaypoint{

  /// <summary>
  /// Same arguments as the helicopter route: front space, formation length and width, and the
  /// camera the formation is laid out from. Call createWaypoint before any route query.
  /// </summary>
  public PlaneFormationWaypoint(float f, float l, float w, Transform c) : base(f, l, w, c){
  }

  /// <summary>
  /// Completed laps at this distance along the route: 0 during the first lap, 1 once the plane
  /// has passed point 0 again, and so on. A distance of 0 or less counts no lap.
  /// </summary>
  public int getLoopSequo(float dist){
    float length = getDistance(getWayPointNum());
    if (dist <= 0 || length <= 0)
      return 0;
    return (int)(dist / length);
  }

  /// <summary>
  /// Route distance from point 0 to point index, along the loop. Index getWayPointNum() is point 0
  /// again at the end of the loop, so it gives the length of one lap.
  /// </summary>
  public float getDistance(int index){
    return this.distances[index];
  }
}
