// Stand-in for the helicopter package parts on the helicopter prefabs (global namespace): the AI
// controller (flies toward its target, lands on request), the user control (keeps its inputs and
// flies the helicopter from them) and the waypoint-show part.
using PrefabStandIns;
using UnityEngine;

#pragma warning disable 0414

public class HelicopterAIController : TargetFollower
{
    private const float cruiseSpeed = 12f;

    public HelicopterAIController()
    {
        flying = true;
        stoppingDistance = 1f;
    }

    protected override float CurrentSpeed(float distance)
    {
        return cruiseSpeed;
    }

    public void setLanding(bool landing) { SetLandingState(landing); }
    public bool getLanding() { return landing; }
}

public class HelicopterUserControl : MonoBehaviour
{
    // full-input speeds: climb and ground speed in m/s, turn in deg/s
    private const float climbSpeed = 5f;
    private const float moveSpeed = 10f;
    private const float turnRate = 45f;

    private float throttle;
    private float moveVertical;
    private float moveHorizontal;
    private float rotationVertical;
    private Vector3 velocity;

    public void setUserControl(float throttle, float moveVertical, float moveHorizontal, float rotationVertical)
    {
        this.throttle = throttle;
        this.moveVertical = moveVertical;
        this.moveHorizontal = moveHorizontal;
        this.rotationVertical = rotationVertical;
    }

    public float getHeliAltitude() { return transform.position.y; }
    public float getHeliSpeed() { return velocity.magnitude; }

    // Plain flight: throttle climbs, moveVertical flies forward, moveHorizontal sideways,
    // rotationVertical turns.
    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        if (!enabled || dt <= 0f) return;
        float yaw = transform.eulerAngles.y + rotationVertical * turnRate * dt;
        Quaternion rotation = Quaternion.Euler(0f, yaw, 0f);
        bool wasMoving = velocity.sqrMagnitude > 0f;
        velocity = rotation * new Vector3(moveHorizontal * moveSpeed, 0f, moveVertical * moveSpeed) + Vector3.up * (throttle * climbSpeed);
        // idle: leave the object (and an AI flying it) alone
        if (!wasMoving && velocity.sqrMagnitude == 0f && rotationVertical == 0f) return;
        transform.rotation = rotation;
        transform.position = transform.position + velocity * dt;
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null) rb.velocity = velocity;
    }
}

public class WaypointHeliShower : LoopShower
{
    public WaypointHeliShower()
    {
        loopRadius = 25f;
        loopHeight = 15f;
    }

    protected override void AiTarget(Transform target)
    {
        HelicopterAIController ai = GetComponent<HelicopterAIController>();
        if (ai != null) ai.SetTarget(target);
    }

    protected override void AiLanding(bool landing, float groundHeight)
    {
        HelicopterAIController ai = GetComponent<HelicopterAIController>();
        if (ai != null) ai.setLanding(landing);
    }

    public void StartShowing() { BeginShowing(); }
    public void StopShowing() { EndShowing(); }
    public void setLanding(bool landing) { SetShowLanding(landing); }
}
