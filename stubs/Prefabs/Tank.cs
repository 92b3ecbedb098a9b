// Stand-in for the tank package parts on the tank prefabs (global namespace): the AI controller
// (drives toward its target once its engine is started) and the user controller (keeps its inputs).
using PrefabStandIns;
using UnityEngine;

#pragma warning disable 0414

public class TankAIController : VehicleFollower
{
    private float cautiousSpeedFactor = 0.05f;
    private Transform aimTarget;
    private bool targetFlag;

    public TankAIController()
    {
        started = false;
        length = 6f;
        fixedVelocity = 5f;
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

    public void BrakeTank() { Halt(); }
    public void setCautiousSpeedFactor(float factor) { cautiousSpeedFactor = factor; }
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
