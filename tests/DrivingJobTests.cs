/*
 * Drives each kind of model the way the Android side would: the test loads a model, sends the AR
 * camera a take-control message with "0", sends input texts, steps frames, and releases with "-1".
 * Results are read back through the activity's recorded calls and through fields read by
 * reflection. State joins the named fields in the order asked, so each expected string lists
 * values in that order. Refocus forces a fresh setFocusObject record, whose flags show which kind
 * of driving is on. Models that do not move on their own are placed by hand before release, so the
 * reported pose is known.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using GercStudio.USK.Scripts;
using MalbersAnimations;
using UnityEngine;
using UnityStandardAssets.Vehicles.Aeroplane;
using UnityStandardAssets.Vehicles.Car;
using Xunit;
using static Harness;

// Models load with the harness's place "0,0,2,0,60": tan(30°) * 2 = 1.1547 m ahead
// on +z, facing +z.
public class DrivingJobTests
{
	/// <summary>
	/// Covers the car's start delay, its four inputs, the headlight swap and the hand-back.
	/// </summary>
	[Fact]
	public void DriveACar()
	{
		using (var h = new Harness())
		{
			h.Load("car");
			GameObject car = Harness.Find("SportsCar");
			CarAudio audio = car.GetComponent<CarAudio>();
			CarUserControl user = car.GetComponent<CarUserControl>();
			// 40 frames are 0.8 s, short of the 50-frame start sound, so the car has not started
			// yet; the 20 frames below bring it to 60 frames, past the start.
			h.Send("setDrivingObject", "0", 40);
			// the start sound plays for 1 s (50 frames) before the car starts
			Assert.True(car.transform.Find("CarStartDrivingAudio").GetComponent<AudioSource>().isPlaying);
			Assert.False(audio.m_StartedCar);
			PlayerLoop.Step(20);
			Assert.True(audio.m_StartedCar);
			h.Send("setCarMove", "0.5,0.8,0.2,0.1");
			// The four private inputs take setCarMove's values in the same order as its text.
			Assert.Equal("0.5,0.8,0.2,0.1", State(user, "steering", "accel", "footbrake", "handbrake"));

			h.Send("upCarLight");
			Assert.False(Part(car, "Car_headlightLdown_0").enabled || Part(car, "Car_headlightRdown_0").enabled);
			// Each tested kind sets a different position in this record: the car the third and
			// fifth, the tank the eighth, the bike the ninth, the animal the tenth and the avatar
			// the eleventh.
			Assert.Equal("0,False,True,0,True,False,False,False,False,False,False", Refocus(h));
			h.Send("downCarLight");
			Assert.False(Part(car, "Car_headlightLup_0").enabled || Part(car, "Car_headlightRup_0").enabled);
			Assert.True(Part(car, "Car_headlightLdown_0").enabled && Part(car, "Car_headlightRdown_0").enabled);
			// The low beam shows only meshes: no Light or LensFlare under the car is on, while the
			// high beam turns on four of each.
			Assert.DoesNotContain(car.GetComponentsInChildren<Light>(), l => l.enabled);
			Assert.DoesNotContain(car.GetComponentsInChildren<LensFlare>(), f => f.enabled);
			h.Send("upCarLight");
			Assert.True(Part(car, "Car_headlightLup_0").enabled && Part(car, "Car_headlightRup_0").enabled);
			Assert.Equal(4, car.GetComponentsInChildren<Light>().Count(l => l.enabled));
			Assert.Equal(4, car.GetComponentsInChildren<LensFlare>().Count(f => f.enabled));

			// the stand-in car does not drive itself: put it where driving would have
			car.transform.position = new Vector3(1.5f, 0, 4);
			car.transform.rotation = Quaternion.Euler(0, 90, 0);
			// Release reports the pose set by hand (x 1.5, z 4, yaw 90), stops the engine and
			// zeroes every input.
			h.Send("setDrivingObject", "-1");
			AssertText("car,0,1.5,0,4,0,90,0", h.Last("updateModelTransform"));
			Assert.False(audio.m_StartedCar);
			Assert.Equal("0,0,0,0", State(user, "steering", "accel", "footbrake", "handbrake"));
		}
	}

	[Fact]
	public void FlyAPlaneAndShowItsFlight()
	{
		using (var h = new Harness())
		{
			h.Load("plane");
			GameObject jet = Harness.Find("Jet");
			AeroplaneUserControl4Axis user = jet.GetComponent<AeroplaneUserControl4Axis>();
			AeroplaneAudio audio = jet.GetComponent<AeroplaneAudio>();
			h.Send("setPlaneDrivingObject", "0");
			Assert.Equal("True", State(audio, "soundOn"));
			// Zero frames: the gear meshes swap within the message itself, with no frame stepped.
			h.Send("setPlaneGearStatus", "false", 0);
			Assert.False(Part(jet, "Lower_Gear_0").enabled);
			Assert.True(Part(jet, "Raise_Gear_0").enabled);
			h.Send("setPlaneGearStatus", "true", 0);
			Assert.True(Part(jet, "Lower_Gear_0").enabled);
			Assert.False(Part(jet, "Raise_Gear_0").enabled);

			// throttle 0.2 with air brakes: 0.2 * 30 * 0.5 = 3 m/s, reached at 0.1 m/s a frame after
			// 30 frames; z += 0.02 * (0.1 + 0.2 + ... + 3.0 + 15 * 3) = 1.83
			h.Send("setPlaneMove", "0.3,0,0,0.2,true", 45);
			// The flag text "true" is parsed to a bool, so it reads back as "True".
			Assert.Equal("0.3,0,0,0.2,True", State(user, "roll", "pitch", "yaw", "throttle", "airBrakes"));
			// pitch 0.5 climbs 0.5 * 0.5 * 3 m/s: 15 frames give y 0.225, z += 0.9
			h.Send("setPlaneMove", "0,0.5,0,0.2,true");
			// These 40 level frames at 3 m/s add 2.4 m along z and no height.
			h.Send("setPlaneMove", "0,0,0,0.2,true", 40);
			// 0.225 and 3 match the climb's height and the steady speed worked out above.
			AssertText("0,0.225,3", h.Last("setPlaneMovingParameter"));
			h.Send("setPlaneDrivingObject", "-1");
			// z: 1.1547 + 1.83 + 0.9 + 40 * 0.06
			AssertText("plane,0,0,0.225,6.2847,0,0,0", h.Last("updateModelTransform"));
			// Release zeroes the forward speed and turns the engine sound off.
			Assert.Equal(0f, user.getPlaneForwardSpeed());
			Assert.Equal("False", State(audio, "soundOn"));

			AeroplaneAiControl ai = jet.GetComponent<AeroplaneAiControl>();
			WaypointPlaneShower shower = jet.GetComponent<WaypointPlaneShower>();
			Vector3 home = jet.transform.position;
			// Showing mode swaps the user control for the AI and the waypoint shower, and turns
			// the sound on.
			h.Send("setPlaneShowingObject", "0");
			Assert.False(user.enabled);
			Assert.True(ai.enabled && shower.enabled);
			Assert.Equal("True", State(audio, "soundOn"));
			// first loop point: home + (80 sin 45°, 30, 80 - 80 cos 45°), 68.18 m away; the AI
			// flies 20 m/s, 6 m in 15 frames
			Near(home + new Vector3(56.5685f, 30, 23.4315f) * (6 / 68.184f), jet.transform.position);
			// Landing for 30 frames brings the jet back to where showing began, within 0.01 m.
			h.Send("setLandingStatus", "true", 30);
			Assert.True(ai.getLanding());
			Near(home, jet.transform.position);
			h.Send("setPlaneShowingObject", "-1");
			Assert.True(user.enabled);
			Assert.False(ai.enabled || shower.enabled);
			Assert.Equal("False", State(audio, "soundOn"));

			// a jet without engine sound flies all the same
			string bundle = Path.Combine(h.data, "plane", "plane");
			// The _2 copy of the bundle has " AeroplaneAudio" removed, and the reload below names
			// 2 in the second field where Load uses 0.
			File.WriteAllText(bundle + "_2.assetbundle", File.ReadAllText(bundle + ".assetbundle").Replace(" AeroplaneAudio", ""));
			h.Send("dynamicUnloadModel", "plane,0");
			h.Send("dynamicLoadModel", "plane,2,0,0,2,0,60", 20);
			h.Send("setPlaneDrivingObject", "0");
			// Without the audio component, the first object is still marked as plane-driving.
			Assert.True(h.arCamera.GetComponent<CameraCSharp>().getObjList()[0].isPlaneDriving);
		}
	}

	[Fact]
	public void FlyAHelicopterAndShowItsFlight()
	{
		using (var h = new Harness())
		{
			h.Load("helicopter");
			GameObject heli = Harness.Find("Heli");
			HelicopterUserControl user = heli.GetComponent<HelicopterUserControl>();
			h.Send("setHelicopterDrivingObject", "0");
			h.Send("setHelicopterGearStatus", "false", 0);
			Assert.False(Part(heli, "Lower_Gear_0").enabled);
			Assert.True(Part(heli, "Raise_Gear_0").enabled);

			// climb 0.4 * 5 m/s and forward 0.5 * 10 m/s for 15 frames: y 0.6, z += 1.5
			h.Send("setHelicopterMove", "0.4,0.5,0,0");
			// sideways 0.5 * 10 m/s for 40 frames: x 4
			h.Send("setHelicopterMove", "0,0,0.5,0", 40);
			// 0.6 is the climb's height, and 5 is the forward 0.5 * 10 m/s.
			AssertText("0,0.6,5", h.Last("setHelicopterMovingParameter"));
			// turn 45°/s for 10 frames: 9°
			h.Send("setHelicopterMove", "0,0,0,1", 10);
			h.Send("setHelicopterDrivingObject", "-1");
			// z 2.6547 = 1.1547 + 1.5 and x 4 = 40 * 0.02 * 5; yaw 9 = 45°/s * 0.2 s. The ten
			// turning frames add no movement.
			AssertText("helicopter,0,4,0.6,2.6547,0,9,0", h.Last("updateModelTransform"));

			HelicopterAIController ai = heli.GetComponent<HelicopterAIController>();
			WaypointHeliShower shower = heli.GetComponent<WaypointHeliShower>();
			Vector3 home = heli.transform.position;
			h.Send("setHelicopterShowingObject", "0");
			Assert.False(user.enabled);
			Assert.True(ai.enabled && shower.enabled);
			// first loop point: home + (25 sin 45°, 15, 25 - 25 cos 45°) turned by the heading 9°
			// = (18.606, 15, 4.4665), 24.313 m away; the AI flies 12 m/s, 3.6 m in 15 frames
			Near(home + new Vector3(18.606f, 15, 4.4665f) * (3.6f / 24.313f), heli.transform.position);
			h.Send("setHelicopterLandingStatus", "true", 30);
			Assert.True(ai.getLanding());
			Near(home, heli.transform.position);
			h.Send("setHelicopterShowingObject", "-1");
			Assert.True(user.enabled);
			Assert.False(ai.enabled || shower.enabled);
		}
	}

	[Fact]
	public void DriveATank()
	{
		using (var h = new Harness())
		{
			h.Load("tank");
			GameObject tank = Harness.Find("Tank");
			TankUserController user = tank.GetComponent<TankUserController>();
			string[] inputs = { "engineOn", "moveVertical", "moveHorizontal", "rotationHorizontal", "rotationVertical", "gunHorizontal", "gunVertical" };
			h.Send("setTankDrivingObject", "0");
			h.Send("setTankMove", "0.5,-0.25,0.75,-1");
			h.Send("setTankGunMove", "0.2,-0.4");
			h.Send("setTankShot", "true");
			// setTankMove fills the four move and rotation axes and turns the engine on;
			// setTankGunMove fills the two gun axes.
			Assert.Equal("True,0.5,-0.25,0.75,-1,0.2,-0.4", State(user, inputs));
			Assert.Equal("True", State(user, "shot"));
			Assert.Equal("0,False,False,0,False,False,False,True,False,False,False", Refocus(h));

			// the stand-in tank does not drive itself: put it where driving would have
			tank.transform.position = new Vector3(-2, 0, 6);
			h.Send("setTankDrivingObject", "-1");
			AssertText("tank,0,-2,0,6,0,0,0", h.Last("updateModelTransform"));
			// Release turns the engine off and zeroes all six axes.
			Assert.Equal("False,0,0,0,0,0,0", State(user, inputs));
		}
	}

	[Fact]
	public void RideAMotorbike()
	{
		using (var h = new Harness())
		{
			h.Load("motorbike");
			GameObject bike = Harness.Find("Bike");
			BikeUserControl user = bike.GetComponent<BikeUserControl>();
			string[] inputs = { "running", "maxLevel", "vertical", "horizontal", "handbrake", "isStand" };
			h.Send("setMotoBikeDrivingObject", "0");
			h.Send("setMotoBikeMove", "0.7,-0.3,true,false");
			// The shift level is a separate message from the move text's four values.
			h.Send("setMotoBikeMaxShiftLevel", "3");
			Assert.Equal("True,3,0.7,-0.3,True,False", State(user, inputs));
			Assert.Equal("0,False,False,0,False,False,False,False,True,False,False", Refocus(h));

			bike.transform.position = new Vector3(3, 0, 5);
			h.Send("setMotoBikeDrivingObject", "-1");
			AssertText("motorbike,0,3,0,5,0,0,0", h.Last("updateModelTransform"));
			// Release clears the inputs but leaves maxLevel at 5, not 0.
			Assert.Equal("False,5,0,0,False,False", State(user, inputs));
		}
	}

	// The horse is driven itself; the carriage through its child "Horse 2 Carriage Right".
	[Theory]
	[InlineData("horse", "Horse")]
	[InlineData("carriage", "HorseCarriage")]
	public void RideAnAnimal(string model, string prefab)
	{
		using (var h = new Harness())
		{
			// The same steps run for both models. GetComponentInChildren finds the control on the
			// horse itself or on the carriage's child.
			h.Load(model);
			GameObject animal = Harness.Find(prefab);
			AnimalUserControl user = animal.GetComponentInChildren<AnimalUserControl>();
			h.Send("setAnimalDrivingObject", "0");
			h.Send("setAnimalMove", "0.6,-0.4");
			h.Send("setAnimalBehaviour", "3,Jump;true;Shift;false;Action;true");
			// The pairs after the first value set jump, shift and action. The speed level still
			// reads 2 here; only setAnimalSpeedLevel below moves it to 3.
			Assert.Equal("True,0.6,-0.4,2,True,False,True", State(user, "running", "vertical", "horizontal", "speedLevel", "jump", "shift", "action"));
			h.Send("setAnimalSpeedLevel", "3");
			Assert.Equal("3", State(user, "speedLevel"));
			Assert.Equal("0,False,False,0,False,False,False,False,False,True,False", Refocus(h));

			animal.transform.position = new Vector3(-1, 0, 7);
			h.Send("setAnimalDrivingObject", "-1");
			AssertText(model + ",0,-1,0,7,0,0,0", h.Last("updateModelTransform"));
			Assert.Equal("False", State(user, "running"));
		}
	}

	[Fact]
	public void PlayAnAvatar()
	{
		using (var h = new Harness())
		{
			h.Load("avatar");
			GameObject soldier = Harness.Find("Soldier");
			RigidbodyAvatarUserController user = soldier.GetComponent<RigidbodyAvatarUserController>();
			h.Send("setHumanDrivingObject", "0");
			Assert.Equal("True,2", State(user, "active", "speed"));
			// Taking control puts the FPS camera into the avatar's fpsCamera field, and release
			// clears it to null.
			Assert.Same(GameObject.Find("FPS Camera/Camera").GetComponent<Camera>(), Field(user, "fpsCamera"));
			h.Send("setHumanMove", "0.5,0.25,10,-5");
			h.Send("setHumanJump", "true");
			h.Send("setHumanCrouch", "true");
			h.Send("setHumanAim", "true");
			h.Send("setHumanShot", "true");
			h.Send("setHumanSpeed", "3");
			h.Send("setHumanActiveWeapon", "1");
			// true keeps the weapons, false closes them
			h.Send("setHumanWeapons", "true");
			Assert.Equal("0.5,0.25,10,-5,True,True,True,True,3,1", State(user, "moveVertical", "moveHorizontal", "rotationHorizontal", "rotationVertical", "jump", "crouch", "aim", "shot", "speed", "activeWeapon"));
			h.Send("setHumanWeapons", "false");
			// "false" closes the weapons, which reads back as weapon -1.
			Assert.Equal("-1", State(user, "activeWeapon"));
			Assert.Equal("0,False,False,0,False,False,False,False,False,False,True", Refocus(h));

			soldier.transform.position = new Vector3(2, 0, 3);
			h.Send("setHumanDrivingObject", "-1");
			AssertText("avatar,0,2,0,3,0,0,0", h.Last("updateModelTransform"));
			Assert.Equal("False", State(user, "active"));
			Assert.Null(Field(user, "fpsCamera"));
		}
	}

	/// <summary>
	/// No model is loaded: the weapons are children of the AR camera. Firing shows as a playing
	/// AudioSource and Animator speed 1; an idle weapon has speed 0.
	/// </summary>
	[Fact]
	public void TheCamerasOwnWeapons()
	{
		using (var h = new Harness())
		{
			Transform weapons = h.arCamera.transform.Find("Weapons");
			GameObject first = weapons.GetChild(0).gameObject;
			GameObject second = weapons.GetChild(1).gameObject;
			h.Send("setActiveWeapon", "1");
			Assert.False(first.activeSelf);
			Assert.True(second.activeSelf);
			Assert.False(second.GetComponent<AudioSource>().isPlaying);
			Assert.Equal(0f, second.GetComponent<Animator>().speed);
			h.Send("setWeaponShot", "true");
			Assert.True(second.GetComponent<AudioSource>().isPlaying);
			Assert.Equal(1f, second.GetComponent<Animator>().speed);
			// showing the shown weapon again keeps it firing
			h.Send("setActiveWeapon", "1");
			Assert.Equal(1f, second.GetComponent<Animator>().speed);

			h.Send("setActiveWeapon", "0");
			Assert.True(first.activeSelf);
			Assert.False(second.activeSelf);
			// Switching weapons stops the old weapon's animator, and the new one starts idle until
			// setWeaponShot.
			Assert.Equal(0f, second.GetComponent<Animator>().speed);
			Assert.Equal(0f, first.GetComponent<Animator>().speed);
			h.Send("setWeaponShot", "true");
			Assert.Equal(1f, first.GetComponent<Animator>().speed);
			h.Send("closeWeapons");
			Assert.False(first.activeSelf || second.activeSelf);
			Assert.Equal(0f, first.GetComponent<Animator>().speed);
			// none shown: nothing fires
			h.Send("setWeaponShot", "true");
			Assert.Equal(0f, first.GetComponent<Animator>().speed);
			Assert.Equal(0f, second.GetComponent<Animator>().speed);
		}
	}

	[Fact]
	public void PursueAndHandControlBack()
	{
		using (var h = new Harness())
		{
			h.Load("tank");
			h.Load("car", "10,0,2,0,60");
			GameObject tank = Harness.Find("Tank");
			GameObject car = Harness.Find("SportsCar");
			// "0,1": the first object, the tank, is chased and the second, the car, pursues.
			h.Send("setPursueMode", "0,1", 10);
			// the chased tank goes to the user, the car to its AI, which drives 8 m/s (0.16 m a
			// frame) straight at the tank 10 m away
			Assert.Equal("True", State(tank.GetComponent<TankUserController>(), "engineOn"));
			Assert.False(car.GetComponent<CarUserControl>().enabled);
			// 10 frames * 0.16 m = 1.6 m toward the tank, so x goes from 10 to 8.4 while z stays
			// at 1.1547.
			Near(new Vector3(8.4f, 0, 1.1547f), car.transform.position);
			// it brakes within 2 + its length 4.5 = 6.5 m: 22 steps leave 10 - 3.52 = 6.48 m
			PlayerLoop.Step(30);
			Near(new Vector3(6.48f, 0, 1.1547f), car.transform.position);
			// it follows the tank where it goes: from 22.125 m away, 10 frames close 1.6 m
			tank.transform.position = new Vector3(0, 0, -20);
			PlayerLoop.Step(10);
			// The distance is compared to two decimal places.
			Assert.Equal(20.525f, Vector3.Distance(tank.transform.position, car.transform.position), 2);

			Vector3 stopped = car.transform.position;
			// Ending the pursuit stops the car where it is and gives it back to the user. It also
			// releases the tank, which reports its moved pose and turns its engine off.
			h.Send("delPursueMode", "", 20);
			Near(stopped, car.transform.position);
			Assert.True(car.GetComponent<CarUserControl>().enabled);
			Assert.False(car.GetComponent<CarAIControl>().enabled);
			AssertText("tank,0,0,0,-20,0,0,0", h.Last("updateModelTransform"));
			Assert.Equal("False", State(tank.GetComponent<TankUserController>(), "engineOn"));
		}
	}

	// Moves the camera past the model and back, so that it sends the focused object's record anew.
	static string Refocus(Harness h)
	{
		h.Send("setPosition", "0,50,0");
		h.Send("setPosition", "0,0,0");
		// Only the latest record counts, so records sent at load time do not matter.
		return h.Last("setFocusObject");
	}

	/// <summary>
	/// Looks up a child by name and returns its Renderer; a name that is not found gives a null
	/// transform, and the GetComponent call then throws.
	/// </summary>
	static Renderer Part(GameObject model, string name) => model.transform.Find(name).GetComponent<Renderer>();

	// The stand-ins keep their inputs in private fields only.

	static string State(Component c, params string[] names) => string.Join(",", names.Select(n => Field(c, n)));

	/// <summary>
	/// Tolerance is 0.01 m, wider than Harness's per-axis 1e-4. Calls that pass two Vector3 values
	/// come here, while Harness.Near takes three floats and a vector.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) =>
		Assert.True(Vector3.Distance(expected, actual) < 0.01f, "expected " + expected + ", got " + actual);

}
