/*
 * Holds the description of one loadable model: its type, a bounding size, initial placement, and
 * flags for the driving and view modes it supports, plus the loaded GameObject and AssetBundle.
 * The name-only constructor marks the size unknown with -1 in all three dimensions. The typed
 * constructor picks a preset size from the type string. updateDimensions later fills the size from
 * the type or the driving flags, but only while some dimension is still -1.
 */
using Vuforia;
using UnityEngine;
using System;

public  class  ModelInfo{
  //admin
	public  string name ;
  //type

	public  string objectName ;
	public  string modelType ;
	/// <summary>
	/// Static default for initDistance; a change affects only instances constructed afterwards.
	/// </summary>
	public static  float INITDIS  = 5f;
  public  bool initAzimuth ;
  public  float initDistance ;
  //size
	public  float lengthz ;
	public  float widthx ;
	public  float heighty ;
  //position
  public  float scale;
  public  float positionx;
  public  float positiony;
  public  float positionz;
  public  float rotationx;
  public  float rotationy;
  public  float rotationz;

	//attributes 
	public  bool animation ; 
  public  bool modelspan ;
  public  bool updownlight;
  public  bool cardriving;
  public  bool aicardriving;
  public bool planedriving ;
  public bool aiplanedriving ;
  public bool showplanedriving ;
  public  bool helicopterdriving ;
  public bool aihelicopterdriving ;
  public bool showhelicopterdriving ;
  public  bool tankdriving;
  public bool aitankdriving ;

  public  bool motodriving ;
  public bool aimotodriving ;
  public bool animaldriving ;
  public bool aianimaldriving ;
  public bool animalridedriving ;
  public bool aianimalridedriving ;
  public bool humandriving ;
  public bool aihumandriving ;
  public  bool humanarmed ;
  public  bool modelFpsView ;

  public string[] colorPane;
  public int[] colorPaneID;
  public string[] changeBody;
  public string carpaintBody;
  //plane
  public bool multiPlane;
  /// <summary>
  /// The constructors leave planeInfos unassigned; initPlane starts at -1.
  /// </summary>
  public PlaneInfo[] planeInfos;
  public int initPlane;
  public string planeHint;

  //final object
  public GameObject loadObject;
  public AssetBundle loadBundle;
  public int objectCount;

