// Stand-in for the Unity engine's services: Application, Debug, Input (no touches), Physics
// (no physics engine, so a raycast never hits) and ScreenCapture (writes a blank image).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public static class Application
	{
		static string m_PersistentDataPath;
		/// <summary>The app's data folder; the host sets it (the current folder until then).</summary>
		public static string persistentDataPath
		{
			get { return m_PersistentDataPath ?? Directory.GetCurrentDirectory(); }
			set { m_PersistentDataPath = value; }
		}
		public static int targetFrameRate { get; set; } = -1;
	}

	/// <summary>
	/// Log goes to standard error only when the environment variable
	/// UNITY_STUB_LOG is "1"; LogError and LogException always do (stdout is the host's).
	/// </summary>
	public static class Debug
	{
		static readonly bool verbose = Environment.GetEnvironmentVariable("UNITY_STUB_LOG") == "1";

		public static void Log(object message) { if (verbose) Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
	}

	public enum TouchPhase { Began }

	public struct Touch
	{
		public Vector2 position { get; }
		public TouchPhase phase { get; }
	}

	/// <summary>A device with a screen that is never touched.</summary>
	public static class Input
	{
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public static class ScreenCapture
	{
		/// <summary>Writes a blank 1x1 white PNG; a relative name is under persistentDataPath.</summary>
		public static void CaptureScreenshot(string filename)
		{
			string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
			try
			{
				string dir = Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
				File.WriteAllBytes(path, BlankPng());
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				Debug.LogError("CaptureScreenshot: cannot write " + path + ": " + e.Message);
			}
		}

		static byte[] BlankPng()
		{
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			// 1x1, 8 bits per channel, RGB.
			Chunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 2, 0, 0, 0 });
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true))
				zs.Write(new byte[] { 0, 255, 255, 255 }, 0, 4); // filter byte, then one white pixel
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] body = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
			Array.Copy(data, 0, body, 4, data.Length);
			WriteBigEndian(s, (uint)data.Length);
			s.Write(body, 0, body.Length);
			WriteBigEndian(s, Crc32(body));
		}

		static void WriteBigEndian(Stream s, uint v)
		{
			s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
		}

		static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			return ~crc;
		}
	}
}
