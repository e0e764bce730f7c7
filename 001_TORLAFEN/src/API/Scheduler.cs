using System;
using System.Collections.Generic;
using System.Threading;

namespace TORLAFEN.API
{
    /// <summary>
    /// A job for the Scheduler. It runs when Next has passed; an action that returns true is done
    /// and leaves the scheduler, as does one that throws; one that returns false runs again
    /// Interval after this run.
    /// </summary>
    internal abstract class ScheduledTask
    {
        private readonly MyFunc<bool> _action;
        private DateTime _lastRun;

        protected ScheduledTask(string name, TimeSpan interval, MyFunc<bool> action)
        {
            Name = name;
            Interval = interval;
            _action = action;
            _lastRun = DateTime.Now;
        }

        public string Name { get; }

        public TimeSpan Interval { get; }

        /// <summary>
        /// When the task runs next (local time).
        /// </summary>
        public virtual DateTime Next
        {
            get { return _lastRun + Interval; }
        }

        internal bool Run()
        {
            _lastRun = DateTime.Now;
            return _action();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Runs scheduled tasks on a background thread of its own.
    /// </summary>
    internal class Scheduler
    {
        /// <summary>
        /// Longest sleep, so a task whose Next moves earlier is seen within this time.
        /// </summary>
        private static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(1);

        private readonly List<ScheduledTask> _tasks = new List<ScheduledTask>();
        private Thread _thread;
        private bool _stopping;

        public void Add(ScheduledTask task)
        {
            lock (_tasks)
            {
                _tasks.Add(task);
                Monitor.PulseAll(_tasks);
            }
        }

        public void Start()
        {
            lock (_tasks)
            {
                if (_thread != null) return;
                _stopping = false;
                _thread = new Thread(Run) { Name = "Scheduler", IsBackground = true };
                _thread.Start();
            }
        }

        /// <summary>
        /// Waits for a task in progress to end, unless called from a task.
        /// </summary>
        public void Stop()
        {
            Thread thread;
            lock (_tasks)
            {
                thread = _thread;
                _thread = null;
                _stopping = true;
                Monitor.PulseAll(_tasks);
            }
            if (thread != null && thread != Thread.CurrentThread) thread.Join();
        }

        private void Run()
        {
            var due = new List<ScheduledTask>();
            while (true)
            {
                lock (_tasks)
                {
                    if (_stopping) return;
                    DateTime now = DateTime.Now;
                    DateTime first = DateTime.MaxValue;
                    foreach (ScheduledTask task in _tasks)
                    {
                        DateTime next = task.Next;
                        if (next <= now) due.Add(task);
                        else if (next < first) first = next;
                    }
                    if (due.Count == 0)
                    {
                        TimeSpan wait = first - now;
                        Monitor.Wait(_tasks, wait < MaxWait ? wait : MaxWait);
                        continue;
                    }
                }
                foreach (ScheduledTask task in due)
                {
                    bool done;
                    try
                    {
                        done = task.Run();
                    }
                    catch (Exception ex)
                    {
                        // A failing task is dropped, so it cannot fail again on every pass.
                        Log.WriteLine("Scheduled task {0} failed: {1}", task.Name, ex);
                        done = true;
                    }
                    if (done)
                        lock (_tasks)
                            _tasks.Remove(task);
                }
                due.Clear();
            }
        }
    }
}
