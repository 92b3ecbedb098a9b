// Stand-in for the Universal Shooter Kit parts on the avatar prefabs (namespace
// GercStudio.USK.Scripts): the avatar AI (walks or runs toward its target once started) and the
// avatar user controller (keeps its inputs, states and active weapon).
using PrefabStandIns;
using UnityEngine;

#pragma warning disable 0414

namespace GercStudio.USK.Scripts
{
    public class RigidbodyAvatarAIController : TargetFollower
    {
        private const float walkSpeed = 1.5f;
        private const float runSpeed = 4f;
        // with auto speed it runs while the target is farther than this
        private const float runDistance = 5f;

        private bool autoSpeed = true;
        private bool isWalking;
        private bool aiOption;
        private bool predictCollision;
        private float predictCollisionDistance;
        private int activeWeapon = -1;

        public RigidbodyAvatarAIController()
        {
            started = false;
            stoppingDistance = 1.5f;
        }

        protected override float CurrentSpeed(float distance)
        {
            if (autoSpeed) return distance > runDistance ? runSpeed : walkSpeed;
            return isWalking ? walkSpeed : runSpeed;
        }

        public void startAvatarAI() { started = true; }

        public void startAvatarAI(bool option)
        {
            aiOption = option;
            started = true;
        }

        public void stopAvatarAI()
        {
            started = false;
            Halt();
        }

        public void BrakeHuman() { Halt(); }
        public bool getArrived() { return Arrived(); }
        public bool getPreArrived() { return PreArrived(); }
        public void setStoppingDistance(float distance) { stoppingDistance = distance; }
        public void setAutoSpeed(bool auto) { autoSpeed = auto; }
        public void setIsWalking(bool walking) { isWalking = walking; }
        public void setActiveWeapon(int weapon) { activeWeapon = weapon; }

        public void setIsPredictCollision(bool predict, float distance)
        {
            predictCollision = predict;
            predictCollisionDistance = distance;
        }
    }

    public class RigidbodyAvatarUserController : MonoBehaviour
    {
        private bool active;
        private Camera fpsCamera;
        private float moveVertical;
        private float moveHorizontal;
        private float rotationHorizontal;
        private float rotationVertical;
        private int speed;
        private bool isWalking;
        private bool jump;
        private bool crouch;
        private bool aim;
        private bool shot;
        private int activeWeapon = -1;

        public void startAvatar(Camera fpsCamera)
        {
            this.fpsCamera = fpsCamera;
            active = true;
        }

        public void stopAvatar()
        {
            active = false;
            fpsCamera = null;
        }

        public void setUserControl(float moveVertical, float moveHorizontal, float rotationHorizontal, float rotationVertical)
        {
            this.moveVertical = moveVertical;
            this.moveHorizontal = moveHorizontal;
            this.rotationHorizontal = rotationHorizontal;
            this.rotationVertical = rotationVertical;
        }

        public void setSpeed(int speed) { this.speed = speed; }
        public void setIsWalking(bool walking) { isWalking = walking; }
        public void setJump(bool jump) { this.jump = jump; }
        public void setCrouch(bool crouch) { this.crouch = crouch; }
        public void setAim(bool aim) { this.aim = aim; }
        public void setShot(bool shot) { this.shot = shot; }
        public void setActiveWeapon(int weapon) { activeWeapon = weapon; }
        public void closeWeapons() { activeWeapon = -1; }
    }
}
