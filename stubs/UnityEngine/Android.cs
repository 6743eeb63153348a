// Stand-in for the Unity engine's Java bridge (AndroidJavaClass, AndroidJavaObject, AndroidJavaProxy). There is no
// device and no Java VM here: making a Java class or object fails as it does off a device. Not the engine: a plain
// host that lets the game's code run headless.
using System;

namespace UnityEngine
{
    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        protected AndroidJavaObject() { }

        public AndroidJavaObject(string className, params object[] args) { throw NoVm(className); }

        internal static AndroidJavaException NoVm(string className)
        {
            return new AndroidJavaException("No Java VM: cannot reach the Java class " + className);
        }

        public T Call<T>(string methodName, params object[] args) { throw NoVm(methodName); }

        public T CallStatic<T>(string methodName, params object[] args) { throw NoVm(methodName); }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw NoVm(className); }
    }

    /// <summary>A C# object standing for a Java interface; with no Java VM nothing calls it.</summary>
    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface) { }
    }
}