  public ModelInfo(string name) {
    this.name = name;
    
    // The type stays "empty", so updateDimensions goes on to the driving flags and finally the car
    // size.
    modelType = "empty";
    initAzimuth = true;
    initDistance = INITDIS;
    lengthz = -1f;
    widthx = -1f;
    heighty = -1f;
    scale = 1f;
    positionx = -1f;
    positionz = -1f;
    positiony = 0f;
    rotationx = 0f;
    rotationy = 0f;
    rotationz = 0f;
    animation = false;  
    modelspan = false;
    updownlight = false;
    cardriving = false;
    aicardriving = false;
    planedriving = false;
        aiplanedriving = false;
               showplanedriving = false;
    helicopterdriving = false;
    aihelicopterdriving = false;
    showhelicopterdriving = false;
    tankdriving = false;
    aitankdriving = false;
    motodriving = false;
    aimotodriving = false;
    animaldriving =false;
    aianimaldriving =false;
    animalridedriving =false;
    aianimalridedriving =false;
    humandriving =false;
    aihumandriving = false;
    humanarmed = false;
    modelFpsView = false;

    multiPlane = false;
    initPlane = -1;

    planeHint = "empty";
    carpaintBody = null;

    objectCount = 0;

  }
  /// <summary>
  /// mtype is matched with case-sensitive string equality, so "Car" gets no preset size and a null
  /// mtype throws at the first comparison. An unmatched type gets -1 sizes. Example: "tank" gives
  /// length 10, width 3.5, height 2.5.
  /// </summary>
  public ModelInfo(string name, string mtype) {
    this.name = name;
    modelType = mtype;
    initAzimuth = true;
    initDistance = INITDIS;

    scale = 1f;
    positionx = -1f;
    positionz = -1f;
    positiony = 0f;
    rotationx = 0f;
    rotationy = 0f;
    rotationz = 0f;
    animation = false;  
    modelspan = false;
    updownlight = false;
    cardriving = false;
    aicardriving = false;
    planedriving = false;
        aiplanedriving = false;
               showplanedriving = false;
    helicopterdriving = false;
    aihelicopterdriving = false;
    showhelicopterdriving = false;
    tankdriving = false;
    aitankdriving = false;
    motodriving = false;
    aimotodriving = false;
    animaldriving =false;
    aianimaldriving =false;
    animalridedriving =false;
    aianimalridedriving =false;
    humandriving =false;
    aihumandriving = false;
    humanarmed = false;
    modelFpsView= false;

    multiPlane = false;
    initPlane = -1;
    planeHint = "empty";
    carpaintBody = null;
    objectCount = 0;
    if(modelType.Equals("car")==true){  
      this.lengthz = 4.5f;
      this.widthx = 1.8f;
      this.heighty = 1.4f;
    }else if(modelType.Equals("plane")==true){
      this.lengthz = 25f;
      this.widthx = 15f;
      this.heighty = 5.5f;
			
    }else if(modelType.Equals("moto")==true){  
      this.lengthz = 2f;
      this.widthx = 1f;
      this.heighty = 1.2f;
    }else if(modelType.Equals("tank")==true){  
      this.lengthz = 10f;
      this.widthx = 3.5f;
      this.heighty = 2.5f;
    }else if(modelType.Equals("helicopter")==true){  
      this.lengthz = 20f;
      this.widthx = 3.5f;
      this.heighty = 5f;
    }else if(modelType.Equals("animal")==true){  
      this.lengthz = 2.5f;
      this.widthx = 1.5f;
      this.heighty = 1.5f;
    }else if(modelType.Equals("human")==true){  
      this.lengthz = 0.65f;
      this.widthx = 0.75f;
      this.heighty = 1.8f;
    }else{
      this.lengthz = -1f;
      this.widthx = -1f;
      this.heighty = -1f;
    }
  
  }
 
  /// <summary>
  /// The first matching branch wins, testing type and flags together in the order car, plane, moto,
  /// tank, helicopter, animal, human. Example: type "tank" with cardriving set gets the car size.
  /// Unlike the typed constructor, an unmatched model falls back to the car size rather than -1.
  /// </summary>
  public void updateDimensions(){
    // A size already given in all three dimensions, including one from the typed constructor, is
    // left unchanged.
    if(lengthz == -1f || widthx == -1f || heighty == -1f){
      if(modelType.Equals("car")==true || cardriving == true){  
        this.lengthz = 4.5f;
        this.widthx = 1.8f;
        this.heighty = 1.4f;
      }else if(modelType.Equals("plane") == true|| planedriving == true){
        this.lengthz = 25f;
        this.widthx = 15f;
        this.heighty = 5.5f;
			
      }else if(modelType.Equals("moto")==true|| motodriving == true){  
        this.lengthz = 2f;
        this.widthx = 1f;
        this.heighty = 1.2f;
      }else if(modelType.Equals("tank")==true|| tankdriving == true){  
        this.lengthz = 10f;
        this.widthx = 3.5f;
        this.heighty = 2.5f;
      }else if(modelType.Equals("helicopter")==true || helicopterdriving == true){  
        this.lengthz = 25f;
        this.widthx = 15f;
        this.heighty = 5f;
      }else if(modelType.Equals("animal")==true|| animaldriving == true || animalridedriving == true){  
        this.lengthz = 2.5f;
        this.widthx = 1.5f;
        this.heighty = 1.5f;
      }else if(modelType.Equals("human")==true || humandriving == true){  
        this.lengthz = 0.65f;
        this.widthx = 0.75f;
        this.heighty = 1.8f;
      }else{
        this.lengthz = 4.5f;
        this.widthx = 1.8f;
        this.heighty = 1.4f;
      }
    
   }
 }
}
