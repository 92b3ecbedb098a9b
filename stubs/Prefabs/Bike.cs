// Stand-in for the motorbike package parts on the bike prefabs (global namespace): the AI control
// (rides toward its target) and the user control (keeps its inputs, start/stop and shift level).
using PrefabStandIns;
using UnityEngine;

#pragma warning disable 0414

public class BikeAIControl : VehicleFollower
{
    private float limitForwardSpeed = float.MaxValue;

    public BikeAIControl()
    {
        length = 2f;
        fixedVelocity = 8f;
    }

    protected override float CurrentSpeed(float distance)
    {
        return fixedVelocity < limitForwardSpeed ? fixedVelocity : limitForwardSpeed;
    }

    public void BrakeMoto() { Halt(); }
    public void setLimitForwardSpeed(float speed) { limitForwardSpeed = speed; }
}

public class BikeUserControl : MonoBehaviour
{
    private bool running;
    private int maxLevel = 5;
    private float vertical;
    private float horizontal;
    private bool handbrake;
    private bool isStand;

    public void start() { running = true; }
    public void stop() { running = false; }
    public void setMaxLevel(int level) { maxLevel = level; }

    public void setUserControl(float vertical, float horizontal, bool handbrake, bool isStand)
    {
        this.vertical = vertical;
        this.horizontal = horizontal;
        this.handbrake = handbrake;
        this.isStand = isStand;
    }
}
