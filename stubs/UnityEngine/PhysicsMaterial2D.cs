// Stand-in for the Unity engine: PhysicsMaterial2D (friction and bounciness of 2D colliders).
namespace UnityEngine
{
    public sealed class PhysicsMaterial2D : Object
    {
        public float friction { get; set; } = 0.4f;
        public float bounciness { get; set; }

        public PhysicsMaterial2D(string name) { this.name = name; }
    }
}
