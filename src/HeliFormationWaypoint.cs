/*
 * Builds a closed flight loop of 19 waypoints around a camera and samples positions and headings
 * along it by distance travelled. The constructor builds an 18-point template course.
 * createWaypoint stores the height and spacing and calls RelocateWaypoint, which turns the
 * template by the camera's yaw and offsets it from the camera's position. It also adds a start
 * point and caches positions and cumulative distances. All route queries read those cached arrays,
 * so createWaypoint must run first. ClearWaypoint destroys every created GameObject and nulls the
 * arrays.
 */
using UnityEngine;

public class HeliFormationWaypoint{

  /// <summary>
  /// Count of relocated waypoints; the template holds one fewer because relocated index 0 is a
  /// start point with no template entry.
  /// </summary>
  private const int wayPointNum = 19;
  /// <summary>
  /// frontLens moves the start point against the camera's right axis and straightWids moves it
  /// along the forward axis. straightLens is subtracted from every negative template z, so that
  /// part of the loop grows longer.
  /// </summary>
  private float frontLens;
  private float straightLens;
  private float straightWids;

  private Transform cameraPoint;
  /// <summary>
  /// Set by createWaypoint. waypointHeight is the start point's height, and each template y is
  /// added to it; the two spacings offset points sideways in RelocateWaypoint.
  /// </summary>
  public float waypointHeight;
  public float waypointWSpace;
  public float waypointLSpace;

  /// <summary>
  /// True selects Catmull-Rom curves in GetRoutePosition; false gives straight segments between
  /// waypoints.
  /// </summary>
  private bool smoothRoute = true; 
  private Vector3 startPoint;
  private float scale = 1.0f;
  private int numPoints;
  private Transform[] oriWaypoints;
	private Transform[] relocWaypoints;

  private Vector3[] points;
  /// <summary>
  /// distances[k] is the summed straight-line length from waypoint 0 to point k; both cached arrays
  /// have 20 entries.
  /// </summary>
  protected float[] distances;

  public float Length { get; private set; }

  private int p0n;
  private int p1n;
  private int p2n;
  private int p3n;
  private float i;
  private Vector3 P0;
  private Vector3 P1;
  private Vector3 P2;
  private Vector3 P3;
  private int landingStartPoint = 17;

  /// <summary>
  /// c is the camera whose position and yaw anchor the loop; the template is built here, but no
  /// route exists until createWaypoint.
  /// </summary>
  public HeliFormationWaypoint(float f, float l, float w, Transform c){  
    this.frontLens = f;
    this.straightLens = l;  
    this.straightWids = w;
    this.cameraPoint = c;
    setOriRoute();
  }

  public int getWayPointNum(){
    return HeliFormationWaypoint.wayPointNum;
  }

  public void createWaypoint(float wh, float ww, float wl){
    this.waypointHeight = wh;
    this.waypointWSpace = ww;
    this.waypointLSpace = wl;
    RelocateWaypoint();
  }
  /// <summary>
  /// Destroys the template and loop points. After this, RelocateWaypoint and every route query
  /// fail on the null fields.
  /// </summary>
  public void ClearWaypoint(){
    destroyPoints(this.oriWaypoints);
    destroyPoints(this.relocWaypoints);
    this.cameraPoint = null;
    this.oriWaypoints = null;
    this.relocWaypoints = null;
    this.points = null;
    this.distances = null;
  }

  /// <summary>
  /// Destroys the scene objects of the given points; null is skipped.
  /// </summary>
  private static void destroyPoints(Transform[] waypoints){
    if (waypoints != null)
      foreach (Transform t in waypoints)
        Object.Destroy(t.gameObject);
  }


