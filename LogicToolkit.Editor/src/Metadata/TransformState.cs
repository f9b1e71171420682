/*
 * Serializable pair of position and scale vectors that the transform cache stores per object.
 */
using System;
using UnityEngine;

namespace Metadata
{
    [Serializable]
    internal class TransformState
    {
        public Vector3 Position;
        public Vector3 Scale;
    }
}
