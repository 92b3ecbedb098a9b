// Stand-in for the Unity Standard Assets car package parts on the car prefabs (namespace
// UnityStandardAssets.Vehicles.Car): the AI control (moves the car toward its target), the user
// control (keeps its inputs) and the engine audio (keeps whether it is started).
using PrefabStandIns;
using UnityEngine;

#pragma warning disable 0414

namespace UnityStandardAssets.Vehicles.Car
{
    public class CarAIControl : VehicleFollower
    {
        private float predictCollisionDis;

        public CarAIControl()
        {
            length = 4f;
            fixedVelocity = 8f;
        }

        public void BrakeCar() { Halt(); }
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
