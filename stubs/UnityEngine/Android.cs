// Stand-in for Unity's bridge to Android's Java classes (AndroidJavaClass, AndroidJavaObject):
// the player's current activity, whose moveTaskToBack sends the app to the background (a pause).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public T Call<T>(string methodName, params object[] args)
        {
            if (methodName == "moveTaskToBack" && typeof(T) == typeof(bool))
            {
                Engine.Pause(true);
                return (T)(object)true;
            }
            // Unlike Unity, which calls any Java method through JNI, every other method throws
            // here.
            throw new NotSupportedException("Java method " + className + "." + methodName + " is not available here.");
        }

        public T GetStatic<T>(string fieldName)
        {
            if (fieldName == "currentActivity" && typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject("android.app.Activity");
            throw new NotSupportedException("Java field " + className + "." + fieldName + " is not available here.");
        }

        /// <summary>
        /// Unity's Dispose frees the Java reference; this does nothing.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
