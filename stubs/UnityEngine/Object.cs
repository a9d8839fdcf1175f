// Stand-in for the Unity engine's scene objects (Unity can't be had here): objects, components,
// their life cycle, messages and coroutines, run by Host.RunFrame. Only what the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		public virtual string name { get; set; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			go.keep = true;
		}

		/// <summary>
		/// Destruction happens at once in this stub, unlike Unity, which delays it until after the
		/// current frame's update loop.
		/// </summary>
		public static void Destroy(Object target)
		{
			if (target is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray())
					Destroy(child.gameObject);
				foreach (Component c in go.components.ToArray())
					Destroy(c);
				GameObject.all.Remove(go);
				go.transform.parent = null;
			}
			else if (target is Component c)
			{
				if (c.gameObject.activeInHierarchy)
					c.Call("OnDisable", null);
				c.Call("OnDestroy", null);
				c.gameObject.components.Remove(c);
				Coroutine.running.ForEach(r => r.done |= r.owner == c);
			}
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			IEnumerable<GameObject> active = GameObject.all.Where(go => go.activeInHierarchy);
			if (type == typeof(GameObject))
				return active.ToArray();
			return active.SelectMany(go => go.components).Where(type.IsInstanceOfType).ToArray();
		}
	}

	public class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		internal bool keep;
		bool active = true;

		public Transform transform { get; }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public GameObject(string name)
		{
			this.name = name;
			all.Add(this);
			transform = new Transform { gameObject = this };
			components.Add(transform);
		}

		/// <summary>
		/// Only a leading '/' is read as part of a path here; unlike Unity, a name such as "a/b" is
		/// not looked up as a child under its parent.
		/// </summary>
		public static GameObject Find(string name)
		{
			bool rootOnly = name.StartsWith("/");
			return all.FirstOrDefault(go => go.activeInHierarchy && go.name == name.TrimStart('/') && (!rootOnly || go.transform.parent == null));
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			if (activeInHierarchy)
				component.Wake();
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>())).ToArray();
		}

		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy)
				Activate(value);
		}

		void Activate(bool on)
		{
			foreach (Component c in components.ToArray())
			{
				if (on)
					c.Wake();
				else
					c.Call("OnDisable", null);
			}
			foreach (Transform child in transform.children.ToArray())
				if (child.gameObject.active)
					child.gameObject.Activate(on);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
				received |= c.Call(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object
	{
		bool awake;
		internal bool started;

		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			gameObject.SendMessage(methodName, value, options);
		}

		internal void Wake()
		{
			if (!awake)
			{
				awake = true;
				Call("Awake", null);
			}
			Call("OnEnable", null);
		}

		// Calls the method of that name, of any access, as Unity's messages do; false when there is none.
		internal bool Call(string methodName, object value)
		{
			for (Type t = GetType(); t != typeof(Component); t = t.BaseType)
			{
				MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(i => i.Name == methodName && i.GetParameters().Length <= 1);
				if (m == null)
					continue;
				try
				{
					object result = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
					if (result is IEnumerator routine)
						((MonoBehaviour)this).StartCoroutine(routine);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogError(e.InnerException);
				}
				return true;
			}
			return false;
		}
	}

	public class Transform : Component
	{
		Transform _parent;
		internal List<Transform> children = new List<Transform>();

		public Transform parent
		{
			get { return _parent; }
			// Moving an object here under an inactive parent, or out from under one, calls no
			// OnDisable or OnEnable, unlike Unity.
			set
			{
				_parent?.children.Remove(this);
				_parent = value;
				_parent?.children.Add(this);
			}
		}
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Coroutine.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return Coroutine.Start(this, (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }), methodName);
		}

		public void StopCoroutine(string methodName)
		{
			Coroutine.running.ForEach(r => r.done |= r.owner == this && r.name == methodName);
		}
	}

	// A routine run a step a frame; it waits for what it yields, as Unity's coroutines do.
	public class Coroutine
	{
		internal static List<Coroutine> running = new List<Coroutine>();
		internal MonoBehaviour owner;
		internal string name;
		internal bool done;
		IEnumerator routine;
		Func<bool> wait = () => true;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine, name = name };
			running.Add(c);
			c.Step();
			return c;
		}

		internal void Step()
		{
			if (done || !wait())
				return;
			try
			{
				done = !routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				done = true;
			}
			if (done)
				return;
			int frame = Host.frameCount;
			float end = Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0);
			Coroutine inner = routine.Current as Coroutine;
			if (routine.Current is IEnumerator nested)
				inner = owner.StartCoroutine(nested);
			WWW www = routine.Current as WWW;
			wait = () => inner != null ? inner.done : www != null ? www.isDone : Host.frameCount > frame && Time.time >= end;
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		bool instanced;

		// Read the first time, the renderer gets its own copies, named "<name> (Instance)".
		public Material[] materials
		{
			get
			{
				if (!instanced)
					shared = shared.Select(m => new Material { name = m.name + " (Instance)", mainTexture = m.mainTexture }).ToArray();
				instanced = true;
				return shared;
			}
			set
			{
				shared = value;
				instanced = false;
			}
		}
	}

	public class Material : Object
	{
		public Texture mainTexture;
	}

	public class Texture : Object
	{
	}

	/// <summary>
	/// Holds only its size, with no pixel data, unlike Unity's Texture2D.
	/// </summary>
	public class Texture2D : Texture
	{
		public int width;
		public int height;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class AudioClip : Object
	{
	}

	public class AssetBundle : Object
	{
	}
}
