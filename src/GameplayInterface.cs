/*
 * Ties native memory to managed objects. A finalizer frees a non-zero native pointer through the
 * supplied deleter, Holder pairs that handle with a struct value, and the enumerator base steps
 * through indices 0 to size minus 1.
 */
using System;

public class CppMemoryDeleter
{
    public delegate void Deleter(IntPtr impl);
    protected Deleter deleter;
    protected IntPtr impl;

    public CppMemoryDeleter() {}

    ~CppMemoryDeleter()
    {
        if (impl != IntPtr.Zero)
            deleter(impl);
    }
}

public class Holder<T> : CppMemoryDeleter where T : struct
{
    public T value;

    public Holder(T val, IntPtr impl, CppMemoryDeleter.Deleter deleter)
    {
        this.impl = impl;
        this.deleter = deleter;
        this.value = val;
    }
}

public class CppCollectionWrapperEnumeratorBase
{
    public int size;

    /// <summary>
    /// Starts before the first element, so with size 0 the first MoveNext already returns false.
    /// </summary>
    protected int curr = -1;
    public void Dispose()
    {
    }

    public bool MoveNext()
    {
        curr++;
        return curr < size;
    }

    public void Reset()
    {
        curr = -1;
    }
}
