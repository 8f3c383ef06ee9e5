// Stand-in for the game engine's GUI and cameras, written for these scripts: an immediate-mode GUI
// (labels, buttons, sliders, groups, matrix, skins and styles) that records the texts it draws
// for the host, and Camera (view settings, projection, ScreenPointToRay).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class GUIStyleState
	{
		public Texture2D background;
	}

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();

		// A style name converts to the current skin's style of that name, as the engine does.
		public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }
	}

	// An asset: the named custom styles that style names look up.
	public class GUISkin : Object
	{
		public GUIStyle[] customStyles = new GUIStyle[0];
		static readonly GUIStyle error = new GUIStyle { name = "StyleNotFoundError" };
		readonly HashSet<string> warned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		// Names compare without case, as the engine's do.
		public GUIStyle FindStyle(string styleName)
		{
			foreach (GUIStyle s in customStyles ?? new GUIStyle[0])
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			return null;
		}
		// A missing style is warned about (once per skin and name here) and drawn with the error style.
		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle s = FindStyle(styleName);
			if (s != null) return s;
			if (warned.Add(styleName ?? "")) Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return error;
		}
	}

	public static class GUIUtility
	{
		// GUI.matrix = T(pivot)·Rz(angle)·T(-pivot)·GUI.matrix, the pivot taken from the current group to the screen.
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			Vector3 p = GUI.Unclip(pivotPoint);
			GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0, 0, angle), Vector3.one)
				* Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}

	// OnGUI runs once a frame between BeginFrame and EndFrame. Rects are top-left based; the mouse's
	// GUI point is (x, Screen.height - y) taken back through the inverse of GUI.matrix, then into the
	// current group. A mouse press goes to the first control (in call order) under it.
	public static class GUI
	{
		static GUISkin current, defaultSkin;
		static readonly List<string> drawing = new List<string>();
		static string lastPrinted = "";
		static readonly List<Rect> groups = new List<Rect>();  // absolute (matrix-space) group rects, outermost first
		static int controlCount, hotControl = -1, lastFrame = -1;
		static Rect hotRect;
		static bool pressUsed;

		public static Color color { get; set; } = Color.white;
		public static int depth { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static GUISkin skin
		{
			get { return current ? current : DefaultSkin; }
			set { current = value; }
		}
		static GUISkin DefaultSkin { get { return defaultSkin ?? (defaultSkin = new GUISkin { name = "GameSkin" }); } }

		internal static void BeginFrame()
		{
			if (Time.frameCount <= lastFrame) { lastPrinted = ""; hotControl = -1; }  // a fresh run (Engine.Reset)
			lastFrame = Time.frameCount;
			current = null;
			color = Color.white;
			matrix = Matrix4x4.identity;
			depth = 0;
			groups.Clear();
			drawing.Clear();
			controlCount = 0;
			pressUsed = false;
			if (!Input.GetMouseButton(0)) hotControl = -1;
		}

		// Prints "gui: a | b | ..." when the joined texts differ from the last printed ones ("gui:" when they become empty).
		internal static void EndFrame()
		{
			groups.Clear();
			string joined = string.Join(" | ", drawing.Select(t => t.Replace("\r\n", " ").Replace('\n', ' ')));
			if (joined == lastPrinted) return;
			lastPrinted = joined;
			Engine.Print(joined.Length == 0 ? "gui:" : "gui: " + joined);
		}

		static Vector2 Offset { get { return groups.Count == 0 ? Vector2.zero : new Vector2(groups[groups.Count - 1].x, groups[groups.Count - 1].y); } }
		internal static Vector2 Unclip(Vector2 p) { return p + Offset; }
		static Rect Absolute(Rect r) { Vector2 o = Offset; return new Rect(r.x + o.x, r.y + o.y, r.width, r.height); }

		// The mouse in matrix space (before group offsets).
		static Vector2 Mouse()
		{
			Vector3 m = Input.mousePosition;
			return matrix.inverse.MultiplyPoint3x4(new Vector3(m.x, Screen.height - m.y, 0));
		}

		static bool Under(Rect r)
		{
			Vector2 m = Mouse();
			return Absolute(r).Contains(m) && groups.All(g => g.Contains(m));
		}

		// True when this frame's mouse press falls on the rect and no earlier control took it.
		static bool TakePress(Rect r)
		{
			if (pressUsed || !Input.GetMouseButtonDown(0) || !Under(r)) return false;
			pressUsed = true;
			return true;
		}

		// Fully transparent text is not seen, so it is not recorded.
		static void Record(string text) { if (!string.IsNullOrEmpty(text) && color.a > 0) drawing.Add(text); }

		public static void Label(Rect position, string text, GUIStyle style) { Record(text); }

		public static bool Button(Rect position, string text)
		{
			controlCount++;
			Record(text);
			return TakePress(position);
		}

		// Follows the mouse across the rect while the button is held and the press began on this slider.
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			int id = ++controlCount;
			Rect abs = Absolute(position);
			if (TakePress(position)) { hotControl = id; hotRect = abs; }
			if (hotControl != id || hotRect != abs || !Input.GetMouseButton(0) || abs.width <= 0) return value;
			float t = Mathf.Clamp01((Mouse().x - abs.x) / abs.width);
			return leftValue + (rightValue - leftValue) * t;
		}

		// Later rects are relative to the group's top-left corner and clipped to it.
		public static void BeginGroup(Rect position) { groups.Add(Absolute(position)); }
		public static void EndGroup()
		{
			if (groups.Count == 0) Debug.LogError("GUI Error: You are popping more GUIClips than you are pushing.");
			else groups.RemoveAt(groups.Count - 1);
		}
	}

	// Looks along its +z (transform.forward), x right, y up; covers the whole screen.
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;  // vertical, degrees
		public bool orthographic;
		public float orthographicSize = 100f;  // half the view height
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public Matrix4x4 projectionMatrix
		{
			get
			{
				return orthographic
					? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
					: Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
		}

		// From the near plane through the pixel (origin bottom-left); direction normalised.
		public Ray ScreenPointToRay(Vector3 position)
		{
			float nx = 2f * position.x / Screen.width - 1f, ny = 2f * position.y / Screen.height - 1f;
			Quaternion rot = transform.rotation;
			Vector3 eye = transform.position;
			if (orthographic)
			{
				var local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane);
				return new Ray(eye + rot * local, rot * Vector3.forward);
			}
			float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			var dir = new Vector3(nx * h * aspect, ny * h, 1f);
			return new Ray(eye + rot * (dir * nearClipPlane), rot * dir);
		}
	}
}
