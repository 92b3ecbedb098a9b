using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RuleTests
{
	// ---- createModel's placement ----

	[Theory]
	// The car: initazimuth, distance 3, positiony 0, rotationy 0; anchor (1, 2), distance 2.
	// Incline 45: tdist = tan(90 - 45) * 2 = 2; x = 1 + 2 sin 30 = 2, z = 2 + 2 cos 30 = 3.732.
	[InlineData(45f, 30f, 2f, 3.732f)]
	// Incline 90 is inside (0, 90]: tdist = tan 0 * 2 = 0, so the car stands on the anchor.
	[InlineData(90f, 0f, 1f, 2f)]
	// Incline 10: tan 80 * 2 = 11.34, capped at distance 3; z = 2 + 3.
	[InlineData(10f, 0f, 1f, 5f)]
	// Incline 0 and 120 are outside (0, 90]: tdist = distance 3 (tan * 2 would give -4.6e7 and -1.15).
	[InlineData(0f, 0f, 1f, 5f)]
	[InlineData(120f, 0f, 1f, 5f)]
	public void AzimuthPlacementTakesTheInclineDistanceCappedAtTheModels(float incline, float orient, float x, float z)
	{
		using (var h = new Harness())
		{
			h.Load("car", "1,2,2," + orient + "," + incline);
			Transform car = Harness.Find("SportsCar").transform;
			Assert.Equal(x, car.position.x, 3);
			Assert.Equal(0f, car.position.y, 3);
			Assert.Equal(z, car.position.z, 3);
			// rotationy 0 + orient
			Assert.Equal(orient, car.eulerAngles.y, 3);
		}
	}

	[Fact]
	public void PlacementWithoutAzimuthAddsTheModelsOffsetsToTheAnchor()
	{
		using (var h = new Harness())
		{
			Model(h, "box", "<armodel modelname='box' objectname='Box'>"
				+ "<position initazimuth='false' distance='3' positionx='2' positiony='0.5' positionz='4'"
				+ " rotationx='0' rotationy='45' rotationz='0' scale='2'/></armodel>", "Box Renderer");
			h.Load("box", "1,3,2,30,60");
			Transform box = Harness.Find("Box").transform;
			// (1 + 2, 0.5 + plane 0, 3 + 4); distance and incline unused; yaw 45 + 30
			Assert.Equal(3f, box.position.x, 3);
			Assert.Equal(0.5f, box.position.y, 3);
			Assert.Equal(7f, box.position.z, 3);
			Assert.Equal(75f, box.eulerAngles.y, 3);
			Assert.Equal(2f, box.localScale.x, 3);
		}
	}

	[Fact]
	public void FirstMultiPlaneModelSetsThePlaneAndLaterModelsStandOnIt()
	{
		using (var h = new Harness())
		{
			Deck(h);
			h.Load("deck", "4,5,2,0,60");
			// First multi-plane model: azimuth ignored, (4 + 1, positiony 0.5, 5 + 2), yaw 90 + 0.
			Transform deck = Harness.Find("Deck").transform;
			Assert.Equal(5f, deck.position.x, 3);
			Assert.Equal(0.5f, deck.position.y, 3);
			Assert.Equal(7f, deck.position.z, 3);
			Assert.Equal(90f, deck.eulerAngles.y, 3);
			Assert.Equal("True", h.Last("setCurrentModel").Split(',')[7]);
			// curPlaneY = positiony 0.5 + planeinit 1's height 2
			Assert.Equal("True,deck,2.5", Head(h.Last("setCurrentSceneInfoWithMultiPlane"), 3));

			h.Load("deck", "0,0,2,0,60");
			// A second copy takes the regular azimuth placement on the plane: tdist = tan 30 * 2
			// = 1.155 (under 3), y = 0.5 + 2.5; it is no multi-plane object and sets no plane.
			string[] second = h.Last("setCurrentModel").Split(',');
			Near(0, second[1]);
			Near(3, second[2]);
			Near(1.155, second[3]);
			Assert.Equal("False", second[7]);
			Assert.Single(h.Texts("setCurrentSceneInfoWithMultiPlane"));
		}
	}

	// ---- calculatexz and setElevator ----

	[Fact]
	public void FloorViewpointIsTheFloorsOffsetTurnedByTheModelsYaw()
	{
		using (var h = new Harness())
		{
			Deck(h);
			h.Load("deck", "4,5,2,0,60");
			// Base (5, 7), yaw 90: the offset (x, z) turns to (z, -x).
			// Floor 1, (3, 0), cx > 0: (5 + 0, 7 - 3)
			ViewPoint(h, 5, 4);
			// Floor 2, (-2, 2), cx < 0: (5 + 2, 7 + 2)
			h.Send("setElevator", "down");
			ViewPoint(h, 7, 9);
			// Floor 3, (0, -2), cx = 0 and cz < 0: (5 - 2, 7 + 0)
			h.Send("setElevator", "down");
			ViewPoint(h, 3, 7);
			// Floor 4, (0, 2), cx = 0 and cz >= 0: (5 + 2, 7 + 0)
			h.Send("setElevator", "down");
			ViewPoint(h, 7, 7);
			// Floor 0 has no x, z or hint: only the plane's y (0.5 + 0) is sent.
			h.Send("setElevator", "down");
			Assert.Equal("True,deck,0.5", h.Last("setCurrentSceneInfoWithMultiPlane"));
		}
	}

	[Fact]
	public void ElevatorWrapsPastTheFirstAndLastFloor()
	{
		using (var h = new Harness())
		{
			// Floors 0, 4 and 8 high; planeinit 0.
			h.Load("building");
			// "up" lowers the index: 0 - 1 wraps to 2, the roof
			h.Send("setElevator", "up");
			Assert.Equal("True,building,8,roof", Head(h.Last("setCurrentSceneInfoWithMultiPlane"), 4));
			// "down" raises it: 2 + 1 = 3 wraps to 0
			h.Send("setElevator", "down");
			Assert.Equal("True,building,0,ground floor", Head(h.Last("setCurrentSceneInfoWithMultiPlane"), 4));
			h.Send("setElevator", "down");
			Assert.Equal("True,building,4,first floor", Head(h.Last("setCurrentSceneInfoWithMultiPlane"), 4));
		}
	}

	// ---- isInFOV ----

	[Fact]
	public void FocusWindowWrapsAroundBearingZero()
	{
		using (var h = new Harness())
		{
			// Cars around the camera at the origin, at bearing orient and ground distance tan 45 * d = d.
			h.Load("car", "0,0,2,10,45");
			h.Load("car", "0,0,1,45,45");
			// Yaw 350: raMax 380 wraps to 20, window (320, 20): car 0 in, the nearer car 1 out.
			Turn(h, 350);
			Assert.Equal("0", Focus(h));
			// Yaw 5: raMin -25 wraps to 335, window (335, 35): car 2 at 340 in and nearer than car 0.
			h.Load("car", "0,0,1.5,340,45");
			Turn(h, 5);
			Assert.Equal("2", Focus(h));
			// Yaw 60: window (30, 90), not wrapped: car 1 only.
			Turn(h, 60);
			Assert.Equal("1", Focus(h));
		}
	}

	[Fact]
	public void FocusTakesAnObjectDeadAheadWhenTheWindowWraps()
	{
		using (var h = new Harness())
		{
			// Yaw 0: window (330, 30). Car 0 straight ahead has dx = 0, so bearing 90 - 90 = 0,
			// inside the window; car 1 at bearing 90 is outside.
			h.Load("car", "0,0,2,0,45");
			h.Load("car", "0,0,2,90,45");
			Assert.Equal("0", Focus(h));
			// Car 2, nearer and a hair left of straight ahead: dx < 0 gives bearing 270 + 90 = 360.
			h.Load("car", "0,0,1,-0.000001,45");
			Assert.Equal("2", Focus(h));
		}
	}

	// ---- changeModelColor ----

	[Fact]
	public void ColorPaneWrapsBothWays()
	{
		using (var h = new Harness())
		{
			// Pane own, red, blue, black on the part "Body"; the only car has focus.
			h.Load("car");
			Renderer body = Harness.Find("SportsCar").transform.Find("Body").GetComponent<Renderer>();
			// 0 - 1 wraps to 3: black
			h.Send("changeModelColor", "down");
			Assert.Equal(new Color(0f, 0f, 0f, 1f), body.sharedMaterial.color);
			// 3 + 1 wraps to 0: own, the body's white
			h.Send("changeModelColor", "up");
			Assert.Equal(Color.white, body.sharedMaterial.color);
			h.Send("changeModelColor", "up");
			Assert.Equal(new Color(1f, 0f, 0f, 1f), body.sharedMaterial.color);
		}
	}

	[Fact]
	public void CarpaintBodyPaintsThatMaterialInEveryPartInsteadOfTheChangeBody()
	{
		using (var h = new Harness())
		{
			Model(h, "van", "<armodel modelname='van' objectname='Van' modeltype='car'><changecolor>"
				+ "<colorpane><color>own</color><color>blue</color></colorpane>"
				+ "<changebody><bodypart>Shell</bodypart></changebody><carpaintbody>paint</carpaintbody>"
				+ "</changecolor></armodel>",
				"Van\nVan/Shell Renderer(paint,glass)\nVan/Trim Renderer(paint)");
			h.Load("van");
			h.Send("changeModelColor", "up");
			Material[] shell = Harness.Find("Van").transform.Find("Shell").GetComponent<Renderer>().sharedMaterials;
			Material[] trim = Harness.Find("Van").transform.Find("Trim").GetComponent<Renderer>().sharedMaterials;
			Assert.Equal(new Color(0f, 0f, 1f, 1f), shell[0].color);
			Assert.Equal(Color.white, shell[1].color);
			Assert.Equal(new Color(0f, 0f, 1f, 1f), trim[0].color);
		}
	}

	[Fact]
	public void OwnParentPaneSwapsTheParentMaterialInAndOut()
	{
		using (var h = new Harness())
		{
			// Pane own, parent on the part "Walls"; the only model has focus.
			h.Load("building");
			Renderer walls = Harness.Find("Tower").transform.Find("Walls").GetComponent<Renderer>();
			h.Send("changeModelColor", "up");
			Assert.Equal("parent", walls.sharedMaterial.name);
			Assert.Equal(new Color(0.4f, 0.6f, 0.8f, 1f), walls.sharedMaterial.color);
			h.Send("changeModelColor", "up");
			Assert.Equal("Walls (Instance)", walls.sharedMaterial.name);
			Assert.Equal(Color.white, walls.sharedMaterial.color);
		}
	}

	// ---- the bundle lists of the group orders ----

	[Fact]
	public void BundleListsNameEachModelOfAnOrder()
	{
		using (var h = new Harness())
		{
			// Formation "count,name;n;name;n;...": the names at even places, once each.
			Assert.Equal(new[] { "car", "tank" }, Bundles(h, "getForBundleList", "3,car;2;tank;1;car;4").OrderBy(n => n));
			// Array list "count,name;name;...": every place, once each.
			Assert.Equal(new[] { "car", "tank" }, Bundles(h, "getArrBundleList", "3,tank;car;tank").OrderBy(n => n));
			// Animal group "count;names;auto,name;...": the second field counts the names, all kept.
			Assert.Equal(new[] { "horse", "carriage", "horse" }, Bundles(h, "getAniBundleList", "5;3;True,horse;carriage;horse"));
		}
	}

	// ---- ModelInfo.updateDimensions ----

	[Fact]
	public void UpdateDimensionsFillsUnknownSizesFromTheFirstMatchingTypeOrFlag()
	{
		// All three known: kept.
		var known = new ModelInfo("a") { modelType = "tank", lengthz = 6f, widthx = 2f, heighty = 1f };
		// One known, two unknown (-1): all three become the tank's.
		var partly = new ModelInfo("b") { modelType = "tank", heighty = 3f };
		// The plane flag's branch comes before the animal type's.
		var both = new ModelInfo("c") { modelType = "animal", planedriving = true };
		// A flag without a type.
		var ridden = new ModelInfo("d") { animalridedriving = true };
		// Nothing matches: the car's.
		var other = new ModelInfo("e") { modelType = "boat" };
		foreach (ModelInfo m in new[] { known, partly, both, ridden, other })
			m.updateDimensions();
		Assert.Equal(new[] { 6f, 2f, 1f }, Size(known));
		Assert.Equal(new[] { 10f, 3.5f, 2.5f }, Size(partly));
		Assert.Equal(new[] { 25f, 15f, 5.5f }, Size(both));
		Assert.Equal(new[] { 2.5f, 1.5f, 1.5f }, Size(ridden));
		Assert.Equal(new[] { 4.5f, 1.8f, 1.4f }, Size(other));
	}

	// ---- the XML readers' optional attributes ----

	[Fact]
	public void ModelXmlOptionalPartsKeepTheirDefaultsAndGivenOnesAreRead()
	{
		using (var h = new Harness())
		{
			Model(h, "bare", "<armodel modelname='bare' objectname='Bare'/>", "Bare Renderer");
			Model(h, "full", "<armodel modelname='full' objectname='Full' modeltype='tank'>"
				+ "<position initazimuth='false' distance='4' positionx='1' positiony='0.5' positionz='2'"
				+ " rotationx='0' rotationy='90' rotationz='0' scale='2' lengthz='6' widthx='2' heighty='1'/>"
				+ "<modeloper animation='true' tankdriving='true' humanarmed='true'/></armodel>", "Full Renderer");
			h.Load("bare");
			// Defaults: azimuth on, distance INITDIS 5, x and z -1, no flags, no plane hint, type
			// "empty", the car's size (updateDimensions' fallback), scale 1.
			Assert.Equal("bare,True,5,-1,0,-1,0,0,0," + Flags(4) + "empty," + Flags(5) + "empty,"
				+ Flags(8) + "4.5,1.8,1.4,1," + Flags(6) + "False", h.Last("setModelInfo"));
			h.Load("full");
			// Given sizes are kept, not replaced by the tank's.
			Assert.Equal("full,False,4,1,0.5,2,0,90,0,True," + Flags(3) + "empty," + Flags(3) + "True,False,tank,"
				+ Flags(8) + "6,2,1,2," + Flags(6) + "True", h.Last("setModelInfo"));
		}
	}

	[Fact]
	public void SceneSetWithAnEmptyModeAndNoMultiplaneLoadsAsAPlainSet()
	{
		using (var h = new Harness())
		{
			string dir = Path.Combine(h.data, "ARCarShow_LocalScenes", "bare");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "bare.xml"), "<?xml version='1.0' encoding='utf-8'?><arscenes load='1'>"
				+ "<arscene scenename='Bare' des='one car' mode=''><objects>"
				+ "<object modelname='car' x='1' y='0' z='5' r1='0' r2='90' r3='0' role='empty'/>"
				+ "</objects></arscene></arscenes>");
			h.Send("dynamicLoadSceneSet", "Bare,one car,bare,0,Local", 30);
			GameObject loaded = Harness.Find("SportsCar");
			Assert.NotNull(loaded);
			Transform car = loaded.transform;
			Assert.Equal(1f, car.position.x, 3);
			Assert.Equal(5f, car.position.z, 3);
			Assert.Equal(90f, car.eulerAngles.y, 3);
			Assert.Equal("True,bare,Local", h.Last("setCurrentSceneInfoWithSceneSet"));
			Assert.DoesNotContain(h.calls, c => c.Contains("ModeFromUnity"));
		}
	}

	// ---- error paths ----

	[Fact]
	public void LoadOfAModelItsXmlDoesNotNameDoesNothing()
	{
		using (var h = new Harness())
		{
			Model(h, "ghost", "<armodel modelname='phantom' objectname='Ghost'/>", "Ghost Renderer");
			h.Load("ghost");
			Assert.Null(Harness.Find("Ghost"));
			Assert.Empty(h.Texts("setLoadProgess"));
			Assert.Empty(h.Texts("setModelInfo"));
			Assert.Empty(h.Texts("setCurrentModel"));
		}
	}

	[Fact]
	public void OpenFpsCameraIgnoresIndexMinusOne()
	{
		using (var h = new Harness())
		{
			h.Load("car");
			string log = Harness.Log(() => h.Send("openFPSCamera", "-1,1"));
			GameObject fps = GameObject.Find("FPS Camera");
			Assert.False(fps.GetComponent<FPSCamera>().getStatus());
			Assert.Null(fps.transform.parent);
			Assert.DoesNotContain("Exception", log);
		}
	}

	// ---- helpers ----

	/// <summary>Writes &lt;data&gt;/name/name.xml (armodels around xml) and its bundle.</summary>
	static void Model(Harness h, string name, string xml, string bundle)
	{
		string dir = Path.Combine(h.data, name);
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, name + ".xml"), "<?xml version='1.0' encoding='utf-8'?><armodels>" + xml + "</armodels>");
		File.WriteAllText(Path.Combine(dir, name + ".assetbundle"), bundle + "\n");
	}

	/// <summary>
	/// A multi-plane model with five floors: 0 without x, z or hint, then offsets that take each
	/// branch of calculatexz; it starts on floor 1.
	/// </summary>
	static void Deck(Harness h)
	{
		Model(h, "deck", "<armodel modelname='deck' objectname='Deck'>"
			+ "<position initazimuth='true' distance='3' positionx='1' positiony='0.5' positionz='2'"
			+ " rotationx='0' rotationy='90' rotationz='0' scale='1'/>"
			+ "<multiplane><planeheight><height>0</height>"
			+ "<height x='3' z='0' hint='deck 1'>2</height>"
			+ "<height x='-2' z='2' hint='deck 2'>4</height>"
			+ "<height x='0' z='-2' hint='deck 3'>6</height>"
			+ "<height x='0' z='2' hint='deck 4'>8</height>"
			+ "</planeheight><planeinit>1</planeinit></multiplane></armodel>",
			"Deck\nDeck/Floor Renderer");
	}

	static void ViewPoint(Harness h, double x, double z)
	{
		string[] f = h.Last("setCurrentSceneInfoWithMultiPlane").Split(',');
		Near(x, f[4]);
		Near(z, f[5]);
	}

	/// <summary>Turns the camera as the device tracker would, and steps past a focus update.</summary>
	static void Turn(Harness h, float yaw)
	{
		h.arCamera.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
		PlayerLoop.Step(15);
	}

	static string Focus(Harness h) => h.Last("setFocusObject").Split(',')[0];

	static string Head(string record, int n) => string.Join(",", record.Split(',').Take(n));

	static void Near(double expected, string text) => Assert.Equal(expected, double.Parse(text), 3);

	static string Flags(int n) => string.Concat(Enumerable.Repeat("False,", n));

	static float[] Size(ModelInfo m) => new[] { m.lengthz, m.widthx, m.heighty };

	static string[] Bundles(Harness h, string method, string order) =>
		(string[])typeof(CameraCSharp).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
			.Invoke(h.arCamera.GetComponent<CameraCSharp>(), new object[] { order });

}
