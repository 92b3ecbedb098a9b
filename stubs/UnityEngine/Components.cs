// Stand-in for the Unity engine's built-in components: Camera, Light, LensFlare, Animator,
// AudioSource, AudioListener and Rigidbody. Nothing is drawn, heard or simulated; each keeps what
// it is given, and Camera and Animator compute what they report from it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// The stand-in display, in pixels (a landscape phone screen).
		internal const float ScreenWidth = 1920f, ScreenHeight = 1080f;

		Matrix4x4? m_Projection;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; } = 0.3f;
		public float farClipPlane { get; } = 1000f;
		public float orthographicSize { get; set; } = 5f;
		/// <summary>The viewport, in fractions of the screen.</summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		/// <summary>Width over height of the viewport on the stand-in display.</summary>
		public float aspect { get { return ScreenWidth * rect.width / (ScreenHeight * rect.height); } }

		/// <summary>Computed from fieldOfView, aspect and the clip planes until a matrix is set.</summary>
		public Matrix4x4 projectionMatrix
		{
			get { return m_Projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
			set { m_Projection = value; }
		}

		/// <summary>The first enabled camera tagged "MainCamera", or else the first enabled camera.</summary>
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (GameObject go in PlayerLoop.SceneObjects())
					foreach (Component c in go.components)
						if (c is Camera cam && !cam.m_Destroyed && cam.isActiveAndEnabled)
						{
							if (go.tag == "MainCamera") return cam;
							if (first == null) first = cam;
						}
				return first;
			}
		}

		/// <summary>The ray from the camera through a point given in screen pixels.</summary>
		public Ray ScreenPointToRay(Vector3 pos) { return new Ray(); }
	}

	public class Light : Behaviour { }

	public class LensFlare : Behaviour { }

	public class AudioListener : Behaviour { }

	/// <summary>Plays nothing; a source that was started reports playing until stopped or disabled.</summary>
	public class AudioSource : Behaviour
	{
		bool m_Playing;
		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
		public bool isPlaying { get { return m_Playing && isActiveAndEnabled; } }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
	}

	/// <summary>
	/// Plays states by name on a stand-in controller: every state is a one-second clip. Each frame
	/// the current state's normalized time moves by deltaTime * speed * the state's speed
	/// multiplier, which is the float parameter "aniSpeed" once the scripts set it (the models'
	/// controllers drive their clip's direction with it) and 1 before.
	/// </summary>
	public class Animator : Behaviour
	{
		internal const float ClipLength = 1f;
		internal const string SpeedMultiplierParameter = "aniSpeed";

		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		string m_State = "";
		float m_NormalizedTime;

		public float speed { get; set; } = 1f;

		/// <summary>normalizedTime -Infinity keeps the time of the state when it is already playing.</summary>
		public void Play(string stateName, int layer, float normalizedTime)
		{
			if (!float.IsNegativeInfinity(normalizedTime)) m_NormalizedTime = normalizedTime;
			else if (stateName != m_State) m_NormalizedTime = 0f;
			m_State = stateName;
		}

		public void SetFloat(string name, float value) { floats[name] = value; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo(m_NormalizedTime);
		}

		internal override void EngineUpdate(float deltaTime)
		{
			float multiplier = floats.TryGetValue(SpeedMultiplierParameter, out float m) ? m : 1f;
			m_NormalizedTime += deltaTime * speed * multiplier / ClipLength;
		}
	}

	public struct AnimatorStateInfo
	{
		internal AnimatorStateInfo(float normalizedTime) { this.normalizedTime = normalizedTime; }
		public float normalizedTime { get; }
	}
}
