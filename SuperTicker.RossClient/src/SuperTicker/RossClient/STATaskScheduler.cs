/*
 * Runs tasks on a pool of background STA threads; the shared Instance starts with eight. QueueTask
 * puts each task into a BlockingCollection that every pool thread drains. It adds one thread when
 * more than 50 tasks wait, at most once every two seconds. RunTask runs the work inline when the
 * caller is on any STA thread; otherwise it queues the work and blocks until it finishes, while
 * StartTask only queues. Dispose stops intake and waits for the threads to drain the queue and
 * exit.
 */
using BLSoft;
using NormeVex;
using System;
using System.Collections.Concurrent;

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using System.Threading;
using System.Threading.Tasks;
using Timer = System.Threading.Timer;

namespace SuperTicker.RossClient
{
    public sealed class STATaskScheduler : TaskScheduler, IDisposable
    {
        static STATaskScheduler()
        {
            Instance = new STATaskScheduler(8);
        }

        public static STATaskScheduler Instance
        {
            get;
            private set;
        }

        public Task StartTask(Action action, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(action, cancellationToken, TaskCreationOptions.PreferFairness, this);
        }

        public Task<T> StartTask<T>(Func<T> function, CancellationToken cancellationToken)
        {
            return Task<T>.Factory.StartNew(function, cancellationToken, TaskCreationOptions.PreferFairness, this);
        }

        /// <summary>
        /// Never throws to the caller: exceptions from inline work, from the wait or from the task
        /// are logged and swallowed. A cancelled wait returns while the task may still be running.
        /// </summary>
        public void RunTask(Action action, CancellationToken cancellationToken)
        {
            try
            {
                if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA) //Do not perform a thread transfer if alread on the STA thread
                {
                    action();
                }
                else
                {
                    var task = StartTask(action, cancellationToken);
                    try
                    {
                        task.Wait(cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    if (task.Exception != null)
                    {
                        ErrorLog.Log("Task Exception", task.Exception);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log("STA Thread Error", ex);
            }
        }

        /// <summary>
        /// Returns default(T) when the wait is cancelled; an exception from function comes back out
        /// of task.Result as an AggregateException.
        /// </summary>
        public T RunTask<T>(Func<T> function, CancellationToken cancellationToken)
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA) //Do not perform a thread transfer if alread on the STA thread
            {
                return function();
            }

            var task = StartTask(function, cancellationToken);
            try
            {
                task.Wait(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return default(T);
            }

            return task.Result;
        }

        private BlockingCollection<Task> _tasks;
        private List<Thread> _threads;

        /// <summary>
        /// Counts pool threads that are not running a task; CreateThread counts a new thread as
        /// idle before it starts.
        /// </summary>
        private long idleThreads;
        /// <summary>
        /// Starts as DateTime.MinValue, so the first backlog adds a thread at once.
        /// </summary>
        private DateTime lastThreadAdded;

        public STATaskScheduler(int numberOfThreads)
        {
            // With fewer than one thread nothing is created and _tasks stays null, which Dispose
            // checks for.
            if (numberOfThreads < 1 )
                return;

            _tasks = new BlockingCollection<Task>();
            _threads = Enumerable.Range(0, numberOfThreads).Select(i => CreateThread()).ToList();
            _threads.ForEach(t => t.Start());
        }

        private Thread CreateThread()
        {
            using (new FunctionTimer("GraphicTaskScheduler.CreateThread"))
            {
                var thread = new Thread(GraphicTaskSchedulerThreadProc) { IsBackground = true };
                // The apartment state can only be set before Start.
                thread.SetApartmentState(ApartmentState.STA);
                Interlocked.Increment(ref idleThreads);
                return thread;
            }
        }

        private void GraphicTaskSchedulerThreadProc()
        {
            Thread.CurrentThread.Name = "GraphicTaskScheduler Thread";

            // Blocks while the queue is empty, and ends once CompleteAdding was called and the
            // queue is drained, which lets Dispose's Join return.
            foreach (var task in _tasks.GetConsumingEnumerable())
            {
                try
                {
                    Interlocked.Decrement(ref idleThreads);
                    // TryExecuteTask records a task's own exception on the task, so this catch
                    // only sees failures around it.
                    TryExecuteTask(task);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
                finally
                {
                    Interlocked.Increment(ref idleThreads);
                }
            }
        }

        /// <summary>
        /// Only called under lock(_threads), so adding to the list does not race with the Contains
        /// check in TryExecuteTaskInline.
        /// </summary>
        private void AddThread()
        {
            Thread t = CreateThread();
            _threads.Add(t);
            t.Start();

            lastThreadAdded = DateTime.Now;
        }

        protected override void QueueTask(Task task)
        {
            if (!_tasks.IsAddingCompleted)
            {
                long count = Interlocked.Read(ref idleThreads);
                // Example: with 51 tasks waiting and the last thread added 3 seconds ago, a thread
                // is added before this task is queued.
                if (_tasks.Count > 50)
                {
                    lock (_threads)
                    {
                        if (DateTime.Now.Subtract(lastThreadAdded).TotalSeconds > 2) //Limit add thread to once every 2 seconds
                        {
                            AddThread();
                        }
                    }
                }

                _tasks.Add(task);
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _tasks.ToArray();
        }

        /// <summary>
        /// Inlining is allowed only on this pool's own threads, so a Wait on another thread does
        /// not run the task there.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            bool own;
            lock (_threads)
                own = _threads.Contains(Thread.CurrentThread);
            return own && TryExecuteTask(task);
        }

        public override int MaximumConcurrencyLevel
        {
            // Includes threads added later by AddThread.
            get { return _threads.Count; }
        }

        public void Dispose()
        {
            if (_tasks != null)
            {
                // After this, QueueTask queues nothing more; the consuming loops finish the
                // remaining tasks and then end.
                _tasks.CompleteAdding();

                foreach (var thread in _threads)
                {
                    thread.Join();
                }

                _tasks.Dispose();

                _tasks = null;
            }
        }

    }
}
