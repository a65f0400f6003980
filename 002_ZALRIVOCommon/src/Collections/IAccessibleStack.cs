/*
 * Declares a stack that, besides push and pop, gives indexed access, membership tests and
 * enumeration from the top or from the bottom.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Collections
{
  public interface IAccessibleStack<T>
  {
    void Push(T item);
    void Push(IEnumerable<T> itemsToPush);
    T Pop();
    T Pop(T expectedItem);
    T Peek();
    bool TryPeek(out T item);
    void Clear();
    int Count { get; }
    T this[int index] { get; }
    bool Contains(T item);
    IEnumerable<T> EnumerateTopToBottom();
    IEnumerable<T> EnumerateBottomToTop();
  }
}
