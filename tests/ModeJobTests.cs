using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using MalbersAnimations;
using UnityEngine;
using UnityStandardAssets.Vehicles.Aeroplane;
using UnityStandardAssets.Vehicles.Car;
using Vuforia;
using Xunit;
using static Harness;

// The camera stands at (0,1.5,0) facing +z, the plane at height 0; group modes lay
// their objects out from there. A frame is 0.02 s.
public class ModeJobTests
{
	[Fact]
	public void FormationDrivesEachRowDownItsLaneAndStartsOverAtTheEnd()
	{
		using (var h = new Harness())
		{
			h.Load("car");
			h.Load("tank");
			h.Send("setFormationMode", "2,car;2;tank;1", 0);
			GameObject[] o = Objects(h);
			GameObject car = o[0], tank = o[1], car2 = o[2];
			// Lanes run along -x, 8 m to the side of the camera plus each one's place across the
			// formation: cars 1.8 wide and 2.25 apart at 0.9 and 4.95, the tank (3.5) centred in
			// the 5.85 width at 2.925. Each line is 300 m from x 150 toward -x and an object starts
			// 100 - olp along it: the cars (olp 2.25) at 52.25, the tank (olp 4.5 + 4 + 5) at 63.5.
			Near(52.25f, 0, 8.9f, car.transform.position);
			Near(52.25f, 0, 12.95f, car2.transform.position);
			Near(63.5f, 0, 10.925f, tank.transform.position);
			AssertTexts(new[] { "car,0,52.25,0,8.9,0,270,0", "tank,1,63.5,0,10.925,0,270,0" }, h.Texts("updateModelTransform"));
			Assert.Equal(new[] { "car,0,True", "car,2,True", "tank,1,True" }, h.Texts("updateModelStatus"));
			Assert.True(car2.GetComponent<CarAIControl>().enabled && tank.GetComponent<TankAIController>().enabled);
			Assert.False(car2.GetComponent<CarUserControl>().enabled || tank.GetComponent<TankUserController>().enabled);

			// cars at 20 m/s: 0.4 m a frame, down their own lanes
			PlayerLoop.Step(250);
			Near(-47.75f, 0, 8.9f, car.transform.position);
			Near(-47.75f, 0, 12.95f, car2.transform.position);
			Assert.Equal(10.925f, tank.transform.position.z, 3);
			Angles(0, 270, 0, car.transform.eulerAngles);

			// The mode looks before the cars move: in frame 495 it finds them (after 494 moves, at
			// -145.35) within 5 m of their line's end (-150) and stops everyone there.
			PlayerLoop.Step(245);
			Near(-145.35f, 0, 8.9f, car.transform.position);
			PlayerLoop.Step(1);
			// Next frame the rear edge is put on the line's start: each object 18.5 - olp along it
			// (cars 133.75, tank 145), then they drive on one frame (tank 1.53 * 20 m/s).
			Near(133.35f, 0, 8.9f, car.transform.position);
			Near(133.35f, 0, 12.95f, car2.transform.position);
			Near(144.388f, 0, 10.925f, tank.transform.position);

			h.Send("delFormationMode", "", 0);
			Assert.Equal(new[] { "car,0,False", "car,2,False", "tank,1,False" }, h.Texts("updateModelStatus").Skip(3));
			Assert.False(car2.GetComponent<CarAIControl>().enabled || tank.GetComponent<TankAIController>().enabled);
			Assert.True(car2.GetComponent<CarUserControl>().enabled && tank.GetComponent<TankUserController>().enabled);
			Vector3 stopped = car.transform.position;
			PlayerLoop.Step(10);
			Assert.Equal(stopped, car.transform.position);
		}
	}

