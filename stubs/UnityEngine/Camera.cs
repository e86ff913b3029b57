// Stand-in for Unity (UnityEngine): Camera, with main and rays from the screen along its view.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [System.NonSerialized] static readonly List<Camera> Cameras = new List<Camera>();
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Cameras.FirstOrDefault(c => c && c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        void OnEnable() => Cameras.Add(this);
        void OnDisable() => Cameras.Remove(this);

        /// <summary>
        /// The ray starts at the camera's position and p.z is ignored, while Unity starts it on the
        /// near clip plane.
        /// </summary>
        public Ray ViewportPointToRay(Vector3 p)
        {
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), w = h * Screen.width / Screen.height;
            var local = new Vector3((p.x * 2f - 1f) * w, (p.y * 2f - 1f) * h, 1f);
            return new Ray(transform.position, transform.TransformDirection(local));
        }

        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(new Vector3(p.x / Screen.width, p.y / Screen.height, 0f));

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), w = h * Screen.width / Screen.height;
            float z = local.z == 0f ? 1e-5f : local.z;
            return new Vector3((local.x / z / w + 1f) * 0.5f * Screen.width, (local.y / z / h + 1f) * 0.5f * Screen.height, local.z);
        }
    }
}
