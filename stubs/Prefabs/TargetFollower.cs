// Stand-in shared by the asset-package AI controllers on the downloaded model prefabs (car, bike,
// tank, helicopter and plane AI, Malbers animal AI, USK avatar AI): instead of driving a physics
// engine, each FixedUpdate it moves its object straight toward the live position of its target.
// VehicleFollower adds what the car, tank and bike AIs share.
using UnityEngine;

#pragma warning disable 0414

namespace PrefabStandIns
{
    public abstract class TargetFollower : MonoBehaviour
    {
        // current target; null holds the object where it is
        protected Transform target;
        // false for the AIs that wait for their start call (animal, avatar, tank engine)
        protected bool started = true;
        // SetStop/DelStop
        protected bool stopped;
        // flying units keep landing/taken-off state; a plane also pitches toward its target
        protected bool flying;
        protected bool pitchToTarget;
        protected float stoppingDistance = 2f;
        // getPreArrived answers within stoppingDistance + this
        protected float preArriveMargin = 3f;
        // flight state
        protected bool landing;
        protected bool takenOff;
        protected bool hasGround;
        protected float groundHeight;
        protected float takeOffHeight = 2f;
        // true while the last step moved the object (its Rigidbody velocity is then ours)
        private bool moving;

        // speed in m/s for a target this far away
        protected abstract float CurrentSpeed(float distance);

        public void SetTarget(Transform target) { this.target = target; }
        public void DelTarget() { target = null; }
        public void SetStop() { stopped = true; }
        public void DelStop() { stopped = false; }

        protected float TargetDistance()
        {
            return (target.position - transform.position).magnitude;
        }

        // a landing aircraft goes all the way down to its landing point
        private float StopDistance()
        {
            return flying && landing ? 0.05f : stoppingDistance;
        }

        protected bool Arrived()
        {
            return target != null && TargetDistance() <= StopDistance();
        }

        protected bool PreArrived()
        {
            return target != null && TargetDistance() <= stoppingDistance + preArriveMargin;
        }

        // brake: stand still now
        protected void Halt()
        {
            moving = false;
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null) rb.velocity = Vector3.zero;
        }

        // flight: landing on/off; landing off while on the ground takes the current height as ground
        protected void SetLandingState(bool land)
        {
            landing = land;
            if (!land && !takenOff)
            {
                groundHeight = transform.position.y;
                hasGround = true;
            }
        }

        protected void SetLandingState(bool land, float height)
        {
            SetLandingState(land);
            if (land)
            {
                groundHeight = height;
                hasGround = true;
            }
        }

        protected void FixedUpdate()
        {
            if (!enabled) return;
            float dt = Time.fixedDeltaTime;
            if (dt > 0f) Step(dt);
            if (flying) UpdateFlightState();
        }

        private void Step(float dt)
        {
            if (target == null || !started || stopped)
            {
                if (moving) Halt();
                return;
            }
            Vector3 d = target.position - transform.position;
            float dist = d.magnitude;
            float step = CurrentSpeed(dist) * dt;
            if (dist <= StopDistance() || step <= 0f)
            {
                if (moving) Halt();
                return;
            }
            if (step > dist) step = dist;
            Vector3 dir = d / dist;
            transform.position = transform.position + dir * step;
            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (flat.sqrMagnitude > 1e-6f)
                transform.rotation = Quaternion.LookRotation(pitchToTarget ? dir : flat);
            moving = true;
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null) rb.velocity = dir * (step / dt);
        }

        private void UpdateFlightState()
        {
            float y = transform.position.y;
            if (!hasGround)
            {
                groundHeight = y;
                hasGround = true;
            }
            if (!landing)
            {
                if (y - groundHeight >= takeOffHeight) takenOff = true;
            }
            else if (y - groundHeight <= 0.5f || Arrived())
            {
                // landed
                takenOff = false;
            }
        }
    }

    /// <summary>
    /// The ground vehicles' AI (car, tank, bike): a fixed speed, the dimensions and settings it is
    /// given, and a brake condition that sets how far short of its target it stops.
    /// </summary>
    public abstract class VehicleFollower : TargetFollower
    {
        public enum BrakeCondition
        {
            TargetDirectionDifference,
            TargetDistance
        }

        // arrival distance at a waypoint; following another object keeps the vehicle's length more
        private const float arrivalDistance = 2f;
        private BrakeCondition brakeCondition = BrakeCondition.TargetDistance;
        protected float length;
        private float width;
        private float height;
        protected float fixedVelocity;
        private float lateralWanderDistance;
        private bool predictCollision;

        protected override float CurrentSpeed(float distance)
        {
            return fixedVelocity;
        }

        public void setBrakeCondition(BrakeCondition condition)
        {
            brakeCondition = condition;
            UpdateStoppingDistance();
        }

        public void setDimensions(float length, float width, float height)
        {
            this.length = length;
            this.width = width;
            this.height = height;
            UpdateStoppingDistance();
        }

        private void UpdateStoppingDistance()
        {
            stoppingDistance = brakeCondition == BrakeCondition.TargetDistance ? arrivalDistance : arrivalDistance + length;
        }

        public void setFixedVelocity(float velocity) { fixedVelocity = velocity; }
        public void setLateralWanderDistance(float distance) { lateralWanderDistance = distance; }
        public void setPredictCollision(bool predict) { predictCollision = predict; }
    }
}