	[Fact]
	public void HeliFormationInAMultiPlaneSceneFliesTheLoopAndLandsOnItsPads()
	{
		using (var h = new Harness())
		{
			h.Send("dynamicLoadSceneSet", "Tower,Helicopters around a building,tower,0,Local", 30);
			Assert.Equal("1,helicopter;3", h.Last("startHeliFormationModeFromUnity"));
			int before = SceneCount();
			h.Send("setHeliFormationModeInScene", "1,helicopter;3", 0);
			GameObject[] helis = Objects(h).Skip(1).ToArray();
			// Laid out from the set's camera location (0,1.5,0) and plane height 0. The helicopter
			// counts 25 long and 15 wide, so 15 apart: owp 7.5, 37.5, 67.5 across, olp 12.5 along.
			// Pad = (0,0,0) + forward * 75 (the width) - right * 3 - forward * owp - right * olp.
			Vector3[] pads = { new Vector3(-15.5f, 0, 67.5f), new Vector3(-15.5f, 0, 37.5f), new Vector3(-15.5f, 0, 7.5f) };
			for (int i = 0; i < 3; i++)
			{
				Near(pads[i].x, pads[i].y, pads[i].z, helis[i].transform.position);
				Angles(0, 90, 0, helis[i].transform.eulerAngles);
				Assert.True(helis[i].GetComponent<HelicopterAIController>().enabled);
				Assert.False(helis[i].GetComponent<HelicopterUserControl>().enabled);
			}
			Assert.Equal(new[] { "helicopter,1,True", "helicopter,2,True", "helicopter,3,True" }, h.Texts("updateModelStatus"));

			// halfway round: the loop's points past take-off are all at least 18 m up
			PlayerLoop.Step(3000);
			Assert.All(helis, x => Assert.True(x.transform.position.y > 18, x.transform.position.ToString()));
			// past the loop's landing point (17) each one flies back down onto its own pad
			PlayerLoop.Step(3600);
			for (int i = 0; i < 3; i++)
			{
				Assert.True(helis[i].GetComponent<HelicopterAIController>().getLanding());
				Assert.True((helis[i].transform.position - pads[i]).magnitude <= 0.05f, helis[i].transform.position.ToString());
			}

			h.Send("delHeliFormationMode", "", 0);
			Assert.Equal(new[] { "helicopter,1,False", "helicopter,2,False", "helicopter,3,False" }, h.Texts("updateModelStatus").Skip(3));
			Assert.All(helis, x => Assert.False(x.GetComponent<HelicopterAIController>().enabled));
			Assert.All(helis, x => Assert.True(x.GetComponent<HelicopterUserControl>().enabled));
			// the routes, targets and pads go with the formation: the helicopters (6 objects
			// each) are all that it leaves
			Assert.Equal(before + 3 * 6, SceneCount());

			// outside a prepared scene, with no helicopter in the slot, they are made anew
			h.Send("switchModel", "1,0");
			h.Send("setHeliFormationMode", "1,helicopter;2", 0);
			Assert.Equal(2, Objects(h).Length);
			Assert.All(Objects(h), x => Assert.True(x.GetComponent<HelicopterAIController>().enabled));
		}
	}

