// Stand-in for the Unity engine: Mathf and the value types (Color, Vector2, Vector3, Rect) and an AnimationCurve between two keys
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }

        // t is clamped to 0..1.
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp(t, 0, 1);
        }
    }

    [Serializable]
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get; } = new Color(1, 1, 1, 1);

        public static Color black { get; } = new Color(0, 0, 0, 1);

        public static Color red { get; } = new Color(1, 0, 0, 1);

        public static Color green { get; } = new Color(0, 1, 0, 1);

        public static Color blue { get; } = new Color(0, 0, 1, 1);

        public static Color yellow { get; } = new Color(1, 0.92156863f, 0.015686275f, 1);
    }

    [Serializable]
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    [Serializable]
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    [Serializable]
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    // Straight from its first key to its last, flat outside them; (0, 0) to (1, 1) unless a prefab sets them.
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        private Vector2 m_start = new Vector2(0, 0);
        [SerializeField]
        private Vector2 m_end = new Vector2(1, 1);

        public float Evaluate(float time)
        {
            // Unity evaluates a curve through all its keys along their tangents, so eased or
            // multi-key curves give other values there; this stub only lerps straight between two
            // points and clamps outside them.
            return Mathf.Lerp(m_start.y, m_end.y, (time - m_start.x) / (m_end.x - m_start.x));
        }
    }
}
