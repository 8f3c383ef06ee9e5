// Stand-in for the game engine's core, written for these scripts (the engine itself is a host program
// that is not rebuilt): objects and components, the Transform hierarchy, Instantiate and Destroy,
// the frame loop with its lifecycle calls, messages, coroutines, scenes, Time, Input, PlayerPrefs,
// the page bridge (printed) and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Imitates the engine's core for a host that calls Engine.LoadScene and then Engine.Frame once
	/// a frame. Game objects add themselves to Engine's shared lists when built or copied. Each
	/// frame runs, in order: fixed steps with physics, Start, Update, coroutines, engine component
	/// ticks, LateUpdate, OnGUI, end-of-frame routines, queued destroys and any pending scene load.
	/// Lifecycle methods and messages are looked up by name through reflection and called through
	/// Engine.Invoke. Nothing is drawn: logs, page calls and URLs become printed lines, and player
	/// prefs are kept in a text file.
	/// </summary>
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum Space { World, Self }
	public enum QualityLevel { Fastest, Fast, Simple, Good, Beautiful, Fantastic }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0;
		/// <summary>
		/// Only the one-type form exists here, unlike Unity's attribute, which also has
		/// constructors taking two or three types (m_Type1, m_Type2).
		/// </summary>
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
	public class ExecuteInEditMode : Attribute { }

	// Called once a frame (after Update and coroutines) on components of active scene objects.
	internal interface IEngineTick { void EngineTick(float dt); }
	// Called on an engine component's copy after Instantiate has copied its fields.
	internal interface IEngineClone { void AfterClone(Func<object, object> remap); }

	public class Object
	{
		static int nextId;
		internal int id = ++nextId;
		internal bool destroyed;
		string objName = "";

		public virtual string name { get { return objName; } set { objName = value; } }

		public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a, bNull = !b;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }
		public override int GetHashCode() { return id; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (obj) Engine.destroyQueue.Add((obj, Time.time + t)); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) go.kept = true;
		}
		public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects)
			{
				if (!go.active) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}

		// An asset's copy (materials, physic materials, meshes); components and game objects are copied by Engine.Clone.
		internal virtual Object CloneAsset()
		{
			var copy = (Object)MemberwiseClone();
			copy.id = ++nextId;
			return copy;
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public class AsyncOperation : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string method;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal float resumeAt;
		internal object waitingFor;
		internal int frame;

		// Runs the routine up to its next yield and records what it waits for (and the frame it ran in).
		internal void Step()
		{
			frame = Time.frameCount;
			while (!done)
			{
				if (!owner || !owner.gameObject.active) { done = true; return; }
				IEnumerator top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { done = true; Debug.LogError(Engine.Describe(e)); return; }
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				object current = top.Current;
				waitingFor = current;
				if (current is IEnumerator nested) { stack.Push(nested); continue; }
				if (current is Coroutine other && other.done) continue;
				if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
				return;
			}
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		internal bool prefab;
		internal bool kept;
		internal Transform transformComponent;
		string objTag = "Untagged";

		public int layer;
		/// <summary>
		/// Any string is accepted here, unlike Unity, which throws when the tag is not one defined
		/// in the project.
		/// </summary>
		public string tag { get { return objTag; } set { objTag = value; } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Engine.objects.Add(this);
			transformComponent = (Transform)AddComponent(typeof(Transform));
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(bool bare) { Engine.objects.Add(this); }

		public Transform transform { get { return transformComponent; } }
		public bool active
		{
			get { return activeSelf; }
			set
			{
				if (activeSelf == value) return;
				activeSelf = value;
				if (value) Engine.Awaken(this);
				else
				{
					foreach (Coroutine c in Engine.coroutines) if (c.owner && c.owner.gameObject == this) c.done = true;
					foreach (Component c in components.ToArray()) if (c is Behaviour b && b.enabled) Engine.Call(c, "OnDisable");
				}
			}
		}
		public bool CompareTag(string tag) { return objTag == tag; }

		public Component AddComponent(string className) { return AddComponent(Engine.FindType(className)); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.owner = this;
			components.Add(c);
			if (c is MonoBehaviour mb)
			{
				Serializer.FillDefaults(mb);
				Engine.AddBehaviour(mb);
			}
			if (c is IEngineTick) Engine.tickers.Add(c);
			if (!Engine.building && !prefab && activeSelf) Engine.Awaken(this);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(string type)
		{
			foreach (Component c in components) if (c.GetType().Name == type && !c.destroyed) return c;
			return null;
		}
		public Component[] GetComponents(Type type)
		{
			return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
		}
		public Component GetComponentInChildren(Type type)
		{
			return GetComponentsInChildren(type).FirstOrDefault();
		}
		public Component[] GetComponentsInChildren(Type type)
		{
			var found = new List<Component>();
			Collect(this, type, found);
			return found.ToArray();
		}
		static void Collect(GameObject go, Type type, List<Component> found)
		{
			if (!go.activeSelf) return;
			found.AddRange(go.GetComponents(type));
			foreach (Transform child in go.transform.children) Collect(child.gameObject, type, found);
		}

		public Rigidbody rigidbody { get { return GetComponent(typeof(Rigidbody)) as Rigidbody; } }
		public Collider collider { get { return GetComponent(typeof(Collider)) as Collider; } }
		public Renderer renderer { get { return GetComponent(typeof(Renderer)) as Renderer; } }
		public AudioSource audio { get { return GetComponent(typeof(AudioSource)) as AudioSource; } }
		public Light light { get { return GetComponent(typeof(Light)) as Light; } }
		public Camera camera { get { return GetComponent(typeof(Camera)) as Camera; } }
		public Animation animation { get { return GetComponent(typeof(Animation)) as Animation; } }
		public ParticleEmitter particleEmitter { get { return GetComponent(typeof(ParticleEmitter)) as ParticleEmitter; } }

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = transform; t != null; t = t.parent) received |= Engine.Send(t.gameObject, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Broadcast(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		static bool Broadcast(GameObject go, string methodName, object value)
		{
			bool received = Engine.Send(go, methodName, value);
			foreach (Transform child in go.transform) received |= Broadcast(child.gameObject, methodName, value);
			return received;
		}

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject go in Engine.SceneObjects)
					if (go.active && go.transform.parent == null && go.name == parts[0])
					{
						Transform t = go.transform.Find(parts[1]);
						if (t && t.gameObject.active) return t.gameObject;
					}
				return null;
			}
			return Engine.SceneObjects.FirstOrDefault(go => go.active && go.name == name);
		}
		/// <summary>
		/// A tag that no active object has gives null here, defined or not, unlike Unity, which
		/// throws for a tag not defined in the project.
		/// </summary>
		public static GameObject FindWithTag(string tag) { return Engine.SceneObjects.FirstOrDefault(go => go.active && go.tag == tag); }
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transformComponent; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }
		public bool CompareTag(string tag) { return owner.CompareTag(tag); }

		public Rigidbody rigidbody { get { return owner.rigidbody; } }
		public Collider collider { get { return owner.collider; } }
		public Renderer renderer { get { return owner.renderer; } }
		public AudioSource audio { get { return owner.audio; } }
		public Light light { get { return owner.light; } }
		public Camera camera { get { return owner.camera; } }
		public Animation animation { get { return owner.animation; } }
		public ParticleEmitter particleEmitter { get { return owner.particleEmitter; } }

		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }
		public Component GetComponent(string type) { return owner.GetComponent(type); }
		public Component[] GetComponents(Type type) { return owner.GetComponents(type); }
		public Component GetComponentInChildren(Type type) { return owner.GetComponentInChildren(type); }
		public Component[] GetComponentsInChildren(Type type) { return owner.GetComponentsInChildren(type); }

		public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }
		public void SendMessageUpwards(string methodName, object value) { owner.SendMessageUpwards(methodName, value); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { owner.SendMessageUpwards(methodName, value, options); }
		public void BroadcastMessage(string methodName) { owner.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { owner.BroadcastMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (owner && owner.activeSelf && Engine.awoken.Contains(this)) Engine.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { owner = this };
			co.stack.Push(routine);
			// On an inactive object this returns a routine that is already done and logs nothing,
			// unlike Unity, which logs an error that the coroutine couldn't be started.
			if (!gameObject.active) { co.done = true; return co; }
			Engine.coroutines.Add(co);
			co.Step();
			return co;
		}
		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var routine = Engine.Invoke(this, methodName, value, value != null, false) as IEnumerator;
			if (routine == null) return null;
			Coroutine co = StartCoroutine(routine);
			co.method = methodName;
			return co;
		}
		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in Engine.coroutines) if (c.owner == this && c.method == methodName) c.done = true;
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;
		// World values are cached until this transform or one above it changes.
		bool dirty = true;
		Vector3 worldPos, worldScale;
		Quaternion worldRot;
		// Goes up each time the world values change (a cache key for physics).
		internal int version;

		void Invalidate()
		{
			if (dirty) return;
			dirty = true;
			// Physics re-files a collider that moved before its next query.
			if (owner != null) foreach (Component c in owner.components) if (c is Collider col) Physics.Touch(col);
			foreach (Transform c in children) c.Invalidate();
		}
		void Refresh()
		{
			if (!dirty) return;
			if (parentTransform == null) { worldPos = localPos; worldRot = localRot; worldScale = localScl; }
			else
			{
				worldPos = parentTransform.TransformPoint(localPos);
				worldRot = parentTransform.rotation * localRot;
				worldScale = Vector3.Scale(parentTransform.lossyScale, localScl);
			}
			dirty = false;
			version++;
		}
		internal void CopyLocal(Transform from)
		{
			localPos = from.localPos; localRot = from.localRot; localScl = from.localScl;
			dirty = true;
		}

		public Vector3 localPosition { get { return localPos; } set { localPos = value; Invalidate(); } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; Invalidate(); } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; Invalidate(); } }

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				// Only the world position and rotation are restored after the change; localScale
				// stays, so the world scale follows the new parent, unlike Unity, which also
				// adjusts the local scale to keep the world scale.
				Vector3 pos = position;
				Quaternion rot = rotation;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
				dirty = false;
				Invalidate();
				position = pos;
				rotation = rot;
			}
		}
		public Transform root { get { Transform t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
		public Vector3 lossyScale { get { Refresh(); return worldScale; } }
		public Vector3 position
		{
			get { Refresh(); return worldPos; }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { Refresh(); return worldRot; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }
		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part && !c.destroyed);
				if (t == null) return null;
			}
			return t;
		}
		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.parentTransform) if (t == parent) return true;
			return false;
		}
		public IEnumerator GetEnumerator() { return children.Where(c => !c.destroyed).ToList().GetEnumerator(); }
	}

	public static class Time
	{
		/// <summary>
		/// This holds the frame's time even inside FixedUpdate, unlike Unity, which gives
		/// Time.fixedTime there.
		/// </summary>
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static int frameCount { get; internal set; }
		internal static float fixedTime;
	}

	public static class Screen
	{
		/// <summary>
		/// These are fixed sizes here, unlike Unity, which reports the real screen or window size.
		/// </summary>
		public static int width = 600;
		public static int height = 450;
	}

	public static class Input
	{
		static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 mousePosition { get; private set; }

		/// <summary>
		/// Any name works here: a button never pressed reads false, and in GetAxisRaw an axis never
		/// set reads 0, unlike Unity, which throws an ArgumentException for a button or axis not
		/// set up in its Input Manager.
		/// </summary>
		public static bool GetButton(string buttonName) { return held.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return down.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return up.Contains(buttonName); }
		public static bool GetMouseButton(int button) { return held.Contains("mouse" + button); }
		public static bool GetMouseButtonDown(int button) { return down.Contains("mouse" + button); }
		public static float GetAxisRaw(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
		public static bool anyKeyDown { get { return down.Count > 0; } }

		// The host's side: what the player does before the next frame.
		public static void Press(string button) { if (held.Add(button)) down.Add(button); }
		public static void Release(string button) { if (held.Remove(button)) up.Add(button); }
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		public static void SetMouse(float x, float y) { mousePosition = new Vector3(x, y, 0); }
		internal static void EndFrame() { down.Clear(); up.Clear(); }
		internal static void Reset() { held.Clear(); EndFrame(); axes.Clear(); mousePosition = Vector3.zero; }
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.Print("log " + message); }
		/// <summary>
		/// Warnings print with the same "log" prefix as Log, so the output cannot tell them apart,
		/// unlike Unity, which keeps them at a warning level.
		/// </summary>
		public static void LogWarning(object message) { Engine.Print("log " + message); }
		public static void LogError(object message) { Engine.Print("error " + message); }
	}

	public static class Application
	{
		public static void LoadLevel(string name) { Engine.pendingScene = name; }
		/// <summary>
		/// The scene loads at the end of this frame, just as with LoadLevel, and the returned
		/// operation has no isDone or progress, unlike Unity's, which loads over later frames and
		/// reports both.
		/// </summary>
		public static AsyncOperation LoadLevelAsync(string name) { LoadLevel(name); return new AsyncOperation(); }
		/// <summary>
		/// Nothing runs in a page here: the call, the eval and the URL each become one printed
		/// line, with arguments in invariant culture, unlike Unity's web player, which calls the
		/// page's script or opens the browser.
		/// </summary>
		public static void ExternalCall(string functionName, params object[] args)
		{
			Engine.Print("call " + functionName + string.Concat(args.Select(a => " " + Convert.ToString(a, CultureInfo.InvariantCulture))));
		}
		public static void ExternalEval(string script) { Engine.Print("eval " + script); }
		public static void OpenURL(string url) { Engine.Print("url " + url); }
	}

	public static class QualitySettings
	{
		public static QualityLevel currentLevel = QualityLevel.Fantastic;
	}

	public static class SystemInfo
	{
		// This stand-in draws nothing, so it has neither image effects nor render textures.
		public static bool supportsImageEffects { get { return false; } }
		public static bool supportsRenderTextures { get { return false; } }
	}

	// Kept as "key<TAB>type<TAB>value" lines in the file named by GAME_PREFS, else ~/.cavegame/prefs.txt.
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		public static string Path
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("GAME_PREFS");
				return string.IsNullOrEmpty(env) ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cavegame", "prefs.txt") : env;
			}
		}
		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(Path))
					foreach (string line in File.ReadAllLines(Path))
					{
						string[] p = line.Split('\t');
						if (p.Length < 3) continue;
						values[p[0]] = p[1] == "int" ? int.Parse(p[2], CultureInfo.InvariantCulture)
							: p[1] == "float" ? float.Parse(p[2], CultureInfo.InvariantCulture) : (object)p[2];
					}
				return values;
			}
		}
		/// <summary>
		/// Each set rewrites the whole file at once, unlike Unity, which keeps changes in memory
		/// until they are saved or the application quits.
		/// </summary>
		static void Set(string key, object value)
		{
			Values[key] = value;
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)));
			File.WriteAllLines(Path, values.Select(kv => kv.Key + "\t" + (kv.Value is int ? "int" : kv.Value is float ? "float" : "string")
				+ "\t" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
		}
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		// The host's side: forget what was read, so the file is read again.
		public static void Reload() { values = null; }
	}

	// Copies and fills script fields as the engine's serialiser does.
	static class Serializer
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		static bool IsScript(Type t) { return t.Assembly != typeof(Object).Assembly; }

		internal static FieldInfo[] Fields(Type t)
		{
			if (fieldCache.TryGetValue(t, out FieldInfo[] fields)) return fields;
			var list = new List<FieldInfo>();
			for (Type b = t; b != null && b != typeof(MonoBehaviour) && b != typeof(object); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (f.IsPublic && !f.IsNotSerialized && !f.IsInitOnly && Serializable(f.FieldType))
						list.Add(f);
			return fieldCache[t] = list.ToArray();
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| (t.IsValueType && t.Namespace == "UnityEngine") || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t) && t != typeof(object));
		}

		static bool IsDataClass(Type t) { return t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsArray && !t.IsGenericType; }

		internal static void FillDefaults(object target, int depth = 0)
		{
			if (depth > 7) return;
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (f.GetValue(target) != null) continue;
				Type t = f.FieldType;
				if (t == typeof(string)) f.SetValue(target, "");
				else if (t.IsArray) f.SetValue(target, System.Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType) f.SetValue(target, Activator.CreateInstance(t));
				else if (IsDataClass(t))
				{
					object inner = Activator.CreateInstance(t, true);
					FillDefaults(inner, depth + 1);
					f.SetValue(target, inner);
				}
			}
		}

		internal static void CopyFields(object from, object to, Func<object, object> remap)
		{
			foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), remap, 0));
		}

		static object Copy(object value, Func<object, object> remap, int depth)
		{
			if (value == null || depth > 7) return value;
			if (value is Object o) return remap(o);
			if (value is System.Array a)
			{
				var copy = System.Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), remap, depth + 1), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(Copy(item, remap, depth + 1));
				return copy;
			}
			if (IsDataClass(value.GetType()))
			{
				object copy = Activator.CreateInstance(value.GetType(), true);
				foreach (FieldInfo f in Fields(value.GetType())) f.SetValue(copy, Copy(f.GetValue(value), remap, depth + 1));
				return copy;
			}
			return value;
		}

		// An engine component's copy: every field, collections copied, references into the hierarchy remapped.
		internal static void FixEngineCopy(Component copy, Func<object, object> remap)
		{
			for (Type b = copy.GetType(); b != null && b != typeof(Component); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(copy);
					if (v is Object o) f.SetValue(copy, remap(o));
					else if (v is System.Array a && !f.FieldType.GetElementType().IsValueType)
					{
						var c = (System.Array)a.Clone();
						for (int i = 0; i < c.Length; i++) if (c.GetValue(i) is Object e) c.SetValue(remap(e), i);
						f.SetValue(copy, c);
					}
					else if (v is System.Array va) f.SetValue(copy, va.Clone());
				}
			if (copy is IEngineClone hook) hook.AfterClone(remap);
		}

		internal static bool IsScriptComponent(Component c) { return IsScript(c.GetType()); }
	}

	// The frame loop and what the host drives: scenes, frames, output.
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Component> tickers = new List<Component>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
		internal static readonly HashSet<Behaviour> awoken = new HashSet<Behaviour>();
		internal static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
		static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
		internal static bool building;
		internal static string sceneName = "";
		internal static string pendingScene;

		// The host builds a scene by name; returns false when it has no builder for it.
		public static Func<string, bool> SceneBuilder = name => false;
		// Every printed line (the host adds the frame number).
		public static Action<string> Output = Console.WriteLine;
		// The project's script execution order (a host setting, made before a scene loads): lower runs
		// first, unlisted scripts at 0.
		public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();

		public static IEnumerable<GameObject> SceneObjects { get { return objects.Where(o => !o.destroyed && !o.prefab).ToList(); } }

		internal static void Print(string line) { Output(line); }

		internal static Type FindType(string name)
		{
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = asm.GetType(name) ?? asm.GetType("UnityEngine." + name);
				if (t != null) return t;
			}
			return null;
		}

		// Marks a built hierarchy as a prefab: outside the scene, never updated nor found.
		public static T MakePrefab<T>(T obj) where T : Object
		{
			GameObject go = obj as GameObject ?? (obj as Component).gameObject;
			SetPrefab(go);
			return obj;
		}
		static void SetPrefab(GameObject go)
		{
			go.prefab = true;
			foreach (Transform c in go.transform.children) SetPrefab(c.gameObject);
		}

		// Forgets every object and all timing: a fresh start, as a new run of the program.
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear(); behaviours.Clear(); tickers.Clear(); coroutines.Clear(); destroyQueue.Clear(); awoken.Clear(); started.Clear();
			Time.time = Time.deltaTime = Time.fixedTime = 0; Time.frameCount = 0; Time.timeScale = 1;
			sceneName = ""; pendingScene = null;
			Input.Reset();
			PlayerPrefs.Reload();
			AudioListener.volume = 1;
			AudioListener.pause = false;
		}

		// Destroys all but the kept objects and builds the named scene.
		public static void LoadScene(string name)
		{
			pendingScene = null;
			foreach (GameObject go in SceneObjects.ToList())
				if (!go.transform.root.gameObject.kept && go.transform.parent == null) DestroyNow(go);
			foreach (GameObject go in objects.Where(o => o.prefab && !o.destroyed).ToList())
				if (go.transform.parent == null) DestroyNow(go);
			sceneName = name;
			building = true;
			try { SceneBuilder(name); }
			finally { building = false; }
			Print("scene " + name);
			foreach (GameObject go in SceneObjects) if (go.active) Awaken(go);
		}

		// Awake and OnEnable for the behaviours of an active object that have not had them.
		internal static void Awaken(GameObject go)
		{
			if (go.prefab || go.destroyed) return;
			foreach (Component c in go.components.ToArray())
				if (c is Behaviour b && !awoken.Contains(b) && go.activeSelf && !b.destroyed)
				{
					awoken.Add(b);
					Call(b, "Awake");
					if (b.enabled) Call(b, "OnEnable");
				}
		}

		public static void Frame(float dt)
		{
			Time.frameCount++;
			float scaled = dt * Time.timeScale;
			Time.time += scaled;
			// The fixed steps run before the Start pass below, and ForEachBehaviour skips
			// behaviours that have not started. So a new behaviour gets its first FixedUpdate in a
			// later frame than its Start, unlike Unity, which calls Start before the first
			// FixedUpdate.
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				ForEachBehaviour("FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
			}
			Time.deltaTime = scaled;
			foreach (MonoBehaviour b in Live())
				if (!started.Contains(b) && b.enabled && awoken.Contains(b) && b.owner.activeSelf)
				{
					started.Add(b);
					Call(b, "Start");
				}
			ForEachBehaviour("Update");
			// A routine that already ran this frame waits for the next one (end-of-frame waits end in their own).
			Resume(c => c.frame != Time.frameCount && !(c.waitingFor is WaitForEndOfFrame) &&
				(!(c.waitingFor is WaitForSeconds) || Time.time >= c.resumeAt) &&
				(!(c.waitingFor is Coroutine other) || other.done));
			tickers.RemoveAll(c => c.destroyed);
			foreach (Component c in tickers.ToArray())
				if (!c.destroyed && !c.owner.prefab && c.owner.activeSelf) ((IEngineTick)c).EngineTick(scaled);
			ForEachBehaviour("LateUpdate");
			GUI.BeginFrame();
			ForEachBehaviour("OnGUI");
			GUI.EndFrame();
			Resume(c => c.waitingFor is WaitForEndOfFrame);
			// Queued destroys run here, after OnGUI and after the end-of-frame routines, unlike
			// Unity, which carries them out after the Update loop and before rendering.
			var due = destroyQueue.Where(d => d.at <= Time.time).ToList();
			destroyQueue.RemoveAll(d => d.at <= Time.time);
			foreach (var d in due) DestroyNow(d.obj);
			Input.EndFrame();
			if (pendingScene != null) LoadScene(pendingScene);
		}

		// Behaviours are kept in the execution order (lower first, else the order added), so the loop needs no sort.
		internal static void AddBehaviour(MonoBehaviour b)
		{
			int order = Order(b), i = behaviours.Count;
			while (i > 0 && Order(behaviours[i - 1]) > order) i--;
			behaviours.Insert(i, b);
		}
		static int Order(MonoBehaviour b) { return ExecutionOrder.TryGetValue(b.GetType(), out int o) ? o : 0; }

		static List<MonoBehaviour> Live()
		{
			return behaviours.Where(b => !b.destroyed && !b.owner.prefab && b.owner.activeSelf).ToList();
		}

		static void ForEachBehaviour(string method)
		{
			foreach (MonoBehaviour b in Live())
				if (b.enabled && !b.destroyed && b.owner.activeSelf && started.Contains(b)) Call(b, method);
		}

		static void Resume(Func<Coroutine, bool> ready)
		{
			foreach (Coroutine c in coroutines.ToList())
				if (!c.done && ready(c)) c.Step();
			coroutines.RemoveAll(c => c.done);
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (methodCache.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
					.OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return methodCache[(type, name)] = m;
		}

		// Calls a lifecycle method when the behaviour has it.
		internal static void Call(Component target, string name) { Invoke(target, name, null, false, true); }

		// Calls the named method with the value (when it takes one); an IEnumerator result runs as a coroutine.
		internal static object Invoke(Component target, string name, object value, bool hasValue, bool startRoutine)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null) return null;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? new object[0] : new[] { Convert(value, ps[0].ParameterType) };
			object result;
			try { result = m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogError(Describe(e.InnerException)); return null; }
			// An argument the method cannot take is the receiver's error; the sender goes on.
			catch (ArgumentException e) { Debug.LogError(Describe(e)); return null; }
			if (startRoutine && result is IEnumerator routine && target is MonoBehaviour mb)
			{
				Coroutine co = mb.StartCoroutine(routine);
				co.method = name;
				return co;
			}
			return result;
		}

		// An exception on one line: type, message and where the script threw it.
		internal static string Describe(Exception e)
		{
			string at = e.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? "";
			return e.GetType().Name + ": " + e.Message + " " + at;
		}

		internal static object Convert(object value, Type type)
		{
			if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value)) return value;
			if (value is IConvertible && (type.IsPrimitive || type.IsEnum))
				return type.IsEnum ? Enum.ToObject(type, value) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			return value;
		}

		// Delivers a message to every behaviour of an active object; true when one had the method.
		internal static bool Send(GameObject go, string name, object value)
		{
			if (!go || !go.activeSelf) return false;
			bool received = false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed && FindMethod(c.GetType(), name) != null)
				{
					received = true;
					Invoke(c, name, value, true, true);
				}
			return received;
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyComponent(c, true);
				go.transform.parentTransform?.children.Remove(go.transform);
				go.destroyed = true;
				objects.Remove(go);
			}
			else if (obj is Transform t) DestroyNow(t.gameObject);
			else if (obj is Component c) DestroyComponent(c, false);
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c, bool withObject)
		{
			if (c.destroyed) return;
			if (c is Behaviour b && awoken.Contains(b) && c.owner.activeSelf)
			{
				if (b.enabled) Call(b, "OnDisable");
				Call(b, "OnDestroy");
			}
			c.destroyed = true;
			if (!withObject) c.owner.components.Remove(c);
			if (c is MonoBehaviour mb)
			{
				behaviours.Remove(mb);
				foreach (Coroutine co in coroutines) if (co.owner == mb) co.done = true;
			}
			awoken.Remove(c as Behaviour);
			started.Remove(c as Behaviour);
		}

		// Instantiate: copies the whole hierarchy, deep-copies serialised data and points references into it at the copies.
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The thing you want to instantiate is null.");
			if (!(original is GameObject) && !(original is Component))
			{
				Object asset = original.CloneAsset();
				asset.name = original.name + "(Clone)";
				return asset;
			}
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component from, Component to)>();
			GameObject copy = CopyObject(source, null, map, pairs);
			Func<object, object> remap = o => o != null && map.TryGetValue(o, out object c) ? c : o;
			foreach (var (from, to) in pairs)
			{
				if (Serializer.IsScriptComponent(from)) Serializer.CopyFields(from, to, remap);
				else if (!(to is Transform)) Serializer.FixEngineCopy(to, remap);
			}
			copy.name = source.name + "(Clone)";
			Transform ct = copy.transform;
			ct.localPosition = position ?? source.transform.position;
			ct.localRotation = rotation ?? source.transform.rotation;
			ct.localScale = source.transform.localScale;
			if (!building) Activate(copy);
			return (Object)remap(original);
		}

		static void Activate(GameObject go)
		{
			if (go.activeSelf) Awaken(go);
			foreach (Transform child in go.transform.children.ToArray()) Activate(child.gameObject);
		}

		static GameObject CopyObject(GameObject source, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var go = new GameObject(true) { name = source.name, tag = source.tag, layer = source.layer, activeSelf = source.activeSelf };
			map[source] = go;
			foreach (Component c in source.components)
			{
				if (c.destroyed) continue;
				Component copy;
				if (Serializer.IsScriptComponent(c))
				{
					copy = (Component)Activator.CreateInstance(c.GetType(), true);
					((Behaviour)copy).isEnabled = ((Behaviour)c).isEnabled;
				}
				else copy = (Component)c.CloneAsset();
				copy.owner = go;
				go.components.Add(copy);
				map[c] = copy;
				pairs.Add((c, copy));
				if (copy is Transform t)
				{
					go.transformComponent = t;
					t.children = new List<Transform>();
					t.parentTransform = parent;
					t.CopyLocal((Transform)c);
					parent?.children.Add(t);
				}
				if (copy is MonoBehaviour mb) AddBehaviour(mb);
				if (copy is IEngineTick) tickers.Add(copy);
			}
			foreach (Transform child in source.transform.children)
				if (!child.destroyed) CopyObject(child.gameObject, go.transform, map, pairs);
			return go;
		}
	}
}
