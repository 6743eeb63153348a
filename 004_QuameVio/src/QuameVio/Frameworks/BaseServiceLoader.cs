/*
 * Persistent singleton that collects the service factories in its own GameObject hierarchy, keyed
 * by the type each factory reports. It creates one service per type, either eagerly in Awake or
 * lazily on the first GetService call for that type. Created services live in a second dictionary
 * shared by CreateServices, GetService and AddService, so a service made by one path is not made
 * again by the other.
 */
using System;
using System.Collections.Generic;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Frameworks
{
    public class BaseServiceLoader : MonoBehaviour
    {
        [SerializeField]
        private bool m_autoCreate = true;
        private static BaseServiceLoader m_instance;
        private Dictionary<Type, IServiceFactory<IService>> m_serviceFactories = new Dictionary<Type, IServiceFactory<IService>>();
        private Dictionary<Type, IService> m_createdServices = new Dictionary<Type, IService>();
        private bool m_areServicesLoaded;

        private void Awake()
        {
            // Only the first loader survives scene loads. A duplicate is destroyed and skips the
            // rest of Awake.
            if(m_instance != null)
            {
                Destroy(gameObject);
                return;
            }
            else
            {
                m_instance = GetComponent<BaseServiceLoader>();
                DontDestroyOnLoad(gameObject);
            }

            var serviceFactories = GetComponentsInChildren<IServiceFactory<IService>>();
            foreach(var serviceFactory in serviceFactories)
            {
                // Dictionary.Add throws on a repeated key, so every factory under the loader must
                // report a different service type.
                m_serviceFactories.Add(serviceFactory.GetServiceType(), serviceFactory);
            }

            // With auto-create off, services appear only when GetService asks for them or when
            // CreateServices is called explicitly.
            if(m_autoCreate)
            {
                CreateServices();
            }
        }

        public virtual void CreateServices()
        {
            // The flag makes the creation loop run once; later calls do nothing.
            if(!m_areServicesLoaded)
            { 
                foreach(var serviceFactory in m_serviceFactories.Values)
                {
                    // The check uses the factory's service type, so it skips services already
                    // created by GetService.
                    if (!m_createdServices.ContainsKey(serviceFactory.GetServiceType()))
                    {
                        var service = serviceFactory.CreateService(this);
                        AddService(serviceFactory.GetServiceType(), service);
                    }
                }

                m_areServicesLoaded = true;
            }
        }

        public T GetService<T>() where T : class
        {
            // Lookup uses the exact type argument, so T must be the same Type the factory reports.
            // A base class or interface of that type matches neither dictionary.
            if(m_createdServices.ContainsKey(typeof(T)))
            {
                return m_createdServices[typeof(T)] as T;
            }
            else
            {
                // This warning is logged on every miss, including misses the factory branch below
                // then resolves.
                Debug.LogWarning("Cound not find service with type - " + typeof(T));
            }

            if(m_serviceFactories.ContainsKey(typeof(T)))
            {
                Debug.LogWarning("Creating Service for type - " + typeof(T));

                // The new service is stored under the factory's reported type and returned cast to
                // T; if the cast fails, null is returned.
                var service = m_serviceFactories[typeof(T)].CreateService(this);
                AddService(m_serviceFactories[typeof(T)].GetServiceType(), service);
                return service as T;
            }

            Debug.LogError("Service factory and service not found for type - " + typeof(T));
            return null;
        }

        protected bool AddService(Type key, IService service)
        {
            // Rejects an instance already stored under any key, found by a scan of the values, so
            // one object cannot be registered as two services. A new instance under an existing
            // key would instead throw from Dictionary.Add.
            if(m_createdServices.ContainsValue(service))
            {
                Debug.LogWarning("Service already exists");
                return false;
            }

            m_createdServices.Add(key, service);
            return true;
        }
    }
}
