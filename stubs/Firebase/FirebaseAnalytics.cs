// Stands in for the Firebase Analytics SDK: events with their parameters are written to the log.
using System.Text;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public readonly string name;
        public readonly object value;

        /// <summary>
        /// Takes a value of any type, whereas Firebase's Parameter has separate constructors for
        /// string, long and double values only.
        /// </summary>
        public Parameter(string name, object value)
        {
            this.name = name;
            this.value = value;
        }
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
            LogEvent(name, new Parameter[0]);
        }

        public static void LogEvent(string name, string parameterName, long parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, string parameterName, double parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            var line = new StringBuilder("[Firebase] ").Append(name);
            foreach (Parameter parameter in parameters)
            {
                line.Append(' ').Append(parameter.name).Append('=').Append(parameter.value);
            }
            Debug.Log(line.ToString());
        }
    }
}
