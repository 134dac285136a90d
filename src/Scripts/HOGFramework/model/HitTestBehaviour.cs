/*
 * Creates a hit-test behaviour from JSON by its "Type" key and saves it back with the same key,
 * plus an optional center point. CreateFromJson chooses the concrete kind, while SaveToJson writes
 * the kind by checking the runtime type, so the two must list the same kinds.
 */
using LitJson;
using UnityEngine;

namespace HOGFramework.model
{
    using System;
    
    public class HitTestBehaviour
    {
        /// <summary>
        /// Only "Alpha" and "Bounds" are accepted; any other type throws before anything is loaded.
        /// </summary>
        public static HitTestBehaviour CreateFromJson(JsonData data)
        {
            HitTestBehaviour result = null;

            switch (data["Type"].ToString())
            {
            case "Alpha":
                result = new AlphaHitTestBehaviour();
                break;
            case "Bounds":
                result = new BoundsHitTestBehaviour();
                break;
            default: throw new Exception("Unknown type");
            }

            result.LoadFromJson(data);
            return result;
        }

        private Vector2? center = null;
        public Vector2? Center { get { return this.center; } }

        /// <summary>
        /// Resets center first so reloading data without both CenterX and CenterY clears an earlier
        /// value; with only one of the two keys the center stays null.
        /// </summary>
        public virtual void LoadFromJson(JsonData data)
        {
            this.center = null;
            if (data.Exists("CenterX") && data.Exists("CenterY"))
            {
                this.center = new Vector2(data["CenterX"].AsSingle(), data["CenterY"].AsSingle());
            }
        }

        public virtual JsonData SaveToJson()
        {
            var data = new JsonData();
            if (this is AlphaHitTestBehaviour)
            {
                data["Type"] = "Alpha";
            }
            else if (this is BoundsHitTestBehaviour)
            {
                data["Type"] = "Bounds";
            }
            else
            {
                // A plain HitTestBehaviour, or any kind other than the two above, throws here.
                throw new NotImplementedException();
            }

            // Center is written only when set, so a saved behaviour reloads with the same presence
            // or absence of a center.
            if (this.center.HasValue)
            {
                data["CenterX"] = this.Center.GetValueOrDefault().x;
                data["CenterY"] = this.Center.GetValueOrDefault().y;
            }

            return data;
        }
    }
}
