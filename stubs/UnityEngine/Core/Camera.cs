// Stand-in for Unity's UnityEngine.Camera (engine stand-in): renders nothing; converts points with a plain orthographic mapping.
using System.Collections.Generic;
using UnityEngine.CoreInternal;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        // Where Render draws; null is the screen.
        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// Draws nothing here; Unity renders the camera's view.
        /// </summary>
        public void Render()
        {
        }

        // The enabled camera tagged "MainCamera"; when none is tagged, the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Object o in SceneRegistry.EnumerateSceneObjects(typeof(Camera), false))
                {
                    Camera cam = (Camera)o;
                    if (!cam.enabled)
                    {
                        continue;
                    }
                    if (cam.tag == "MainCamera")
                    {
                        return cam;
                    }
                    // Unity's Camera.main would give null when no enabled camera is tagged
                    // MainCamera, rather than this fallback.
                    first = first ?? cam;
                }
                return first;
            }
        }

        private float UnitsPerPixel => orthographicSize * 2f / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float k = UnitsPerPixel;
            return new Vector3(cam.x + (position.x - Screen.width * 0.5f) * k, cam.y + (position.y - Screen.height * 0.5f) * k, cam.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float k = UnitsPerPixel;
            return new Vector3((position.x - cam.x) / k + Screen.width * 0.5f, (position.y - cam.y) / k + Screen.height * 0.5f, position.z - cam.z);
        }
    }
}