	[Fact]
	public void PlaneFormationTakesOffFliesLapsAndLandsOnItsPads()
	{
		using (var h = new Harness())
		{
			h.Load("plane");
			h.Send("setPlaneFormationMode", "2,plane;2;plane;1", 0);
			GameObject[] jets = Objects(h);
			// Jets 25 long and 15 wide, 20 apart in a row, rows 40 apart: formation 90 long, 50
			// wide. Row 0 at olp 12.5, owp 7.5 and 42.5; row 1 centred at olp 77.5, owp 25.
			// Pad = forward * 50 - right * 5 - forward * owp - right * olp.
			Vector3[] pads = { new Vector3(-17.5f, 0, 42.5f), new Vector3(-17.5f, 0, 7.5f), new Vector3(-82.5f, 0, 25) };
			for (int i = 0; i < 3; i++)
			{
				Near(pads[i].x, pads[i].y, pads[i].z, jets[i].transform.position);
				Assert.True(jets[i].GetComponent<AeroplaneAiControl>().enabled);
				Assert.False(jets[i].GetComponent<AeroplaneUserControl4Axis>().enabled);
			}
			AssertText("plane,0,-17.5,0,42.5,0,90,0", h.Texts("updateModelTransform").Single());
			Assert.Equal(new[] { "plane,0,True", "plane,1,True", "plane,2,True" }, h.Texts("updateModelStatus"));
			// each jet ahead of its row's last loses 1.25/40 of the max engine power (40) per place
			Assert.Equal(new[] { -1.25f, 0, 0 }, jets.Select(j => j.GetComponent<AeroplaneController>().maxEnginePowerOffset));

			PlayerLoop.Step(1000);
			Assert.All(jets, j => Assert.True(j.GetComponent<AeroplaneAiControl>().getTakenOff()));
			// they land on the lap after every jet has finished one
			PlayerLoop.Step(7500);
			for (int i = 0; i < 3; i++)
			{
				Assert.True(jets[i].GetComponent<AeroplaneAiControl>().getLanding());
				Assert.True((jets[i].transform.position - pads[i]).magnitude <= 0.05f, jets[i].transform.position.ToString());
			}

			h.Send("delPlaneFormationMode", "", 0);
			Assert.Equal(new[] { "plane,0,False", "plane,1,False", "plane,2,False" }, h.Texts("updateModelStatus").Skip(3));
			Assert.All(jets, j => Assert.False(j.GetComponent<AeroplaneAiControl>().enabled));
			Assert.All(jets, j => Assert.True(j.GetComponent<AeroplaneUserControl4Axis>().enabled));

			// Three rows of one, made anew in an empty slot. After 3810 frames the first row is
			// 20.14 along its loop and the second 0.11 behind it: neither too close (0.1) nor
			// lagging (0.25), so the second keeps full power.
			h.Send("switchModel", "1,0");
			h.Send("setPlaneFormationMode", "3,plane;1;plane;1;plane;1", 0);
			jets = Objects(h);
			Assert.Equal(3, jets.Length);
			PlayerLoop.Step(3810);
			Assert.Equal(1f, jets[1].GetComponent<AeroplaneController>().enginePowerRatio);
		}
	}

	[Fact]
	public void ArrayListFollowersCloseUpBehindTheLeaderTheUserDrives()
	{
		using (var h = new Harness())
		{
			h.Load("tank");
			h.Load("car");
			h.Load("horse");
			h.Send("setArrayListMode", "3,tank;car;car", 0);
			GameObject[] o = Objects(h);
			GameObject tank = o[0], car = o[1], horse = o[2], car2 = o[3];
			Assert.Equal("False", h.Last("switchModelButtonFromUnity"));
			Assert.Equal("3,tank;car;car", h.Last("startOneInArrayListModeFromUnity"));
			// The row starts 8 m ahead of the camera and runs along +x, 4 m between members: the
			// tank (10 long) centred at 5, the cars (4.5) at 16.25 and 24.75, all facing back (270).
			AssertTexts(new[] { "tank,0,5,0,8,0,270,0", "car,1,16.25,0,8,0,270,0" }, h.Texts("updateModelTransform"));
			AssertText("car,24.75,0,8,0,270,0,False,False", h.Last("setCurrentModel"));
			// what is not in the row is moved 100 m back, out of its way
			Near(0, 0, 1.1547005f - 100, horse.transform.position);
			TankUserController driven = tank.GetComponent<TankUserController>();
			Assert.True((bool)Field(driven, "engineOn"));

			// A follower drives at its leader until within its stopping distance, 2 m plus the car's
			// length of 4.5; it overshoots that by less than one frame's step (8 m/s: 0.16 m).
			PlayerLoop.Step(60);
			Near(5, 0, 8, tank.transform.position);
			Assert.InRange(car.transform.position.x - 5, 6.5f - 0.16f, 6.5f);
			Assert.InRange(car2.transform.position.x - car.transform.position.x, 6.5f - 0.16f, 6.5f);
			Assert.Equal(8, car2.transform.position.z, 3);

			h.Send("delArrayListMode", "", 0);
			AssertText("tank,0,5,0,8,0,270,0", h.Last("updateModelTransform"));
			Assert.False((bool)Field(driven, "engineOn"));
			Assert.False(car2.GetComponent<CarAIControl>().enabled);
			Assert.True(car2.GetComponent<CarUserControl>().enabled);
			// the leader moved by hand: its follower no longer comes after it
			Vector3 stopped = car.transform.position;
			tank.transform.position = new Vector3(-20, 0, 8);
			PlayerLoop.Step(10);
			Assert.Equal(stopped, car.transform.position);

			// a slot with a tank and no car: the row is made of new cars, and its end hands the
			// second back to the user
			h.Send("switchModel", "1,0");
			h.Load("tank");
			h.Send("setArrayListMode", "2,car;car", 0);
			GameObject[] row = Objects(h).Skip(1).ToArray();
			Near(2.25f, 0, 8, row[0].transform.position);
			Near(10.75f, 0, 8, row[1].transform.position);
			h.Send("delArrayListMode", "", 0);
			Assert.False(row[1].GetComponent<CarAIControl>().enabled);
			Assert.True(row[1].GetComponent<CarUserControl>().enabled);
		}
	}

