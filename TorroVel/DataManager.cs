using System;
using System.Collections.Generic;
using System.Linq;

namespace TorroVel
{
    /// <summary>
    /// Gives the one instance of the service that implements T, made on first use. The managers
    /// have protected constructors and nothing registers them, so they are made here.
    /// </summary>
    public static class DataManager
    {
        private static readonly Dictionary<Type, object> _Services = new Dictionary<Type, object>();

        public static T Get<T>() where T : class
        {
            lock (_Services)
            {
                object service;
                if (!_Services.TryGetValue(typeof(T), out service))
                {
                    Type type = typeof(T).Assembly.GetTypes().First(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
                    service = Activator.CreateInstance(type, true);
                    _Services[typeof(T)] = service;
                }
                return (T)service;
            }
        }
    }
}
