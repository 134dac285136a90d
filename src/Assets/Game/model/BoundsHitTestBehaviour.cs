/*
 * A hit test behaviour with optional bounds, read from and written to JSON as Left, Top, Width and
 * Height.
 */
using System;
using LitJson;
using FlatFramework;

namespace HOGFramework.model
{
    public class BoundsHitTestBehaviour : HitTestBehaviour
    {
        public BoundsHitTestBehaviour()
        {
        }

        public FlatBounds? Bounds
        {
            get;
            private set;
        }

        /// <summary>
        /// Bounds is cleared first, so data without Bounds removes earlier bounds. Left and Top
        /// default to 0 and are offset by Extents to get the center, mirroring SaveToJson, which
        /// writes Min as Left and Top.
        /// </summary>
        public override void LoadFromJson(JsonData data)
        {
            base.LoadFromJson(data);
            
            Bounds = null;
            if (data.Exists("Bounds"))
            {
                var boundsData = data["Bounds"];
                FlatBounds bounds = new FlatBounds(); 
                bounds.Size = new UnityEngine.Vector2(Convert.ToSingle(boundsData["Width"].ToString()), Convert.ToSingle(boundsData["Height"].ToString()));
                bounds.Center = new UnityEngine.Vector2(boundsData.AsSingle("Left", 0), boundsData.AsSingle("Top", 0)) + bounds.Extents;
                Bounds = bounds;
            }
        }

        /// <summary>
        /// Writes Bounds only when present, so a load after this save keeps it null.
        /// </summary>
        public override JsonData SaveToJson()
        {
            JsonData result = base.SaveToJson();
            if (Bounds != null)
            {
                result["Bounds"] = new JsonData();
                result["Bounds"]["Left"] = Bounds.Value.Min.x;
                result["Bounds"]["Top"] = Bounds.Value.Min.y;
                result["Bounds"]["Width"] = Bounds.Value.Size.x;
                result["Bounds"]["Height"] = Bounds.Value.Size.y;
            }
            return result;
        }
    }
}
