// Stand-in of the Unity engine's 2D physics components, for building and running the project outside Unity: a
// Collider2D finds its Rigidbody2D, and MovePosition moves the body at once (no simulation). The host sends the 2D
// trigger messages (OnTriggerStay2D, OnTriggerExit2D, ...) itself, with SendMessage.
namespace UnityEngine
{
    public partial class Collider2D : Behaviour
    {
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public sealed partial class Rigidbody2D : Component
    {
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public void MovePosition(Vector2 position) => this.position = position;
    }
}
