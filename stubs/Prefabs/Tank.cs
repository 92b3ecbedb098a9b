// Stand-in for the tank package parts on the tank prefabs (global namespace): the AI controller
// (drives toward its target once its engine is started) and the user controller (keeps its inputs).
using PrefabStandIns;
using UnityEngine;

#pragma warning disable 0414

public class TankAIController : TargetFollower
{
    public enum BrakeCondition
    {
        TargetDirectionDifference,
        TargetDistance
    }

    // arrival distance at a waypoint; following another object keeps a tank length more
    private const float arrivalDistance = 2f;
    private BrakeCondition brakeCondition = BrakeCondition.TargetDistance;
    private float fixedVelocity = 5f;
    private float tankLength = 6f;
    private float tankWidth = 3f;
    private float tankHeight = 2.5f;
    private float cautiousSpeedFactor = 0.05f;
    private float lateralWanderDistance;
    private bool predictCollision;
    private Transform aimTarget;
    private bool targetFlag;

    public TankAIController()
    {
        started = false;
    }

    protected override float CurrentSpeed(float distance)
    {
        return fixedVelocity;
    }

    private void UpdateStoppingDistance()
    {
        stoppingDistance = brakeCondition == BrakeCondition.TargetDistance ? arrivalDistance : arrivalDistance + tankLength;
    }

    public void startEngine() { started = true; }

    public void stopEngine()
    {
        started = false;
        Halt();
    }

    public void SetTarget(Transform target, Transform aimTarget, bool targetFlag)
    {
        this.target = target;
        this.aimTarget = aimTarget;
        this.targetFlag = targetFlag;
    }

    public void DelTarget() { target = null; }
    public void SetStop() { stopped = true; }
    public void DelStop() { stopped = false; }
    public void BrakeTank() { Halt(); }

    public void setBrakeCondition(BrakeCondition condition)
    {
        brakeCondition = condition;
        UpdateStoppingDistance();
    }

    public void setDimensions(float length, float width, float height)
    {
        tankLength = length;
        tankWidth = width;
        tankHeight = height;
        UpdateStoppingDistance();
    }

    public void setFixedVelocity(float velocity) { fixedVelocity = velocity; }
    public void setCautiousSpeedFactor(float factor) { cautiousSpeedFactor = factor; }
    public void setLateralWanderDistance(float distance) { lateralWanderDistance = distance; }
    public void setPredictCollision(bool predict) { predictCollision = predict; }
}

public class TankUserController : MonoBehaviour
{
    private bool engineOn;
    private float moveVertical;
    private float moveHorizontal;
    private float rotationHorizontal;
    private float rotationVertical;
    private float gunHorizontal;
    private float gunVertical;
    private bool shot;

    public void startEngine() { engineOn = true; }
    public void stopEngine() { engineOn = false; }

    public void setUserTankControl(float moveVertical, float moveHorizontal, float rotationHorizontal, float rotationVertical)
    {
        this.moveVertical = moveVertical;
        this.moveHorizontal = moveHorizontal;
        this.rotationHorizontal = rotationHorizontal;
        this.rotationVertical = rotationVertical;
    }

    public void setUserGunControl(float rotationHorizontal, float rotationVertical)
    {
        gunHorizontal = rotationHorizontal;
        gunVertical = rotationVertical;
    }

    public void setTankShot(bool shot) { this.shot = shot; }
}
