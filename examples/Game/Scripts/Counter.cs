using System;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// The example's own behaviour, whose members the generated script nodes call: a property, a
    /// method, an event, an awaitable method and a float field to tween.
    /// </summary>
    public class Counter : MonoBehaviour
    {
        public float Speed;

        public int Count { get; set; }

        public event Action<int> Changed;

        public int Add(int amount)
        {
            Count += amount;
            Changed?.Invoke(Count);
            return Count;
        }

        public Awaitable WaitFrameAsync() => Awaitable.NextFrameAsync();
    }
}
