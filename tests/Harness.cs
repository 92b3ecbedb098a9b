// Builds the example's scene on a private copy of example/data and talks to the scripts only by
// messages, as the Android app does; then reads back the activity's calls and the objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
