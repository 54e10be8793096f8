using System;
using System.Collections.Generic;
using System.Linq;

namespace Paprika.Shared.Utils {
    public class Messenger {
        public static Messenger Shared => _Shared.Value;
        static readonly Lazy<Messenger> _Shared = new Lazy<Messenger>(() => new Messenger());

        Dictionary<Type, Dictionary<object, List<object>>> subscriptions = new Dictionary<Type, Dictionary<object, List<object>>>();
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
            if (!subscriptions.ContainsKey(type)) {
                subscriptions[type] = new Dictionary<object, List<object>>();
            }

            if (!subscriptions[type].ContainsKey(filter)) {
                subscriptions[type][filter] = new List<object>();
            }

            var callbacks = subscriptions[type][filter];
            if (!callbacks.Contains(action)) {
                callbacks.Add(action);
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
            if (subscriptions.ContainsKey(type) && subscriptions[type].ContainsKey(filter)) {
                subscriptions[type][filter].Remove(action);
            }
        }

        public void Send<T>(T message) {
            Send<T>(message, null);
        }

        public void Send<T>(T message, object filter) {
            var type = typeof(T);

            var isMainThread = Dispatcher.IsMainThread();

            if (subscriptions.ContainsKey(type)) {
                if (filter != null && subscriptions[type].ContainsKey(filter)) {
                    foreach (var cb in subscriptions[type][filter].ToList()) {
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
                if (subscriptions[type].ContainsKey(Filter.All)) {
                    foreach (var cb in subscriptions[type][Filter.All].ToList()) {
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

}
