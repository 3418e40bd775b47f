// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy, ...): the "Java" classes are C# classes found by their Java name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }

    /// <summary>A reference to a Java object: here the C# object standing in for it.</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal object target;
        internal Type type;
        bool disposed;

        internal AndroidJavaObject(object target, Type type)
        {
            this.target = target;
            this.type = type;
        }

        public void Call(string methodName, params object[] args)
        {
            AndroidJava.Invoke(Live(), type, false, methodName, args, typeof(void));
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return AndroidJava.Convert<T>(AndroidJava.Invoke(Live(), type, false, methodName, args, typeof(T)));
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Live();
            return AndroidJava.Convert<T>(AndroidJava.Invoke(null, type, true, methodName, args, typeof(T)));
        }

        public T GetStatic<T>(string fieldName)
        {
            Live();
            return AndroidJava.Convert<T>(AndroidJava.GetStatic(type, fieldName, typeof(T)));
        }

        public void Dispose()
        {
            disposed = true;
        }

        object Live()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);
            return target;
        }

        public override string ToString()
        {
            if (target == null)
                return "class " + AndroidJava.JavaName(type);
            return AndroidJava.JavaName(type) + "@" + RuntimeHelpers.GetHashCode(target).ToString("x");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(null, AndroidJava.FindClass(className))
        {
        }
    }

    /// <summary>A C# object implementing a Java interface; the Java side calls its methods by
    /// name.</summary>
    public class AndroidJavaProxy
    {
        /// <summary>
        /// The interface name is ignored here, whereas Unity looks up the Java interface it names.
        /// </summary>
        public AndroidJavaProxy(string javaInterface)
        {
        }

        /// <summary>The Java side's call: the method of that name and arity, public or not, with
        /// Java objects handed over as AndroidJavaObject.</summary>
        internal object Invoke(string methodName, params object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = GetType(); t != null && t != typeof(AndroidJavaProxy); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name != methodName || ps.Length != args.Length)
                        continue;
                    object[] passed = new object[args.Length];
                    for (int i = 0; i < args.Length; i++)
                        passed[i] = ps[i].ParameterType == typeof(AndroidJavaObject) && args[i] != null && !(args[i] is AndroidJavaObject)
                            ? new AndroidJavaObject(args[i], args[i].GetType()) : args[i];
                    return AndroidJava.Run(m, this, passed);
                }
            throw new AndroidJavaException("No such proxy method: " + GetType().Name + "." + methodName);
        }
    }

    /// <summary>Marks a C# class as the stand-in of the Java class of that name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class JavaClassAttribute : Attribute
    {
        public readonly string name;

        public JavaClassAttribute(string name)
        {
            this.name = name;
        }
    }

    /// <summary>The "JVM": the registry of Java classes and calls by reflection.</summary>
    internal static class AndroidJava
    {
        static Dictionary<string, Type> classes;

        internal static Type FindClass(string name)
        {
            if (classes == null)
                classes = typeof(AndroidJava).Assembly.GetTypes()
                    .Where(t => t.GetCustomAttribute<JavaClassAttribute>() != null)
                    .ToDictionary(t => t.GetCustomAttribute<JavaClassAttribute>().name);
            Type type;
            if (name == null || !classes.TryGetValue(name, out type))
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + name);
            return type;
        }

        internal static string JavaName(Type type)
        {
            JavaClassAttribute a = type.GetCustomAttribute<JavaClassAttribute>();
            return a != null ? a.name : type.Name;
        }

        /// <summary>As JNI: the method must match the name, the arguments and the return type
        /// asked for (AndroidJavaObject for any object but a string).</summary>
        internal static object Invoke(object target, Type type, bool isStatic, string name, object[] args, Type returns)
        {
            if (!isStatic && target == null)
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + name + " needs an object");
            args = (args ?? new object[0]).Select(a => a is AndroidJavaObject o ? o.target : a).ToArray();
            BindingFlags flags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            foreach (MethodInfo m in type.GetMethods(flags))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (m.Name != name || ps.Length != args.Length || !Returns(m.ReturnType, returns))
                    continue;
                bool fits = true;
                for (int i = 0; i < ps.Length && fits; i++)
                    fits = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                if (fits)
                    return Run(m, target, args);
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + JavaName(type) + "." + name);
        }

        internal static object GetStatic(Type type, string name, Type returns)
        {
            FieldInfo f = type.GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (f != null && Returns(f.FieldType, returns))
                return f.GetValue(null);
            PropertyInfo p = type.GetProperty(name, BindingFlags.Public | BindingFlags.Static);
            if (p != null && Returns(p.PropertyType, returns))
                return p.GetValue(null);
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + JavaName(type) + "." + name);
        }

        static bool Returns(Type declared, Type asked)
        {
            if (asked == typeof(AndroidJavaObject))
                return !declared.IsValueType && declared != typeof(string) && declared != typeof(void);
            return declared == asked;
        }

        internal static T Convert<T>(object result)
        {
            if (result == null)
                return default(T);
            if (typeof(T) == typeof(AndroidJavaObject) && !(result is AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(result, result.GetType());
            return (T)result;
        }

        /// <summary>Invokes, letting the callee's own exception through as it was thrown.</summary>
        internal static object Run(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // The callee's own exception comes through here, whereas Unity reports an
                // exception thrown on the Java side as an AndroidJavaException.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    /// <summary>com.unity3d.player.UnityPlayer: the player's current activity.</summary>
    [JavaClass("com.unity3d.player.UnityPlayer")]
    internal class JavaUnityPlayer
    {
        public static readonly JavaActivity currentActivity = new JavaActivity();
    }

    /// <summary>The game's Android activity: its window, and its UI thread, which here is the
    /// caller's.</summary>
    internal class JavaActivity
    {
        readonly JavaWindow window = new JavaWindow();

        public JavaWindow getWindow()
        {
            return window;
        }

        public void runOnUiThread(AndroidJavaRunnable action)
        {
            // Runs the action at once on the caller's thread; Android's runOnUiThread queues it
            // for the UI thread unless the caller is already on that thread.
            action();
        }
    }

    /// <summary>
    /// Has no members, so calling a Window method such as addFlags ends in NoSuchMethodError here,
    /// unlike Android's Window.
    /// </summary>
    internal class JavaWindow
    {
    }
}
