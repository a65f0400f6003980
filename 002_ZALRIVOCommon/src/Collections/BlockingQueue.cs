/*
 * Passes items from producers to consumers that block until an item arrives or the queue is
 * disposed. Enqueue adds an item and sets a manual-reset event under the queue lock. Consumers
 * wait on that event, then take the lock, and they reset the event when the queue is empty.
 * waitingCount counts threads inside Wait, so Dispose can wake them and hold off disposing the
 * event until they have left.
 */
using System.Collections.Generic;
using System.Threading;

namespace ZALRIVO.Common.Collections
{
  public class BlockingQueue<TItem> : AbstractDisposable
  {
    private readonly Queue<TItem> queue;
    private readonly ManualResetEventSlim itemsAvailableEvent;

    private bool disposed;
    private int waitingCount;

    public BlockingQueue()
    {
      this.queue = new Queue<TItem>();
      this.itemsAvailableEvent = new ManualResetEventSlim(false);
    }

    public void Enqueue(TItem item)
    {
      lock (this.queue)
      {
        if (!this.disposed)
        {
          this.queue.Enqueue(item);
          this.itemsAvailableEvent.Set();
        }
      }
    }

    public TItem Dequeue()
    {
      // The flag is read without the lock here and checked again under the lock, where a disposal
      // seen after waking returns the default item.
      while (!this.disposed)
      {
        Interlocked.Increment(ref this.waitingCount);
        this.itemsAvailableEvent.Wait();
        Interlocked.Decrement(ref this.waitingCount);

        lock (this.queue)
        {
          if (this.disposed)
          {
            return default(TItem);
          }

          if (this.queue.Count > 0)
          {
            TItem item = this.queue.Dequeue();
            if (this.queue.Count == 0)
            {
              this.itemsAvailableEvent.Reset();
            }
            return item;
          }
          else
          {
            // The event was set, but another consumer emptied the queue first, so the event is
            // reset and the loop waits again.
            this.itemsAvailableEvent.Reset();
          }
        }
      }

      return default(TItem);
    }

    public bool Dequeue(out TItem item)
    {
      return this.Dequeue(out item, 0);
    }

    public bool Dequeue(out TItem item, uint timeout)
    {
      while (!this.disposed)
      {
        Interlocked.Increment(ref this.waitingCount);
        // A timeout of 0 means an unbounded wait, not a poll, so Dequeue(out item) blocks until an
        // item arrives or the queue is disposed. With 500, a wait that goes unsignalled for 500 ms
        // returns false.
        if (timeout == 0)
        {
          this.itemsAvailableEvent.Wait();
        }
        else if (!this.itemsAvailableEvent.Wait((int)timeout))
        {
          // The counter must be lowered on this early exit too, or Dispose would spin forever.
          Interlocked.Decrement(ref this.waitingCount);
          item = default(TItem);
          return false;
        }
        Interlocked.Decrement(ref this.waitingCount);

        lock (this.queue)
        {
          if (this.disposed)
          {
            item = default(TItem);
            return false;
          }

          if (this.queue.Count > 0)
          {
            item = this.queue.Dequeue();
            if (this.queue.Count == 0)
            {
              this.itemsAvailableEvent.Reset();
            }
            return true;
          }
          else
          {
            this.itemsAvailableEvent.Reset();
          }
        }
      }

      item = default(TItem);
      return false;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        lock (this.queue)
        {
          this.disposed = true;
          this.itemsAvailableEvent.Set();
        }

        // Polls every 10 ms until every counted waiter has returned from Wait, so the event is not
        // disposed while a thread is still using it.
        while (this.waitingCount > 0)
        {
          Thread.Sleep(10);
        }

        lock (this.queue)
        {
          this.itemsAvailableEvent.Dispose();
        }
      }
    }
  }
}
