using GercStudio.USK.Scripts;
using MalbersAnimations;
using UnityEngine;
using UnityStandardAssets.Vehicles.Car;

/// <summary>
/// One object chases another. The pursuer leaves user control and its AI drives it toward the
/// chased object's live position until stop hands it back.
/// </summary>
public class PursueMode
{
    //indexes of the two objects in the scene's object list
    public int chasedObject;
    public int pursuerObject;

    //pursuer's kind: car, moto, tank, helicopter, animal, human, or null for none
    private string modelType;
    private ObjectInfo chased;
    private ObjectInfo pursuer;
    private ModelInfo chasedModel;
    private ModelInfo pursuerModel;
    //true between a start that took control and stop
    private bool status;
    //what the pursuer's AI is aimed at
    private Transform target;

    //the pursuer's controls for its kind; only one pair is set
    private CarAIControl carAI;
    private CarUserControl carUser;
    private BikeAIControl bikeAI;
    private BikeUserControl bikeUser;
    private TankAIController tankAI;
    private TankUserController tankUser;
    private HelicopterAIController heliAI;
    private HelicopterUserControl heliUser;
    private AnimalAIControl animalAI;
    private AnimalUserControl animalUser;
    private RigidbodyAvatarAIController humanAI;
    private RigidbodyAvatarUserController humanUser;

    //a horse carriage is driven through this child, as in the other group modes
    private const string carriageHorse = "Horse 2 Carriage Right";

    public PursueMode(int chasedIndex, int pursuerIndex, string modelType, ObjectInfo[] objInfo, ModelInfo chasedModel, ModelInfo pursuerModel)
    {
        this.chasedObject = chasedIndex;
        this.pursuerObject = pursuerIndex;
        this.modelType = modelType;
        this.chased = objInfo[chasedIndex];
        this.pursuer = objInfo[pursuerIndex];
        this.chasedModel = chasedModel;
        this.pursuerModel = pursuerModel;
        status = false;
        target = null;
    }

    /// <summary>
    /// Turns the pursuer's user control off and its AI on, set up as ArrayListMode sets up a
    /// follower of that kind, and aims it at the chased object. Starts nothing when modelType is
    /// null, when the pursuer has no AI for its kind, or when there is nothing to chase.
    /// </summary>
    public void start()
    {
        if (status || modelType == null)
            return;
        if (pursuer == null || pursuer.instanceObject == null)
            return;
        Transform t = getChasedTarget();
        if (t == null)
            return;
        if (!findControls())
            return;

        if (modelType.Equals("car"))
        {
            if (carUser != null)
                carUser.enabled = false;
            carAI.enabled = true;
            carAI.setBrakeCondition(CarAIControl.BrakeCondition.TargetDirectionDifference);
            carAI.setLateralWanderDistance(1f);
            carAI.setPredictCollision(true);
            if (pursuerModel.modelType.Equals("bigcar"))
                carAI.setPredictCollisionDis(4f);
            carAI.setDimensions(pursuerModel.lengthz, pursuerModel.widthx, pursuerModel.heighty);
        }
        else if (modelType.Equals("moto"))
        {
            if (bikeUser != null)
                bikeUser.enabled = false;
            bikeAI.enabled = true;
            bikeAI.setBrakeCondition(BikeAIControl.BrakeCondition.TargetDirectionDifference);
            bikeAI.setLimitForwardSpeed(110);
            bikeAI.setPredictCollision(true);
        }
        else if (modelType.Equals("tank"))
        {
            if (tankUser != null)
                tankUser.enabled = false;
            tankAI.enabled = true;
            tankAI.setBrakeCondition(TankAIController.BrakeCondition.TargetDirectionDifference);
            tankAI.setCautiousSpeedFactor(0.15f);
            tankAI.setLateralWanderDistance(1f);
            tankAI.setPredictCollision(true);
            tankAI.setDimensions(pursuerModel.lengthz, pursuerModel.widthx, pursuerModel.heighty);
            tankAI.startEngine();
        }
        else if (modelType.Equals("helicopter"))
        {
            // As HeliFormationMode starts a helicopter: flying, not landing.
            if (heliUser != null)
                heliUser.enabled = false;
            heliAI.enabled = true;
            heliAI.setLanding(false);
        }
        else if (modelType.Equals("animal"))
        {
            if (animalUser != null)
                animalUser.enabled = false;
            animalAI.enabled = true;
            animalAI.StoppingDistance = 1.5f;
            animalAI.AutoSpeed = true;
        }
        else if (modelType.Equals("human"))
        {
            if (humanUser != null)
                humanUser.enabled = false;
            humanAI.enabled = true;
            humanAI.setAutoSpeed(true);
            humanAI.setIsPredictCollision(true, 0);
            humanAI.startAvatarAI();
        }
        status = true;
        aimAt(t);
    }

    /// <summary>
    /// Called every physics step: keeps the AI aimed at the chased object, which may have been
    /// replaced (a carriage's ridden child is looked up again). Holds while the chased object is
    /// gone.
    /// </summary>
    public void update()
    {
        if (!status)
            return;
        Transform t = getChasedTarget();
        if (t == null)
            return;
        aimAt(t);
    }