	[Fact]
	public void AutomaticAnimalGroupRunsAsAHerdBehindItsHead()
	{
		using (var h = new Harness())
		{
			h.Load("horse");
			h.Send("setAnimalGroupMode", "4;1;true,horse", 0);
			GameObject[] herd = Objects(h);
			// the head (the loaded horse) half a member count ahead, 2 m, facing right (90)
			AssertText("horse,0,0,0,2,0,90,0", h.Texts("updateModelTransform").Single());
			Assert.Equal(new[] { "horse,0,True", "horse,1,True", "horse,2,True", "horse,3,True" }, h.Texts("updateModelStatus"));
			Assert.Empty(h.Texts("switchModelButtonFromUnity"));
			Assert.Equal(Vector3.one, herd[0].transform.localScale);
			foreach (GameObject horse in herd.Skip(1))
			{
				// the others within 4 m (the count) of a point 4 m ahead, each scaled 0.85 to 1.1
				Assert.InRange((horse.transform.position - new Vector3(0, 0, 4)).magnitude, 0, 4);
				Assert.InRange(horse.transform.localScale.x, 0.85f, 1.1f);
			}
			Assert.All(herd, x => Assert.True(x.GetComponent<AnimalAIControl>().enabled));
			Assert.All(herd, x => Assert.False(x.GetComponent<AnimalUserControl>().enabled));

			// the head runs off toward the others, who see it moving and follow, keeping within
			// their 20 m sighting range of it; a follower's point behind its leader is moved, not
			// made anew each frame
			PlayerLoop.Step(500);
			int objects = SceneCount();
			PlayerLoop.Step(100);
			Assert.InRange(SceneCount() - objects, 0, 3);
			Vector3 head = herd[0].transform.position;
			Assert.True((head - new Vector3(0, 0, 2)).magnitude > 20, head.ToString());
			foreach (GameObject horse in herd.Skip(1))
			{
				Assert.InRange((horse.transform.position - head).magnitude, 0, 20);
				Assert.True(horse.GetComponent<Rigidbody>().velocity.magnitude > 0.5f);
			}

			h.Send("delAnimalGroupMode", null, 0);
			Assert.Equal(new[] { "horse,0,False", "horse,1,False", "horse,2,False", "horse,3,False" }, h.Texts("updateModelStatus").Skip(4));
			Assert.All(herd, x => Assert.False(x.GetComponent<AnimalAIControl>().enabled));
			Assert.All(herd, x => Assert.True(x.GetComponent<AnimalUserControl>().enabled));
			Vector3[] stopped = herd.Select(x => x.transform.position).ToArray();
			PlayerLoop.Step(10);
			Assert.Equal(stopped, herd.Select(x => x.transform.position));

			// a plain animal model, with no riding flags, runs in a group too
			string pony = Path.Combine(h.data, "pony");
			Directory.CreateDirectory(pony);
			File.WriteAllText(Path.Combine(pony, "pony.xml"), File.ReadAllText(Path.Combine(h.data, "horse", "horse.xml"))
				.Replace("horse", "pony").Replace(" animaldriving=\"true\" aianimaldriving=\"true\"", ""));
			File.Copy(Path.Combine(h.data, "horse", "horse.assetbundle"), Path.Combine(pony, "pony.assetbundle"));
			h.Load("pony");
			h.Send("setAnimalGroupMode", "2;1;true,pony", 0);
			GameObject[] ponies = Objects(h).Skip(4).ToArray();
			Assert.Equal(2, ponies.Length);
			Assert.All(ponies, x => Assert.False(x.GetComponent<AnimalUserControl>().enabled));
		}
	}

