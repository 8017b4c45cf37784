// Stand-in for Unity's events (UnityEngine.Events): listeners added in code, and persistent listeners
// that stand for the ones a scene sets up, run on Invoke.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        private readonly List<(Object Target, string MethodName)> _persistent = new List<(Object, string)>();

        /// <summary>Stands for a listener the scene set up: the method of that name on the target.</summary>
        public void AddPersistentListener(Object target, string methodName) => _persistent.Add((target, methodName));

        public int GetPersistentEventCount() => _persistent.Count;

        public Object GetPersistentTarget(int index) => _persistent[index].Target;

        public string GetPersistentMethodName(int index) => _persistent[index].MethodName;

        protected void InvokePersistent(object[] args)
        {
            foreach ((Object target, string methodName) in _persistent)
            {
                MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private UnityAction _calls;

        public void AddListener(UnityAction call) => _calls += call;

        public void Invoke()
        {
            InvokePersistent(null);
            _calls?.Invoke();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private UnityAction<T0> _calls;

        public void AddListener(UnityAction<T0> call) => _calls += call;

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            _calls?.Invoke(arg0);
        }
    }
}
