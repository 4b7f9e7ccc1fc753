using System;
using System.Collections.Concurrent;
using System.Threading;
using InstInterface;

namespace InstGlobal.Queues
{
    /// <summary>
    /// Runs queued actions one at a time, in order, on a background thread of its own.
    /// </summary>
    public class DefaultEventQueue
    {
        private readonly BlockingCollection<Action> actions;

        /// <param name="name">The thread's name.</param>
        /// <param name="capacity">How many actions may wait; Enqueue blocks beyond that.</param>
        public DefaultEventQueue(string name, int capacity)
        {
            actions = new BlockingCollection<Action>(capacity);
            new Thread(Run) { Name = name, IsBackground = true }.Start();
        }

        public void Enqueue(Action action)
        {
            actions.Add(action);
        }

        private void Run()
        {
            foreach (var action in actions.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Logger.Write($"Queue {Thread.CurrentThread.Name}: the action failed", e);
                }
            }
        }
    }
}
