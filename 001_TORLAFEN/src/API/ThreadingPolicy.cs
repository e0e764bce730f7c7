using System;
using System.Threading;
using System.Windows.Forms;

namespace TORLAFEN.API
{
    /// <summary>
    /// Decides on which thread the client's events and deferred work run: on the thread of the
    /// synchronization context given, by default the one of the thread that creates the client.
    /// </summary>
    public class ThreadingPolicy
    {
        /// <summary>
        /// Uses the current thread's synchronization context. A thread without one gets a Windows
        /// Forms context, which runs the work from that thread's message loop; where Windows Forms
        /// cannot start, work runs on the thread pool.
        /// </summary>
        public ThreadingPolicy()
            : this(SynchronizationContext.Current ?? CreateContext())
        {
        }

        public ThreadingPolicy(SynchronizationContext context)
        {
            Context = context;
        }

        public SynchronizationContext Context { get; }

        /// <summary>
        /// Runs action later on the policy's thread and returns at once.
        /// </summary>
        public virtual void Post(Action action)
        {
            Context.Post(state => ((Action)state)(), action);
        }

        private static SynchronizationContext CreateContext()
        {
            try
            {
                return new WindowsFormsSynchronizationContext();
            }
            catch (Exception)
            {
                return new SynchronizationContext();
            }
        }
    }
}