  private void setOriRoute(){
    this.oriWaypoints = new Transform[wayPointNum-1];

    oriWaypoints[0] = new GameObject().transform;
    oriWaypoints[0].position = new Vector3(0,31.52f,0);
    oriWaypoints[0].rotation = Quaternion.Euler(0,0,0);

    oriWaypoints[1] = new GameObject().transform;
    oriWaypoints[1].position = new Vector3(0,35.65f, 37.37f);
    oriWaypoints[1].rotation = Quaternion.Euler(0,0,0);
    
    oriWaypoints[2] =new GameObject().transform;
    oriWaypoints[2].position = new Vector3(0,40.72f, 92.9f);
    oriWaypoints[2].rotation = Quaternion.Euler(0,-10,0);

    oriWaypoints[3] = new GameObject().transform;
    oriWaypoints[3].position = new Vector3(-51.83f,43.72f, 173.24f);
    oriWaypoints[3].rotation = Quaternion.Euler(0,-45,0);

    oriWaypoints[4] = new GameObject().transform;
    oriWaypoints[4].position = new Vector3(-139.93f,46.72f, 235.33f);
    oriWaypoints[4].rotation = Quaternion.Euler(0,-75,0);

    oriWaypoints[5] = new GameObject().transform;
    oriWaypoints[5].position = new Vector3(-189.81f,50.23f, 201.19f);
    oriWaypoints[5].rotation = Quaternion.Euler(0,-105,0);

    oriWaypoints[6] = new GameObject().transform;
    oriWaypoints[6].position = new Vector3(-224.63f,52.05f, 175.21f);
    oriWaypoints[6].rotation = Quaternion.Euler(0,-135,0);

    oriWaypoints[7] = new GameObject().transform;
    oriWaypoints[7].position = new Vector3(-266.56f,55.05f, 112.3f);
    oriWaypoints[7].rotation = Quaternion.Euler(0,-165,0);

    oriWaypoints[8] = new GameObject().transform;
    oriWaypoints[8].position = new Vector3(-266.15f,55.2f, 40.91f);
    oriWaypoints[8].rotation = Quaternion.Euler(0,180,0);

    oriWaypoints[9] = new GameObject().transform;
    oriWaypoints[9].position = new Vector3(-265.15f,55.5f, -11.08f);
    oriWaypoints[9].rotation = Quaternion.Euler(0,180,0);
    
    oriWaypoints[10] = new GameObject().transform;
    oriWaypoints[10].position = new Vector3(-265.15f,60.72f, -116.08f);
    oriWaypoints[10].rotation = Quaternion.Euler(0,180,0);

    oriWaypoints[11] = new GameObject().transform;
    oriWaypoints[11].position = new Vector3(-224.21f,55.38f,-193.52f);
    oriWaypoints[11].rotation = Quaternion.Euler(0,135,0);

    oriWaypoints[12] = new GameObject().transform;
    oriWaypoints[12].position = new Vector3(-153.65f,45.72f,-219.59f);
    oriWaypoints[12].rotation = Quaternion.Euler(0,90,0);

    oriWaypoints[13] = new GameObject().transform;
    oriWaypoints[13].position = new Vector3(-46.6f,35.64f,-207.92f);
    oriWaypoints[13].rotation = Quaternion.Euler(0,75,0);

    oriWaypoints[14] = new GameObject().transform;
    oriWaypoints[14].position = new Vector3(-5.54f,25.72f,-134.03f);
    oriWaypoints[14].rotation = Quaternion.Euler(0,15,0);

    oriWaypoints[15] = new GameObject().transform;
    oriWaypoints[15].position = new Vector3(0,22.55f,-95.08f);
    oriWaypoints[15].rotation = Quaternion.Euler(0,0,0);

    oriWaypoints[16] = new GameObject().transform;
    oriWaypoints[16].position = new Vector3(0,20f,-63.08f);
    oriWaypoints[16].rotation = Quaternion.Euler(0,0,0);

    oriWaypoints[17] = new GameObject().transform;
    oriWaypoints[17].position = new Vector3(0,18f,-20.08f);
    oriWaypoints[17].rotation = Quaternion.Euler(0,0,0);
    
  }
  
