/*
 * Drives the AR camera script through a Harness the way the host app would. Each test sends named
 * messages with a text argument and, where a number follows, that many frames to run. It then
 * checks the scene (transforms, renderers, animator, projection matrix, saved XML) and the texts
 * the script reported back, read by call name with Texts and Last or in order from calls. Places,
 * angles and clip times are traced from the message arguments to the expected numbers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using UnityEngine;
using UnityStandardAssets.Vehicles.Car;
using Vuforia;
using Xunit;
using static Harness;

// Models load with the harness's place "0,0,2,0,60": tan(90° - 60°) * 2 = 1.1547005 m
// ahead of the camera (at 0,1.5,0) on +z, facing +z.
public class CameraJobTests
{
	/// <summary>
	/// The focus text when no model holds the focus; it is compared whole, so all three fields must
	/// match.
	/// </summary>
	const string Unfocused = "-1,False,0";
	// index 0, span, light, animation status {0}, then the seven driving flags
	const string Car0 = "0,False,False,{0},False,False,False,False,False,False,False";

	/// <summary>
	/// Nothing is sent, so every check rests on what building the harness already ran: one SLAM
	/// report and every helper object hidden.
	/// </summary>
	[Fact]
	public void StartUpReportsSlamAndHidesTheHelpers()
	{
		using (var h = new Harness())
		{
			CameraCSharp cam = h.arCamera.GetComponent<CameraCSharp>();
			Assert.Equal("true", h.Texts("setSlamSupported").Single());
			Assert.False(cam.obj1.activeSelf || cam.obj2.activeSelf || cam.obj3.activeSelf);
			Assert.False(h.arCamera.transform.Find("Spotlight").gameObject.activeSelf);
			Assert.False(GameObject.Find("/FPS Camera").transform.Find("Spotlight2").gameObject.activeSelf);
			Assert.False(GameObject.Find("/MiniMapCamera").GetComponent<Camera>().enabled);
			Transform weapons = h.arCamera.transform.Find("Weapons");
			// The count is checked first because Assert.All passes on an empty list, which would
			// let missing weapons slip through.
			Assert.Equal(2, weapons.childCount);
			Assert.All(weapons.Cast<Transform>(), w => Assert.False(w.gameObject.activeSelf));
		}
	}

	[Fact]
	public void CameraPoseFromTheApp()
	{
		using (var h = new Harness())
		{
			Transform cam = h.arCamera.transform;
			h.Send("setInitHeight", "1.2");
			Assert.Equal(1.2f, GameObject.Find("/Plane Finder").GetComponent<PlaneFinderBehaviour>().Height);
			// The camera lands at x 3, z 4 and y 1.2 + 0.5 = 1.7, the init height plus the first
			// field.
			h.Send("setPlaneHeight", "0.5,3,4");
			Near(3, 1.7f, 4, cam.position);
			// "x,z,y"
			h.Send("setPosition", "1,2,3");
			Near(1, 3, 2, cam.position);
			// Only y changes; x 1 and z 2 from setPosition stay.
			h.Send("setHeight", "0.8");
			Near(1, 0.8f, 2, cam.position);

			// the second field plus the offset is the pitch, the third the roll; the first (yaw) is
			// not applied, Update keeps the camera's own yaw (0)
			h.Send("setPitchOffset", "5");
			h.Send("setRotation", "10,20,30");
			Angles(25, 0, 30, cam.eulerAngles);
			// The rotation echoed to the app is split on commas and parsed with the invariant
			// culture, and it must equal the camera's own angles.
			float[] sent = h.Last("setSlamRotation").Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
			Angles(25, 0, 30, new Vector3(sent[0], sent[1], sent[2]));
			// "w,x,y,z": cos 15°, sin 15° is 30° about the app's y axis, which is Unity's z
			h.Send("setRotationQuaternion", "0.9659258,0,0.258819,0");
			// The quaternion is a pure 30° roll, so the earlier 25° pitch is replaced, not kept.
			Angles(0, 0, 30, cam.eulerAngles);
			// The test expects one setSlamRotation for each frame run so far, so the count must
			// equal the frame counter.
			Assert.Equal(Time.frameCount, h.Texts("setSlamRotation").Count);
		}
	}

	[Fact]
	public void DebugOutputFieldOfViewAndProjectionFix()
	{
		using (var h = new Harness())
		{
			// Without the debug flag, the print sends nothing.
			h.Send("PrintCameraParameterToAndroid");
			Assert.Empty(h.Texts("displayDataFromUnity"));
			h.Send("isShowDebugToAndroid", "true");
			h.Send("PrintCameraParameterToAndroid");
			var texts = h.Texts("displayDataFromUnity");
			// One line of camera settings, then the projection matrix row by row.
			Assert.Equal(2, texts.Count);
			// a 1920x1080 screen; 1 / tan(60° / 2) = 1.7320508
			Assert.Equal("Camera aspect is 1.7777778, fov is 60, far is 1000, near is 0.3, pitch is0", texts[0]);
			Assert.StartsWith("Camera 00-03 is ", texts[1]);
			Assert.Contains("\n10-13 is 0,1.7320508,0,0\n", texts[1]);
			// The last row 0,0,-1,0 is the perspective row that puts -z into w.
			Assert.EndsWith("\n30-33 is 0,0,-1,0", texts[1]);

			// setFOV must reach the fov value of both the camera script and the projection fix.
			h.Send("setFOV", "20");
			Assert.Equal(20f, Field(h.arCamera.GetComponent<CameraCSharp>(), "fov"));
			Assert.Equal(20f, Field(h.arCamera.GetComponent<FixProjectionMatrix>(), "fov"));

			Camera camera = h.arCamera.GetComponent<Camera>();
			Matrix4x4 m = camera.projectionMatrix;
			// Two entries below 1e-6 in size and one above it show which tiny off-diagonal values
			// the fix clears.
			m.m01 = 5e-7f;
			m.m10 = -9e-7f;
			m.m02 = 2e-6f;
			camera.projectionMatrix = m;
			h.arCamera.GetComponent<FixProjectionMatrix>().OnVideoBackgroundConfigChanged();
			m = camera.projectionMatrix;
			// 5e-7 and -9e-7 come back as 0 while 2e-6 is kept, so the cut-off lies between 9e-7
			// and 2e-6; m11 keeps the 60° value 1.7320508 even after setFOV 20.
			Assert.Equal(0f, m.m01);
			Assert.Equal(0f, m.m10);
			Assert.Equal(2e-6f, m.m02);
			Assert.Equal(1.7320508f, m.m11);
		}
	}

	[Fact]
	public void LoadAModel()
	{
		using (var h = new Harness())
		{
			h.Load("car");
			// Progress runs from 0 at the start of the load to 1 when it ends.
			Assert.Equal("0", h.Texts("setLoadProgess").First());
			Assert.Equal("1", h.Last("setLoadProgess"));
			Assert.Equal("car,True,3,0,0,3,0,0,0,True,False,True,False,empty,True,False,False,False,False,car,True,False,False,False,True,False,False,False,4.5,1.8,1.4,1,False,False,False,False,False,False,False",
				h.Texts("setModelInfo").Single());
			// The fields are the name, x 0, y 0, z 1.1547005, three angles, then two flags.
			Assert.Equal("car,0,0,1.1547005,0,0,0,False,False", h.Texts("setCurrentModel").Single());
			GameObject car = Harness.Find("SportsCar");
			Near(0, 0, 1.1547005f, car.transform.position);
			Assert.NotNull(car.GetComponent<CarUserControl>());
			Assert.NotNull(car.transform.Find("Body").GetComponent<Renderer>());

			// the loaded car is kept: the second is placed at once, without a frame
			car.name = "first car";
			int progress = h.Texts("setLoadProgess").Count;
			// The fields are the name, bundle version 0, then the place 1,0,2,0,60. The leading 1
			// moves the car to x 1, while 2 and 60 still give z 1.1547005, and 0 frames are run.
			h.Send("dynamicLoadModel", "car,0,1,0,2,0,60", 0);
			// Skip keeps only this load's reports: a lone 1 with no 0, since the kept car needs no
			// loading.
			Assert.Equal(new[] { "1" }, h.Texts("setLoadProgess").Skip(progress));
			Assert.Equal("car,1,0,1.1547005,0,0,0,False,False", h.Last("setCurrentModel"));
			Near(1, 0, 1.1547005f, Harness.Find("SportsCar").transform.position);
			// Model info is reported once per model, not once per placed copy.
			Assert.Single(h.Texts("setModelInfo"));

			// a bundle version that is not on the device: the load ends, reported done, with no
			// model; once the bundle is there, the same model loads
			h.Send("dynamicLoadModel", "tank,9,0,0,2,0,60", 20);
			Assert.Equal("1", h.Last("setLoadProgess"));
			progress = h.Texts("setLoadProgess").Count;
			// Five more frames add no progress, so the failed load has ended and not stalled.
			PlayerLoop.Step(5);
			Assert.Equal(progress, h.Texts("setLoadProgess").Count);
			Assert.Null(Harness.Find("Tank"));
			// Version 9 is looked up as tank_9.assetbundle, so this copy makes that version exist.
			File.Copy(Path.Combine(h.data, "tank", "tank.assetbundle"), Path.Combine(h.data, "tank", "tank_9.assetbundle"));
			h.Send("dynamicLoadModel", "tank,9,0,0,2,0,60", 20);
			Assert.StartsWith("tank,", h.Last("setModelInfo"));
			Assert.NotNull(Harness.Find("Tank"));
		}
	}

	[Fact]
	public void UnloadAModel()
	{
		using (var h = new Harness())
		{
			h.Load("car");
			h.Load("car");
			// No tank is loaded, so this unload reports nothing.
			h.Send("dynamicUnloadModel", "tank,1");
			Assert.Empty(h.Texts("removeCurrentModel"));
			h.Send("dynamicUnloadModel", "car,1");
			Assert.Equal(new[] { "car,1" }, h.Texts("removeCurrentModel"));
			// Removing one of two cars drops only that copy; the model's info and the other car
			// stay.
			Assert.Empty(h.Texts("removeModelInfo"));
			Assert.NotNull(Harness.Find("SportsCar"));
			h.Send("dynamicUnloadModel", "car,0");
			Assert.Equal(new[] { "car,1", "car,0" }, h.Texts("removeCurrentModel"));
			// With the last copy gone, the model's info is removed as well.
			Assert.Equal("car", h.Texts("removeModelInfo").Single());
			Assert.Null(Harness.Find("SportsCar"));
		}
	}

	[Fact]
	public void FocusGoesToTheModelInView()
	{
		using (var h = new Harness())
		{
			// Reported once at start, before any model exists.
			Assert.Equal(new[] { Unfocused }, h.Texts("setFocusObject"));
			h.Load("car");
			Assert.Equal(string.Format(Car0, 0), h.Last("setFocusObject"));
			// at z 10 the whole car (z up to 1.1547 + 4.5) is behind the camera
			h.Send("setPosition", "0,10,1.5", 11);
			Assert.Equal(Unfocused, h.Last("setFocusObject"));
			// Start, load and move give three reports; the 11 frames of the move add no repeats,
			// so the focus is reported only when it changes.
			Assert.Equal(3, h.Texts("setFocusObject").Count);
		}
	}

	[Fact]
	public void GestureMovesAndTurnsAnUnfixedModelOnly()
	{
		using (var h = new Harness())
		{
			h.Load("car");
			Transform car = Harness.Find("SportsCar").transform;
			h.Send("changeObjectPos", "0.5,90");
			// A loaded model starts fixed, so the gesture is ignored and nothing is reported.
			Assert.Empty(h.Texts("updateModelTransform"));
			h.Send("unfixedModel");
			// a step of 0.5 * sqrt(1.1547005 m from the camera) = 0.537285 towards +x (90°)
			h.Send("changeObjectPos", "0.5,90");
			h.Send("changeObjectRot", "30");
			// The fields are name, index, x, y, z and three angles; the turn adds 30 to the second
			// angle, the one about y.
			Assert.Equal(new[] { "car,0,0.537285,0,1.1547005,0,0,0", "car,0,0.537285,0,1.1547005,0,30,0" },
				h.Texts("updateModelTransform"));
			Near(0.537285f, 0, 1.1547005f, car.position);
			Angles(0, 30, 0, car.eulerAngles);

			// a nearer car, on its anchor, takes the focus and the gesture; the first is pinned
			h.Load("car", "0,0.5,2,0,90");
			// The car just loaded sits at z tan(90° - 90°) * 2 = 0, nearer than the first at
			// 1.1547005, so unfixing now picks it.
			h.Send("unfixedModel");
			var objs = h.arCamera.GetComponent<CameraCSharp>().getObjList();
			// Unfixing again moved the gesture to the new focus and pinned the first car.
			Assert.True(objs[0].isFixed);
			Assert.False(objs[1].isFixed);

			h.Send("fixedModel");
			h.Send("changeObjectPos", "0.5,90");
			h.Send("changeObjectRot", "30");
			// Once fixed, gestures add no report and leave the first car where it was.
			Assert.Equal(2, h.Texts("updateModelTransform").Count);
			Near(0.537285f, 0, 1.1547005f, car.position);
			Angles(0, 30, 0, car.eulerAngles);
		}
	}

	[Fact]
	public void AnimateTheFocusedModel()
	{
		using (var h = new Harness())
		{
			h.Load("car");
			Animator animator = Harness.Find("SportsCar").GetComponent<Animator>();
			h.Send("setAnimationSpeed", "2");
			h.Send("startObjectAnimation");
			// Start alone does not play: the speed and the clip time stay 0.
			Assert.Equal(0f, animator.speed);
			Assert.Equal(0f, Clip(animator));

			// backwards from the clip's end, 2 * 0.02 a frame: 5 frames give 0.8, 25 reach 0
			h.Send("setAnimationDirectionRight");
			h.Send("resumeObjectAnimation", null, 5);
			Assert.Equal(0.8f, Clip(animator), 4);
			Assert.Empty(h.Texts("upFocusObject"));
			// From 0.8, another 20 frames reach 0; only then, and once, is the end reported with
			// status 0.
			PlayerLoop.Step(35);
			Assert.Equal(string.Format(Car0, 0), h.Texts("upFocusObject").Single());

			h.Send("setAnimationDirectionLeft");
			h.Send("resumeObjectAnimation", null, 5);
			// Now forwards from 0: 5 frames of 0.04 give 0.2.
			Assert.Equal(0.2f, Clip(animator), 4);
			h.Send("pauseObjectAnimation", null, 5);
			Assert.Equal(0f, animator.speed);
			// Pausing holds both speed 0 and the clip time.
			Assert.Equal(0.2f, Clip(animator), 4);
			h.Send("resumeObjectAnimation", null, 40);
			// From 0.2, the end at 1 takes (1 - 0.2) / 0.04 = 20 of the 40 frames, and it is
			// reported with status 2.
			Assert.Equal(new[] { string.Format(Car0, 0), string.Format(Car0, 2) }, h.Texts("upFocusObject"));

			h.Send("stopObjectAnimation", null, 1);
			Assert.Equal(0f, animator.speed);
			// Stopping sets speed 0 and leaves the clip at its end, 1.
			Assert.Equal(1f, Clip(animator));
		}
	}

	[Fact]
	public void ExplodeAndMergeParts()
	{
		using (var h = new Harness())
		{
			h.Load("plane");
			Transform jet = Harness.Find("Jet").transform;
			h.Send("spanCurModelObj");
			h.Send("spanCurModelObj");
			// Offsets after two spans; the undercarriage does not move.
			Near(4, 0, 0, jet.Find("Jet_cockpit_0").localPosition);
			Near(0, 0, 5, jet.Find("Jet_lod0_engine_0").localPosition);
			Near(-4, 0, 0, jet.Find("Jet_lod0_fuselage").localPosition);
			Near(-4, 0, 0, jet.Find("Jet_lod0_wings").localPosition);
			Near(0, 0, 0, jet.Find("Jet_lod0_undercarriage").localPosition);
			h.Send("mergeCurModelObj");
			h.Send("mergeCurModelObj");
			// Two merges bring every part back to local zero, including the parts not checked
			// above.
			Assert.All(jet.Cast<Transform>(), part => Near(0, 0, 0, part.localPosition));
		}
	}

	[Fact]
	public void ColourStepsThroughThePane()
	{
		using (var h = new Harness())
		{
			h.Load("car");
			Transform car = Harness.Find("SportsCar").transform;
			Renderer body = car.Find("Body").GetComponent<Renderer>();
			// the pane is own, red, blue, black; red is Resources/Materials/red.mat
			h.Send("changeModelColor", "up");
			// One step up from the model's own colour gives red.
			Assert.Equal(new Color(1, 0, 0, 1), body.sharedMaterial.color);
			// The name shows an instance of the body's own material, recoloured, and not red.mat
			// itself.
			Assert.Equal("Body (Instance)", body.sharedMaterial.name);
			h.Send("changeModelColor", "down");
			Assert.Equal(Color.white, body.sharedMaterial.color);
			// One step down gives the model's own colours again, on the glass too.
			Assert.Equal(Color.white, car.Find("Glass").GetComponent<Renderer>().sharedMaterial.color);
		}
	}

	[Fact]
	public void MultiPlaneModelAndElevator()
	{
		using (var h = new Harness())
		{
			h.Load("building");
			// The building stands at z 10, not at the 1.1547005 the default place gives a car.
			Assert.Equal("building,0,0,10,0,0,0,True,False", h.Texts("setCurrentModel").Single());
			Near(0, 0, 10, Harness.Find("Tower").transform.position);
			// The fields are a flag, the model, floor height 0, the floor name, then the viewpoint
			// x 0 and z 10.
			Assert.Equal("True,building,0,ground floor,0,10", h.Texts("setCurrentSceneInfoWithMultiPlane").Single());

			// the first floor is 4 m up, its viewpoint (2, 3) from the base at (0, 10)
			h.Send("setElevator", "down");
			string[] floor = h.Last("setCurrentSceneInfoWithMultiPlane").Split(',');
			Assert.Equal(new[] { "True", "building", "4", "first floor" }, floor.Take(4));
			Assert.Equal(2f, float.Parse(floor[4], CultureInfo.InvariantCulture), 4);
			// The viewpoint is the base plus the offset: 0 + 2 = 2 and 10 + 3 = 13.
			Assert.Equal(13f, float.Parse(floor[5], CultureInfo.InvariantCulture), 4);
			h.Send("setHeight", "1.5");
			// The camera height is counted from the floor: 4 + 1.5 = 5.5.
			Assert.Equal(5.5f, h.arCamera.transform.position.y, 4);

			h.Send("setElevator", "up");
			Assert.Equal("True,building,0,ground floor,0,10", h.Last("setCurrentSceneInfoWithMultiPlane"));
			// Load, down and up give three reports.
			Assert.Equal(3, h.Texts("setCurrentSceneInfoWithMultiPlane").Count);
		}
	}

	[Fact]
	public void SwitchSceneSlot()
	{
		using (var h = new Harness())
		{
			h.Load("car");
			h.Send("unfixedModel");
			h.Send("switchModel", "1,0");
			// the gesture target went with the old slot: the empty slot has nothing to pin
			Assert.DoesNotContain("Exception", Log(() => h.Send("fixedModel")));
			Assert.Null(Harness.Find("SportsCar"));
			// Moving to an empty slot removes the car and sends no upObject.
			Assert.Empty(h.Texts("upObject"));
			Assert.Equal(Unfocused, h.Last("setFocusObject"));

			h.Load("tank");
			Assert.NotNull(Harness.Find("Tank"));
			h.Send("switchModel", "0,1");
			Assert.Null(Harness.Find("Tank"));
			// Switching back restores the car at its old place, with one upObject and the focus
			// for it.
			Near(0, 0, 1.1547005f, Harness.Find("SportsCar").transform.position);
			Assert.Equal(string.Format(Car0, 0), h.Texts("upObject").Single());
			Assert.Equal(string.Format(Car0, 0), h.Last("setFocusObject"));
		}
	}

	[Fact]
	public void SaveASceneSetIntoANewFolder()
	{
		using (var h = new Harness())
		{
			h.Load("car");
			h.Load("tank", "3,4,2,0,60");
			h.Send("saveSceneSet", "My set,A car and a tank,myset");

			var file = new XmlDocument();
			file.Load(Path.Combine(h.data, "ARCarShow_LocalScenes", "myset", "myset.xml"));
			var scene = (XmlElement)file.SelectSingleNode("arscenes/arscene");
			Assert.Equal("My set", scene.GetAttribute("scenename"));
			Assert.Equal("A car and a tank", scene.GetAttribute("des"));
			// A plain set is saved with an empty mode.
			Assert.Equal("", scene.GetAttribute("mode"));
			Assert.Equal("False", scene.GetAttribute("multiplane"));
			var objects = scene.SelectNodes("objects/object").Cast<XmlElement>().ToList();
			Assert.Equal(new[] { "car", "tank" }, objects.Select(o => o.GetAttribute("modelname")));
			Assert.Equal("1.1547005", objects[0].GetAttribute("z"));
			Assert.Equal("3", objects[1].GetAttribute("x"));
			// 4 + 1.1547005
			Assert.Equal(5.1547005f, float.Parse(objects[1].GetAttribute("z"), CultureInfo.InvariantCulture), 5);
			Assert.Equal("empty", objects[1].GetAttribute("role"));

			const string head = "True,myset,My set,A car and a tank,";
			string sent = h.Texts("saveCurrentSceneInfoWithSceneSet").Single();
			Assert.StartsWith(head, sent);
			var echoed = new XmlDocument();
			echoed.LoadXml(sent.Substring(head.Length));
			// The text sent to the app after the head is the same XML as the saved file.
			Assert.Equal(file.DocumentElement.OuterXml, echoed.DocumentElement.OuterXml);
		}
	}

	// A plain set (objects listed one by one) in pursue mode: the example's street set has no mode.
	const string PursuitSet = @"<?xml version=""1.0"" encoding=""utf-8""?>
<arscenes load=""1"">
  <arscene scenename=""Pursuit"" des=""A tank chases a car"" mode=""pursue"" multiplane=""False"">
    <objects>
      <object modelname=""car"" x=""0"" y=""0"" z=""5"" r1=""0"" r2=""0"" r3=""0"" role=""chased"" />
      <object modelname=""tank"" x=""6"" y=""0"" z=""12"" r1=""0"" r2=""330"" r3=""0"" role=""pursuer"" />
    </objects>
  </arscene>
</arscenes>";

	[Theory]
	[InlineData("pursuit", "car,tank", "car,0,0,5,0,0,0,False,False|tank,6,0,12,0,330,0,False,False", "startPursueModeFromUnity: 0,1")]
	[InlineData("convoy", "car,tank", "", "startFormationModeFromUnity: 2,car;2;tank;1")]
	[InlineData("tower", "building,helicopter", "building,0,0,10,0,0,0,True,False", "startHeliFormationModeFromUnity: 1,helicopter;3")]
	public void LoadASceneSet(string folder, string models, string placed, string start)
	{
		using (var h = new Harness())
		{
			string dir = Path.Combine(h.data, "ARCarShow_LocalScenes", "pursuit");
			Directory.CreateDirectory(dir);
			// Written for every case, though only the pursuit case reads it.
			File.WriteAllText(Path.Combine(dir, "pursuit.xml"), PursuitSet);

			h.Send("dynamicLoadSceneSet", "Set,Description," + folder + ",0,Local", 0);
			Assert.Equal("True," + folder + ",Local", h.Texts("setCurrentSceneInfoWithSceneSet").Single());
			// Scene info is reported at once, but no mode starts before the models load.
			Assert.DoesNotContain(h.calls, c => c.StartsWith("start"));
			PlayerLoop.Step(40);
			Assert.Equal(models.Split(','), h.Texts("setModelInfo").Select(t => t.Split(',')[0]).OrderBy(n => n));
			// An empty string splits to no entries, meaning the set places no single models, as
			// with convoy.
			Assert.Equal(placed.Split('|', StringSplitOptions.RemoveEmptyEntries), h.Texts("setCurrentModel"));
			Assert.Equal(start, h.calls.Single(c => c.StartsWith("start")));
			// The mode starts only after the last model info is reported.
			Assert.True(h.calls.IndexOf(start) > h.calls.FindLastIndex(c => c.StartsWith("setModelInfo: ")));
		}
	}


	[Fact]
	public void LoadAMultiPlaneSceneSetWhileItsModelIsStillLoaded()
	{
		using (var h = new Harness())
		{
			h.Send("dynamicLoadSceneSet", "Tower,first,tower,0,Local", 40);
			h.Send("switchModel", "1,0");
			h.Send("dynamicLoadSceneSet", "Tower,second,tower,0,Local", 40);
			Assert.Equal(2, h.Texts("setCurrentSceneInfoWithSceneSet").Count);
			// Both loads place the building and start the helicopter mode, so each count is 2.
			Assert.Equal(2, h.Texts("setCurrentModel").Count(t => t == "building,0,0,10,0,0,0,True,False"));
			Assert.Equal(2, h.Texts("startHeliFormationModeFromUnity").Count);
		}
	}


	/// <summary>
	/// The normalized time of layer 0's current state: 0 at the clip's start, 1 at its end.
	/// </summary>
	static float Clip(Animator animator) => animator.GetCurrentAnimatorStateInfo(0).normalizedTime;

}
