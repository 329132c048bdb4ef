// Stand-in for the Unity engine: Mathf and the value types (Color, Vector2, Vector3, Rect, Keyframe, AnimationCurve)
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        public static float Min(float a, float b)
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

        public static Vector3 zero { get; } = new Vector3(0, 0, 0);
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

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    // Straight between its keys (no tangents), flat before the first and after the last.
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        private Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_keys = (Keyframe[])keys.Clone();
            Array.Sort(m_keys, (left, right) => left.time.CompareTo(right.time));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public float Evaluate(float time)
        {
            int i = Array.FindIndex(m_keys, key => key.time >= time);
            if (i <= 0)
            {
                return i == 0 ? m_keys[0].value : m_keys.Length == 0 ? 0 : m_keys[m_keys.Length - 1].value;
            }
            Keyframe left = m_keys[i - 1];
            Keyframe right = m_keys[i];
            return left.value + (right.value - left.value) * (time - left.time) / (right.time - left.time);
        }
    }
}