	// A multi-plane animal-group set: the herd is laid out from the set's camera location and
	// plane height, on the deck 4 m up.
	const string HerdSet = @"<?xml version=""1.0"" encoding=""utf-8""?>
<arscenes load=""1"">
  <arscene scenename=""Herd"" des=""Horses on a deck"" mode=""animalgroup"" multiplane=""True"">
    <multiplaneobject modelname=""building"" x=""0"" y=""0"" z=""10"" r1=""0"" r2=""0"" r3=""0"" role=""empty"" />
    <initlocation cx=""0"" cy=""5.5"" cz=""0"" cr1=""0"" cr2=""0"" cr3=""0"" planeheight=""4"" />
    <animalgroup>3;1;true,horse</animalgroup>
  </arscene>
</arscenes>";

	[Fact]
	public void AnimalGroupInAMultiPlaneSceneStandsOnTheSetsPlane()
	{
		using (var h = new Harness())
		{
			string dir = Path.Combine(h.data, "ARCarShow_LocalScenes", "herd");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "herd.xml"), HerdSet);
			h.Send("dynamicLoadSceneSet", "Herd,Horses on a deck,herd,0,Local", 40);
			Assert.Equal("3;1;true,horse", h.Last("startAnimalGroupModeFromUnity"));
			h.Send("setAnimalGroupModeInScene", "3;1;true,horse", 0);
			Assert.Equal(new[] { "horse,1,True", "horse,2,True", "horse,3,True" }, h.Texts("updateModelStatus"));
			GameObject[] herd = Objects(h).Skip(1).ToArray();
			Assert.All(herd, x => Assert.Equal(4, x.transform.position.y, 4));
			Assert.All(herd, x => Assert.True(x.GetComponent<AnimalAIControl>().enabled));
		}
	}

	[Fact]
	public void FpsViewMountsOnTheModelsFrontOrBackTargetAndResizes()
	{
		using (var h = new Harness())
		{
			h.Load("car");
			GameObject car = Harness.Find("SportsCar");
			GameObject fps = GameObject.Find("/FPS Camera");
			FPSCamera oper = fps.GetComponent<FPSCamera>();
			Camera view = fps.GetComponentInChildren<Camera>();
			AudioListener listener = fps.GetComponentInChildren<AudioListener>();
			Rect full = new Rect(0, 0, 1, 1);

			h.Send("setFPSCamera", "0,0,1,1");
			Assert.Equal(full, view.rect);
			Assert.False(oper.smallSize);
			Assert.False(view.enabled);
			h.Send("openFPSCamera", "0,1");
			Assert.Same(car.transform.Find("CameraTarget"), fps.transform.parent);
			Near(0, 0, 1.1547005f, fps.transform.position);
			Assert.True(view.enabled && listener.enabled);
			// "horizontal,vertical": yaw 30, pitch 10
			h.Send("changeFPSViewRotation", "30,10");
			Angles(10, 30, 0, fps.transform.localEulerAngles);
			h.Send("openFPSCamera", "0,2");
			Assert.Same(car.transform.Find("BackCameraTarget"), fps.transform.parent);
			Angles(0, 0, 0, fps.transform.localEulerAngles);

			// the inset: a quarter of the screen, without sound, and its view does not turn
			h.Send("changeFPSViewSize", "");
			Assert.Equal(new Rect(0.67f, 0.6f, 0.25f, 0.25f), view.rect);
			Assert.True(oper.smallSize);
			Assert.True(view.enabled);
			Assert.False(listener.enabled);
			h.Send("changeFPSViewRotation", "30,10");
			Angles(0, 0, 0, fps.transform.localEulerAngles);
			h.Send("changeFPSViewSize", "");
			Assert.Equal(full, view.rect);
			Assert.True(listener.enabled);

			h.Send("closeFPSCamera");
			Assert.Null(fps.transform.parent);
			Near(0, 0, 0, fps.transform.position);
			Assert.False(view.enabled || listener.enabled);
		}
	}

	[Fact]
	public void MiniMapFollowsTheDrivenModelWhileTheFpsViewFillsTheScreenAndZooms()
	{
		using (var h = new Harness())
		{
			h.Load("helicopter");
			GameObject heli = Harness.Find("Heli");
			GameObject map = GameObject.Find("/MiniMapCamera");
			Camera mapView = map.GetComponent<Camera>();
			Transform icon = GameObject.Find("/ARCameraIcon").transform;
			h.Send("setHelicopterDrivingObject", "0");
			h.Send("setFPSCamera", "0,0,1,1");
			h.Send("openFPSCamera", "0,1");
			h.Send("openMiniMapCamera", "");
			Assert.True(mapView.enabled);
			// forward at 10 m/s: the map keeps over the helicopter, at its own height
			h.Send("setHelicopterMove", "0,1,0,0");
			Near(0, 0, 1.1547005f + 3, heli.transform.position);
			Near(0, 0, 1.1547005f + 3, map.transform.position);

			// the camera's size 5 and the icon's scale 1 grow and shrink together, not below the start
			h.Send("changeMiniMapCamera", "big");
			Assert.Equal(10f, mapView.orthographicSize);
			Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), icon.localScale);
			h.Send("changeMiniMapCamera", "small");
			h.Send("changeMiniMapCamera", "small");
			Assert.Equal(5f, mapView.orthographicSize);
			Assert.Equal(Vector3.one, icon.localScale);

			// with the FPS view in its inset the map looks down on the origin
			h.Send("changeFPSViewSize", "");
			Near(0, 0, 0, map.transform.position);
			h.Send("closeMiniMapCamera", "");
			Assert.False(mapView.enabled);
		}
	}

	[Fact]
	public void SpotlightOfTheArCameraOrOfTheFullScreenFpsView()
	{
		using (var h = new Harness())
		{
			GameObject spot = h.arCamera.transform.Find("Spotlight").gameObject;
			GameObject fpsSpot = GameObject.Find("/FPS Camera").transform.Find("Spotlight2").gameObject;
			h.Send("setSpotLight", "open");
			Assert.True(spot.activeSelf);
			h.Send("setSpotLight", "close");
			Assert.False(spot.activeSelf);

			h.Load("car");
			h.Send("setFPSCamera", "0,0,1,1");
			h.Send("openFPSCamera", "0,1");
			h.Send("setSpotLight", "open");
			Assert.True(fpsSpot.activeSelf);
			Assert.False(spot.activeSelf);
			// the inset leaves the light to the AR camera
			h.Send("changeFPSViewSize", "");
			h.Send("setSpotLight", "open");
			Assert.True(spot.activeSelf);
			h.Send("changeFPSViewSize", "");
			h.Send("setSpotLight", "close");
			Assert.False(fpsSpot.activeSelf);
			Assert.True(spot.activeSelf);
		}
	}

	[Fact]
	public void SlamShiftsTheSceneReportsThePoseAndRotatesItBackOnEnd()
	{
		using (var h = new Harness())
		{
			PositionalDeviceTracker device = TrackerManager.Instance.GetTracker<PositionalDeviceTracker>();
			SmartTerrain terrain = TrackerManager.Instance.GetTracker<SmartTerrain>();
			h.Load("car");
			GameObject car = Harness.Find("SportsCar");
			// "x,z,y": the camera at (2,1.5,3)
			h.Send("setPosition", "2,3,1.5");
			h.Send("startSlam");
			Assert.True(device.IsActive && terrain.IsActive);
			// the scene moves by minus the camera's offset from the Plane Finder at the origin
			Near(-2, 0, 1.1547005f - 3, car.transform.position);
			int rotations = h.Texts("setSlamRotation").Count;
			Assert.Equal(Enumerable.Repeat("2,1.5,3,0,0,0", 15), h.Texts("setSlamTransform"));

			// fly mode: no device tracking and no pose to the app
			h.Send("setFlyMode");
			Assert.False(device.IsActive);
			Assert.True(terrain.IsActive);
			Assert.Equal(15, h.Texts("setSlamTransform").Count);
			h.Send("endFlyMode");
			Assert.True(device.IsActive);
			Assert.Equal(30, h.Texts("setSlamTransform").Count);
			// a device whose locale writes a decimal comma still sends six numbers
			InCommaCulture(() => PlayerLoop.Step(1));
			Assert.Equal("2,1.5,3,0,0,0", h.Last("setSlamTransform"));

			h.Send("stopSlam");
			Assert.False(device.IsActive || terrain.IsActive);
			// "x,z,y,xdiff,zdiff,angle": the stored place (0,0,1.1547) turns 90° about y (x to z),
			// and the camera goes to (1 + 0.5, 2 + 0.5) turned the same way: (-2.5, 1.5)
			int transforms = h.Texts("setSlamTransform").Count;
			h.Send("endSlam", "1,2,0,0.5,0.5,90");
			Near(-1.1547005f, 0, 0, car.transform.position);
			Angles(0, -90, 0, car.transform.eulerAngles);
			AssertText("car,0,-1.1547005,0,0,0,-90,0", h.Last("updateModelTransform"));
			Near(-2.5f, 1.5f, 1.5f, h.arCamera.transform.position);
			Assert.Equal(transforms, h.Texts("setSlamTransform").Count);
			Assert.Equal(rotations + 15, h.Texts("setSlamRotation").Count);

			// a model stored on the turning axis stays where it is
			h.Load("car", "0,0,2,0,90");
			GameObject onAxis = Objects(h)[1];
			h.Send("startSlam");
			h.Send("stopSlam");
			h.Send("endSlam", "0,0,0,0,0,90");
			Near(0, 0, 0, onAxis.transform.position);
			AssertText("car,1,0,0,0,0,-90,0", h.Last("updateModelTransform"));
		}
	}

	[Fact]
	public void ScreenshotWritesAnImageUnderTheDataFolder()
	{
		using (var h = new Harness())
		{
			h.Send("getScreenShot", "shots/view.png");
			byte[] png = File.ReadAllBytes(Path.Combine(h.data, "shots", "view.png"));
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
		}
	}

	[Fact]
	public void DirectionalLightTakesItsRotation()
	{
		using (var h = new Harness())
		{
			GameObject.Find("Directional Light").SendMessage("setRotation", "10,20,30");
			PlayerLoop.Step(15);
			Angles(10, 20, 30, GameObject.Find("Directional Light").transform.eulerAngles);
			Angles(0, 0, 0, h.arCamera.transform.eulerAngles);
			// the app writes a decimal point whatever the device's locale
			InCommaCulture(() => GameObject.Find("Directional Light").SendMessage("setRotation", "10.5,20,30"));
			Angles(10.5f, 20, 30, GameObject.Find("Directional Light").transform.eulerAngles);
		}
	}

	static GameObject[] Objects(Harness h) =>
		h.arCamera.GetComponent<CameraCSharp>().getObjList().Select(o => o.instanceObject).ToArray();





	// Positions here run to 150 m, past what a float keeps to 1e-4.
	static void Near(float x, float y, float z, Vector3 v)
	{
		Assert.True(Math.Abs(v.x - x) < 1e-3 && Math.Abs(v.y - y) < 1e-3 && Math.Abs(v.z - z) < 1e-3,
			"expected (" + x + ", " + y + ", " + z + "), got " + v);
	}

	static void AssertTexts(string[] expected, System.Collections.Generic.List<string> actual)
	{
		Assert.Equal(expected.Length, actual.Count);
		for (int i = 0; i < expected.Length; i++)
			AssertText(expected[i], actual[i]);
	}
}
