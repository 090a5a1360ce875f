// Stands in for UnityEngine.Camera: size, position and plain-math conversions between world, viewport and screen.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float? fixedAspect;

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public float aspect
        {
            get
            {
                if (fixedAspect.HasValue)
                {
                    return fixedAspect.Value;
                }
                if (targetTexture != null && targetTexture.height > 0)
                {
                    return (float)targetTexture.width / targetTexture.height;
                }
                return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
            }
            set { fixedAspect = value; }
        }

        // Camera space looks down -z, as in Unity.
        public Matrix4x4 cameraToWorldMatrix
        {
            get { return Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1f, 1f, -1f)); }
        }

        public Matrix4x4 worldToCameraMatrix
        {
            get { return cameraToWorldMatrix.inverse; }
        }

        // Half the view's height at distance z in front of the camera.
        float HalfHeight(float z)
        {
            return orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(p.z);
            return new Vector3(p.x / (2f * h * aspect) + 0.5f, p.y / (2f * h) + 0.5f, p.z);
        }

        Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            Vector3 p = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * p;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, orthographic ? 0f : 1f));
            // Both kinds of ray start at depth 0, on the camera's own plane, where Unity starts
            // them on the near clip plane.
            return new Ray(orthographic ? near : transform.position, orthographic ? transform.rotation * Vector3.forward : near - transform.position);
        }

        /// <summary>
        /// Draws nothing here.
        /// </summary>
        public void Render()
        {
        }
    }
}
