using System;
using System.Collections.Generic;
using System.Threading;
using Dazzle.DB;

namespace Dazzle.Enumeration
{
    /// <summary>
    /// A named queue of actions run one at a time on its own background thread. Actions started
    /// with StartAsyncAction run before the low-priority ones; a key waits in the queue at most
    /// once.
    /// </summary>
    public class BackgroundJobList
    {
        public static readonly BackgroundJobList Instance = new BackgroundJobList("BgJobs");

        private readonly string name;
        private readonly LinkedList<KeyValuePair<string, Action>> queue = new LinkedList<KeyValuePair<string, Action>>();
        private readonly LinkedList<KeyValuePair<string, Action>> lowPriority = new LinkedList<KeyValuePair<string, Action>>();
        private Thread worker;

        public BackgroundJobList(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Queues action unless an action with this key is already waiting; one that is running
        /// does not keep it out.
        /// </summary>
        public void StartAsyncAction(string key, Action action)
        {
            lock (queue)
            {
                if (Find(queue, key) != null || Find(lowPriority, key) != null)
                {
                    Tracer.Rade.Trace("{0}: {1} already queued", name, key);
                    return;
                }
                queue.AddLast(new KeyValuePair<string, Action>(key, action));
                Wake();
            }
        }

        /// <summary>
        /// Queues action behind all others; one already queued with this key moves to the back
        /// instead.
        /// </summary>
        public void AddToLowPriorityQueueOrReorder(string key, Action action)
        {
            lock (queue)
            {
                var queued = Find(lowPriority, key);
                if (queued != null)
                {
                    lowPriority.Remove(queued);
                    lowPriority.AddLast(queued);
                }
                else if (Find(queue, key) == null)
                {
                    lowPriority.AddLast(new KeyValuePair<string, Action>(key, action));
                }
                Wake();
            }
        }

        private static LinkedListNode<KeyValuePair<string, Action>> Find(LinkedList<KeyValuePair<string, Action>> list, string key)
        {
            for (var node = list.First; node != null; node = node.Next)
            {
                if (node.Value.Key == key)
                {
                    return node;
                }
            }
            return null;
        }

        private void Wake()
        {
            if (worker == null)
            {
                worker = new Thread(Work) { Name = name, IsBackground = true };
                worker.Start();
            }
            Monitor.PulseAll(queue);
        }

        private void Work()
        {
            while (true)
            {
                KeyValuePair<string, Action> next;
                lock (queue)
                {
                    while (queue.Count == 0 && lowPriority.Count == 0)
                    {
                        Monitor.Wait(queue);
                    }
                    var list = queue.Count > 0 ? queue : lowPriority;
                    next = list.First.Value;
                    list.RemoveFirst();
                }
                try
                {
                    next.Value();
                }
                catch (Exception e)
                {
                    Tracer.Rade.Error(e, "{0}: action {1} failed", name, next.Key);
                }
            }
        }
    }
}
