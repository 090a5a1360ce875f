// Stands in for UnityEngine.Collision2D, ContactPoint2D, RaycastHit2D and PhysicsMaterial2D.
namespace UnityEngine
{
    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f, bounciness;

        public PhysicsMaterial2D()
        {
        }

        public PhysicsMaterial2D(string name)
        {
            this.name = name;
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point, normal;
    }

    public class Collision2D
    {
        public Collider2D collider;
        public ContactPoint2D[] contacts;
        public Vector2 relativeVelocity;

        public GameObject gameObject
        {
            get { return collider.gameObject; }
        }
    }

    /// <summary>
    /// Unlike Unity's RaycastHit2D, this has no implicit bool conversion, so a miss shows only as a
    /// null collider.
    /// </summary>
    public struct RaycastHit2D
    {
        public Vector2 point, normal, centroid;
        public float distance, fraction;
        public Collider2D collider;

        public Transform transform
        {
            get { return collider == null ? null : collider.transform; }
        }
    }
}
