// Stand-in for MvvmLight's GalaSoft.MvvmLight.Ioc, which no package registry serves:
// only the members that ELVABEX C5 calls.
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;

namespace GalaSoft.MvvmLight.Ioc
{
    /// <summary>
    /// A service locator that creates each registered class once and hands that instance back.
    /// </summary>
    public class SimpleIoc : ServiceLocatorImplBase
    {
        private static readonly SimpleIoc defaultIoc = new SimpleIoc();
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private readonly object locker = new object();

        public static SimpleIoc Default { get { return defaultIoc; } }

        public void Register<TClass>() where TClass : class
        {
            lock (locker)
            {
                if (!instances.ContainsKey(typeof(TClass)))
                    instances[typeof(TClass)] = null;
            }
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            lock (locker)
            {
                if (!instances.ContainsKey(serviceType))
                    throw new ActivationException("Type not registered: " + serviceType);
                if (instances[serviceType] == null)
                    instances[serviceType] = Activator.CreateInstance(serviceType);
                return instances[serviceType];
            }
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return new[] { DoGetInstance(serviceType, null) }.Where(i => i != null);
        }
    }
}
