// Stand-in for Unity's physics components (UnityEngine): they hold their values and simulate nothing.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
    }

    public sealed class Rigidbody : Component
    {
        /// <summary>
        /// Unity derives these from the colliders unless they are set; here they are fixed
        /// defaults.
        /// </summary>
        public Vector3 centerOfMass = Vector3.zero;
        public Vector3 inertiaTensor = Vector3.one;
        public Quaternion inertiaTensorRotation = Quaternion.identity;
        public Vector3 linearVelocity = Vector3.zero;
        public Vector3 angularVelocity = Vector3.zero;
    }
}
