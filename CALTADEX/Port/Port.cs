/*
 * Provides C-style memory helpers and collection classes with C++-style method names for the curve
 * code. Alloc offers index-based fill, copy, slice and allocate routines, with a separate copy
 * path for CCurvePt that builds new point objects. CList is a doubly linked list reached only
 * through its head node. It hands out POSITION nodes that callers pass back to read, insert,
 * replace or remove values. CArray wraps a List<T> behind the same method names.
 */
using System.Collections;
using CALTADEX.Port.CurveData;

namespace CALTADEX.Port;


public static class Alloc {
    /// <summary>
    /// Writes v into n consecutive slots from offset; offset + n past the end throws
    /// IndexOutOfRangeException partway through.
    /// </summary>
    public static void memset<T>(T[] a, T v, int n) => memset(a, 0, v, n);
    public static void memset<T>(T[] a, int offset, T v, int n) {
        for(int i=0;i<n;i++) {
            a[i + offset] = v;
        }
    }

    public static void memcpy<T>(IList<T> dst, IList<T> src, int n) {
        // CCurvePt elements must go through memcpypts; plain assignment here would leave dst and
        // src holding the same point objects.
        if (typeof(T) == typeof(CCurvePt))
        {
            throw new Exception("Should be using the curvept overload");
        }
        for(int i=0; i<n; i++)
        {
            dst[i] = src[i];
        }
    }
    public static void memcpy<T>(IList<T> dst, int dstIndex, IList<T> src, int srcIndex, int n) {
        if (typeof(T) == typeof(CCurvePt))
        {
            throw new NotSupportedException("use memcpypts");
        }
        for(int i=0; i<n; i++)
        {
            dst[i + dstIndex] = src[i + srcIndex];
        }
    }

    internal static void memcpypts(CCurvePt[] dst, CCurvePt[] src, int n) => memcpypts(dst, 0, src, 0, n);

    /// <summary>
    /// Each destination slot gets a new CCurvePt filled by copy, so dst never holds the objects
    /// stored in src.
    /// </summary>
    internal static void memcpypts(CCurvePt[] dst, int dstOffset, CCurvePt[] src, int srcOffset, int n)
    {
        for(int i=0; i<n; i++)
        {
            dst[i + dstOffset] = new();
            dst[i + dstOffset].copy(src[i + srcOffset]);
        }   
    }

    /// <summary>
    /// A start at or beyond the length yields an empty array.
    /// </summary>
    public static T[] slice<T>(T[] src, int start) {
        return src.Skip(start).ToArray();
    }
    /// <summary>
    /// Fills every slot with a new instance, unlike new T[n], which leaves reference-type slots
    /// null.
    /// </summary>
    public static T[] array<T>(int n) where T : new() {
        var ret = new T[n];
        for(int i=0;i<n;i++) {
            ret[i] = new T();
        }
        return ret;
    }
}

/// <summary>
/// Node of CList: v is the stored value and prev/next link the neighbours, with null marking either
/// end.
/// </summary>
public class POSITION<T> {
    public POSITION(POSITION<T>? prev, T v, POSITION<T>? next) {
        this.v = v;
        this.next = next;
        this.prev = prev;
    }

    public POSITION<T>? next { get; set; }

    public POSITION<T>? prev { get; set; }

    public T v { get; set; }
}

public class CList<T> : CObArray<T>, IEnumerable<T>
{
    /// <summary>
    /// Only the head is stored, so tail lookup, Add and GetCount each walk the whole list.
    /// </summary>
    private POSITION<T>? head = null;

    public POSITION<T>? GetHeadPosition() => head;
    public POSITION<T>? GetTailPosition() {
        if (head == null) {
            return null;
        }
        POSITION<T>? n = head;
        do {
            if (n.next == null) {
                return n;
            }
            n = n.next;
        } while (n != null);
        return null;
    }

