/*
 * Keeps one lazily created registry that maps a type to an ISystem instance. RegisterType stores a
 * given instance under T, Resolve returns the stored instance or throws, and ResolveOrCreate
 * builds a T with its parameterless constructor when none is stored. A type must be registered
 * before Resolve asks for it.
 */
using System;
using System.Collections.Generic;

[Serializable]
public sealed class DependencyManager
{
    private static DependencyManager _Instance;

    public static DependencyManager Instance
    {
        get
        {
            // The registry is built on the first read of Instance.
            if (_Instance == null)
                _Instance = Create();

            return _Instance;
        }
    }

    private Dictionary<Type, ISystem> _RegistrationTypes;
    private Dictionary<Type, Type> _AlwaysNewRegistrationTypes;

    private static DependencyManager Create() => new DependencyManager();

    private DependencyManager()
    {
        _RegistrationTypes = new Dictionary<Type, ISystem>();
        _AlwaysNewRegistrationTypes = new Dictionary<Type, Type>();
    }

    public void RegisterType<T>(ISystem systemImplementation) where T : ISystem
    {
        if (systemImplementation != null)
        {
            // A second registration for the same T is ignored, so the first instance stays.
            if (!_RegistrationTypes.ContainsKey(typeof(T)))
            {
                _RegistrationTypes.Add(typeof(T), systemImplementation);
            }
        }
        else
        {
            throw new ArgumentNullException("SystemImplementation can't be null. Verify call stack and check if the instance is created properly.");
        }
    }

    public T Resolve<T>() where T : ISystem
    {
        // Lookup matches T exactly, so an instance registered under another type isn't found here.
        if (_RegistrationTypes.ContainsKey(typeof(T)))
            return (T)_RegistrationTypes[typeof(T)];
        else
            throw new ArgumentException($"Couldn't resolve type for {typeof(T)}. Check if registered in AppBootstrap.");
    }

    public T ResolveOrCreate<T>() where T : ISystem, new()
    {
        if (_RegistrationTypes.ContainsKey(typeof(T)))
            return (T)_RegistrationTypes[typeof(T)];
        else
        {
            var newSystem = new T();
            // Storing the new object means later Resolve<T> calls return this same instance.
            _RegistrationTypes.Add(typeof(T), newSystem);

            return newSystem;
        }
    }
}
