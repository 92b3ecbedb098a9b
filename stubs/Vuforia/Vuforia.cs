// Stand-in for Vuforia, the AR SDK that drives the device camera: VuforiaBehaviour (on the AR
// camera), VuforiaARController (reports "started" once the player loop has run the Start calls,
// and then tells the AR camera's IVideoBackgroundEventHandlers the video background changed),
// TrackerManager with its trackers (the stand-in device supports SLAM: positional device
// tracker and smart terrain), CameraDevice and PlaneFinderBehaviour.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Vuforia
{
	public class VuforiaBehaviour : MonoBehaviour
	{
		public static VuforiaBehaviour Instance { get; private set; }
		internal static void Reset() { Instance = null; }

		void Awake() { Instance = this; }
		void OnDestroy() { if (ReferenceEquals(Instance, this)) Instance = null; }
	}

	public interface IVideoBackgroundEventHandler
	{
		void OnVideoBackgroundConfigChanged();
	}

	public class VuforiaARController
	{
		static VuforiaARController instance;
		public static VuforiaARController Instance { get { return instance ?? (instance = new VuforiaARController()); } }
		internal static void Reset() { instance = null; }

		readonly List<Action> startedCallbacks = new List<Action>();

		VuforiaARController() { }

		public void RegisterVuforiaStartedCallback(Action callback) { startedCallbacks.Add(callback); }
		public void UnregisterVuforiaStartedCallback(Action callback) { startedCallbacks.Remove(callback); }

		/// <summary>The player loop calls this once, in its first frame, after the Start calls.</summary>
		internal static void NotifyStarted()
		{
			foreach (Action callback in Instance.startedCallbacks.ToArray())
				Run(callback);
			VuforiaBehaviour camera = VuforiaBehaviour.Instance;
			if (camera != null)
				foreach (IVideoBackgroundEventHandler handler in camera.GetComponents<IVideoBackgroundEventHandler>())
					Run(handler.OnVideoBackgroundConfigChanged);
		}

		static void Run(Action a)
		{
			try { a(); }
			catch (Exception e) { UnityEngine.Debug.LogException(e); }
		}
	}

	public class TrackerManager
	{
		static TrackerManager instance;
		public static TrackerManager Instance { get { return instance ?? (instance = new TrackerManager()); } }
		internal static void Reset() { instance = null; }

		readonly Dictionary<Type, Tracker> trackers = new Dictionary<Type, Tracker>();

		TrackerManager() { }

		/// <summary>One tracker per type, made on first ask.</summary>
		public T GetTracker<T>() where T : Tracker
		{
			if (!trackers.TryGetValue(typeof(T), out Tracker t))
				trackers[typeof(T)] = t = (T)Activator.CreateInstance(typeof(T), true);
			return (T)t;
		}
	}

	public abstract class Tracker
	{
		public bool IsActive { get; private set; }
		public virtual bool Start()
		{
			IsActive = true;
			return true;
		}
		public virtual void Stop() { IsActive = false; }
	}

	public class PositionalDeviceTracker : Tracker
	{
		internal PositionalDeviceTracker() { }
	}

	public class SmartTerrain : Tracker
	{
		internal SmartTerrain() { }
	}

	public class PlaneFinderBehaviour : MonoBehaviour
	{
		/// <summary>Height of the device above the ground, in metres.</summary>
		public float Height { get; set; }
	}

	/// <summary>
	/// The device camera. Its fields are kept as text by key; the stand-in camera has a 4:3 sensor
	/// with a 60 degree vertical view angle, and its field of view is read from the view-angle
	/// fields, so setting them changes it.
	/// </summary>
	public class CameraDevice
	{
		public enum FocusMode
		{
			FOCUS_MODE_NORMAL,
			FOCUS_MODE_CONTINUOUSAUTO
		}

		public class CameraField
		{
			public enum DataType { TypeString, TypeFloat }
			public string Key;
			public DataType Type;
		}

		static CameraDevice instance;
		public static CameraDevice Instance { get { return instance ?? (instance = new CameraDevice()); } }
		internal static void Reset() { instance = null; }

		const string Vertical = "vertical-view-angle", Horizontal = "horizontal-view-angle", Focus = "focus-mode";
		readonly Dictionary<string, CameraField.DataType> types = new Dictionary<string, CameraField.DataType>();
		readonly Dictionary<string, string> values = new Dictionary<string, string>();

		CameraDevice()
		{
			const double verticalDegrees = 60.0, aspect = 4.0 / 3.0;
			double horizontalDegrees = 2 * Math.Atan(Math.Tan(verticalDegrees * Math.PI / 360.0) * aspect) * 180.0 / Math.PI;
			AddField(Vertical, CameraField.DataType.TypeFloat, verticalDegrees.ToString("R", CultureInfo.InvariantCulture));
			AddField(Horizontal, CameraField.DataType.TypeFloat, ((float)horizontalDegrees).ToString("R", CultureInfo.InvariantCulture));
			AddField(Focus, CameraField.DataType.TypeString, FocusMode.FOCUS_MODE_NORMAL.ToString());
		}

		void AddField(string key, CameraField.DataType type, string value)
		{
			types[key] = type;
			values[key] = value;
		}

		public bool SetFocusMode(FocusMode mode)
		{
			values[Focus] = mode.ToString();
			return true;
		}

		public IEnumerable<CameraField> GetCameraFields()
		{
			var list = new List<CameraField>();
			foreach (var kv in types) list.Add(new CameraField { Key = kv.Key, Type = kv.Value });
			return list;
		}

		public bool GetField(string key, out string value) { return values.TryGetValue(key, out value); }

		/// <summary>Sets a field the camera has; false for an unknown key.</summary>
		public bool SetField(string key, string value)
		{
			if (!values.ContainsKey(key) || value == null) return false;
			values[key] = value;
			return true;
		}

		/// <summary>Horizontal and vertical field of view, in radians.</summary>
		public Vector2 GetCameraFieldOfViewRads()
		{
			return new Vector2(Radians(Horizontal), Radians(Vertical));
		}

		float Radians(string key)
		{
			float.TryParse(values[key], NumberStyles.Float, CultureInfo.InvariantCulture, out float degrees);
			return degrees * Mathf.Deg2Rad;
		}
	}
}
