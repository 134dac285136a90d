/*
 * Holds the graphics URL for an entity's cursor form; it can be set only through LoadFromJson,
 * which fires GraphicsURLChanged.
 */
using LitJson;

namespace HOGFramework.model.entity
{
    public class CursorAppearence
    {
        public CursorAppearence()
        {

        }

        private string graphicsURL;
        public Callback<CursorAppearence> GraphicsURLChanged;
        public string GraphicsURL
        {
            get { return this.graphicsURL; }
            private set
            {
                this.graphicsURL = value;
                if (this.GraphicsURLChanged != null) this.GraphicsURLChanged(this);
            }
        }

        /// <summary>
        /// Without GfxURL the previous URL is kept.
        /// </summary>
        public void LoadFromJson(JsonData data)
        {
            if (data.Exists("GfxURL"))
            {
                this.GraphicsURL = data["GfxURL"].ToString();
            }
        }

        /// <summary>
        /// A null or empty URL is omitted, so loading an empty string and saving again drops the
        /// key.
        /// </summary>
        public JsonData SaveToJson()
        {
            var data = new JsonData();

            if (!string.IsNullOrEmpty(this.GraphicsURL))
            {
                data["GfxURL"] = this.GraphicsURL;
            }

            return data;
        }
    }
}
