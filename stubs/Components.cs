// Stand-in for UnityEngine's built-in components and assets. Audio, lights and rendering keep
// their state only: nothing is heard or drawn. Physics finds box colliders along a ray.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public static class AudioListener
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public float pitch = 1f;
        public bool playOnAwake = true;
        public float spatialBlend;
        public bool ignoreListenerPause;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        internal readonly List<AudioClip> oneShots = new List<AudioClip>();

        public bool isPlaying { get; private set; }

        /// <summary>
        /// In this stub, isPlaying stays true from Play until Stop, whatever the clip. In Unity,
        /// isPlaying turns false when a non-looping clip ends and stays false when there is no
        /// clip.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => oneShots.Add(clip);
    }

    public struct Ray
    {
        internal Vector3 origin;
        internal Vector3 direction;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public abstract class Collider : Behaviour
    {
        /// <summary>
        /// The distance along the ray to where it enters this collider, or -1.
        /// </summary>
        internal abstract float Intersect(Ray ray);
    }

    /// <summary>
    /// A box of size around center, in the object's space (scale is not applied).
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);

        internal override float Intersect(Ray ray)
        {
            Quaternion toLocal = Quaternion.Inverse(transform.rotation);
            Vector3 origin = toLocal * (ray.origin - transform.position) - center;
            Vector3 direction = toLocal * ray.direction;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { direction.x, direction.y, direction.z };
            float[] half = { size.x / 2f, size.y / 2f, size.z / 2f };
            // Because near starts at 0, a ray that starts inside a box hits it at distance 0. In
            // Unity, a raycast does not detect a collider its origin is inside.
            float near = 0f;
            float far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (Math.Abs(o[i]) > half[i]) return -1f;
                    continue;
                }
                float t1 = (-half[i] - o[i]) / d[i];
                float t2 = (half[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far ? near : -1f;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float nearest = maxDistance;
            foreach (GameObject go in Engine.Objects)
            {
                // Only the first Collider on each object is tested, whereas Unity tests every
                // collider.
                Collider c = go.GetComponent<Collider>();
                if (c == null || !c.enabled || !go.activeInHierarchy) continue;
                float distance = c.Intersect(ray);
                if (distance >= 0f && distance <= nearest)
                {
                    nearest = distance;
                    hitInfo.collider = c;
                }
            }
            return hitInfo.collider != null;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Vertical field of view in degrees; Cinemachine sets it from the lens.
        /// </summary>
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.Objects)
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled && go.activeInHierarchy && go.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        public Ray ViewportPointToRay(Vector3 pos)
        {
            float tan = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            float aspect = (float)Screen.current.width / Screen.current.height;
            var local = new Vector3((pos.x * 2f - 1f) * tan * aspect, (pos.y * 2f - 1f) * tan, 1f);
            return new Ray { origin = transform.position, direction = (transform.rotation * local).normalized };
        }
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal readonly HashSet<string> keywords = new HashSet<string>();

        public Material()
        {
        }

        public Material(Material source)
        {
            colors = new Dictionary<string, Color>(source.colors);
            keywords = new HashSet<string>(source.keywords);
        }

        public bool HasProperty(string name) => colors.ContainsKey(name);
        public void SetColor(string name, Color value) => colors[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public class LineRenderer : Behaviour
    {
        internal Vector3[] positions = new Vector3[0];
        private Material instance;

        public bool useWorldSpace = true;
        public Gradient colorGradient = new Gradient();
        /// <summary>
        /// The material asset that the scene gives the renderer.
        /// </summary>
        public Material sharedMaterial = new Material();

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, value); }
        }

        /// <summary>
        /// The first read makes this renderer's own copy of the shared material.
        /// </summary>
        public Material material => instance ?? (instance = new Material(sharedMaterial));

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    /// <summary>
    /// Plays no animation: it writes the bones under it back to their rest pose each frame before
    /// LateUpdate, as an Animator writes its pose, so scripts can add to that pose.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<Transform, Quaternion> restPose = new Dictionary<Transform, Quaternion>();

        internal void WritePose()
        {
            foreach (Transform bone in gameObject.GetComponentsInChildren<Transform>(true))
            {
                if (bone == transform) continue;
                if (restPose.TryGetValue(bone, out Quaternion rest)) bone.localRotation = rest;
                else restPose[bone] = bone.localRotation;
            }
        }
    }
}
