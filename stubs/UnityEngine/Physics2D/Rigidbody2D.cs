// Stands in for UnityEngine.Rigidbody2D: the state a plain fixed-step simulation moves.

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public sealed class Rigidbody2D : Component
    {
        internal Vector2 v, force;
        internal Vector2? target;
        internal bool sleeping;
        internal float still;
        bool kinematic;
        public float mass = 1f, gravityScale = 1f, drag, angularDrag = 0.05f;

        public Rigidbody2D()
        {
            Physics2D.bodies.Add(this);
        }

        public Vector2 velocity
        {
            get { return v; }
            set { v = value; WakeUp(); }
        }

        public bool isKinematic
        {
            get { return kinematic; }
            set { kinematic = value; WakeUp(); }
        }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void MovePosition(Vector2 p)
        {
            target = p;
        }

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                v += f / mass;
            }
            else
            {
                force += f;
            }
            WakeUp();
        }

        public void AddForceAtPosition(Vector2 f, Vector2 p, ForceMode2D mode = ForceMode2D.Force)
        {
            // The position argument is ignored, so no torque results, unlike Unity, which also
            // spins the body when the point is off its centre of mass.
            AddForce(f, mode);
        }

        public bool IsSleeping()
        {
            return sleeping;
        }

        public void WakeUp()
        {
            sleeping = false;
            still = 0f;
        }
    }
}
