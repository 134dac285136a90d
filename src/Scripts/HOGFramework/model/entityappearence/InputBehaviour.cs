/*
 * Base for the input behaviours attached to an entity's location performance, with a factory that
 * picks the Pickable, Exit or CloseUp type from the "Type" key. Each derived type's LoadFromJson
 * and SaveToJson call this base first and then handle their own keys. The base SaveToJson writes
 * "Type", and the derived one appends its fields to that data.
 */
using CustomCollections;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.entity
{
    
    public class InputBehaviour
    {
        public static InputBehaviour CreateFromJson(JsonData data)
        {
            InputBehaviour result = null;
            
            // A missing Type logs and pauses the editor through Debug.Break, but execution then
            // continues into the switch below.
            if (!data.Exists("Type")) 
            {
                Debug.Log ("Debug this!!!");
                Debug.Break ();
            }
            try
            {
                switch (data["Type"].ToString())
                {
                case "Pickable":
                    result = new inputbehaviour.PickableInputBehaviour();
                    break;
                case "Exit":
                    result = new inputbehaviour.ExitInputBehaviour();
                    break;
                case "CloseUp":
                    result = new inputbehaviour.CloseUpInputBehaviour();
                    break;
                default: throw new System.Exception(string.Format("Unknown type: {0}", data["Type"].ToString()));
                }
                result.LoadFromJson(data);
            }
            catch 
            {
                // Logs and rethrows with a bare throw, so the original exception and its stack
                // trace reach the caller.
                Debug.Log ("Debug this!!!!!!!!!!!!!!!!!!!!!!!!");
                throw;
            }
            return result;
        }

        /// <summary>
        /// Empty hook; the base type has no keys of its own beyond Type, which the factory reads.
        /// </summary>
        public virtual void LoadFromJson(JsonData data)
        {

        }

        /// <summary>
        /// The runtime type decides the written Type string; a type not listed here throws
        /// NotImplementedException.
        /// </summary>
        public virtual JsonData SaveToJson()
        {
            var data = new JsonData();
            
            if (this is inputbehaviour.PickableInputBehaviour)
            {
                data["Type"] = "Pickable";
            }
            else if (this is inputbehaviour.ExitInputBehaviour)
            {
                data["Type"] = "Exit";
            }
            else if (this is inputbehaviour.CloseUpInputBehaviour)
            {
                data["Type"] = "CloseUp";
            }
            else
            {
                throw new System.NotImplementedException();
            }
            
            return data;
        }
    }
}
