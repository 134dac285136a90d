using System;
using LitJson;

namespace HOGFramework.model.scenario {
    /// <summary>
    /// Makes the action, condition or reaction that a JSON object's "Type" names.
    /// </summary>
    internal static class ScenarioFactory {

        /// <summary>
        /// A new instance of the class data["Type"] of the namespace HOGFramework.model.scenario.&lt;kind&gt;.
        /// </summary>
        public static T Create<T>(JsonData data, string kind) {
            var type = typeof(T).Assembly.GetType(typeof(T).Namespace + "." + kind + "." + data["Type"].ToString());
            if (type == null || !typeof(T).IsAssignableFrom(type)) {
                throw new Exception(string.Format("Unknown scenario {0} \"{1}\"", kind, data["Type"]));
            }
            return (T)Activator.CreateInstance(type);
        }

    }
}
