// Stands in for Unity's bridge to the phone's Java side, just what MergeUtility.GetDPI reaches:
// UnityPlayer.currentActivity, getWindowManager(), getDefaultDisplay() and getMetrics(metrics), which sets
// the metrics' xdpi and ydpi to the stand-in screen's dpi.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            return (T)(object)new AndroidJavaObject(fieldName);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return (T)(object)new AndroidJavaObject(methodName);
        }

        public void Call(string methodName, params object[] args)
        {
            if (methodName == "getMetrics")
            {
                AndroidJavaObject metrics = (AndroidJavaObject)args[0];
                metrics.fields["xdpi"] = Screen.dpi;
                metrics.fields["ydpi"] = Screen.dpi;
            }
        }

        public T Get<T>(string fieldName)
        {
            return (T)fields[fieldName];
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
