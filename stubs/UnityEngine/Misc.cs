// Stand-in for Unity's screen, cursor, audio, particles, renderers, camera and script attributes. The "screen" is
// text: the host program prints what is shown.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keeps screen, cursor and audio settings as plain static values.
    /// </summary>
    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        static Resolution[] list =
        {
            new Resolution { width = 800, height = 600 }, new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1920, height = 1080 },
        };

        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution { get; private set; } = list[list.Length - 1];
        public static Resolution[] resolutions { get { return (Resolution[])list.Clone(); } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            currentResolution = new Resolution { width = width, height = height };
            fullScreen = fullscreen;
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Plays nothing in this stub; Unity plays the clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying = true;
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[0];
        public void SetVertexCount(int count) { Array.Resize(ref positions, count); }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
    }

    public class Camera : Behaviour
    {
        public static Camera current { get; internal set; }

        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored here; Unity adds the required component when the script is added.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    public class ExecuteInEditMode : Attribute { }
}
