/*
 * Input behaviour carrying a location name from the required "Location" key, stored as raw text
 * rather than a resolved Location and written back unchanged.
 */
using LitJson;

namespace HOGFramework.model.entity.inputbehaviour
{
    public class CloseUpInputBehaviour : InputBehaviour
    {
        public string Location;

        public override void LoadFromJson(JsonData data)
        {
            base.LoadFromJson(data);
            
            this.Location = data["Location"].ToString();

        }

        public override JsonData SaveToJson()
        {
            var data = base.SaveToJson();
            data["Location"] = this.Location;
            return data;
        }
    }
}
