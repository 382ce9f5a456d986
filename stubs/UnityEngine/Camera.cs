// Stand-in for the Unity engine: Camera (orthographic and perspective projection; rendering draws nothing but sends OnPostRender).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        /// <summary>
        /// In this stub the field of view is fixed at 60 and has no setter. Unity's fieldOfView can
        /// be set.
        /// </summary>
        public float fieldOfView { get; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        /// <summary>
        /// Depth is always 0 and read-only here, so the sort in RenderCameras has nothing to order
        /// by. In Unity, depth can be set and it decides the order in which cameras render.
        /// </summary>
        public float depth { get; }
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture { get; set; }

        public bool isOrthoGraphic
        {
            get { return orthographic; }
            set { orthographic = value; }
        }

        public float near { get { return nearClipPlane; } }

        // The first enabled camera whose object is tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.FindComponents<Camera>())
                {
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public static Camera mainCamera { get { return main; } }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }

        public int pixelHeight { get { return (int)pixelRect.height; } }

        /// <summary>
        /// Here the aspect ratio is always worked out from the pixel rect. Unity also lets aspect
        /// be set directly.
        /// </summary>
        public float aspect { get { Rect r = pixelRect; return r.width / r.height; } }

        // Half the view's height at distance z along the camera's forward axis.
        float HalfHeight(float z)
        {
            return orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Math.PI / 360);
        }

        Vector3 ScreenToViewport(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            Vector3 local = new Vector3((position.x * 2 - 1) * h * aspect, (position.y * 2 - 1) * h, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewport(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z);
            Rect r = pixelRect;
            return new Vector3(r.x + (local.x / (h * aspect) + 1) * 0.5f * r.width, r.y + (local.y / h + 1) * 0.5f * r.height, local.z);
        }

        // The ray from the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewport(position);
            v.z = nearClipPlane;
            Vector3 origin = ViewportToWorldPoint(v);
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }

        /// <summary>
        /// Render does nothing in this stub. Unity's Camera.Render draws the camera's view at once.
        /// </summary>
        public void Render()
        {
        }
    }

    public static partial class Engine
    {
        // After LateUpdate each enabled camera renders, by depth; the scripts on its object get OnPostRender.
        static partial void RenderCameras()
        {
            List<Camera> cameras = FindComponents<Camera>();
            cameras.RemoveAll(c => !c.enabled);
            cameras.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (Camera c in cameras)
                foreach (MonoBehaviour m in c.GetComponents<MonoBehaviour>())
                    if (m.m_started && Live(m)) Call(m, "OnPostRender");
        }
    }

    public partial class Component
    {
        public Camera camera { get { return GetComponent<Camera>(); } }
    }

    public sealed partial class GameObject
    {
        public Camera camera { get { return GetComponent<Camera>(); } }
    }
}
