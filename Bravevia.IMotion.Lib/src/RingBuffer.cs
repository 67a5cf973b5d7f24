using System.Collections.Generic;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    /// Fixed-size circular buffer: once full, each write replaces the oldest item.
    /// </summary>
    public class RingBuffer<T>
    {
        private readonly T[] buffer;
        private int start;

        public RingBuffer(int capacity)
        {
            buffer = new T[capacity];
        }

        public int Capacity => buffer.Length;

        public int Count { get; private set; }

        public void Write(T item)
        {
            buffer[(start + Count) % buffer.Length] = item;
            if (Count < buffer.Length)
            {
                Count++;
            }
            else
            {
                start = (start + 1) % buffer.Length;
            }
        }

        /// <summary>
        /// Takes every stored item out, oldest first; false when the buffer was empty.
        /// </summary>
        public bool ReadAll(out List<T> items)
        {
            items = new List<T>(Count);
            for (int i = 0; i < Count; i++)
            {
                items.Add(buffer[(start + i) % buffer.Length]);
            }
            start = 0;
            Count = 0;
            return items.Count > 0;
        }
    }
}
