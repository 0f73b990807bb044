// Stand-in for the Unity engine: camera, terrain, audio, lights, animation, particles, sprites and
// renderers. Nothing is drawn or heard; each keeps the state its callers read.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main => Engine.Active<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        float TanHalf => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
        float Aspect => (float)Screen.width / Screen.height;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = (2f * pos.x / Screen.width - 1f) * TanHalf * Aspect, y = (2f * pos.y / Screen.height - 1f) * TanHalf;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / local.z / (TanHalf * Aspect) + 1f) * Screen.width / 2f,
                (local.y / local.z / TanHalf + 1f) * Screen.height / 2f, local.z);
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
        public static Terrain activeTerrain => Engine.Active<Terrain>().FirstOrDefault();
    }

    public class TerrainLayer : Object { }

    public class TerrainData : Object
    {
        public Vector3 size;
        public int alphamapResolution = 16;
        TerrainLayer[] layers = new TerrainLayer[0];
        float[,,] alphamaps;

        public int alphamapWidth => alphamapResolution;
        public int alphamapHeight => alphamapResolution;
        public int alphamapLayers => layers.Length;
        /// <summary>
        /// Each read builds new blank textures of the right count and size, where Unity returns the
        /// terrain's stored splat textures; the stub's weights are never written into them.
        /// </summary>
        public Texture2D[] alphamapTextures => Enumerable.Range(0, (alphamapLayers + 3) / 4).Select(_ => new Texture2D(alphamapWidth, alphamapHeight)).ToArray();

        public TerrainLayer[] terrainLayers
        {
            get => layers;
            set
            {
                layers = value;
                alphamaps = new float[alphamapHeight, alphamapWidth, alphamapLayers];
            }
        }

        /// <summary>Weights [z, x, layer] of the block of width × height texels from (x, y).</summary>
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            var block = new float[height, width, alphamapLayers];
            for (int z = 0; z < height; z++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < alphamapLayers; l++)
                        block[z, i, l] = alphamaps[y + z, x + i, l];
            return block;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            for (int z = 0; z < map.GetLength(0); z++)
                for (int i = 0; i < map.GetLength(1); i++)
                    for (int l = 0; l < alphamapLayers; l++)
                        alphamaps[y + z, x + i, l] = map[z, i, l];
        }
    }

    public class AudioClip : Object
    {
        int samples, frequency;
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        float playingUntil = -1f;

        public bool isPlaying => Time.time < playingUntil;

        public void Play() => playingUntil = clip == null ? -1f : Time.time + clip.length;
        public void Stop() => playingUntil = -1f;
        public void PlayOneShot(AudioClip shot) => playingUntil = Math.Max(playingUntil, Time.time + shot.length);
    }

    public enum LightType { Spot, Directional, Point }

    public class Light : Behaviour
    {
        public Color color = new Color(1f, 1f, 1f);
        public float intensity = 1f, range = 10f;
        public LightType type = LightType.Point;
    }

    public class AnimationClip : Object { }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash;
    }

    public class Animator : Behaviour
    {
        int state;
        float transitionEnd;

        /// <summary>
        /// This formula is the stub's own, so its hashes differ from those Unity computes and only
        /// match other hashes made by this stub.
        /// </summary>
        public static int StringToHash(string name) => name.Aggregate(17, (hash, c) => hash * 31 + c);

        /// <summary>
        /// The layer and normalizedTime arguments are ignored; the state switches at once and any
        /// running transition ends.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) => (state, transitionEnd) = (StringToHash(stateName), 0f);

        /// <summary>Each call starts the transition anew, as in Unity.</summary>
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration) =>
            (state, transitionEnd) = (stateHashName, Time.time + fixedTransitionDuration);

        public bool IsInTransition(int layerIndex) => Time.time < transitionEnd;

        /// <summary>Nothing is sampled here: the state is all there is.</summary>
        public void Update(float deltaTime) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { shortNameHash = state };
    }

    public class ParticleSystem : Component
    {
        bool playing, loop = true;
        float duration = 5f, startedAt;

        public bool isPlaying => playing && (loop || Time.time < startedAt + duration);
        public MainModule main => new MainModule(this);

        public void Play() => (playing, startedAt) = (true, Time.time);
        public void Stop() => playing = false;

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) => this.system = system;
            public bool loop { get => system.loop; set => system.loop = value; }
            public float duration { get => system.duration; set => system.duration = value; }
        }
    }

    public class MeshRenderer : Behaviour { }

    public class Texture2D : Object
    {
        public readonly int width, height;
        public Texture2D(int width, int height) => (this.width, this.height) = (width, height);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored here, while a Unity sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }
}
