/*
 * Defines a reaction that sets the exit cursor to an ExitInputBehaviour.Direction, with a caption.
 * The direction goes to JSON as its enum name and is parsed back with Utils.StringToEnum, so the
 * stored text must match a Direction member name.
 */
using CustomCollections;
using HOGFramework.model.entity.inputbehaviour;
using HOGFramework.systems;
using LitJson;

namespace HOGFramework.model.scenario.reaction
{
    public class SetExitCursor : ScenarioReaction
    {
        public ExitInputBehaviour.Direction Direction;
        public string Caption;
        
        /// <summary>
        /// With no Equals override, comparing two SetExitCursor objects relies wholly on the base
        /// class.
        /// </summary>
        public SetExitCursor()
        {
        }

        public SetExitCursor(ExitInputBehaviour.Direction direction, string caption)
        {
            Direction = direction;
            Caption = caption;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver)
        {
            base.LoadFromJson(data, locationResolver);
            // Renaming a Direction member would stop older JSON that holds the old name from
            // loading.
            Direction = Utils.StringToEnum<ExitInputBehaviour.Direction>(data["Direction"].ToString());
            Caption = data["Caption"].ToString();
        }

        public override JsonData SaveToJson()
        {
            var data = base.SaveToJson();

            data["Direction"] = Direction.ToString();
            data["Caption"] = Caption;
            return data;
        }
    }
}
