/*
 * Wraps the WPF Dispatcher behind IDispatcher so callers can run delegates on, and check access
 * to, one dispatcher thread through an interface; each member forwards to the captured Dispatcher.
 */
using System;
using System.Windows.Threading;
using System.Threading;

namespace Dazzle.Model
{

    /// <summary>
    /// For Dispatcher we need a wrapper as the object is sealed
    /// so we cannot subclass it.
    /// </summary>
    public class CurrentDispatcherWrapper : IDispatcher
    {
        private CurrentDispatcherWrapper()
        {
            // Dispatcher.CurrentDispatcher returns the dispatcher of the calling thread, so
            // Instance binds to the thread that initializes this type.
            this.DispatcherObject = Dispatcher.CurrentDispatcher;
        }

        public static readonly IDispatcher Instance = new CurrentDispatcherWrapper();

        public Thread Thread
        {
            get
            {
                return this.DispatcherObject.Thread;
            }
        }

        public Dispatcher DispatcherObject { get; private set; }

        public object Invoke(Delegate method)
        {
            return this.DispatcherObject.Invoke(method);
        }

        public object Invoke(Delegate method, object arg)
        {
            return this.DispatcherObject.Invoke(method, arg);
        }

        public bool CheckAccess()
        {
            return this.DispatcherObject.CheckAccess();
        }
    }
}
