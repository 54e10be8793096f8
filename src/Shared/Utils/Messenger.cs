/*
 * Passes messages between parts of the app through one shared instance, keyed by the message's
 * compile-time type and an optional filter object. Subscribe and Unsubscribe edit the nested table
 * under a lock. Send copies the matching callback lists under the same lock and then runs the
 * callbacks outside it, going through Dispatcher when called off the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Paprika.Shared.Utils {
    public class Messenger {
        public static Messenger Shared => _Shared.Value;
        static readonly Lazy<Messenger> _Shared = new Lazy<Messenger>(() => new Messenger());

        /// <summary>
        /// The table is keyed by message type, then by filter key, then holds the callbacks. A
        /// subscription without a filter is stored under the private Filter.All key.
        /// </summary>
        Dictionary<Type, Dictionary<object, List<object>>> subscriptions = new Dictionary<Type, Dictionary<object, List<object>>>();
        readonly object subscriptionsLock = new object();
        enum Filter {
            All
        }

        public void Subscribe<T>(Action<T> action) {
            Subscribe<T>(action, null);
        }

        public void Subscribe<T>(Action<T> action, object filter) {
            var type = typeof(T);
            if (filter == null) {
                filter = Filter.All;
            }
            lock (subscriptionsLock) {
                if (!subscriptions.ContainsKey(type)) {
                    subscriptions[type] = new Dictionary<object, List<object>>();
                }

                if (!subscriptions[type].ContainsKey(filter)) {
                    subscriptions[type][filter] = new List<object>();
                }

                var callbacks = subscriptions[type][filter];
                // Subscribing the same delegate twice for one type and filter keeps a single
                // entry.
                if (!callbacks.Contains(action)) {
                    callbacks.Add(action);
                }
            }
        }

        public void Unsubscribe<T>(Action<T> action) {
            Unsubscribe<T>(action, null);
        }

        public void Unsubscribe<T>(Action<T> action, object filter) {
            var type = typeof(T);
            if (filter == null) {
                filter = Filter.All;
            }
            lock (subscriptionsLock) {
                if (subscriptions.ContainsKey(type) && subscriptions[type].ContainsKey(filter)) {
                    subscriptions[type][filter].Remove(action);
                }
            }
        }

        public void Send<T>(T message) {
            Send<T>(message, null);
        }

        public void Send<T>(T message, object filter) {
            // typeof(T) is the static type argument, so a derived message sent as its base type
            // reaches the base type's subscribers.
            var type = typeof(T);

            var isMainThread = Dispatcher.IsMainThread();

            List<object> filtered = null;
            List<object> all = null;
            lock (subscriptionsLock) {
                if (subscriptions.ContainsKey(type)) {
                    if (filter != null && subscriptions[type].ContainsKey(filter)) {
                        // The copies let callbacks subscribe or unsubscribe during delivery
                        // without changing the list being walked.
                        filtered = subscriptions[type][filter].ToList();
                    }
                    if (subscriptions[type].ContainsKey(Filter.All)) {
                        all = subscriptions[type][Filter.All].ToList();
                    }
                }
            }

            // Filter-specific callbacks run before unfiltered ones, and a send with no filter
            // reaches only unfiltered subscribers.
            if (filtered != null) {
                foreach (var cb in filtered) {
                    var action = (Action<T>)cb;
                    if (isMainThread) {
                        action(message);
                    } else {
                        // Off the main thread, each callback is handed to Dispatcher.Main on its
                        // own instead of being called directly.
                        Dispatcher.Main(() => {
                            action(message);
                        });
                    }
                }
            }
            if (all != null) {
                foreach (var cb in all) {
                    var action = (Action<T>)cb;
                    if (isMainThread) {
                        action(message);
                    } else {
                        Dispatcher.Main(() => {
                            action(message);
                        });
                    }
                }
            }
        }
    }

}
