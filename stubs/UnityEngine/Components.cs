// Stand-in for Unity's built-in components and assets (UnityEngine): colliders and ray casts, renderers,
// materials, textures (decoded and encoded for real, nothing drawn), camera, audio (nothing played), animator.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }

    /// <summary>A box of centre 0 and size 1 in its transform's space.</summary>
    public class BoxCollider : Collider
    {
        internal override void OnAdded() { Physics.colliders.Add(this); }

        internal override void DestroyComponentNow()
        {
            Physics.colliders.Remove(this);
            base.DestroyComponentNow();
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        internal static readonly HashSet<BoxCollider> colliders = new HashSet<BoxCollider>();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            return Raycast(origin, direction, out RaycastHit hit, maxDistance);
        }

        /// <summary>The nearest enabled, active box within the distance; a box the ray starts inside is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            // Only BoxCollider objects are tested and the object's layer is ignored, whereas
            // Unity's Physics.Raycast checks every collider type and by default skips the Ignore
            // Raycast layer.
            foreach (BoxCollider box in colliders)
            {
                Transform t = box.transform;
                Vector3 scale = t.lossyScale;
                Vector3 centre = t.position;
                float radius = scale.magnitude * 0.5f;
                Vector3 toCentre = centre - origin;
                float along = Vector3.Dot(toCentre, dir);
                if (along + radius < 0f || along - radius > best || (toCentre - dir * along).sqrMagnitude > radius * radius) continue;
                if (!box.enabled || !box.gameObject.activeInHierarchy) continue;

                Quaternion inverse = Quaternion.Inverse(t.rotation);
                Vector3 o = inverse * (origin - centre), d = inverse * dir;
                float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
                int axis = -1;
                bool missed = false;
                for (int i = 0; i < 3 && !missed; i++)
                {
                    // A hair wider, so a ray along the edge two boxes share hits one of them.
                    float half = 0.50001f * Mathf.Abs(i == 0 ? scale.x : i == 1 ? scale.y : scale.z);
                    float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                    if (Mathf.Abs(di) < 1e-9f) { missed = oi < -half || oi > half; continue; }
                    float t1 = (-half - oi) / di, t2 = (half - oi) / di;
                    if (t1 > t2) { float swap = t1; t1 = t2; t2 = swap; }
                    if (t1 > tMin) { tMin = t1; axis = i; }
                    if (t2 < tMax) tMax = t2;
                    missed = tMin > tMax;
                }
                if (missed || axis < 0 || tMin < 0f || tMin > best) continue;
                best = tMin;
                float sign = (axis == 0 ? d.x : axis == 1 ? d.y : d.z) > 0f ? -1f : 1f;
                Vector3 localNormal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
                hitInfo = new RaycastHit { collider = box, distance = tMin, point = origin + dir * tMin, normal = t.rotation * localNormal };
            }
            return hitInfo.collider != null;
        }
    }

    public class Mesh : Object
    {
        public Mesh() { }
        public Mesh(string name) { this.name = name; }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh mesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
    }

    /// <summary>RGBA pixels; PNG/JPEG decoded with StbImageSharp, JPEG encoded with StbImageWriteSharp.</summary>
    public class Texture2D : Texture
    {
        byte[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        public bool LoadImage(byte[] data)
        {
            try
            {
                StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                pixels = image.Data;
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>Copies from the screen or RenderTexture.active; nothing is rendered, so it reads blank pixels.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
                for (int x = 0; x < (int)source.width && destX + x < width; x++)
                {
                    int i = ((destY + y) * width + destX + x) * 4;
                    pixels[i] = pixels[i + 1] = pixels[i + 2] = 0;
                    pixels[i + 3] = 255;
                }
        }

        /// <summary>
        /// Empty here, while Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToJPG(int quality)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
                return stream.ToArray();
            }
        }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Material : Object
    {
        public Texture mainTexture;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            foreach (KeyValuePair<string, Color> pair in source.colors) colors[pair.Key] = pair.Value;
        }

        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_SharedMaterial;
        [System.NonSerialized] bool instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Material sharedMaterial { get { return m_SharedMaterial; } set { m_SharedMaterial = value; instanced = false; } }

        /// <summary>Clones the shared material on first use, as Unity does.</summary>
        public Material material
        {
            get
            {
                // The copy keeps the same name, while Unity adds " (Instance)" to an instanced
                // material's name.
                if (!instanced && m_SharedMaterial != null) m_SharedMaterial = new Material(m_SharedMaterial);
                instanced = true;
                return m_SharedMaterial;
            }
            set { m_SharedMaterial = value; instanced = true; }
        }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get { return all.Find(c => !c.m_Destroyed && c.enabled && c.tag == "MainCamera" && c.gameObject.activeInHierarchy); }
        }

        internal override void OnAdded() { all.Add(this); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, unlike Unity, which reports the current window or
        /// display size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    /// <summary>Nothing is played: it only keeps its settings.</summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] float m_Volume = 1f;
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Does nothing here, while Unity's Animator switches to the named state.
        /// </summary>
        public void Play(string stateName) { }
    }
}
