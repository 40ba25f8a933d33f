// Stands in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass): no device, so every query finds nothing.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        /// <summary>
        /// Arguments are ignored, whereas Unity's constructor creates a Java object of that class.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        // An object answer is an empty object, an array none, a string empty, a number 0.
        private static T None<T>()
        {
            Type t = typeof(T);
            if (t == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject("none");
            }
            if (t == typeof(string))
            {
                return (T)(object)string.Empty;
            }
            return t.IsArray ? (T)(object)Array.CreateInstance(t.GetElementType(), 0) : default(T);
        }

        public T Call<T>(string methodName, params object[] args) { return None<T>(); }
        public T Get<T>(string fieldName) { return None<T>(); }
        public T GetStatic<T>(string fieldName) { return None<T>(); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
