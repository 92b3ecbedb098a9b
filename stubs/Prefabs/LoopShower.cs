// Stand-in shared by the waypoint-show parts on the helicopter and plane prefabs
// (WaypointHeliShower, WaypointPlaneShower): while showing, it flies its object round a plain loop
// of points through the object's AI control, and lands it back at its start point on request.
using UnityEngine;

namespace PrefabStandIns
{
    public abstract class LoopShower : MonoBehaviour
    {
        // loop: pointCount points on a circle of loopRadius that passes over the start point,
        // loopHeight above it; the next point is taken within pointThreshold
        protected float loopRadius = 30f;
        protected float loopHeight = 15f;
        protected int pointCount = 8;
        protected float pointThreshold = 4f;

        private bool showing;
        private bool landing;
        private int pointIndex;
        private Vector3 home;
        private Vector3 centre;
        private Quaternion heading;
        private Transform point;

        // hand the AI its target (null: hold) and its landing state (with the ground height)
        protected abstract void AiTarget(Transform target);
        protected abstract void AiLanding(bool landing, float groundHeight);

        private Vector3 LoopPoint(int i)
        {
            float a = 2f * Mathf.PI * i / pointCount;
            return centre + heading * new Vector3(loopRadius * Mathf.Sin(a), loopHeight, -loopRadius * Mathf.Cos(a));
        }

        protected void BeginShowing()
        {
            if (point == null) point = new GameObject().transform;
            home = transform.position;
            heading = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
            centre = home + heading * new Vector3(0f, 0f, loopRadius);
            pointIndex = 1;
            showing = true;
            Aim();
        }

        protected void EndShowing()
        {
            showing = false;
            AiTarget(null);
        }

        protected void SetShowLanding(bool land)
        {
            landing = land;
            if (showing) Aim();
        }

        private void Aim()
        {
            if (landing)
            {
                point.position = home;
                AiTarget(point);
                AiLanding(true, home.y);
            }
            else
            {
                AiLanding(false, home.y);
                point.position = LoopPoint(pointIndex);
                AiTarget(point);
            }
        }

        protected void FixedUpdate()
        {
            if (!enabled || !showing || landing) return;
            if ((point.position - transform.position).magnitude < pointThreshold)
            {
                pointIndex = pointIndex % pointCount + 1;
                point.position = LoopPoint(pointIndex);
            }
        }
    }
}
