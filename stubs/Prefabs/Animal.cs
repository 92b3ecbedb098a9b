// Stand-in for the Malbers Animations parts on the animal and horse-carriage prefabs (namespaces
// MalbersAnimations and MalbersAnimations.HAP): the animal AI (walks, trots or runs toward its
// target once started), the animal user control (keeps its inputs and states) and the carriage
// parts, which the code reads only for their transforms.
using PrefabStandIns;
using UnityEngine;

#pragma warning disable 0414

namespace MalbersAnimations
{
    public class AnimalAIControl : TargetFollower
    {
        // speed levels 1 walk, 2 trot, 3 run, in m/s
        private const float walkSpeed = 1.5f;
        private const float trotSpeed = 3.5f;
        private const float runSpeed = 6f;

        // with AutoSpeed the gait follows the distance to the target: beyond ToRun it runs,
        // beyond ToTrot it trots, nearer it walks
        public bool AutoSpeed = true;
        public float ToTrot = 5f;
        public float ToRun = 10f;
        private int speedLevel = 1;

        public AnimalAIControl()
        {
            started = false;
            stoppingDistance = 1.5f;
        }

        public float StoppingDistance { set { stoppingDistance = value; } }

        protected override float CurrentSpeed(float distance)
        {
            int level = speedLevel;
            if (AutoSpeed) level = distance > ToRun ? 3 : distance > ToTrot ? 2 : 1;
            if (level <= 0) return 0f;
            if (level == 1) return walkSpeed;
            if (level == 2) return trotSpeed;
            return runSpeed;
        }

        public void startAnimalAI(Transform target)
        {
            this.target = target;
            started = true;
        }

        public void stopAnimalAI()
        {
            started = false;
            target = null;
            Halt();
        }

        public void setAnimalSpeed(int speed) { speedLevel = speed; }
        public void BrakeAnimal() { Halt(); }
        public bool getArrived() { return Arrived(); }
        public bool getPreArrived() { return PreArrived(); }
    }

    public class AnimalUserControl : MonoBehaviour
    {
        private bool running;
        private float vertical;
        private float horizontal;
        private int speedLevel;
        private bool jump;
        private bool shift;
        private bool action;

        public void start() { running = true; }
        public void stop() { running = false; }

        public void setAnimalUserControl(float vertical, float horizontal)
        {
            this.vertical = vertical;
            this.horizontal = horizontal;
        }

        public void setAnimalSpeedLevel(int level) { speedLevel = level; }
        public void setAnimalJump(bool jump) { this.jump = jump; }
        public void setAnimalShift(bool shift) { this.shift = shift; }
        public void setAnimalAction(bool action) { this.action = action; }
    }
}

namespace MalbersAnimations.HAP
{
    public class PullingHorses : MonoBehaviour
    {
    }

    public class WagonController : MonoBehaviour
    {
    }
}
