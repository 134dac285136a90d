/*
 * Describes how an entity in a location responds to input: an enabled flag, an optional hit-test
 * behaviour and a watched list of input behaviours. The constructor hooks the list's add and
 * remove events and forwards them to the InputBehaviourAdded and InputBehaviourRemoved callbacks,
 * so listeners can follow list changes through this object. LoadFromJson rebuilds the list through
 * the factories in InputBehaviour and HitTestBehaviour, and SaveToJson writes it back as an array.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.entity
{
    public class LocationPerformance
    {
        public LocationPerformance()
        {
            this.Enabled = true;
            // The list already exists from its field initializer, so the handlers can be attached
            // here; the field is not reassigned anywhere in this class, so they stay attached.
            this.inputBehaviours.ItemAdded += this.InputBehaviourAddedHandler;
            this.inputBehaviours.ItemRemoved += this.InputBehaviourRemovedHandler;
        }

        private bool enabled;
        public Callback<LocationPerformance> EnabledChanged;
        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                this.enabled = value;
                if (this.EnabledChanged != null) this.EnabledChanged(this);
            }
        }

        private HitTestBehaviour hitTestBehaviour;
        public Callback<LocationPerformance> HitTestBehaviourChanged;
        public HitTestBehaviour HitTestBehaviour
        {
            get { return this.hitTestBehaviour; }
            set
            {
                this.hitTestBehaviour = value;
                if (this.HitTestBehaviourChanged != null) this.HitTestBehaviourChanged(this);
            }
        }

        private WatchedList<InputBehaviour> inputBehaviours = new WatchedList<InputBehaviour>();
        public WatchedList<InputBehaviour> InputBehaviours { get { return this.inputBehaviours; } }

        public WatchedList<InputBehaviour>.ItemChangeCallback InputBehaviourAdded { get; set; }
        public WatchedList<InputBehaviour>.ItemChangeCallback InputBehaviourRemoved { get; set; }

        /// <summary>
        /// Forwards the list's event unchanged, sender included, and does nothing while no callback
        /// is set.
        /// </summary>
        private void InputBehaviourAddedHandler(WatchedList<InputBehaviour> sender, InputBehaviour item)
        {
            if (this.InputBehaviourAdded != null)
                this.InputBehaviourAdded(sender, item);
        }

        private void InputBehaviourRemovedHandler(WatchedList<InputBehaviour> sender, InputBehaviour item)
        {
            if (this.InputBehaviourRemoved != null)
                this.InputBehaviourRemoved(sender, item);
        }

        /// <summary>
        /// Collects the behaviours that are a T or derive from it, in list order, into a new array
        /// on each call; the array is empty when none match.
        /// </summary>
        public T[] FindInputBehaviours<T>()
            where T : InputBehaviour
        {
            List<T> tempList = new List<T>();

            if (this.inputBehaviours != null)
            {
                foreach (var inputBehaviour in this.inputBehaviours)
                {
                    var correctTypeInputBehaviour = inputBehaviour as T;
                    if (correctTypeInputBehaviour != null)
                    {
                        tempList.Add(correctTypeInputBehaviour);
                    }
                }
            }

            return tempList.ToArray();
        }

        public void LoadFromJson(JsonData data)
        {
            // Clears the list before loading so behaviours from an earlier load do not pile up;
            // the hit-test behaviour, by contrast, is replaced only when its key is present.
            this.inputBehaviours.Clear();
            this.Enabled = data.AsBool("Enabled", true);
            if (data.Exists("HitTestBehaviour"))
            {
                this.HitTestBehaviour = HitTestBehaviour.CreateFromJson(data["HitTestBehaviour"]);
            }
            if (data.Exists("InputBehaviours"))
            {
                var collection = data["InputBehaviours"];

                // InputBehaviours may be a single object or an array. An object such as
                // {"Type":"Exit",...} adds one behaviour, while an array of two objects adds two,
                // in order.
                if (collection.IsObject)
                {
                    this.inputBehaviours.Add(InputBehaviour.CreateFromJson(collection));
                }
                else
                {
                    for (int i = 0; i < collection.Count; i++)
                    {
                        this.inputBehaviours.Add(InputBehaviour.CreateFromJson(collection[i]));
                    }
                }
            }
        }

        public JsonData SaveToJson()
        {
            var data = new JsonData();
            data["Enabled"] = this.Enabled;
            if (this.HitTestBehaviour != null)
            {
                data["HitTestBehaviour"] = this.HitTestBehaviour.SaveToJson();
            }
            // An empty list omits the key; otherwise it is always written as an array, so data
            // loaded from a single object saves back as a one-element array.
            if (this.InputBehaviours.Count > 0)
            {
                data["InputBehaviours"] = new JsonData();
                data["InputBehaviours"].SetJsonType(JsonType.Array);
                foreach (var inputBehaviour in this.InputBehaviours)
                {
                    data["InputBehaviours"].Add(inputBehaviour.SaveToJson());
                }
            }
            return data;
        }

    }
}
