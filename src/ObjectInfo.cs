/*
 * Component holding the state of one placed model instance: its model name and role, transform
 * values, colour materials, and flags for the driving, AI, light and animation modes currently
 * active.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectInfo :  MonoBehaviour{
    public string modelName;
    public string role;

    //position    
    public float positionx;
    public float positiony;
    public float positionz;
    public float rotationx;
    public float rotationy;
    public float rotationz;
    public float scale;
    /// <summary>
    /// Colour index; the constructor and init both set it to 0.
    /// </summary>
    public int currentColor;
    public Material ownColor;
    public Material parentColor;
    public  List<RenderInfo> carpaintMat;
    public bool multiPlane;
    public bool isSpan;
  
    public bool isFixed;
  
    public bool isCarDriving;
    public bool isAICarDriving;
    public bool isLightUp;
    public bool isPlaneDriving;
        public bool isAIPlaneDriving;
           public bool isShowPlaneDriving;
    public bool isHelicopterDriving;
    public bool isAIHelicopterDriving;
           public bool isShowHelicopterDriving;

    public bool isTankDriving;
    public bool isAITankDriving;
  
    public bool isMotoBikeDriving;
    public bool isAIMotoBikeDriving;

    public bool isAnimalDriving;
    public bool isAIAnimalDriving;
   
    public bool isHumanDriving;
    public bool isAIHumanDriving;
  

    public int animationStatus;//执行动画中为1,静止为0
    public float animationSpeed;
    public float animationDirection;
  
    public GameObject instanceObject;
 
    public bool automode;  

    /// <summary>
    /// Defaults for a fresh instance: fixed in place, every driving flag off, animation stopped
    /// with speed and direction 1, and an empty carpaintMat list.
    /// </summary>
    public ObjectInfo(string name) {
        this.modelName = name;
        this.role = "empty";
        this.currentColor = 0;
        this.ownColor = null;
        this.parentColor = null;
        carpaintMat = new List<RenderInfo>();
        multiPlane = false;
        isSpan = false;
        isFixed = true;
        isCarDriving = false;
        isAICarDriving = false;
        isLightUp = false;
        isPlaneDriving = false;
        isAIPlaneDriving = false;
          isShowPlaneDriving = false;
        isHelicopterDriving = false;
        isAIHelicopterDriving = false;
          isShowHelicopterDriving = false;

        isTankDriving = false;
        isAITankDriving = false;
        isMotoBikeDriving = false;
        isAIMotoBikeDriving = false;

        isAnimalDriving = false;
        isAIAnimalDriving = false;
        isHumanDriving = false;
        isAIHumanDriving = false;
        animationStatus = 0;
        animationSpeed = 1.0f;
        animationDirection = 1.0f;
        automode = false;  
  
    }

    /// <summary>
    /// Resets the colour index, span, fixed state, light, the player-driving flags and animation
    /// status. The AI and show flags, automode, animation speed and direction, role and materials
    /// keep their current values.
    /// </summary>
    public void init(){
      currentColor = 0;
      isSpan = false;
      isFixed = true;
      isCarDriving = false;
      isLightUp = false;
      isPlaneDriving = false;
      isHelicopterDriving = false;
      isTankDriving = false;
      isMotoBikeDriving = false;
      isAnimalDriving = false;
      isHumanDriving = false;
      animationStatus = 0;
    }  
}