    /// <summary>
    /// Releases the target, brakes, turns the AI off and gives the pursuer back to user control.
    /// Does nothing if start took no control.
    /// </summary>
    public void stop()
    {
        if (!status)
            return;
        status = false;
        target = null;

        if (modelType.Equals("car"))
        {
            if (carAI != null)
            {
                carAI.DelTarget();
                carAI.BrakeCar();
                carAI.enabled = false;
            }
            if (carUser != null)
                carUser.enabled = true;
        }
        else if (modelType.Equals("moto"))
        {
            if (bikeAI != null)
            {
                bikeAI.DelTarget();
                bikeAI.BrakeMoto();
                bikeAI.enabled = false;
            }
            if (bikeUser != null)
                bikeUser.enabled = true;
        }
        else if (modelType.Equals("tank"))
        {
            if (tankAI != null)
            {
                tankAI.DelTarget();
                tankAI.stopEngine();
                tankAI.BrakeTank();
                tankAI.enabled = false;
            }
            if (tankUser != null)
                tankUser.enabled = true;
        }
        else if (modelType.Equals("helicopter"))
        {
            // The helicopter AI has no brake; without a target it holds where it is.
            if (heliAI != null)
            {
                heliAI.SetTarget(null);
                heliAI.enabled = false;
            }
            if (heliUser != null)
                heliUser.enabled = true;
        }
        else if (modelType.Equals("animal"))
        {
            if (animalAI != null)
            {
                animalAI.stopAnimalAI();
                animalAI.BrakeAnimal();
                animalAI.enabled = false;
            }
            if (animalUser != null)
                animalUser.enabled = true;
        }
        else if (modelType.Equals("human"))
        {
            if (humanAI != null)
            {
                humanAI.DelTarget();
                humanAI.stopAvatarAI();
                humanAI.BrakeHuman();
                humanAI.enabled = false;
            }
            if (humanUser != null)
                humanUser.enabled = true;
        }
    }

    /// <summary>
    /// Points the AI at t. The animal AI is started toward its target, so it is only restarted
    /// when the target changes; the others take the target again every step.
    /// </summary>
    private void aimAt(Transform t)
    {
        bool changed = (t != target);
        target = t;
        if (modelType.Equals("car"))
            carAI.SetTarget(t);
        else if (modelType.Equals("moto"))
            bikeAI.SetTarget(t);
        else if (modelType.Equals("tank"))
            tankAI.SetTarget(t, null, false);
        else if (modelType.Equals("helicopter"))
            heliAI.SetTarget(t);
        else if (modelType.Equals("animal"))
        {
            if (changed)
                animalAI.startAnimalAI(t);
        }
        else if (modelType.Equals("human"))
            humanAI.SetTarget(t);
    }

    /// <summary>
    /// The chased object's transform, or for a horse carriage its ridden child (the first
    /// AnimalUserControl below it, as ArrayListMode finds the one to follow). Null when the
    /// chased object has no instance.
    /// </summary>
    private Transform getChasedTarget()
    {
        if (chased == null || chased.instanceObject == null)
            return null;
        Transform t = chased.instanceObject.transform;
        if (chasedModel != null && (chasedModel.animalridedriving || chasedModel.aianimalridedriving))
        {
            Component[] riders = chased.instanceObject.GetComponentsInChildren(typeof(AnimalUserControl));
            if (riders != null && riders.Length > 0)
                t = riders[0].transform;
        }
        return t;
    }

    /// <summary>
    /// Finds the pursuer's AI and user control for its kind. False when it has no AI for it, or
    /// the kind is none of the six.
    /// </summary>
    private bool findControls()
    {
        GameObject p = pursuer.instanceObject;
        if (modelType.Equals("car"))
        {
            carAI = p.GetComponent<CarAIControl>();
            carUser = p.GetComponent<CarUserControl>();
            return carAI != null;
        }
        else if (modelType.Equals("moto"))
        {
            bikeAI = p.GetComponent<BikeAIControl>();
            bikeUser = p.GetComponent<BikeUserControl>();
            return bikeAI != null;
        }
        else if (modelType.Equals("tank"))
        {
            tankAI = p.GetComponent<TankAIController>();
            tankUser = p.GetComponent<TankUserController>();
            return tankAI != null;
        }
        else if (modelType.Equals("helicopter"))
        {
            heliAI = p.GetComponent<HelicopterAIController>();
            heliUser = p.GetComponent<HelicopterUserControl>();
            return heliAI != null;
        }
        else if (modelType.Equals("animal"))
        {
            bool plain = pursuerModel.animaldriving || pursuerModel.aianimaldriving;
            bool ridden = pursuerModel.animalridedriving || pursuerModel.aianimalridedriving;
            if (ridden && !plain)
            {
                // A horse carriage: both controls sit on the named horse child.
                animalAI = null;
                animalUser = null;
                foreach (Component c in p.GetComponentsInChildren(typeof(AnimalUserControl)))
                {
                    if (c.gameObject.name.Contains(carriageHorse))
                    {
                        animalUser = (AnimalUserControl)c;
                        break;
                    }
                }
                foreach (Component c in p.GetComponentsInChildren(typeof(AnimalAIControl)))
                {
                    if (c.gameObject.name.Contains(carriageHorse))
                    {
                        animalAI = (AnimalAIControl)c;
                        break;
                    }
                }
            }
            else
            {
                animalAI = p.GetComponent<AnimalAIControl>();
                animalUser = p.GetComponent<AnimalUserControl>();
            }
            return animalAI != null;
        }
        else if (modelType.Equals("human"))
        {
            humanAI = p.GetComponent<RigidbodyAvatarAIController>();
            humanUser = p.GetComponent<RigidbodyAvatarUserController>();
            return humanAI != null;
        }
        return false;
    }
}
