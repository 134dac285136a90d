/*
 * Input behaviour for an entity that can be picked up, holding a pick-up mode and an optional
 * graphics URL, each with a change callback. The mode can be set from outside, while the URL
 * changes only through LoadFromJson.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.entity.inputbehaviour
{
    
    public class PickableInputBehaviour : InputBehaviour
    {
        private string graphicsURL;
        public Callback<PickableInputBehaviour> GraphicsURLChanged;
        public string GraphicsURL
        {
            get { return this.graphicsURL; }
            private set
            {
                this.graphicsURL = value;
                if (this.GraphicsURLChanged != null) this.GraphicsURLChanged(this);
            }
        }
        
        private PickUpMode pickUpMode;
        public Callback<PickableInputBehaviour> PickUpModeChanged;
        public PickUpMode PickUpMode
        {
            get { return this.pickUpMode; }
            set
            {
                this.pickUpMode = value;
                if (this.PickUpModeChanged != null) this.PickUpModeChanged(this);
            }
        }

        public override void LoadFromJson(JsonData data)
        {
            base.LoadFromJson(data);
            // A missing PickUpMode key uses "Generic", so the mode is always reassigned on load
            // and PickUpModeChanged fires even when the key is absent.
            this.PickUpMode = Utils.StringToEnum<PickUpMode>(data.AsString("PickUpMode", "Generic"));
            if (data.Exists("GfxURL"))
            {
                this.GraphicsURL = data["GfxURL"].ToString();
            }
        }

        public override JsonData SaveToJson()
        {
            var data = base.SaveToJson();
            
            // The mode is always written by its enum name; the URL only when non-empty.
            data["PickUpMode"] = this.PickUpMode.ToString();
            
            if (!string.IsNullOrEmpty(this.GraphicsURL))
            {
                data["GfxURL"] = this.GraphicsURL;
            }

            return data;
        }
    }
}
