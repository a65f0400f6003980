/*
 * Tests run against a fresh WorkerManager per test, since xUnit builds a new class instance for
 * each test and calls Dispose afterwards. They check task order, error reporting through OnError
 * and Finished, retry, serial groups, CancelAll, Wait and use after dispose. RunAndWait is the
 * shared helper: it hooks a task's Finished event, queues the task and blocks the test thread
 * until the event fires. Handlers may run on another thread, so shared lists are locked and
 * counters use Interlocked.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZALRIVO.Common.Threading;
using ZALRIVO.Common.Threading.Tasks;
using Xunit;

namespace ZALRIVO.Common.Tests
{
    public class WorkerManagerTests : IDisposable
    {
        private readonly WorkerManager workerManager = new WorkerManager("test worker", 1);

        public void Dispose()
        {
            workerManager.Dispose();
        }

        /// <summary>
        /// Subscribes to Finished before AddTask, so a task that finishes at once still signals. It
        /// waits up to 10 seconds and fails the test on timeout. It returns the event args captured
        /// by the handler, which the wait hands over to the test thread.
        /// </summary>
        private static WorkerTaskFinishedEventArgs RunAndWait(IWorkerManager manager, ITask task)
        {
            WorkerTaskFinishedEventArgs finished = null;
            using (var done = new ManualResetEventSlim())
            {
                task.Finished += (sender, e) =>
                {
                    finished = e;
                    done.Set();
                };
                manager.AddTask(task);
                Assert.True(done.Wait(10000), "task did not finish");
            }
            return finished;
        }

        [Fact]
        public void RunsQueuedTasksInOrder()
        {
            var order = new List<int>();
            for (var i = 1; i <= 3; i++)
            {
                // A C# for loop shares one variable across iterations, so without this copy a
                // lambda could read a later value, such as 4 once the loop ends.
                var number = i;
                workerManager.AddTask(() => { lock (order) order.Add(number); });
            }

            // Only the fourth task is awaited, so the assertion that follows also relies on tasks
            // 1 to 3 having run before it.
            RunAndWait(workerManager, new ActionTask(() => { lock (order) order.Add(4); }));

            Assert.Equal(new[] { 1, 2, 3, 4 }, order);
        }

        [Fact]
        public void ReportsATaskErrorToOnErrorAndInFinished()
        {
            var error = new InvalidOperationException("broken");
            Exception reported = null;
            var task = new ActionTask(() => { throw error; })
            {
                // Returns Continue, yet the test still expects Finished to report Canceled and the
                // task to end in TaskState.Error.
                OnError = (failedTask, exception) =>
                {
                    reported = exception;
                    return TaskErrorResponse.Continue;
                }
            };

            var finished = RunAndWait(workerManager, task);

            Assert.Same(error, reported);
            Assert.Same(error, finished.Exception);
            Assert.True(finished.Canceled);
            Assert.Equal(TaskState.Error, task.State);
        }

        [Fact]
        public void RetryRunsAFailedTaskAgain()
        {
            var runs = 0;
            var task = new ActionTask(() =>
            {
                // The first run throws and the second succeeds. This lets Retry be observed as two
                // Finished raises, the first carrying the exception and the second null.
                if (++runs == 1)
                {
                    throw new InvalidOperationException("first run fails");
                }
            })
            {
                OnError = (failedTask, exception) => TaskErrorResponse.Retry
            };
            var results = new List<Exception>();
            // Counts down once per Finished raise, so the wait succeeds only after the retried
            // second run.
            using (var secondRunDone = new CountdownEvent(2))
            {
                task.Finished += (sender, e) =>
                {
                    results.Add(e.Exception);
                    secondRunDone.Signal();
                };
                workerManager.AddTask(task);
                Assert.True(secondRunDone.Wait(10000), "task was not run again");
            }

            Assert.Equal(2, runs);
            Assert.NotNull(results[0]);
            Assert.Null(results[1]);
        }

        [Fact]
        public void SerialGroupRunsSubTasksInOrderAndFinishesOnce()
        {
            var order = new List<int>();
            var group = new SerialTaskGroup(
                new ActionTask(() => order.Add(1)),
                new ActionTask(() => order.Add(2)));
            var finishedCount = 0;
            group.Finished += (sender, e) => Interlocked.Increment(ref finishedCount);
            // A group with no subtasks must still raise Finished exactly once.
            var emptyGroup = new SerialTaskGroup(new ITask[0]);
            var emptyFinishedCount = 0;
            emptyGroup.Finished += (sender, e) => Interlocked.Increment(ref emptyFinishedCount);

            RunAndWait(workerManager, group);
            RunAndWait(workerManager, emptyGroup);
            // Awaiting one more task after both groups means the counts are read only after the
            // worker has moved past both groups.
            RunAndWait(workerManager, new ActionTask(() => { }));

            Assert.Equal(new[] { 1, 2 }, order);
            Assert.Equal(1, finishedCount);
            Assert.Equal(1, emptyFinishedCount);
        }

        [Fact]
        public void LastTaskFinishedFiresAfterCancelAllDropsQueuedTasks()
        {
            using (var running = new ManualResetEventSlim())
            using (var gate = new ManualResetEventSlim())
            using (var drained = new ManualResetEventSlim())
            {
                // The first task blocks on gate after signalling running. This keeps the second
                // task queued while CancelAll runs.
                workerManager.AddTask(() => { running.Set(); gate.Wait(); });
                workerManager.AddTask(() => { });
                Assert.True(running.Wait(10000), "task did not start");
                // Subscribed only after the first task has started, so the handler sees the drain
                // that follows CancelAll.
                workerManager.LastTaskFinished += (sender, e) => drained.Set();

                workerManager.CancelAll();
                gate.Set();

                Assert.True(drained.Wait(10000), "LastTaskFinished did not fire");
            }
        }

        [Fact]
        public void WaitLeavesNoHandlerForALaterDrain()
        {
            // Wait returns after the 100 ms task. The test then expects a handler added later to
            // still receive LastTaskFinished for a new task.
            workerManager.AddTask(() => Thread.Sleep(100));
            workerManager.Wait();

            using (var drained = new ManualResetEventSlim())
            {
                workerManager.LastTaskFinished += (sender, e) => drained.Set();
                workerManager.AddTask(() => { });

                Assert.True(drained.Wait(10000), "LastTaskFinished did not reach the later handler");
            }
        }

        [Fact]
        public void TryWorkAfterDisposeReturnsWithoutATask()
        {
            workerManager.Dispose();

            // Passes if TryWork returns without throwing or blocking once the manager is disposed.
            workerManager.TryWork(10);
        }
    }
}
