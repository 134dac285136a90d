/*
 * Holds how an entity looks in the inventory: a graphics URL and a tint color, white and fully
 * opaque by default. Both setters are private and fire their change callbacks, so the values
 * change only through LoadFromJson.
 */
using System;
using FlatFramework;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.entity
{
    public class InventoryAppearence
    {
        public InventoryAppearence()
        {
            this.Color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
        
        private string graphicsURL;
        public Callback<InventoryAppearence> GraphicsURLChanged;
        public string GraphicsURL
        {
            get { return this.graphicsURL; }
            private set
            {
                this.graphicsURL = value;
                if (this.GraphicsURLChanged != null) this.GraphicsURLChanged(this);
            }
        }

        private Color color;
        public Callback<InventoryAppearence> ColorChanged;
        public Color Color
        {
            get { return this.color; }
            private set
            {
                this.color = value;
                if (this.ColorChanged != null) this.ColorChanged(this);
            }
        }

        /// <summary>
        /// Each key is optional; a missing one keeps the current value.
        /// </summary>
        public void LoadFromJson(JsonData data)
        {
            if (data.Exists("GfxURL"))
            {
                this.GraphicsURL = data["GfxURL"].ToString();
            }

            if (data.Exists("Color"))
            {
                this.Color = Utils.StringToColor(data["Color"].ToString());
            }
        }

        public JsonData SaveToJson()
        {
            var data = new JsonData();

            // GfxURL is omitted when null or empty.
            if (!string.IsNullOrEmpty(this.GraphicsURL))
            {
                data["GfxURL"] = this.GraphicsURL;
            }

            // Color is always written as "0x" followed by eight uppercase hex digits of
            // Utils.ColorToUInt, so the default white is saved even when the source data had no
            // Color key.
            data["Color"] = String.Format("0x{0:X8}", Utils.ColorToUInt(this.Color));

            return data;
        }
    }
}
