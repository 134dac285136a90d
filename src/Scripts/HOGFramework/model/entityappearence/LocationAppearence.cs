/*
 * Holds how an entity is shown in a location: enabled flag, graphics URL, bounds, rotation, tint
 * color and an optional LocationPerformance. Every property setter fires its own change callback
 * on each assignment. BeginUpdate and EndUpdate bracket a group of such assignments with started
 * and finished callbacks. LoadFromJson writes through those setters, so listeners attached before
 * loading see each loaded value arrive.
 */
using FlatFramework;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.entity
{
    public class LocationAppearence
    {
        /// <summary>
        /// Sets defaults through the setters, but no callbacks can be attached yet, so nothing
        /// fires: enabled, zero bounds, rotation 0 and opaque white.
        /// </summary>
        public LocationAppearence()
        {
            this.Enabled = true;
            this.Bounds = new FlatBounds(Vector2.zero, Vector2.zero);
            this.Rotation = 0.0f;
            this.Color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }

        /// <summary>
        /// Guards only the Begin/End pairing; the property setters do not check it and fire their
        /// callbacks as usual between the two calls.
        /// </summary>
        private bool compositeUpdate;
        public Callback<LocationAppearence> CompositeUpdateStarted;
        public Callback<LocationAppearence> CompositeUpdateFinished;

        private bool enabled;
        public Callback<LocationAppearence> EnabledChanged;
        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                this.enabled = value;
                if (this.EnabledChanged != null) this.EnabledChanged(this);
            }
        }

        private string graphicsURL;
        public Callback<LocationAppearence> GraphicsURLChanged;
        public string GraphicsURL
        {
            get { return this.graphicsURL; }
            set
            {
                this.graphicsURL = value;
                if (this.GraphicsURLChanged != null) this.GraphicsURLChanged(this);
            }
        }

        private FlatBounds bounds;
        public Callback<LocationAppearence> BoundsChanged;
        public FlatBounds Bounds
        {
            get { return this.bounds; }
            set
            {
                this.bounds = value;
                if (this.BoundsChanged != null) this.BoundsChanged(this);
            }
        }

        private float rotation;
        public Callback<LocationAppearence> RotationChanged;
        public float Rotation
        {
            get { return this.rotation; }
            set
            {
                this.rotation = value;
                if (this.RotationChanged != null) this.RotationChanged(this);
            }
        }

        private Color color;
        public Callback<LocationAppearence> ColorChanged;
        public Color Color
        {
            get { return this.color; }
            set
            {
                this.color = value;
                if (this.ColorChanged != null) this.ColorChanged(this);
            }
        }

        private LocationPerformance performance;
        public Callback<LocationAppearence> PerformanceChanged;
        public LocationPerformance Performance
        {
            get { return this.performance; }
            set
            {
                this.performance = value;
                if (this.PerformanceChanged != null) this.PerformanceChanged(this);
            }
        }

        /// <summary>
        /// Starting a second composite update before EndUpdate throws, so updates cannot nest.
        /// </summary>
        public void BeginUpdate()
        {
            if (this.compositeUpdate)
                throw new System.Exception();

            this.compositeUpdate = true;
            if (this.CompositeUpdateStarted != null) this.CompositeUpdateStarted(this);
        }

        /// <summary>
        /// Throws when no BeginUpdate is pending; a successful call allows the next BeginUpdate.
        /// </summary>
        public void EndUpdate()
        {
            if (!this.compositeUpdate)
                throw new System.Exception();

            this.compositeUpdate = false;
            if (this.CompositeUpdateFinished != null) this.CompositeUpdateFinished(this);
        }

        public void LoadFromJson(JsonData data)
        {
            // Enabled is always reassigned and defaults to true when absent, so reloading data
            // without the key re-enables a disabled appearance.
            this.Enabled = data.AsBool("Enabled", true);
            if (data.Exists("GfxURL"))
            {
                this.GraphicsURL = data["GfxURL"].ToString();
            }
            if (data.Exists("Bounds"))
            {
                // Loads into the existing bounds field and then assigns it back through the
                // property so BoundsChanged fires.
                this.bounds.LoadFromJson(data["Bounds"]);
                this.Bounds = this.bounds;
            }
            if (data.Exists("Rotation"))
            {
                // Rotation is read as text and converted with Convert.ToSingle, which follows the
                // current culture's number format.
                this.Rotation = System.Convert.ToSingle(data["Rotation"].ToString());
            }
            if (data.Exists("Color"))
            {
                this.Color = Utils.StringToColor(data["Color"].ToString());
            }
            if (data.Exists("Performance"))
            {
                // A new performance is assigned, firing PerformanceChanged, before its own
                // LoadFromJson fills it; without the key the old performance stays.
                this.Performance = new LocationPerformance();
                this.Performance.LoadFromJson(data["Performance"]);
            }
        }

        /// <summary>
        /// Enabled, Bounds, Rotation and Color are always written; GfxURL only when non-empty and
        /// Performance only when set.
        /// </summary>
        public JsonData SaveToJson()
        {
            var data = new JsonData();
            data["Enabled"] = this.Enabled;
            if (!System.String.IsNullOrEmpty(this.GraphicsURL))
            {
                data["GfxURL"] = this.GraphicsURL;
            }
            data["Bounds"] = this.Bounds.SaveToJson();
            data["Rotation"] = this.Rotation;
            // Color uses the same "0x" plus eight uppercase hex digit form as InventoryAppearence.
            data["Color"] = System.String.Format("0x{0:X8}", Utils.ColorToUInt(this.Color));
            if (this.Performance != null)
            {
                data["Performance"] = this.Performance.SaveToJson();
            }

            return data;
        }
    }
}
