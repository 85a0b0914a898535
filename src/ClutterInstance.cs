/*
 * Plain value record of one placement's position, rotation and uniform scale.
 */
using UnityEngine;

namespace MyDirtyHoe
{
    internal struct ClutterInstance
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public float Scale;
    }
}
