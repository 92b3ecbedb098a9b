// Stand-in for the Unity Standard Assets car package parts on the car prefabs (namespace
// UnityStandardAssets.Vehicles.Car): the AI control (moves the car toward its target), the user
// control (keeps its inputs) and the engine audio (keeps whether it is started).
using PrefabStandIns;
using UnityEngine;

#pragma warning disable 0414

namespace UnityStandardAssets.Vehicles.Car
{
    public class CarAIControl : TargetFollower
    {
        private float fixedVelocity = 8f;
        private float carWidth = 2f;
        private float carHeight = 1.5f;
        private float lateralWanderDistance;
        private bool predictCollision;
        private float predictCollisionDis;

        public CarAIControl()
        {
            length = 4f;
        }

        protected override float CurrentSpeed(float distance)
        {
            return fixedVelocity;
        }

        public void BrakeCar() { Halt(); }

        public void setDimensions(float length, float width, float height)
        {
            this.length = length;
            carWidth = width;
            carHeight = height;
            UpdateStoppingDistance();
        }

        public void setFixedVelocity(float velocity) { fixedVelocity = velocity; }
        public void setLateralWanderDistance(float distance) { lateralWanderDistance = distance; }
        public void setPredictCollision(bool predict) { predictCollision = predict; }
        public void setPredictCollisionDis(float distance) { predictCollisionDis = distance; }
    }

    public class CarUserControl : MonoBehaviour
    {
        private float steering;
        private float accel;
        private float footbrake;
        private float handbrake;

        public void setUserControl(float steering, float accel, float footbrake, float handbrake)
        {
            this.steering = steering;
            this.accel = accel;
            this.footbrake = footbrake;
            this.handbrake = handbrake;
        }
    }

    public class CarAudio : MonoBehaviour
    {
        public bool m_StartedCar;
    }
}
