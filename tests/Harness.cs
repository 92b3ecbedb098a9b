// Builds the example's scene on a private copy of example/data and talks to the scripts only by
// messages, as the Android app does; then reads back the activity's calls and the objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Harness : IDisposable
{
	public readonly string data;
	public readonly GameObject arCamera;

	/// <summary>Builds the scene and runs start-up (Start, startFinished, Vuforia started).</summary>
	public Harness()
	{
		data = Path.Combine(Path.GetTempPath(), "arviewer-" + Guid.NewGuid().ToString("N"));
		Copy(Path.Combine(Root(), "example", "data"), data);
		arCamera = Scene.Build(data);
		PlayerLoop.Step(15);
	}

	public void Dispose()
	{
		PlayerLoop.Reset();
		Directory.Delete(data, true);
	}

	public List<string> calls => AndroidJavaClass.currentActivity.calls;

	/// <summary>Sends a message to the AR camera (text null: no argument) and steps frames.</summary>
	public void Send(string method, string text = null, int frames = 15)
	{
		if (text == null)
			arCamera.SendMessage(method);
		else
			arCamera.SendMessage(method, text);
		PlayerLoop.Step(frames);
	}

	/// <summary>The texts of the calls named name, in order, leaving out the others.</summary>
	public List<string> Texts(string name) =>
		calls.Where(c => c.StartsWith(name + ": ")).Select(c => c.Substring(name.Length + 2)).ToList();

	public string Last(string name) => Texts(name).LastOrDefault();

	/// <summary>Loads a model with dynamicLoadModel "name,0,x,z,distance,orient,incline".</summary>
	public void Load(string name, string place = "0,0,2,0,60") => Send("dynamicLoadModel", name + ",0," + place, 20);

	/// <summary>The scene's model instances (the clones of loaded prefabs), by prefab name.</summary>
	public static GameObject Find(string name) => GameObject.Find(name + "(Clone)");

	/// <summary>How many objects the scene holds, helpers that nothing names included.</summary>
	public static int SceneCount() =>
		((GameObject[])typeof(PlayerLoop).GetMethod("SceneObjects", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null)).Length;

	/// <summary>Asserts v is (x, y, z) to within 1e-4.</summary>
	public static void Near(float x, float y, float z, Vector3 v) =>
		Assert.True(Math.Abs(v.x - x) < 1e-4 && Math.Abs(v.y - y) < 1e-4 && Math.Abs(v.z - z) < 1e-4,
			"expected (" + x + ", " + y + ", " + z + "), got " + v);

	/// <summary>Euler angles compared modulo 360.</summary>
	public static void Angles(float x, float y, float z, Vector3 e)
	{
		Assert.Equal(0, Math.IEEERemainder(e.x - x, 360), 3);
		Assert.Equal(0, Math.IEEERemainder(e.y - y, 360), 3);
		Assert.Equal(0, Math.IEEERemainder(e.z - z, 360), 3);
	}

	/// <summary>A comma-separated text: numbers to within 0.001, the rest exactly.</summary>
	public static void AssertText(string expected, string actual)
	{
		string[] e = expected.Split(','), a = actual.Split(',');
		Assert.True(e.Length == a.Length, actual);
		for (int i = 0; i < e.Length; i++)
		{
			if (float.TryParse(e[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float x))
				Assert.True(Math.Abs(x - float.Parse(a[i], CultureInfo.InvariantCulture)) < 1e-3, actual);
			else
				Assert.Equal(e[i], a[i]);
		}
	}

	/// <summary>A field of a script that only keeps it, read by reflection.</summary>
	public static object Field(object script, string name) =>
		script.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(script);

	/// <summary>What the engine logs (errors and exceptions go to standard error) while a runs.</summary>
	public static string Log(Action a)
	{
		TextWriter old = Console.Error;
		var log = new StringWriter();
		Console.SetError(log);
		try { a(); }
		finally { Console.SetError(old); }
		return log.ToString();
	}

	/// <summary>Runs a under a culture that writes a decimal comma, as some devices do.</summary>
	public static void InCommaCulture(Action a)
	{
		CultureInfo old = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try { a(); }
		finally { CultureInfo.CurrentCulture = old; }
	}

	static string Root()
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "ARViewer.slnx")))
			dir = Path.GetDirectoryName(dir);
		return dir;
	}

	static void Copy(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string f in Directory.GetFiles(from))
			File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
		foreach (string d in Directory.GetDirectories(from))
			Copy(d, Path.Combine(to, Path.GetFileName(d)));
	}
}
