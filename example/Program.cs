// The host: plays the Android app's part. It builds the scene, runs the player loop, delivers the
// app's messages from standard input with SendMessage and prints every call the scripts make on
// the activity.
//   usage: dotnet run --project example -- <data folder> < session.txt
// Input, one message a line: "method text" for the AR camera, "Object method text" for another
// object (its name may hold spaces), or a number of frames to step. Blank and '#' lines are skipped.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    const int StartFrames = 15;
    const int FramesPerMessage = 15;

    static int printed;

    public static void Main(string[] args)
    {
        if (args.Length != 1) {
            Console.Error.WriteLine("usage: example <data folder> < session.txt");
            Environment.Exit(2);
        }
        GameObject arCamera = Scene.Build(Path.GetFullPath(args[0]));
        Step(StartFrames);
        string line;
        while ((line = Console.ReadLine()) != null) {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            if (int.TryParse(line, out int frames)) {
                Step(frames);
                continue;
            }
            string rest = line;
            GameObject target = Target(arCamera, ref rest);
            int space = rest.IndexOf(' ');
            if (space < 0)
                target.SendMessage(rest);
            else
                target.SendMessage(rest.Substring(0, space), rest.Substring(space + 1));
            Step(FramesPerMessage);
        }
    }

    /// <summary>
    /// The AR camera when the first word is a method of one of its scripts; otherwise the object
    /// named by the longest leading run of words, which is cut from the line.
    /// </summary>
    static GameObject Target(GameObject arCamera, ref string line)
    {
        string first = line.Split(' ')[0];
        bool onCamera = arCamera.GetComponentsInChildren(typeof(MonoBehaviour))
            .Where(c => c.gameObject == arCamera)
            .Any(c => c.GetType().GetMethods(System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                .Any(m => m.Name == first));
        if (!onCamera) {
            for (int i = line.LastIndexOf(' '); i > 0; i = line.LastIndexOf(' ', i - 1)) {
                GameObject found = GameObject.Find(line.Substring(0, i));
                if (found != null) {
                    line = line.Substring(i + 1);
                    return found;
                }
            }
        }
        return arCamera;
    }

    static void Step(int frames)
    {
        PlayerLoop.Step(frames);
        var calls = AndroidJavaClass.currentActivity.calls;
        for (; printed < calls.Count; printed++)
            Console.WriteLine(calls[printed]);
    }
}
