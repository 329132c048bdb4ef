// Stand-in for the Unity engine: the SerializeField and Header attributes
using System;

namespace UnityEngine
{
    // A non-public field Instantiate copies and a prefab may set.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    // An inspector heading; no effect here.
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}
