// Stand-in for Unity's 2D physics (Physics2D, colliders, rigidbodies). Not Unity's code: a plain replacement where
// every collider is the axis-aligned box that its shape covers (no rotation), dynamic bodies fall, move by their
// velocity and are stopped axis by axis by solid colliders, and trigger and collision messages are sent by name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }

    internal struct Box
    {
        public float minX, minY, maxX, maxY;

        public Box(Vector2 center, Vector2 half)
        {
            minX = center.x - half.x;
            maxX = center.x + half.x;
            minY = center.y - half.y;
            maxY = center.y + half.y;
        }

        public bool Overlaps(Box o) => minX < o.maxX - Physics2D.Skin && o.minX < maxX - Physics2D.Skin
            && minY < o.maxY - Physics2D.Skin && o.minY < maxY - Physics2D.Skin;

        public bool Contains(Vector2 p) => p.x >= minX && p.x <= maxX && p.y >= minY && p.y <= maxY;
        public float Min(int axis) => axis == 0 ? minX : minY;
        public float Max(int axis) => axis == 0 ? maxX : maxY;

        public Box Shifted(int axis, float delta)
        {
            Box b = this;
            if (axis == 0) { b.minX += delta; b.maxX += delta; }
            else { b.minY += delta; b.maxY += delta; }
            return b;
        }

        public Box Union(Box o) => new Box { minX = Math.Min(minX, o.minX), minY = Math.Min(minY, o.minY), maxX = Math.Max(maxX, o.maxX), maxY = Math.Max(maxY, o.maxY) };

        // Distance along the ray to where it enters the box (0 when it starts inside), or null.
        public float? Cast(Vector2 origin, Vector2 dir, float distance)
        {
            float enter = 0f, exit = distance;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y, d = axis == 0 ? dir.x : dir.y;
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < Min(axis) || o > Max(axis)) return null;
                    continue;
                }
                float t1 = (Min(axis) - o) / d, t2 = (Max(axis) - o) / d;
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            return enter <= exit ? enter : (float?)null;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] private bool _isTrigger;
        [SerializeField] private Vector2 _offset;

        public bool isTrigger { get => _isTrigger; set => _isTrigger = value; }
        public Vector2 offset { get => _offset; set => _offset = value; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal abstract Vector2 HalfSize { get; }

        internal Box Bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector3 center = transform.position;
                return new Box(new Vector2(center.x + _offset.x * scale.x, center.y + _offset.y * scale.y),
                    new Vector2(HalfSize.x * Math.Abs(scale.x), HalfSize.y * Math.Abs(scale.y)));
            }
        }

        // The solid boxes of this shape within a region, each with a key that tells touches apart.
        internal virtual IEnumerable<(Box box, object key)> Shapes(Box region)
        {
            yield return (Bounds, null);
        }

        internal bool IsLive => !_destroyed && enabled && gameObject.activeInHierarchy && (attachedRigidbody?.simulated ?? true);
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 _size = Vector2.one;
        public Vector2 size { get => _size; set => _size = value; }
        internal override Vector2 HalfSize => _size * 0.5f;
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] private float _radius = 0.5f;
        public float radius { get => _radius; set => _radius = value; }
        internal override Vector2 HalfSize => new Vector2(_radius, _radius);
    }

    public class CapsuleCollider2D : Collider2D
    {
        [SerializeField] private Vector2 _size = new Vector2(0.5f, 1f);
        public Vector2 size { get => _size; set => _size = value; }
        internal override Vector2 HalfSize => _size * 0.5f;
    }

    public class Rigidbody2D : Component
    {
        [SerializeField] private RigidbodyType2D _bodyType;
        [SerializeField] private bool _simulated = true;
        [SerializeField] private float _gravityScale = 1f;
        [SerializeField] private float _mass = 1f;

        public RigidbodyType2D bodyType { get => _bodyType; set => _bodyType = value; }
        public bool simulated { get => _simulated; set => _simulated = value; }
        public float gravityScale { get => _gravityScale; set => _gravityScale = value; }
        public float mass { get => _mass; set => _mass = value; }
        public Vector2 linearVelocity { get; set; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (_bodyType != RigidbodyType2D.Dynamic) return;
            // In Force mode, linearVelocity changes at once by force / mass * fixedDeltaTime,
            // while Unity applies the force during the next physics step and leaves the velocity
            // unchanged until then.
            linearVelocity += mode == ForceMode2D.Impulse ? force / _mass : force / _mass * Time.fixedDeltaTime;
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        internal const float Skin = 1e-4f;
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        private static Dictionary<(int, int, int, int, bool, bool), (Collider2D, Collider2D)> _triggerPairs = new Dictionary<(int, int, int, int, bool, bool), (Collider2D, Collider2D)>();
        private static HashSet<(int, int, object)> _contacts = new HashSet<(int, int, object)>();

        /// <summary>
        /// The body is empty because queries read transform positions each time they run, so there
        /// is nothing to sync.
        /// </summary>
        public static void SyncTransforms() { }

        private static List<Collider2D> _colliders = new List<Collider2D>();
        private static List<Rigidbody2D> _bodies = new List<Rigidbody2D>();
        private static int _version = -1;

        private static IEnumerable<Collider2D> Live(int layerMask)
        {
            if (_version != Engine._version)
            {
                _colliders = Engine._components.OfType<Collider2D>().ToList();
                _bodies = Engine._components.OfType<Rigidbody2D>().ToList();
                _version = Engine._version;
            }
            return _colliders.Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.IsLive);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            // The reach is capped at 1000 units, whereas Unity's default distance is unlimited.
            float reach = Math.Min(distance, 1000f);
            Vector2 end = origin + dir * reach;
            Box region = new Box { minX = Math.Min(origin.x, end.x), maxX = Math.Max(origin.x, end.x), minY = Math.Min(origin.y, end.y), maxY = Math.Max(origin.y, end.y) };
            var best = new RaycastHit2D { distance = float.PositiveInfinity };
            foreach (Collider2D c in Live(layerMask))
            {
                foreach (var (box, _) in c.Shapes(region))
                {
                    float? t = box.Cast(origin, dir, reach);
                    if (t.HasValue && t.Value < best.distance) best = new RaycastHit2D { collider = c, distance = t.Value, point = origin + dir * t.Value };
                }
            }
            return best.collider == null ? default : best;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => OverlapPointAll(point, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            var region = new Box(point, Vector2.zero);
            return Live(layerMask).Where(c => c.Shapes(region).Any(s => s.box.Contains(point))).ToArray();
        }

        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            // Only the collider under the ray's origin is found and the ray's direction and
            // distance are ignored, unlike Unity, which casts along the whole ray.
            Collider2D hit = OverlapPoint(ray.origin, layerMask);
            return hit == null ? default : new RaycastHit2D { collider = hit, point = ray.origin, distance = 0f };
        }

        // One fixed step: gravity and movement of the bodies, collision messages, then trigger messages.
        internal static void Step()
        {
            List<Collider2D> colliders = Live(~0).ToList();
            var bodyOf = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            // Dynamic bodies are left out of the solids, so two dynamic bodies pass through each
            // other, unlike Unity, where they collide.
            List<Collider2D> solids = colliders.Where(c => !c.isTrigger && (bodyOf[c] == null || bodyOf[c].bodyType != RigidbodyType2D.Dynamic)).ToList();
            var touches = new List<(Collider2D own, Collider2D other, object key, Vector2 normal)>();
            ILookup<Rigidbody2D, Collider2D> ownBy = colliders.Where(c => !c.isTrigger && bodyOf[c] != null).ToLookup(c => bodyOf[c]);

            foreach (Rigidbody2D body in _bodies)
            {
                if (body._destroyed || !body.simulated || !body.gameObject.activeInHierarchy || body.bodyType == RigidbodyType2D.Static) continue;
                float dt = Time.fixedDeltaTime;
                if (body.bodyType == RigidbodyType2D.Dynamic) body.linearVelocity += gravity * body.gravityScale * dt;
                Vector2 move = body.linearVelocity * dt;
                if (body.bodyType == RigidbodyType2D.Kinematic)
                {
                    body.position += move;
                    continue;
                }
                List<Collider2D> own = ownBy[body].ToList();
                for (int axis = 0; axis < 2; axis++)
                {
                    float delta = axis == 0 ? move.x : move.y;
                    if (delta == 0f) continue;
                    float allowed = MoveAxis(own, solids, axis, delta, touches);
                    Vector2 shift = axis == 0 ? new Vector2(allowed, 0f) : new Vector2(0f, allowed);
                    body.position += shift;
                    if (allowed != delta)
                    {
                        Vector2 v = body.linearVelocity;
                        // The velocity on the blocked axis is set to zero, with no friction or
                        // bounce as a Unity physics material would add.
                        body.linearVelocity = axis == 0 ? new Vector2(0f, v.y) : new Vector2(v.x, 0f);
                    }
                }
            }

            var contacts = new HashSet<(int, int, object)>();
            foreach (var (own, other, key, normal) in touches)
            {
                if (!contacts.Add((own._id, other._id, key)) || _contacts.Contains((own._id, other._id, key))) continue;
                SendCollision(own, other, normal);
                SendCollision(other, own, -normal);
            }
            _contacts = contacts;
            Triggers(colliders, bodyOf);
        }

        // How far the body's own colliders can move along one axis before a solid that they don't already overlap.
        private static float MoveAxis(List<Collider2D> own, List<Collider2D> solids, int axis, float delta, List<(Collider2D, Collider2D, object, Vector2)> touches)
        {
            float allowed = delta;
            var hits = new List<(Collider2D own, Collider2D other, object key, float limit)>();
            foreach (Collider2D c in own)
            {
                Box box = c.Bounds;
                Box moved = box.Shifted(axis, delta);
                foreach (Collider2D s in solids)
                {
                    foreach (var (shape, key) in s.Shapes(box.Union(moved)))
                    {
                        if (box.Overlaps(shape) || !moved.Overlaps(shape)) continue;
                        float limit = delta > 0 ? Math.Max(0f, shape.Min(axis) - box.Max(axis)) : Math.Min(0f, shape.Max(axis) - box.Min(axis));
                        hits.Add((c, s, key, limit));
                        allowed = delta > 0 ? Math.Min(allowed, limit) : Math.Max(allowed, limit);
                    }
                }
            }
            Vector2 normal = axis == 0 ? new Vector2(-Math.Sign(delta), 0f) : new Vector2(0f, -Math.Sign(delta));
            foreach (var hit in hits)
            {
                if (Math.Abs(hit.limit - allowed) < 1e-3f) touches.Add((hit.own, hit.other, hit.key, normal));
            }
            return allowed;
        }

        /// <summary>
        /// Only OnCollisionEnter2D is ever sent, with one contact that carries just a normal,
        /// whereas Unity also sends OnCollisionStay2D and OnCollisionExit2D.
        /// </summary>
        private static void SendCollision(Collider2D receiver, Collider2D other, Vector2 normal)
        {
            var collision = new Collision2D { collider = other, contacts = new[] { new ContactPoint2D { normal = normal } } };
            Send(receiver, "OnCollisionEnter2D", collision);
        }

        private static void Send(Collider2D receiver, string message, object argument)
        {
            if (receiver._gameObject._destroyed) return;
            foreach (MonoBehaviour mb in receiver.GetComponents<MonoBehaviour>())
            {
                if (mb._awoken && !mb._destroyed) Engine.Send(mb, message, argument);
            }
        }

        // A pair is keyed by both colliders, their bodies and trigger flags: a collider that changes body or
        // trigger flag leaves its pairs and enters them anew, as Unity re-creates its shape.
        private static void Triggers(List<Collider2D> colliders, Dictionary<Collider2D, Rigidbody2D> bodyOf)
        {
            var pairs = new Dictionary<(int, int, int, int, bool, bool), (Collider2D, Collider2D)>();
            void Pair(Collider2D a, Collider2D b)
            {
                // Two colliders with no Rigidbody2D on either side still form a trigger pair here,
                // whereas Unity sends trigger messages only when at least one of them has a
                // Rigidbody2D.
                if (!a.isTrigger && !b.isTrigger) return;
                if (bodyOf[a] != null && bodyOf[a] == bodyOf[b]) return;
                if (a._id > b._id) (a, b) = (b, a);
                pairs[(a._id, b._id, bodyOf[a]?._id ?? 0, bodyOf[b]?._id ?? 0, a.isTrigger, b.isTrigger)] = (a, b);
            }

            var boxes = colliders.Where(c => !(c is TilemapCollider2D)).Select(c => (c, box: c.Bounds)).OrderBy(p => p.box.minX).ToList();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count && boxes[j].box.minX < boxes[i].box.maxX; j++)
                {
                    if (boxes[i].box.Overlaps(boxes[j].box)) Pair(boxes[i].c, boxes[j].c);
                }
            }
            foreach (TilemapCollider2D map in colliders.OfType<TilemapCollider2D>())
            {
                foreach (var (c, box) in boxes)
                {
                    if ((c.isTrigger || map.isTrigger) && map.Shapes(box).Any(s => s.box.Overlaps(box))) Pair(map, c);
                }
            }

            foreach (var pair in _triggerPairs.Where(p => !pairs.ContainsKey(p.Key)))
            {
                Send(pair.Value.Item1, "OnTriggerExit2D", pair.Value.Item2);
                Send(pair.Value.Item2, "OnTriggerExit2D", pair.Value.Item1);
            }
            foreach (var pair in pairs)
            {
                string message = _triggerPairs.ContainsKey(pair.Key) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Send(pair.Value.Item1, message, pair.Value.Item2);
                Send(pair.Value.Item2, message, pair.Value.Item1);
            }
            _triggerPairs = pairs;
        }

        internal static void Reset()
        {
            _triggerPairs.Clear();
            _contacts.Clear();
        }
    }
}

namespace UnityEngine.Tilemaps
{
    public class TilemapCollider2D : Collider2D
    {
        private Tilemap _map;

        internal override Vector2 HalfSize => Vector2.zero;

        /// <summary>
        /// Each tile becomes a 1x1 box at its cell, measured from the transform position, which
        /// ignores the grid's cell size, the scale and the tile's sprite shape that Unity uses.
        /// </summary>
        internal override IEnumerable<(Box box, object key)> Shapes(Box region)
        {
            _map ??= GetComponent<Tilemap>();
            Vector3 origin = transform.position;
            for (int x = (int)Math.Floor(region.minX - origin.x); x <= (int)Math.Floor(region.maxX - origin.x); x++)
            {
                for (int y = (int)Math.Floor(region.minY - origin.y); y <= (int)Math.Floor(region.maxY - origin.y); y++)
                {
                    var cell = new Vector3Int(x, y, 0);
                    if (_map.HasTile(cell)) yield return (new Box(new Vector2(origin.x + x + 0.5f, origin.y + y + 0.5f), new Vector2(0.5f, 0.5f)), cell);
                }
            }
        }
    }
}
