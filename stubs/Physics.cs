// Stand-in for the game engine's physics, written for these scripts: plain axis-aligned colliders kept in a
// uniform grid over x/y, raycasts and sweeps against it, and a simple rigidbody step (gravity, drag, push-out
// of solid colliders) that sends the trigger and collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
		/// <summary>
		/// Bounciness is all the stub's step reads from a material, and Move applies no friction,
		/// whereas the engine's materials also carry friction values that make bodies slide or
		/// stick.
		/// </summary>
		public float bounciness;
		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
	}

	/// <summary>
	/// Carries only the point, the distance and the collider, plus what follows from the collider;
	/// the engine's hit also reports a surface normal and more, which this stub does not have.
	/// </summary>
	public struct RaycastHit
	{
		internal Vector3 m_Point;
		internal float m_Distance;
		internal Collider m_Collider;

		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Collider collider { get { return m_Collider; } }
		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
		// As the engine does: the rigidbody's transform when the collider belongs to one.
		public Transform transform
		{
			get
			{
				Rigidbody rb = rigidbody;
				return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null;
			}
		}
	}

	public struct ContactPoint
	{
		internal Vector3 m_Point;
		public Vector3 point { get { return m_Point; } }
	}

	public class Collision
	{
		internal Rigidbody m_Rigidbody;
		internal Collider m_Collider;
		internal ContactPoint[] m_Contacts;

		public Transform transform { get { return m_Rigidbody != null ? m_Rigidbody.transform : m_Collider.owner.transformComponent; } }
		public GameObject gameObject { get { return transform.gameObject; } }
		public ContactPoint[] contacts { get { return m_Contacts; } }
	}

	public class Collider : Component
	{
		PhysicMaterial mat;
		bool ownMat;
		public bool isTrigger;

		// Physics bookkeeping: world box (lo..hi), its cache keys, grid cells, hot/query/step stamps.
		internal Vector3 lo, hi, plo, phi;
		internal int tver = int.MinValue, shape, sver = -1;
		internal bool registered, linked, big, inHot;
		internal int cx0, cy0, cx1, cy1, hotUntil, stamp, simStamp;
		internal Rigidbody simRb;
		internal Transform tf;

		public Collider() { Physics.Register(this); }

		public Bounds bounds
		{
			get
			{
				Physics.Update(this);
				var b = new Bounds();
				b.SetMinMax(lo, hi);
				return b;
			}
		}
		// Reading gives this collider its own copy, as the engine does.
		public PhysicMaterial material
		{
			get
			{
				if (!ownMat) { mat = mat ? (PhysicMaterial)mat.CloneAsset() : new PhysicMaterial(); ownMat = true; }
				return mat;
			}
			set { mat = value; ownMat = true; }
		}
		internal float bounce { get { return mat ? mat.bounciness : 0f; } }
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
					if (t.gameObject.GetComponent(typeof(Rigidbody)) is Rigidbody rb) return rb;
				return null;
			}
		}

		internal virtual void Compute(Transform t, out Vector3 min, out Vector3 max) { min = max = t.position; }
		protected void Changed() { shape++; Physics.Touch(this); }
		internal override Object CloneAsset()
		{
			var c = (Collider)base.CloneAsset();
			c.registered = c.linked = c.big = c.inHot = false;
			c.tver = int.MinValue; c.sver = -1; c.hotUntil = c.stamp = c.simStamp = 0; c.simRb = null; c.tf = null;
			Physics.Register(c);
			return c;
		}
	}

	public class BoxCollider : Collider
	{
		Vector3 c, s = Vector3.one;
		public Vector3 center { get { return c; } set { c = value; Changed(); } }
		public Vector3 size { get { return s; } set { s = value; Changed(); } }

		// The box of the rotated, scaled box: centre moved by the transform, extents through |R|.
		internal override void Compute(Transform t, out Vector3 min, out Vector3 max)
		{
			// Raycasts, sweeps and push-out all use this enclosing axis-aligned box, whereas the
			// engine tests the rotated box itself. For example, a unit cube turned 45° about z
			// (q.z ≈ 0.383, q.w ≈ 0.924) gets r00 = r01 ≈ 0.707, so e.x ≈ 0.707 and its box is
			// about 1.41 wide instead of 1.
			Vector3 sc = t.lossyScale;
			Quaternion q = t.rotation;
			Vector3 mid = t.position + q * Vector3.Scale(sc, c);
			float ex = Math.Abs(s.x * sc.x) * 0.5f, ey = Math.Abs(s.y * sc.y) * 0.5f, ez = Math.Abs(s.z * sc.z) * 0.5f;
			float x = q.x, y = q.y, z = q.z, w = q.w;
			float r00 = A(1 - 2 * (y * y + z * z)), r01 = A(2 * (x * y - w * z)), r02 = A(2 * (x * z + w * y));
			float r10 = A(2 * (x * y + w * z)), r11 = A(1 - 2 * (x * x + z * z)), r12 = A(2 * (y * z - w * x));
			float r20 = A(2 * (x * z - w * y)), r21 = A(2 * (y * z + w * x)), r22 = A(1 - 2 * (x * x + y * y));
			var e = new Vector3(r00 * ex + r01 * ey + r02 * ez, r10 * ex + r11 * ey + r12 * ez, r20 * ex + r21 * ey + r22 * ez);
			min = mid - e; max = mid + e;
		}
		static float A(float v) { v = Math.Abs(v); return v < 1e-5f ? 0f : v > 1 - 1e-5f ? 1f : v; }
	}

	public class SphereCollider : Collider
	{
		Vector3 c;
		float r = 0.5f;
		public Vector3 center { get { return c; } set { c = value; Changed(); } }
		public float radius { get { return r; } set { r = value; Changed(); } }

		internal override void Compute(Transform t, out Vector3 min, out Vector3 max)
		{
			Vector3 sc = t.lossyScale;
			// Contacts, overlaps and sweeps use this cube around the sphere, so bodies meet at its
			// corners where the engine's sphere would not reach; only ray and sphere casts test
			// the sphere itself.
			float rr = Math.Abs(r) * Math.Max(Math.Abs(sc.x), Math.Max(Math.Abs(sc.y), Math.Abs(sc.z)));
			Vector3 mid = t.TransformPoint(c), e = new Vector3(rr, rr, rr);
			min = mid - e; max = mid + e;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool freezeRotation { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public float maxAngularVelocity { get; set; } = 7f;
		internal Vector3 force, torque;
		internal List<Collider> cols = new List<Collider>();

		public Rigidbody() { Physics.bodies.Add(this); }
		/// <summary>
		/// Empty in this stub, whereas the engine wakes a sleeping body; here nothing sleeps, since
		/// Simulate moves every active, non-kinematic body on every step.
		/// </summary>
		public void WakeUp() { }
		public void AddForceAtPosition(Vector3 force, Vector3 position)
		{
			this.force += force;
			Collider own = gameObject.collider;
			torque += Vector3.Cross(position - (own ? own.bounds.center : transform.position), force);
		}
		// Sweeps this body's colliders along the direction against the solid colliders outside its hierarchy.
		public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity)
		{
			return Physics.Sweep(this, direction, out hitInfo, distance);
		}
		internal override Object CloneAsset()
		{
			var r = (Rigidbody)base.CloneAsset();
			r.cols = new List<Collider>();
			Physics.bodies.Add(r);
			return r;
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~4;
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		// Grid cells of S units over x/y; colliders spanning more than BigCells cells are tested on every query.
		const float S = 2f, Inv = 0.5f, Eps = 1e-4f, Skin = 0.01f, BounceThreshold = 2f;
		const int BigCells = 256, HotFrames = 120, SliceMin = 1024, SliceParts = 8;

		struct Pair { public Collider a, b; public Vector3 point; }
		struct Entry { public Collider c; public Vector3 lo, hi; }

		internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		static readonly List<Rigidbody> live = new List<Rigidbody>();
		static List<Collider> pending = new List<Collider>(), pendingNext = new List<Collider>();
		static readonly List<Collider> all = new List<Collider>(), hot = new List<Collider>(), deferred = new List<Collider>(), found = new List<Collider>();
		static readonly List<Entry> big = new List<Entry>();
		static readonly List<(float vol, Collider c)> order = new List<(float, Collider)>();
		static readonly List<(int rank, float depth, int axis, float side)> ways = new List<(int, float, int, float)>();
		static readonly Dictionary<long, List<Entry>> cells = new Dictionary<long, List<Entry>>();
		static readonly Dictionary<long, (Collider, Collider)> ignored = new Dictionary<long, (Collider, Collider)>();
		static Dictionary<long, Pair> triggers = new Dictionary<long, Pair>(), triggersNow = new Dictionary<long, Pair>(),
			contacts = new Dictionary<long, Pair>(), contactsNow = new Dictionary<long, Pair>();
		// The grid's extent in cells, and the one gathered by the current round of the slice check.
		static int minCx = int.MaxValue, minCy = int.MaxValue, maxCx = int.MinValue, maxCy = int.MinValue;
		static int cMinX = int.MaxValue, cMinY = int.MaxValue, cMaxX = int.MinValue, cMaxY = int.MinValue;
		static int sweptFrame = -1, cursor, queryStamp, step;

		// The current query (the engine is single-threaded).
		static Vector3 qO, qD, qHalf;
		static int qMask, qAxis;
		static bool qTriggers;
		static Collider qSelf, qBestC;
		static Transform qSkip;
		static float qBest;

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, distance, Vector3.zero, layerMask, true, null, null, out _);
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, ray.direction, distance, Vector3.zero, layerMask, true, null, null, out hitInfo);
		}
		// The ray against every box (and sphere collider's sphere) grown by the radius.
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			// The grown box keeps square edges and corners, so a cast that passes close to a box's
			// edge reports a hit that the engine's sphere sweep, rounded there, would miss.
			return Cast(origin, direction, distance, new Vector3(radius, radius, radius), layerMask, true, null, null, out hitInfo);
		}
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (!collider1 || !collider2) return;
			if (ignore) ignored[Key(collider1, collider2)] = (collider1, collider2);
			else ignored.Remove(Key(collider1, collider2));
		}

		// ---- registry and grid ----

		internal static void Register(Collider c) { pending.Add(c); }
		internal static void Touch(Collider c) { if (c.registered) MakeHot(c); }
		// The bounds getter's way in: refreshed and re-filed.
		internal static void Update(Collider c) { if (Refresh(c) && c.linked) { Relocate(c); MakeHot(c); } }
		static void MakeHot(Collider c)
		{
			c.hotUntil = Time.frameCount + HotFrames;
			if (!c.inHot) { c.inHot = true; hot.Add(c); }
		}
		static bool Dead(Collider c) { return c.destroyed || c.owner == null || c.owner.destroyed || c.owner.prefab; }
		static bool Usable(Collider c) { return !Dead(c) && c.owner.activeSelf; }
		static long Key(Collider a, Collider b)
		{
			int i = a.id, j = b.id;
			return i < j ? ((long)i << 32) | (uint)j : ((long)j << 32) | (uint)i;
		}
		static long Cell(int x, int y) { return ((long)x << 32) | (uint)y; }
		static bool Ignored(Collider a, Collider b) { return ignored.Count > 0 && ignored.ContainsKey(Key(a, b)); }

		// Brings the collider's world box up to date; true when it changed.
		static bool Refresh(Collider c)
		{
			Transform t = c.tf ?? (c.tf = c.owner.transformComponent);
			Vector3 unused = t.position;
			if (t.version == c.tver && c.sver == c.shape) return false;
			c.tver = t.version; c.sver = c.shape;
			c.Compute(t, out Vector3 lo, out Vector3 hi);
			if (lo.x == c.lo.x && lo.y == c.lo.y && lo.z == c.lo.z && hi.x == c.hi.x && hi.y == c.hi.y && hi.z == c.hi.z) return false;
			c.lo = lo; c.hi = hi;
			return true;
		}

		// Files the collider's box under every cell it covers (or in the big list).
		static void Relocate(Collider c)
		{
			double x0 = Math.Floor((c.lo.x - Eps) * Inv), x1 = Math.Floor((c.hi.x + Eps) * Inv);
			double y0 = Math.Floor((c.lo.y - Eps) * Inv), y1 = Math.Floor((c.hi.y + Eps) * Inv);
			bool isBig = !((x1 - x0 + 1) * (y1 - y0 + 1) <= BigCells);
			var e = new Entry { c = c, lo = c.lo, hi = c.hi };
			if (c.linked && isBig == c.big && (isBig || (c.cx0 == (int)x0 && c.cx1 == (int)x1 && c.cy0 == (int)y0 && c.cy1 == (int)y1)))
			{
				if (c.big) Replace(big, e);
				else
					for (int x = c.cx0; x <= c.cx1; x++)
						for (int y = c.cy0; y <= c.cy1; y++) Replace(cells[Cell(x, y)], e);
				return;
			}
			Unlink(c);
			c.big = isBig;
			c.linked = true;
			if (isBig) { big.Add(e); return; }
			c.cx0 = (int)x0; c.cx1 = (int)x1; c.cy0 = (int)y0; c.cy1 = (int)y1;
			for (int x = c.cx0; x <= c.cx1; x++)
				for (int y = c.cy0; y <= c.cy1; y++)
				{
					if (!cells.TryGetValue(Cell(x, y), out List<Entry> list)) cells[Cell(x, y)] = list = new List<Entry>(4);
					list.Add(e);
				}
			Grow(c);
		}
		static void Replace(List<Entry> list, Entry e)
		{
			for (int i = 0; i < list.Count; i++) if (ReferenceEquals(list[i].c, e.c)) { list[i] = e; return; }
		}
		static void Remove(List<Entry> list, Collider c)
		{
			for (int i = 0; i < list.Count; i++) if (ReferenceEquals(list[i].c, c)) { list.RemoveAt(i); return; }
		}
		static void Grow(Collider c)
		{
			minCx = Math.Min(minCx, c.cx0); maxCx = Math.Max(maxCx, c.cx1); minCy = Math.Min(minCy, c.cy0); maxCy = Math.Max(maxCy, c.cy1);
			GrowCycle(c);
		}
		static void GrowCycle(Collider c)
		{
			cMinX = Math.Min(cMinX, c.cx0); cMaxX = Math.Max(cMaxX, c.cx1); cMinY = Math.Min(cMinY, c.cy0); cMaxY = Math.Max(cMaxY, c.cy1);
		}
		static void Unlink(Collider c)
		{
			if (!c.linked) return;
			c.linked = false;
			if (c.big) { Remove(big, c); return; }
			for (int x = c.cx0; x <= c.cx1; x++)
				for (int y = c.cy0; y <= c.cy1; y++)
					if (cells.TryGetValue(Cell(x, y), out List<Entry> list)) Remove(list, c);
		}

		// Before each query: new colliders join; the hot ones (bodies, recently moved or resized colliders)
		// are re-filed when they changed; once a frame a slice of all colliders is checked the same way, so a
		// collider that a script moves is found within a few frames (and at once when it is hot).
		static void Sync()
		{
			if (pending.Count > 0)
			{
				List<Collider> now = pending;
				pending = pendingNext;
				foreach (Collider c in now)
				{
					if (c.owner == null && !c.destroyed) pending.Add(c);
					else if (!c.registered && !Dead(c))
					{
						c.registered = true;
						all.Add(c);
						Refresh(c);
						Relocate(c);
					}
				}
				now.Clear();
				pendingNext = now;
			}
			if (Time.frameCount != sweptFrame) SweepSlice();
			for (int i = 0; i < hot.Count; i++)
			{
				Collider c = hot[i];
				if (!c.destroyed && Refresh(c)) { Relocate(c); c.hotUntil = Time.frameCount + HotFrames; }
			}
		}

		static void SweepSlice()
		{
			int frame = sweptFrame = Time.frameCount;
			for (int budget = Math.Max(SliceMin, all.Count / SliceParts); budget > 0 && all.Count > 0; budget--)
			{
				if (cursor >= all.Count)
				{
					// A full round: the grid's extent becomes what this round saw.
					cursor = 0;
					minCx = cMinX; maxCx = cMaxX; minCy = cMinY; maxCy = cMaxY;
					cMinX = cMinY = int.MaxValue; cMaxX = cMaxY = int.MinValue;
				}
				Collider c = all[cursor];
				if (Dead(c))
				{
					Unlink(c);
					c.registered = false;
					all[cursor] = all[all.Count - 1];
					all.RemoveAt(all.Count - 1);
					continue;
				}
				cursor++;
				if (Refresh(c)) { Relocate(c); MakeHot(c); }
				if (c.linked && !c.big) GrowCycle(c);
			}
			int n = 0;
			for (int i = 0; i < hot.Count; i++)
			{
				Collider c = hot[i];
				if (c.registered && c.hotUntil >= frame) hot[n++] = c;
				else c.inHot = false;
			}
			hot.RemoveRange(n, hot.Count - n);
			if (ignored.Count > 64 && (frame & 63) == 0)
				foreach (var kv in new List<KeyValuePair<long, (Collider a, Collider b)>>(ignored))
					if (!kv.Value.a || !kv.Value.b) ignored.Remove(kv.Key);
		}

		static void FlushDeferred()
		{
			foreach (Collider c in deferred) { Relocate(c); MakeHot(c); }
			deferred.Clear();
		}

		// ---- queries ----

		// The nearest box (grown by half) that the ray from o along d enters within maxDist; for a ray or sphere
		// cast (no self), a sphere collider's sphere grown by half.x instead.
		static bool Cast(Vector3 o, Vector3 d, float maxDist, Vector3 half, int mask, bool hitTriggers, Collider self, Transform skip, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			float len = d.magnitude;
			if (!(len > 1e-12f) || !(maxDist >= 0)) return false;
			Sync();
			d = d / len;
			qO = o; qD = d; qHalf = half; qMask = mask; qTriggers = hitTriggers; qSelf = self; qSkip = skip;
			qBest = maxDist; qBestC = null; qAxis = -1;
			for (int i = 0; i < big.Count; i++) Test(big[i]);
			if (maxCx >= minCx) Traverse(maxDist);
			FlushDeferred();
			Collider best = qBestC;
			qSelf = null; qSkip = null; qBestC = null;
			if (best == null) return false;
			Vector3 p = o + d * qBest;
			if (qAxis == 3)
			{
				Vector3 m = (best.lo + best.hi) * 0.5f;
				p = m + (p - m).normalized * ((best.hi.x - best.lo.x) * 0.5f);
			}
			else
				p = new Vector3(Mathf.Clamp(p.x, best.lo.x, best.hi.x), Mathf.Clamp(p.y, best.lo.y, best.hi.y), Mathf.Clamp(p.z, best.lo.z, best.hi.z));
			hit = new RaycastHit { m_Point = p, m_Distance = qBest, m_Collider = best };
			return true;
		}

		// Walks the grid cells under the ray (x/y) in order, with a margin of cells for grown boxes.
		static void Traverse(float maxDist)
		{
			int kx = (int)Math.Min(64, Math.Ceiling(qHalf.x * Inv)), ky = (int)Math.Min(64, Math.Ceiling(qHalf.y * Inv));
			int gx0 = minCx - kx, gx1 = maxCx + kx, gy0 = minCy - ky, gy1 = maxCy + ky;
			float t0 = 0f, t1 = maxDist;
			if (!Clip(qO.x, qD.x, gx0 * S, (gx1 + 1) * S, ref t0, ref t1) || !Clip(qO.y, qD.y, gy0 * S, (gy1 + 1) * S, ref t0, ref t1)) return;
			int cx = Math.Clamp((int)Math.Floor((qO.x + qD.x * t0) * Inv), gx0, gx1);
			int cy = Math.Clamp((int)Math.Floor((qO.y + qD.y * t0) * Inv), gy0, gy1);
			int sx = qD.x > 1e-9f ? 1 : qD.x < -1e-9f ? -1 : 0, sy = qD.y > 1e-9f ? 1 : qD.y < -1e-9f ? -1 : 0;
			float tmx = sx == 0 ? float.PositiveInfinity : ((cx + (sx > 0 ? 1 : 0)) * S - qO.x) / qD.x;
			float tmy = sy == 0 ? float.PositiveInfinity : ((cy + (sy > 0 ? 1 : 0)) * S - qO.y) / qD.y;
			float dtx = sx == 0 ? 0f : S / Math.Abs(qD.x), dty = sy == 0 ? 0f : S / Math.Abs(qD.y);
			while (true)
			{
				for (int x = cx - kx; x <= cx + kx; x++)
					for (int y = cy - ky; y <= cy + ky; y++)
						if (cells.TryGetValue(Cell(x, y), out List<Entry> list))
							for (int i = 0; i < list.Count; i++) Test(list[i]);
				float exit = Math.Min(tmx, tmy);
				if ((qBestC != null && qBest <= exit) || !(exit <= t1) || float.IsInfinity(exit)) return;
				if (tmx < tmy) { cx += sx; tmx += dtx; }
				else { cy += sy; tmy += dty; }
				if (cx < gx0 || cx > gx1 || cy < gy0 || cy > gy1) return;
			}
		}

		static bool Clip(float o, float d, float lo, float hi, ref float t0, ref float t1)
		{
			if (Math.Abs(d) < 1e-9f) return o >= lo && o <= hi;
			float a = (lo - o) / d, b = (hi - o) / d;
			if (a > b) { float s = a; a = b; b = s; }
			if (a > t0) t0 = a;
			if (b < t1) t1 = b;
			return t0 <= t1;
		}

		// The filed box first (no object touched unless it would be the nearest hit), then the collider itself;
		// a sphere met by a ray or sphere cast is tested as a sphere (axis 3).
		static void Test(Entry e)
		{
			Collider c = e.c;
			bool round = qSelf == null && c is SphereCollider;
			float tn = 0f;
			int axis = 3;
			if (!round && !Enter(e.lo, e.hi, out tn, out axis)) return;
			if (!Usable(c) || (qMask & (1 << c.owner.layer)) == 0 || (c.isTrigger && !qTriggers)) return;
			if (qSkip != null && c.owner.transformComponent.IsChildOf(qSkip)) return;
			if (qSelf != null && Ignored(qSelf, c)) return;
			if (Refresh(c)) { deferred.Add(c); if (!round && !Enter(c.lo, c.hi, out tn, out axis)) return; }
			if (round && !EnterSphere(c, out tn)) return;
			qBest = tn; qBestC = c; qAxis = axis;
		}

		// Where the query ray enters the collider's sphere grown by the cast's radius; false as Enter is.
		static bool EnterSphere(Collider c, out float tn)
		{
			Vector3 oc = qO - (c.lo + c.hi) * 0.5f;
			float r = (c.hi.x - c.lo.x) * 0.5f + qHalf.x, b = Vector3.Dot(oc, qD), q = oc.sqrMagnitude - r * r, disc = b * b - q;
			tn = -b - Mathf.Sqrt(Math.Max(disc, 0f));
			return q > 0 && b < 0 && disc >= 0 && (tn < qBest || (tn == qBest && qBestC == null));
		}

		// Where the query ray enters the box grown by the query's half size; false when it starts inside
		// (or the box is behind it, missed, or not nearer than the best so far).
		static bool Enter(Vector3 lo, Vector3 hi, out float tn, out int axis)
		{
			tn = float.NegativeInfinity; axis = -1;
			float tf = float.PositiveInfinity;
			if (!Slab(qO.x, qD.x, lo.x - qHalf.x, hi.x + qHalf.x, 0, ref tn, ref tf, ref axis)) return false;
			if (!Slab(qO.y, qD.y, lo.y - qHalf.y, hi.y + qHalf.y, 1, ref tn, ref tf, ref axis)) return false;
			if (!Slab(qO.z, qD.z, lo.z - qHalf.z, hi.z + qHalf.z, 2, ref tn, ref tf, ref axis)) return false;
			return axis >= 0 && tn >= 0 && (tn < qBest || (tn == qBest && qBestC == null));
		}

		static bool Slab(float o, float d, float lo, float hi, int i, ref float tn, ref float tf, ref int axis)
		{
			if (d > -1e-9f && d < 1e-9f) return hi - lo < 1e-6f ? o >= lo - 1e-6f && o <= hi + 1e-6f : o >= lo && o <= hi;
			float t1 = (lo - o) / d, t2 = (hi - o) / d;
			if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
			if (t1 > tn) { tn = t1; axis = i; }
			if (t2 < tf) tf = t2;
			return tn <= tf;
		}

		// Usable colliders whose boxes come within tol of lo..hi (each once), into result.
		static void Overlap(Vector3 lo, Vector3 hi, float tol, List<Collider> result)
		{
			result.Clear();
			queryStamp++;
			foreach (Entry e in big) OverlapTest(e.c, e.lo, e.hi, lo, hi, tol, result);
			int x0 = (int)Math.Max(minCx, Math.Floor((lo.x - tol - Eps) * Inv)), x1 = (int)Math.Min(maxCx, Math.Floor((hi.x + tol + Eps) * Inv));
			int y0 = (int)Math.Max(minCy, Math.Floor((lo.y - tol - Eps) * Inv)), y1 = (int)Math.Min(maxCy, Math.Floor((hi.y + tol + Eps) * Inv));
			if (x1 >= x0 && y1 >= y0 && (long)(x1 - x0 + 1) * (y1 - y0 + 1) > all.Count / 4 + 16)
				foreach (Collider c in all) { if (c.linked && !c.big) OverlapTest(c, c.lo, c.hi, lo, hi, tol, result); }
			else
				for (int x = x0; x <= x1; x++)
					for (int y = y0; y <= y1; y++)
						if (cells.TryGetValue(Cell(x, y), out List<Entry> list))
							for (int i = 0; i < list.Count; i++) OverlapTest(list[i].c, list[i].lo, list[i].hi, lo, hi, tol, result);
			FlushDeferred();
		}

		static bool Overlaps(Vector3 alo, Vector3 ahi, Vector3 lo, Vector3 hi, float tol)
		{
			return alo.x <= hi.x + tol && ahi.x >= lo.x - tol && alo.y <= hi.y + tol && ahi.y >= lo.y - tol && alo.z <= hi.z + tol && ahi.z >= lo.z - tol;
		}

		static void OverlapTest(Collider c, Vector3 clo, Vector3 chi, Vector3 lo, Vector3 hi, float tol, List<Collider> result)
		{
			if (!Overlaps(clo, chi, lo, hi, tol) || c.stamp == queryStamp) return;
			c.stamp = queryStamp;
			if (!Usable(c)) return;
			if (Refresh(c)) { deferred.Add(c); if (!Overlaps(c.lo, c.hi, lo, hi, tol)) return; }
			result.Add(c);
		}

		internal static bool Sweep(Rigidbody rb, Vector3 direction, out RaycastHit hitInfo, float distance)
		{
			hitInfo = default(RaycastHit);
			bool any = false;
			foreach (Collider a in rb.GetComponentsInChildren(typeof(Collider)))
			{
				if (!Usable(a)) continue;
				Update(a);
				if (Cast((a.lo + a.hi) * 0.5f, direction, distance, (a.hi - a.lo) * 0.5f, DefaultRaycastLayers, false, a, rb.transform, out RaycastHit h)
					&& (!any || h.distance < hitInfo.distance)) { hitInfo = h; any = true; }
			}
			return any;
		}

		// ---- the fixed step ----

		internal static void Simulate(float dt)
		{
			Sync();
			step++;
			live.Clear();
			bodies.RemoveAll(rb => rb.destroyed || rb.owner == null || rb.owner.destroyed);
			foreach (Rigidbody rb in bodies)
				if (rb.owner.activeSelf && !rb.owner.prefab)
				{
					live.Add(rb);
					rb.cols.Clear();
					Gather(rb, rb.owner.transformComponent, true);
				}
			foreach (Rigidbody rb in live)
				if (!rb.isKinematic) Move(rb, dt);
				else rb.force = rb.torque = Vector3.zero;

			contactsNow.Clear();
			triggersNow.Clear();
			foreach (Rigidbody rb in live)
				foreach (Collider a in rb.cols)
				{
					if (!Usable(a)) continue;
					bool solid = !rb.isKinematic && !a.isTrigger;
					Overlap(a.lo, a.hi, solid ? Skin : 0f, found);
					foreach (Collider c in found)
					{
						if ((c.simStamp == step && c.simRb == rb) || Ignored(a, c)) continue;
						long key = Key(a, c);
						if (a.isTrigger || c.isTrigger)
						{
							if (Touching(a, c, 0f, false) && !triggersNow.ContainsKey(key)) triggersNow[key] = new Pair { a = a, b = c };
						}
						else if (solid && !SameRagdoll(a, c) && Touching(a, c, Skin, true) && !contactsNow.ContainsKey(key))
							contactsNow[key] = Contact(a, c);
					}
				}

			var enter = new List<Pair>(); var stay = new List<Pair>(); var exit = new List<Pair>(); var hits = new List<Pair>();
			foreach (var kv in triggersNow) (triggers.ContainsKey(kv.Key) ? stay : enter).Add(kv.Value);
			foreach (var kv in triggers) if (!triggersNow.ContainsKey(kv.Key) && kv.Value.a && kv.Value.b) exit.Add(kv.Value);
			foreach (var kv in contactsNow) if (!contacts.ContainsKey(kv.Key)) hits.Add(kv.Value);
			(triggers, triggersNow) = (triggersNow, triggers);
			(contacts, contactsNow) = (contactsNow, contacts);

			foreach (Pair p in enter) { Tell(p.a, "OnTriggerEnter", p.b); Tell(p.b, "OnTriggerEnter", p.a); }
			foreach (Pair p in stay) { Tell(p.a, "OnTriggerStay", p.b); Tell(p.b, "OnTriggerStay", p.a); }
			foreach (Pair p in exit) { Tell(p.a, "OnTriggerExit", p.b); Tell(p.b, "OnTriggerExit", p.a); }
			// Only OnCollisionEnter is sent, on the step a pair first touches; unlike the engine,
			// this stub never sends OnCollisionStay or OnCollisionExit.
			foreach (Pair p in hits)
			{
				Rigidbody ra = p.a.attachedRigidbody, rb = p.b.attachedRigidbody;
				Tell(p.a, "OnCollisionEnter", MakeCollision(p.b, rb, p.point));
				Tell(p.b, "OnCollisionEnter", MakeCollision(p.a, ra, p.point));
			}
		}

		static Collision MakeCollision(Collider other, Rigidbody otherBody, Vector3 point)
		{
			// The collision carries a single contact point (the middle of the boxes' shared face)
			// with no normal or relative velocity, whereas the engine reports each point of the
			// contact with its normal.
			return new Collision { m_Collider = other, m_Rigidbody = otherBody, m_Contacts = new[] { new ContactPoint { m_Point = point } } };
		}

		// A message to the collider's object and, when it is elsewhere, to its rigidbody's object.
		static void Tell(Collider self, string message, object arg)
		{
			if (!self || !self.owner) return;
			self.owner.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody rb = self.attachedRigidbody;
			if (rb && rb.owner != self.owner) rb.owner.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		// The colliders of a body: on its object and below, down to objects with a rigidbody of their own.
		static void Gather(Rigidbody rb, Transform t, bool root)
		{
			GameObject go = t.gameObject;
			if (go.destroyed || (!root && go.GetComponent(typeof(Rigidbody)) != null)) return;
			foreach (Component comp in go.components)
				if (comp is Collider c && c.registered && !Dead(c))
				{
					c.simStamp = step; c.simRb = rb;
					rb.cols.Add(c);
					if (Refresh(c)) Relocate(c);
					MakeHot(c);
				}
			foreach (Transform child in t.children) Gather(rb, child, false);
		}

		// Parts of one hierarchy that each have a body (a ragdoll) do not push each other.
		static bool SameRagdoll(Collider a, Collider c)
		{
			return c.simStamp == step && c.simRb != null && a.owner.transformComponent.root == c.owner.transformComponent.root;
		}

		// Overlapping within tol on every axis; for contacts, by more than a touch on at least two axes (a face).
		static bool Touching(Collider a, Collider c, float tol, bool face)
		{
			int thin = 0;
			for (int i = 0; i < 3; i++)
			{
				float o = Math.Min(a.hi[i], c.hi[i]) - Math.Max(a.lo[i], c.lo[i]);
				if (o < -tol) return false;
				if (o <= 1e-3f) thin++;
			}
			return !face || thin <= 1;
		}

		// The contact point on the face between the boxes.
		static Pair Contact(Collider a, Collider c)
		{
			int axis = 0;
			float least = float.PositiveInfinity;
			Vector3 p = new Vector3();
			for (int i = 0; i < 3; i++)
			{
				float lo = Math.Max(a.lo[i], c.lo[i]), hi = Math.Min(a.hi[i], c.hi[i]);
				p[i] = (lo + hi) * 0.5f;
				if (hi - lo < least) { least = hi - lo; axis = i; }
			}
			bool above = a.lo[axis] + a.hi[axis] > c.lo[axis] + c.hi[axis];
			p[axis] = above ? c.hi[axis] : c.lo[axis];
			return new Pair { a = a, b = c, point = p };
		}

		// Forces, gravity, drag, motion and turning, then push-out of the solid colliders it entered.
		static void Move(Rigidbody rb, float dt)
		{
			Transform t = rb.owner.transformComponent;
			float m = rb.mass > 0 ? rb.mass : 1f;
			// Torque is divided by the mass as if it were a force, with no inertia tensor, unlike
			// the engine, so the same torque spins a long body as fast as a compact one of equal
			// mass.
			Vector3 v = rb.velocity + rb.force * (dt / m), w = rb.angularVelocity + rb.torque * (dt / m);
			rb.force = rb.torque = Vector3.zero;
			if (rb.useGravity) v += gravity * dt;
			v *= Mathf.Clamp01(1f - rb.drag * dt);
			w *= Mathf.Clamp01(1f - rb.angularDrag * dt);
			if (w.magnitude > rb.maxAngularVelocity) w = w.normalized * rb.maxAngularVelocity;

			Vector3 com = Vector3.zero;
			int count = 0;
			foreach (Collider a in rb.cols) { a.plo = a.lo; a.phi = a.hi; if (Usable(a)) { com += (a.lo + a.hi) * 0.5f; count++; } }
			if (!rb.freezeRotation && w.sqrMagnitude > 1e-12f)
			{
				Vector3 pivot = count > 0 ? com / count : t.position;
				Quaternion r = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized);
				t.position = pivot + r * (t.position - pivot) + v * dt;
				t.rotation = r * t.rotation;
			}
			else if (v.sqrMagnitude > 0) t.position += v * dt;
			RefreshBody(rb);

			Vector3 offset = Vector3.zero;
			foreach (Collider a in rb.cols)
			{
				if (!Usable(a) || a.isTrigger) continue;
				Overlap(a.lo + offset, a.hi + offset, 0f, found);
				order.Clear();
				foreach (Collider c in found)
					if (Pushes(rb, a, c)) order.Add((Volume(a.lo + offset, a.hi + offset, c), c));
				order.Sort((x, y) => y.vol.CompareTo(x.vol));
				foreach (var (_, c) in order)
				{
					Vector3 lo = a.lo + offset, hi = a.hi + offset;
					ways.Clear();
					for (int i = 0; i < 3; i++)
					{
						if (Math.Min(hi[i], c.hi[i]) - Math.Max(lo[i], c.lo[i]) <= Eps) { ways.Clear(); break; }
						// Ways out through either face: first on an axis on which the box was still outside before
						// this step's move, then in the scripts' z = 0 plane before along z, then the shortest.
						bool outside = Math.Min(a.phi[i], c.hi[i]) - Math.Max(a.plo[i], c.lo[i]) <= Eps;
						int rank = (outside ? 0 : 2) + (i == 2 ? 1 : 0);
						ways.Add((rank, hi[i] - c.lo[i], i, -1f));
						ways.Add((rank, c.hi[i] - lo[i], i, 1f));
					}
					if (ways.Count == 0) continue;
					ways.Sort();
					// The first way that does not lead into another solid, else the first.
					var (_, least, axis, side) = ways[Math.Max(0, ways.FindIndex(w => !Blocked(rb, a, c, lo, hi, w.axis, w.side * w.depth)))];
					offset[axis] += side * least;
					if (v[axis] * side < 0)
					{
						float b = (a.bounce + c.bounce) * 0.5f;
						v[axis] = Math.Abs(v[axis]) > BounceThreshold ? -v[axis] * b : 0f;
					}
				}
			}
			if (offset.sqrMagnitude > 0) { t.position += offset; RefreshBody(rb); }
			rb.velocity = v;
			rb.angularVelocity = w;
		}

		static bool Pushes(Rigidbody rb, Collider a, Collider c)
		{
			return !c.isTrigger && !(c.simStamp == step && c.simRb == rb) && !Ignored(a, c) && !SameRagdoll(a, c);
		}

		// The box moved by shift along the axis lies more than a skin deep in a solid other than c.
		static bool Blocked(Rigidbody rb, Collider a, Collider c, Vector3 lo, Vector3 hi, int axis, float shift)
		{
			lo[axis] += shift;
			hi[axis] += shift;
			Overlap(lo, hi, -Skin, found);
			return found.Exists(o => o != c && Pushes(rb, a, o));
		}

		static void RefreshBody(Rigidbody rb)
		{
			foreach (Collider a in rb.cols) if (!Dead(a) && Refresh(a)) Relocate(a);
		}

		static float Volume(Vector3 lo, Vector3 hi, Collider c)
		{
			float v = 1f;
			for (int i = 0; i < 3; i++) v *= Math.Max(0f, Math.Min(hi[i], c.hi[i]) - Math.Max(lo[i], c.lo[i]));
			return v;
		}
	}
}
