// A plain stand-in for the Unity engine (not the engine): plain physics with no solver. The ground is the
// plane y = 0; colliders are spheres of their radius.
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore }
    public enum ForceMode { Force, Impulse, VelocityChange }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        static readonly string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        public static int NameToLayer(string layerName) => System.Array.IndexOf(builtin, layerName);
    }

    public struct Ray
    {
        public Vector3 origin { get; }
        public Vector3 direction { get; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider?.transform;
    }

    public class Collision
    {
        public Vector3 relativeVelocity { get; }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; }
        public Vector3 moveDirection { get; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal virtual Vector3 Center => transform.position;
        internal virtual float Radius => 0;
        internal float Scale { get { var s = transform.lossyScale; return System.MathF.Max(System.MathF.Abs(s.x), System.MathF.Max(System.MathF.Abs(s.y), System.MathF.Abs(s.z))); } }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        internal override Vector3 Center => transform.TransformPoint(center);
        internal override float Radius => radius * Scale;
    }

    public class CharacterController : Collider
    {
        public float radius { get; } = 0.5f;
        public Vector3 velocity { get; private set; }
        internal override float Radius => radius * Scale;

        public void Move(Vector3 motion)
        {
            var from = transform.position;
            var to = from + motion;
            if (to.y <= 0) to.y = 0;
            transform.position = to;
            velocity = Time.deltaTime > 0 ? (to - from) / Time.deltaTime : Vector3.zero;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool detectCollisions { get; set; }
        public bool isKinematic { get; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MovePosition(Vector3 position) => transform.position = position;
        /// <summary>
        /// ForceMode.Force changes nothing here, and Impulse adds the force straight to velocity as
        /// VelocityChange does, without the division by mass that Unity applies.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.VelocityChange) velocity += force;
            else if (mode == ForceMode.Impulse) velocity += force;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static System.Collections.Generic.IEnumerable<Collider> Colliders(int layerMask, bool triggers) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0 && (triggers || !c.isTrigger));

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            position.y - radius <= 0 || Colliders(layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore)
                .Any(c => (c.Center - position).magnitude <= c.Radius + radius);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            var d = direction.normalized;
            bool found = false;
            foreach (var c in Colliders(layerMask, true))
            {
                var m = origin - c.Center;
                float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - c.Radius * c.Radius, disc = b * b - cc;
                // As the engine's: a collider that holds the origin is not met (a player's ray starts in its own body).
                if (cc <= 0 || b > 0 || disc < 0) continue;
                float t = System.MathF.Max(0, -b - System.MathF.Sqrt(disc));
                if (t > maxDistance || found && t >= hitInfo.distance) continue;
                var p = origin + d * t;
                hitInfo = new RaycastHit { point = p, distance = t, collider = c };
                found = true;
            }
            return found;
        }
    }
}
