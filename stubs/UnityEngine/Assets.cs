// Stand-in for the Unity engine: textures, cameras, colliders, animators and animation assets, canvas; UnityEngine.Video.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    // A texture is its size and its RGBA32 pixels, blank unless loaded from image bytes.
    public class Texture2D : Texture
    {
        byte[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        public bool Resize(int width, int height)
        {
            base.width = width;
            base.height = height;
            // Format and mipChain are ignored: every texture keeps 4 bytes per pixel and no mips,
            // so a 2x2 RGB24 texture holds 16 bytes here, while Unity sizes raw data by format and
            // mip levels.
            pixels = new byte[width * height * 4];
            return true;
        }

        // Nothing is drawn on this engine, so the screen reads as blank pixels.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply(bool updateMipmaps = true)
        {
        }

        public byte[] GetRawTextureData()
        {
            return (byte[])pixels.Clone();
        }

        // Takes the size from PNG or JPEG bytes; the pixels stay blank.
        public bool LoadImage(byte[] data)
        {
            if (data is null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                Resize(BigEndian(data, 16), BigEndian(data, 20));
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        Resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        static int BigEndian(byte[] d, int i)
        {
            return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
        }
    }

    public class Camera : Behaviour
    {
        public int cullingMask { get; set; } = -1;
    }

    public class Canvas : Behaviour
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class CharacterController : Collider
    {
    }

    public class BoxCollider : Collider
    {
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>
        /// Starts empty, so animationClips gives no clips here; Unity lists the controller's clips.
        /// </summary>
        internal AnimationClip[] clips = new AnimationClip[0];

        protected RuntimeAnimatorController()
        {
        }

        public AnimationClip[] animationClips
        {
            get { return clips; }
        }
    }

    // Clips of a base controller replaced by name; nothing plays a clip here, so none is kept.
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public AnimationClip this[string name]
        {
            set { }
        }
    }

    // Keeps the parameters and the state it was told to play.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetInteger(string name, int value)
        {
            parameters[name] = value;
        }

        public int GetInteger(string name)
        {
            return parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
        }

        public void SetTrigger(string name)
        {
            parameters[name] = true;
        }

        string state = "";

        public void Play(string stateName, int layer, float normalizedTime)
        {
            // Takes effect at once and ignores layer and normalizedTime; Unity applies Play at the
            // next animator update.
            state = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(state);
        }
    }

    // The state last started by Animator.Play.
    public struct AnimatorStateInfo
    {
        readonly string state;

        internal AnimatorStateInfo(string state)
        {
            this.state = state;
        }

        public bool IsName(string name)
        {
            // Only the exact name passed to Play matches; Unity also accepts the layer-qualified
            // name.
            return state == name;
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
    }
}
