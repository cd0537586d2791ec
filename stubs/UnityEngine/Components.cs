// Stand-in for the Unity engine: camera, sound, sprites, animators, canvases and gizmos, as plain devices.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // A plain perspective camera with a screen size.
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        /// <summary>
        /// In this stub these are settable fields fixed at 1920 by 1080, whereas Unity's pixelWidth
        /// and pixelHeight are read-only and follow the screen or render target.
        /// </summary>
        public int pixelWidth = 1920;
        public int pixelHeight = 1080;

        // The live camera tagged "MainCamera".
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        float HalfHeight => MathF.Tan(fieldOfView * MathF.PI / 360f);
        float Aspect => pixelWidth / (float)pixelHeight;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var direction = new Vector3((pos.x / pixelWidth * 2 - 1) * HalfHeight * Aspect, (pos.y / pixelHeight * 2 - 1) * HalfHeight, 1);
            // The ray here starts at the camera's own position, whereas Unity starts it on the
            // near clip plane.
            return new Ray(transform.position, transform.rotation * direction);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((p.x / p.z / (HalfHeight * Aspect) + 1) / 2 * pixelWidth, (p.y / p.z / HalfHeight + 1) / 2 * pixelHeight, p.z);
        }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
    }

    // Plays nothing; prints a line, naming its object and the clip, for what it starts or stops.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool mute;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            // This marks the source as playing even with no clip, whereas Unity starts nothing
            // without a clip.
            isPlaying = true;
            Console.WriteLine($"[{gameObject.name}] play {clip?.name ?? "nothing"}{(loop ? ", looping" : "")}");
        }

        public void Stop()
        {
            if (isPlaying)
            {
                Console.WriteLine($"[{gameObject.name}] stop {clip?.name ?? "nothing"}");
            }
            isPlaying = false;
        }

        public void Pause()
        {
            if (isPlaying)
            {
                Console.WriteLine($"[{gameObject.name}] pause {clip?.name ?? "nothing"}");
            }
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip) => Console.WriteLine($"[{gameObject.name}] play once {clip?.name ?? "nothing"}");
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        public int sortingOrder;
    }

    // Plays no clips. The host's part gives it a clip's events, which it sends to the scripts on its object when
    // its clock, running while it is enabled, passes their time.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [SerializeField] List<(float time, string function, object argument)> events = new List<(float, string, object)>();
        float clock;
        int next;

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;

        public void AddEvent(float time, string function, object argument = null)
        {
            events.Add((time, function, argument));
            events.Sort((a, b) => a.time.CompareTo(b.time));
        }

        internal void Advance()
        {
            clock += Time.deltaTime;
            while (next < events.Count && events[next].time <= clock && !destroyed)
            {
                var e = events[next++];
                Engine.SendMessage(gameObject, e.function, e.argument);
            }
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchorMin;
        public Vector2 anchorMax;
    }

    // Drawing gizmos is the editor's; nothing is drawn in play.
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
