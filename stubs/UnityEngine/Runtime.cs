// Stand-in for the Unity engine's run time (Unity can't be had here): frames and game time, levels,
// resources beside the program, logging, a GUI that draws nothing, and the device's settings.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	// The host's part: each call of RunFrame runs one frame of the scene.
	public static class Host
	{
		public const float frameTime = 0.1f;
		public static int frameCount;
		internal static ConcurrentQueue<Action> fromBackground = new ConcurrentQueue<Action>();

		public static void RunFrame()
		{
			Thread.Sleep(1);
			frameCount++;
			Time.time += frameTime * Time.timeScale;
			while (fromBackground.TryDequeue(out Action action))
				action();
			foreach (Component c in Object.FindObjectsOfType(typeof(MonoBehaviour)))
			{
				if (!c.started)
				{
					c.started = true;
					c.Call("Start", null);
				}
			}
			foreach (Coroutine routine in Coroutine.running.ToArray())
				routine.Step();
			Coroutine.running.RemoveAll(r => r.done);
			foreach (Component c in Object.FindObjectsOfType(typeof(MonoBehaviour)))
				c.Call("OnGUI", null);
			GUI.clicked = null;
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float timeScale = 1;
	}

	public static class Application
	{
		public static string loadedLevelName { get; private set; } = string.Empty;

		// The level's own objects are not written; the root objects not kept are destroyed.
		public static void LoadLevel(string name)
		{
			loadedLevelName = name;
			foreach (GameObject go in GameObject.all.Where(go => go.transform.parent == null && !go.keep).ToArray())
				Object.Destroy(go);
		}
	}

	public static class Resources
	{
		static readonly string[] images = { ".png", ".jpg", ".tga", ".psd" };
		static readonly string[] sounds = { ".wav", ".mp3", ".ogg", ".aif" };

		// The file under the Resources folder beside the program whose path without extension is path.
		public static Object Load(string path, Type type = null)
		{
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string folder = Path.GetDirectoryName(full);
			if (!Directory.Exists(folder))
				return null;
			foreach (string file in Directory.GetFiles(folder).Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)))
			{
				string extension = Path.GetExtension(file).ToLowerInvariant();
				Object asset = images.Contains(extension) ? new Texture2D(0, 0) : sounds.Contains(extension) ? new AudioClip() : null;
				if (asset != null && (type == null || type.IsInstanceOfType(asset)))
				{
					asset.name = Path.GetFileName(full);
					return asset;
				}
			}
			return null;
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public override bool Equals(object other) { return other is Vector2 v && v == this; }
		public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode(); }
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public static class Screen
	{
		public static int width = 960;
		public static int height = 640;
	}

	// Nothing is drawn: the renderer isn't rebuilt. The host clicks a button by its label for one frame.
	public static class GUI
	{
		public static string clicked;

		public static void Label(Rect position, string text)
		{
		}

		public static bool Button(Rect position, string text)
		{
			return text == clicked;
		}

		public static void DrawTexture(Rect position, Texture image)
		{
		}
	}

	public enum iPhoneGeneration
	{
		Unknown, iPhone, iPhone3G, iPhone3GS, iPodTouch1Gen, iPodTouch2Gen, iPodTouch3Gen, iPodTouch4Gen, iPad1Gen, iPad2Gen, iPhone4
	}

	// The host part says which device this is.
	public static class iPhoneSettings
	{
		public static iPhoneGeneration generation;
	}
}