    public void Add(T v) {
        if (head == null)
        {
            head = new(null, v, null);
            return;
        }
        // The new node links back to the current tail; with a single node that tail is the head
        // itself.
        var prev = GetTailPosition();
        var next = new POSITION<T>(prev, v, null);
        
        prev!.next = next;
    }

    public void AddTail(T v) => Add(v);

    public void AddHead(T v)
    {
        // The new node points forward to the old head, which is then linked back to it. On an
        // empty list it becomes the only node.
        var next = new POSITION<T>(null, v, head);
        if (head != null)
        {
            head.prev = next;
        }
        head = next;
    }

    public T GetTail()
    {
        return GetTailPosition()!.v;
    }

    public T GetHead()
    {
        return head!.v;
    }
    public bool IsEmpty() => head == null;

    public void SetAt(POSITION<T> pos, T v)
    {
        pos.v = v;
    }

    /// <summary>
    /// Walks index steps from the head. A negative index returns the head, and an index at or past
    /// the count returns null, which the indexer dereferences into a NullReferenceException.
    /// </summary>
    public POSITION<T>? FindIndex(int index) {
        var cur = head;
        for( ; index > 0 && cur != null ; cur = cur.next, index-- ) {}
        return cur;
    }

    /// <summary>
    /// Returns the value at pos and advances pos, so a loop started at GetHeadPosition ends when
    /// pos becomes null.
    /// </summary>
    public T GetNext(ref POSITION<T>? pos) {
        T v = pos!.v;
        pos = pos!.next;
        return v;
    }

    public T GetPrev(ref POSITION<T>? pos) {
        T v = pos!.v;
        pos = pos!.prev;
        return v;
    }

    public T GetAt(POSITION<T> pos) => pos.v;

    public new T this[int index] {
        get => FindIndex(index)!.v;
        set => SetAt(FindIndex(index)!, value);
    }

    /// <summary>
    /// Matches by node reference, not by value, and returns -1 if pos is not reachable from the
    /// head.
    /// </summary>
    public int IndexOf(POSITION<T> pos)
    {
        var cur = head;
        var i = 0;
        for(;cur != null;cur = cur.next) {
            if (cur == pos)
            {
                return i;
            }
            ++i;
        }
        return -1;
    }

    public POSITION<T> InsertBefore(POSITION<T> pos, T v)
    {
        var inserted = new POSITION<T>(pos.prev, v, pos);
        // A node without a predecessor must be the head; any other such node raises an exception
        // before any link is changed.
        if (pos.prev == null)
        {
            if (pos != head)
            {
                throw new Exception("um");
            }
            head = inserted;
        }
        else
        {
            pos.prev.next = inserted;
        }
        pos.prev = inserted;
        return inserted;
    }

    public void InsertAfter(POSITION<T> pos, T val)
    {
        // head never changes here because the new node always lands after an existing node.
        var inserted = new POSITION<T>(pos, val, pos.next);
        if (pos.next != null)
        {
            pos.next.prev = inserted;
        }
        pos.next = inserted;
    }

    public void RemoveAll() 
    {
        // Unlinks the head repeatedly until none is left.
        while (head != null)
        {
            RemoveAt(head);
        }
    }

    public void RemoveHead() => RemoveAt(GetHeadPosition()!);

    public void RemoveTail() => RemoveAt(GetTailPosition()!);

    public void RemoveAt(POSITION<T> pos) {
        var prev = pos.prev;
        var next = pos.next;
        
        // Unlinking the head moves head to its successor; otherwise the predecessor skips over
        // pos.
        if (prev == null)
        {
            if (pos != head)
            {
                throw new Exception("um");
            }
            head = pos.next;
        }
        else
        {
            prev.next = pos.next;
        }

        if (next != null)
        {
            next.prev = prev;
        }
    }

    public int GetCount() {
        int count = 0;
        for(var pos = head;pos != null;pos=pos.next) {
            ++count;
        }
        return count;
    }

