using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base
{
    /// <summary>
    /// The subscribers of a publish service, per callback operation name; they live as long as
    /// the process (transient, not persisted).
    /// </summary>
    public static class SubscriptionManager<T> where T : class
    {
        private static readonly object lockObject = new object();
        private static readonly Dictionary<string, List<T>> transientSubscribers = new Dictionary<string, List<T>>();

        public static void AddTransientSubscriber(string aEventOperation, T aSubscriber)
        {
            lock (lockObject)
            {
                if (!transientSubscribers.TryGetValue(aEventOperation, out var list))
                {
                    list = new List<T>();
                    transientSubscribers.Add(aEventOperation, list);
                }
                if (!list.Contains(aSubscriber))
                {
                    list.Add(aSubscriber);
                }
            }
        }

        public static T[] GetTransientList(string aEventOperation)
        {
            lock (lockObject)
            {
                return transientSubscribers.TryGetValue(aEventOperation, out var list) ? list.ToArray() : new T[0];
            }
        }

        /// <summary>
        /// Removes the subscriber from every operation.
        /// </summary>
        public static void RemoveSubscriber(T aSubscriber)
        {
            lock (lockObject)
            {
                transientSubscribers.Values.ToList().ForEach(x => x.Remove(aSubscriber));
            }
        }
    }
}
