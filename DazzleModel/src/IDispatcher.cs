/*
 * Wraps a WPF Dispatcher, exposing its thread and object, Invoke overloads for delegates with zero
 * or one argument, and CheckAccess.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace Dazzle.Model
{
    public interface IDispatcher
    {
        Thread Thread { get; }
        Dispatcher DispatcherObject { get; }

        object Invoke(Delegate method);
        object Invoke(Delegate method, object arg);

        bool CheckAccess();
    }
}
