// Stand-in for the Unity Standard Assets aeroplane package parts on the plane prefabs (namespace
// UnityStandardAssets.Vehicles.Aeroplane): the AI control (flies the plane toward its target, with
// landing and taken-off state), the controller (keeps its engine power settings), the 4-axis user
// control (keeps its inputs and flies the plane from them while driving) and the audio; and the
// plane waypoint-show part (global namespace).
using PrefabStandIns;
using UnityEngine;

#pragma warning disable 0414

namespace UnityStandardAssets.Vehicles.Aeroplane
{
    public class AeroplaneAiControl : TargetFollower
    {
        // full-power cruise speed in m/s
        private const float cruiseSpeed = 20f;

        public float throttleRatio = 1f;

        public AeroplaneAiControl()
        {
            flying = true;
            pitchToTarget = true;
        }

        /// <summary>
        /// Speed here is a flat 20 m/s times throttleRatio times the power scale, with no lift or
        /// drag: with max power 40, offset 10 and ratio 1 it gives 20 × 50 / 40 = 25 m/s. The
        /// Standard Assets AI instead steers by passing roll, pitch and throttle to
        /// AeroplaneController.Move.
        /// </summary>
        protected override float CurrentSpeed(float distance)
        {
            float power = 1f;
            AeroplaneController controller = GetComponent<AeroplaneController>();
            if (controller != null)
            {
                float max = controller.getMaxEnginePower();
                power = controller.enginePowerRatio;
                if (max > 0f) power *= (max + controller.maxEnginePowerOffset) / max;
            }
            return cruiseSpeed * throttleRatio * power;
        }

        public void setLanding(bool landing) { SetLandingState(landing); }
        public void setLanding(bool landing, float height) { SetLandingState(landing, height); }
        public bool getLanding() { return landing; }
        public bool getTakenOff() { return takenOff; }
    }

    public class AeroplaneController : MonoBehaviour
    {
        private float maxEnginePower = 40f;

        public float enginePowerRatio = 1f;
        public float maxEnginePowerOffset = 0f;

        public float getMaxEnginePower() { return maxEnginePower; }
    }

    public class AeroplaneUserControl4Axis : MonoBehaviour
    {
        // full-throttle speed (m/s), speed change (m/s per s), turn rate (deg/s), climb per unit pitch
        private const float maxSpeed = 30f;
        private const float acceleration = 5f;
        private const float turnRate = 30f;
        private const float climbRatio = 0.5f;

        private float roll;
        private float pitch;
        private float yaw;
        private float throttle;
        private bool airBrakes;
        private bool driving;
        private float forwardSpeed;
        private float heading;

        public void StartDriving()
        {
            driving = true;
            heading = transform.eulerAngles.y;
        }

        public void StopDriving()
        {
            driving = false;
            forwardSpeed = 0f;
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null) rb.velocity = Vector3.zero;
        }

        public void setUserControl(float roll, float pitch, float yaw, float throttle, bool airBrakes)
        {
            this.roll = roll;
            this.pitch = pitch;
            this.yaw = yaw;
            this.throttle = throttle;
            this.airBrakes = airBrakes;
        }

        public float getPlaneAltitude() { return transform.position.y; }
        public float getPlaneForwardSpeed() { return forwardSpeed; }

        // Plain flight: speed eases toward throttle * maxSpeed (half with air brakes), yaw turns
        // the heading, pitch climbs or sinks.
        void FixedUpdate()
        {
            // This stub moves the transform itself, easing speed toward throttle × 30 m/s at 5 m/s
            // per second (0.1 m/s per 0.02 s step). The Standard Assets 4-axis control only reads
            // input axes and hands them to AeroplaneController, which flies by rigidbody forces.
            float dt = Time.fixedDeltaTime;
            if (!enabled || !driving || dt <= 0f) return;
            float wanted = throttle * maxSpeed * (airBrakes ? 0.5f : 1f);
            float change = wanted - forwardSpeed;
            float maxChange = acceleration * dt;
            if (change > maxChange) change = maxChange;
            if (change < -maxChange) change = -maxChange;
            forwardSpeed += change;
            heading += yaw * turnRate * dt;
            Quaternion rotation = Quaternion.Euler(0f, heading, 0f);
            Vector3 velocity = rotation * Vector3.forward * forwardSpeed + Vector3.up * (pitch * climbRatio * forwardSpeed);
            transform.rotation = rotation;
            transform.position = transform.position + velocity * dt;
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null) rb.velocity = velocity;
        }
    }

    public class AeroplaneAudio : MonoBehaviour
    {
        private bool soundOn;

        /// <summary>
        /// Only sets a flag and no sound plays, whereas the Standard Assets aeroplane audio drives
        /// engine and wind audio sources.
        /// </summary>
        public void startSound() { soundOn = true; }
        public void stopSound() { soundOn = false; }
    }
}

public class WaypointPlaneShower : LoopShower
{
    // look-ahead settings that the plane formation reads
    private float lookAheadForTargetOffset = 5f;
    private float lookAheadForTargetFactor = 0.1f;
    private float lookAheadForSpeedOffset = 10f;
    private float lookAheadForSpeedFactor = 0.2f;

    public WaypointPlaneShower()
    {
        loopRadius = 80f;
        loopHeight = 30f;
        pointThreshold = 4f;
    }

    protected override void AiTarget(Transform target)
    {
        UnityStandardAssets.Vehicles.Aeroplane.AeroplaneAiControl ai = GetComponent<UnityStandardAssets.Vehicles.Aeroplane.AeroplaneAiControl>();
        if (ai != null) ai.SetTarget(target);
    }

    protected override void AiLanding(bool landing, float groundHeight)
    {
        UnityStandardAssets.Vehicles.Aeroplane.AeroplaneAiControl ai = GetComponent<UnityStandardAssets.Vehicles.Aeroplane.AeroplaneAiControl>();
        if (ai == null) return;
        if (landing) ai.setLanding(true, groundHeight);
        else ai.setLanding(false);
    }

    public void StartShowing() { BeginShowing(); }
    public void StopShowing() { EndShowing(); }
    public void setLanding(bool landing) { SetShowLanding(landing); }
    public float getLookAheadForTargetOffset() { return lookAheadForTargetOffset; }
    public float getLookAheadForTargetFactor() { return lookAheadForTargetFactor; }
    public float getLookAheadForSpeedOffset() { return lookAheadForSpeedOffset; }
    public float getLookAheadForSpeedFactor() { return lookAheadForSpeedFactor; }
    public float getPointToPointThreshold() { return pointThreshold; }
}