   private void CachePositionsAndDistances() {

		// One extra slot repeats waypoint 0 so the last segment closes the loop. The final
		// distances entry is then the full loop length, which Length takes again on the next query.
		this.Length = 0;
		this.points = new Vector3[relocWaypoints.Length + 1];
		this.distances = new float[relocWaypoints.Length + 1];

    float accumulateDistance = 0;
    for (int i = 0; i < this.points.Length; ++i)
    {
			var t1 = this.relocWaypoints[(i + 0) % this.relocWaypoints.Length];
			var t2 = this.relocWaypoints[(i + 1) % this.relocWaypoints.Length];
      if (t1 != null && t2 != null)
      {
          Vector3 p1 = t1.position;
          Vector3 p2 = t2.position;
          points[i] = relocWaypoints[i % relocWaypoints.Length].position;
          distances[i] = accumulateDistance;
          accumulateDistance += (p1 - p2).magnitude;
      }
    }

  }

  public void RelocateWaypoint(){

    // The loop is anchored at the camera's ground position at waypointHeight, whatever the
    // camera's own height.
    Vector3 basePosition = new Vector3(cameraPoint.position.x, this.waypointHeight, cameraPoint.position.z);

    float y_angle = cameraPoint.eulerAngles.y;
		// A temporary transform carrying only the camera's yaw supplies level right, forward and
		// up axes; it is destroyed once all waypoints are placed.
		var refPoint = new GameObject().transform;
    refPoint.position = new Vector3(0,0,0);
    refPoint.rotation = Quaternion.Euler(0,y_angle,0);
    this.startPoint = basePosition + 1f*refPoint.forward*this.straightWids - refPoint.right*this.frontLens;

    // The points of an earlier loop are replaced.
    destroyPoints(this.relocWaypoints);
    this.relocWaypoints = new Transform[wayPointNum];

    for(int i = 0; i < wayPointNum;i++){
			this.relocWaypoints[i] = new GameObject().transform;
      if(i == 0){
        // Start point: pulled back by waypointLSpace against the right axis and by waypointWSpace
        // against the forward axis, with no template height added.
        Vector3 reloco = startPoint - refPoint.right*this.waypointLSpace+0*refPoint.forward-refPoint.forward*this.waypointWSpace+0*refPoint.up;
        this.relocWaypoints[i].position = reloco;
        this.relocWaypoints[i].rotation = Quaternion.Euler(0,y_angle+90,0);
        continue;
        }
      // The 5-degree roll tilts this transform's right vector, which then carries the
      // waypointWSpace offset below.
      this.relocWaypoints[i].rotation = Quaternion.Euler(0,y_angle+90+oriWaypoints[i-1].rotation.eulerAngles.y,5);
      // Template z maps onto the right axis and negated template x onto the forward axis. Example:
      // template point 3 (-51.83, 43.72, 173.24) lands 173.24 along right, 51.83 along forward and
      // 43.72 above startPoint. With straightLens 20, template point 10's z of -116.08 becomes
      // -136.08.
      float tz = oriWaypoints[i-1].position.z;
      if(tz < 0)
        tz -= this.straightLens;
			Vector3 rel = startPoint + refPoint.right*tz+refPoint.forward *(oriWaypoints[i-1].position.x * -1)+this.relocWaypoints[i].right*this.waypointWSpace+refPoint.up* oriWaypoints[i-1].position.y;
      
      this.relocWaypoints[i].position = rel;
    }
    Object.Destroy(refPoint.gameObject);
    // Caching reads the new positions, so it must follow placement. numPoints is 19, one less than
    // the cached arrays, so modular indices wrap onto real waypoints.
    CachePositionsAndDistances();
    this.numPoints = this.relocWaypoints.Length;
  }


