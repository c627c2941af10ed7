// Stand-in for Unity's built-in components: renderers and text meshes (hold what the scripts set;
// nothing is drawn), Camera (screen to world maths), Light, ParticleSystem, Animation, colliders
// (physics hits nothing) and audio (plays nothing).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material shared = new Material { name = "Default-Material" };
        [System.NonSerialized] Material instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get { return shared; } set { shared = value; instance = null; } }

        /// <summary>This renderer's own copy of the shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (instance == null && shared != null) instance = shared = new Material(shared) { name = shared.name + " (Instance)" };
                return instance;
            }
            set { shared = instance = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    /// <summary>A perspective camera looking along its forward axis.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }

        /// <summary>The enabled camera tagged MainCamera, else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                var all = FindObjectsOfType<Camera>().Where(c => c.enabled).ToList();
                // Falls back to any enabled camera when none is tagged MainCamera; Unity's
                // Camera.main gives null then.
                return all.FirstOrDefault(c => c.gameObject.tag == "MainCamera") ?? all.FirstOrDefault();
            }
        }

        /// <summary>
        /// Draws nothing; Unity renders the camera's view.
        /// </summary>
        public void Render() { }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float h = p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), w = h * Screen.width / Screen.height;
            var view = new Vector3((2f * p.x / Screen.width - 1f) * w, (2f * p.y / Screen.height - 1f) * h, p.z);
            return transform.position + transform.rotation * view;
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            var origin = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(origin, origin - transform.position);
        }
    }

    public class Light : Behaviour { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only flips isPlaying; no particles are emitted or simulated, as Unity's particle system
        /// would.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float speed { get; set; } = 1f;
    }

    /// <summary>Keeps its clips by name and which one plays.</summary>
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        AnimationState playing;

        public AnimationClip clip { get; set; }
        public AnimationState this[string name] { get { return states.TryGetValue(name, out var s) ? s : null; } }

        public void AddClip(AnimationClip clip, string newName) { states[newName] = new AnimationState { name = newName, clip = clip }; }

        public bool Play()
        {
            if (clip == null) return false;
            if (!states.ContainsKey(clip.name)) AddClip(clip, clip.name);
            playing = states[clip.name];
            return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        /// <summary>
        /// Both make no sound and change no state; Unity starts playback of the clip.
        /// </summary>
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
    }

    public class AudioListener : Behaviour { }
}
