// Stand-in for the Unity engine: Rigidbody (kinematic data only, no physics engine).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }
}
