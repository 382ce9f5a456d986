// Stand-in for the Unity engine: shells of the core classes, filled in their own files.
namespace UnityEngine
{
    public partial class Object { }
    public partial class Component : Object { }
    public partial class Behaviour : Component { }
    public partial class MonoBehaviour : Behaviour { }
    public sealed partial class GameObject : Object { }
    public partial class Transform : Component { }
}
