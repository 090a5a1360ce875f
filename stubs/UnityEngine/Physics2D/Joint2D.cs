// Stands in for UnityEngine.Joint2D and the fixed and hinge joints: they hold their settings; a jointed body stays put.
namespace UnityEngine
{
    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
    }

    public class AnchoredJoint2D : Joint2D
    {
        public bool autoConfigureConnectedAnchor = true;
    }

    public class FixedJoint2D : AnchoredJoint2D
    {
        public float frequency, dampingRatio;
    }

    public class HingeJoint2D : AnchoredJoint2D
    {
    }
}