    public int GetLength() => GetCount();

    public int GetSize() => GetCount();

    internal T[] ToArray() {
        if (head == null) {
            return Array.Empty<T>();
        }
        T[] ret = new T[GetCount()];
        var pos = head;
        int i = 0;
        while(pos != null) {
            ret[i++] = pos.v;
            pos = pos.next;
        }
        return ret;
    }
    /// <summary>
    /// Uses the caller's equality test and returns the first matching node, or null when none
    /// matches.
    /// </summary>
    public POSITION<T>? Find(T v, Func<T, T, bool> equals) {
        var pos=head;
        while(pos!=null && !equals(pos.v, v)) {
            pos = pos.next;
        }
        return pos;
    }

    public IEnumerator<T> GetEnumerator() => new Enumerator(this);

    IEnumerator IEnumerable.GetEnumerator() => new Enumerator(this);

    /// <summary>
    /// Reads the list live through GetNext, so nodes added ahead of the cursor during enumeration
    /// are visited. Current holds default(T) before the first MoveNext.
    /// </summary>
    class Enumerator : IEnumerator<T>
    {
        private POSITION<T>? pos;
        private T v;
        private readonly CList<T> list;

        public Enumerator(CList<T> src) {
            pos = src.GetHeadPosition();
            list = src;
        }

        public T Current => v;
        object? IEnumerator.Current => v;

        public void Dispose() {}

        public bool MoveNext()
        {
            if (pos == null)
            {
                return false;
            }
            v = list.GetNext(ref pos);
            return true;
        }

        /// <summary>
        /// Returns to the head but leaves Current at the last value until MoveNext is called.
        /// </summary>
        public void Reset()
        {
            pos = list.GetHeadPosition();
        }
    }
}

public class CArray<T> : CObArray<T>
{
    /// <summary>
    /// Backing store to which every member delegates.
    /// </summary>
    private List<T> a = new();

    public void RemoveAll() 
    {
        a.Clear();
    }

    public void Add(T v) => a.Add(v);

    public void SetAt(int i, T v) => a[i] = v;

    public new T GetAt(int i) => a[i];

    public int GetCount() => a.Count;
    public int GetLength() => a.Count;

    public int GetSize() => a.Count;

    /// <summary>
    /// Index of the last element, or -1 when empty.
    /// </summary>
    public int GetUpperBound() => a.Count - 1;

    public bool IsEmpty() => a.Count == 0;

    public void InsertAt(int i, T v) => a.Insert(i, v);
    /// <summary>
    /// Inserts the elements of v at consecutive positions from i, so their order is kept.
    /// </summary>
    public void InsertAt(int i, CArray<T> v) {
        int ii = i;
        foreach (var e in v.a)
        {
            a.Insert(ii++, e);
        }
    }

    public void RemoveAt(int i) => a.RemoveAt(i);
    public void Append(CArray<T> v) {
        foreach (var e in v.a)
        {
            a.Add(e);
        }
    }

    public new T this[int index] {
        get => a[index];
        set => a[index] = value;
    }

    /// <summary>
    /// Shrinking drops elements from the end, and growing appends default(T), which is null for
    /// reference types. For example, 3 → 5 adds two defaults.
    /// </summary>
    public void SetSize(int size)
    {
        int oldSize = a.Count;
        if (size < oldSize)
        {
        	a.RemoveRange(size, oldSize - size);
        }
        else
        {
            a.AddRange(Enumerable.Range(0, size - oldSize).Select(_ => default(T)!));
        }
    }

    /// <summary>
    /// Returns a fresh array, so changes to it do not alter the CArray.
    /// </summary>
    internal T[] ToArray() => a.Select(x=>x).ToArray();
}

/// <summary>
/// Both add no members and behave exactly as their bases.
/// </summary>
public class CTypedPtrArray<T> : CArray<T> {}
public class CTypedPtrList<T> : CList<T> {}
