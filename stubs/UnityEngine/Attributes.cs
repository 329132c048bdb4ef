// Stand-in for the Unity engine: the SerializeField and Header attributes
using System;

namespace UnityEngine
{
    /// <summary>
    /// Makes a non-public field serialized: Instantiate copies it and a prefab may set it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>
    /// An inspector heading above a field; it has no effect in the stand-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }
}
