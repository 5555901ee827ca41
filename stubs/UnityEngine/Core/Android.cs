// Stand-in for Unity's UnityEngine.AndroidJavaObject and AndroidJavaClass (engine stand-in): there is no Java VM; calls are logged and do nothing, but the sign-in and pay activities', which go to the WeChat stand-ins.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
        }

        public void Call(string methodName, params object[] args)
        {
            if (WeChat.LoginMainActivity.TryCall(m_ClassName, methodName) || WeChat.PayMainActivity.TryCall(m_ClassName, methodName, args) || WeChat.ShareMainActivity.TryCall(m_ClassName, methodName, args))
            {
                return;
            }
            Debug.Log("AndroidJavaObject " + m_ClassName + "." + methodName + "(): no Java VM in this player, ignored.");
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            return default(T);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }
}
