// Stand-in for Unity's package Unity.Collections: Allocator, NativeArray, NativeList, List.ToNativeArray and the job field attributes.
// Managed memory here: copies of a NativeArray or NativeList share one storage, as the native ones do, and Dispose leaves it to the GC.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Temp, TempJob, Persistent }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private readonly T[] buffer;

        /// <summary>
        /// The allocator is not used here, while Unity picks the memory's lifetime from it.
        /// </summary>
        public NativeArray(int length, Allocator allocator)
        {
            buffer = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            buffer = (T[])array.Clone();
        }

        public int Length => buffer.Length;

        public T this[int index]
        {
            get { return buffer[index]; }
            set { buffer[index] = value; }
        }

        public T[] ToArray() => (T[])buffer.Clone();
        /// <summary>
        /// The array stays usable after Dispose here, whereas Unity, with its safety checks on,
        /// throws on later access.
        /// </summary>
        public void Dispose() { }
    }

    public struct NativeList<T> : IDisposable where T : struct
    {
        private readonly List<T> list;

        public NativeList(Allocator allocator)
        {
            list = new List<T>();
        }

        public int Length => list.Count;
        public T this[int index] => list[index];

        public void Add(T value) => list.Add(value);
        public void RemoveAt(int index) => list.RemoveAt(index);
        public void Clear() => list.Clear();
        public T[] ToArray() => list.ToArray();
        public void Dispose() { }
    }

    public static class ListExtensions
    {
        public static NativeArray<T> ToNativeArray<T>(this List<T> list, Allocator allocator) where T : struct
        {
            return new NativeArray<T>(list.ToArray(), allocator);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class WriteOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class DeallocateOnJobCompletionAttribute : Attribute { }
}