  public Vector3 GetRoutePosition(float dist){
    int point = 0;

    // Taken from the last cumulative distance on first use and reused until the loop is rebuilt.
    if (Length == 0)
    {
        Length = this.distances[this.distances.Length - 1];
    }
    // Wraps any distance, even a negative one or one past a full lap, into [0, Length).
    dist = Mathf.Repeat(dist, Length);

    // Stops at the first index whose cumulative distance reaches dist; since dist < distances[19],
    // that is at most 19.
    while (this.distances[point] < dist)
        ++point;

    // Example: dist halfway between distances[3] and distances[4] gives point 4, p1n 3 and i 0.5.
    // For dist 0, p1n wraps to 18, and InverseLerp from distances[18] to distances[0] yields 1,
    // landing on waypoint 0.
    this.p1n = ((point - 1) + this.numPoints) % this.numPoints;
    this.p2n = point;
    this.i = Mathf.InverseLerp(this.distances[this.p1n], this.distances[this.p2n], dist);

    if (this.smoothRoute)
    {
        // Point 19 maps to index 0, which has the same position as points[19], and its next
        // neighbour maps to 1, so the curve stays smooth across the seam.
        this.p0n = ((point - 2) + this.numPoints) % this.numPoints;
        this.p3n = (point + 1) % this.numPoints;
        this.p2n = this.p2n % this.numPoints;
        P0 = this.points[this.p0n];
        P1 = this.points[this.p1n];
        P2 = this.points[this.p2n];
        P3 = this.points[this.p3n];

      return CatmullRom(P0,P1,P2,P3, this.i);
    }
    else
    {
      this.p1n = ((point - 1) + this.numPoints) % this.numPoints;
      this.p2n = point;
        return Vector3.Lerp(points[this.p1n],points[this.p2n],this.i);
    }

  }

  /// <summary>
  /// Uniform Catmull-Rom: returns p1 at i = 0 and p2 at i = 1, with p0 and p3 shaping the tangents.
  /// </summary>
  private Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float i){
     return 0.5f*(
                2 * p1 +
                (-p0 + p2) * i +
                (2 * p0 - 5 * p1 + 4 * p2 - p3) * i * i +
                (-p0 + 3 * p1 - 3 * p2 + p3) * i * i * i
            );
  }
  public Transform[] getWayPoints(){
    return this.relocWaypoints;
  }
  public int getLandingStartPoint(){
    return this.landingStartPoint;
  }

  /// <summary>
  /// Get a point and direction on the route at the specified distance from the start.
  /// </summary>
  /// <param name="dist">Distance to look</param>
  public RoutePoint GetRoutePoint(float dist){
    // position and direction
    var p1 = GetRoutePosition(dist);
    // The heading is the chord to a sample 0.1 further on; near the end of a lap, that sample
    // wraps to the loop's start.
    var p2 = GetRoutePosition(dist + 0.1f);
    var delta = p2 - p1;
    return new RoutePoint(p1, delta.normalized);
  }
  
  public int GetNextWaypoint(float dist){
    int point = 0;
    if (Length == 0)
    {
        Length = this.distances[this.distances.Length - 1];
    }
    dist = Mathf.Repeat(dist, Length);
    // The scan stops once point passes landingStartPoint, so any dist beyond distances[17] returns
    // 18.
    while (point <= landingStartPoint && this.distances[point] < dist)
        ++point;
    return point;
  }

  /// <summary>
  /// Fractional waypoint index. Example: distances[3] = 100, distances[4] = 150 and dist 125 give
  /// point 4 and a result of 3.5.
  /// </summary>
  public float getNextWaypointPercent(float dist){
    int point = GetNextWaypoint(dist);
    if(point == 0) return 0f;

    if (Length == 0)
    {
        Length = this.distances[this.distances.Length - 1];
    }
    dist = Mathf.Repeat(dist, Length);

    var p1i = distances[point - 1];
    var p2i = distances[point];
    float inter = (dist - p1i) / (p2i - p1i);
    
    return point-1+inter;

  }
  
  public Transform getWayPoint(int index){
    return this.relocWaypoints[index];
  }
  /// <summary>
  /// A point on the route, with a tangent vector representing the direction
  /// </summary>
  public struct RoutePoint
  {
    public Vector3 position; // a point in the middle of the track
    public Vector3 direction; // the normalized direction of the track at that point

    public RoutePoint(Vector3 position, Vector3 direction)
    {
        this.position = position;
        this.direction = direction;
    }
  }

}
