/*
 * Value types for ramp editing: a pixel carrying a paint strength, and a grid vertex carrying a
 * height.
 */
using UnityEngine;

namespace MyDirtyHoe
{
    internal struct RampPaintPixel
    {
        public int X;
        public int Y;
        public float Strength;
    }

    internal struct RampVertex
    {
        public int X;
        public int Y;
        public float Height;
    }
}
