/*
 * Models an objective built around one Entity, a UIURL string and a list of fragments, each
 * fragment being a group of entities. LoadFromJson resolves the entity IDs through entityResolver,
 * and SaveToJson writes them back as IDs. GetHint picks a random unpicked fragment entity, and
 * GetReaction turns a MouseDown on any unpicked entity into a Generic PickUp.
 */
using CustomCollections;
using HOGFramework.model.entity;
using HOGFramework.model.scenario;
using HOGFramework.model.scenario.action;
using HOGFramework.model.scenario.reaction;
using LitJson;
using System;

namespace HOGFramework.model.location.objective
{
    public class FROGObjective : Objective
    {
        /// <summary>
        /// Filled by LoadFromJson in JSON order and exposed read-only through Fragments.
        /// </summary>
        private List<FROGObjectiveItem> fragments = new List<FROGObjectiveItem>();

        public FROGObjective()
        {
        }

        public Entity Entity { get; private set; }

        public IImmutableList<FROGObjectiveItem> Fragments
        {
            get { return fragments; }
        }

        public string UIURL { get; private set; }

        /// <summary>
        /// Collects unpicked entities across all fragments and returns null once every one has been
        /// picked up.
        /// </summary>
        public override Hint GetHint()
        {
            var entities = new List<Entity>();
            for (var i = 0; i < Fragments.Count; i++)
            {
                var fragment = Fragments[i];
                for (var j = 0; j < fragment.Entities.Count; j++)
                {
                    if (fragment.Entities[j].PickupCount == 0)
                    {
                        entities.Add(fragment.Entities[j]);
                    }
                }
            }

            if (entities.Count == 0)
                return null;

            var randomEntity = entities[new System.Random().Next(entities.Count)];
            return new Hint("$Pick this up$", new Hint.EntityPosition(randomEntity));
        }

        public override ScenarioReaction[] GetReaction(ScenarioAction scenarioAction)
        {
            MouseDown mouseDown = scenarioAction as MouseDown;

            if (mouseDown != null)
            {
                var entity = mouseDown.Entity;
                // Any unpicked entity qualifies, not only fragment entities, and the mode is
                // always Generic.
                if (entity.PickupCount == 0)
                {
                    return new ScenarioReaction[]
                    {
                        new HOGFramework.model.scenario.reaction.PickUp(entity, PickUpMode.Generic)
                    };
                }
            }
            return base.GetReaction(scenarioAction);
        }

        public override void LoadFromJson(JsonData data, IImmutableOrderedDictionary<string, Entity> entityResolver, List<Entity> notUsedInObjectives)
        {
            base.LoadFromJson(data, entityResolver, notUsedInObjectives);
            // Entity, UIURL and Fragments are read with no existence check.
            Entity = entityResolver[data["Entity"].ToString()];
            this.UIURL = data["UIURL"].ToString();
            JsonData jsonFragments = data["Fragments"];
            for (var i = 0; i < jsonFragments.Count; i++)
            {
                FROGObjectiveItem fragment = new FROGObjectiveItem();
                fragment.LoadFromJson(jsonFragments[i], entityResolver);
                fragments.Add(fragment);
            }
        }

        public override JsonData SaveToJson()
        {
            JsonData result = base.SaveToJson();
            result["Entity"] = Entity.ID;
            result["UIURL"] = UIURL;
            result["Fragments"] = new JsonData(JsonType.Array);
            for (var i = 0; i < Fragments.Count; i++)
            {
                result["Fragments"].Add(Fragments[i].SaveToJson());
            }
            return result;
        }
    }

    public class FROGObjectiveItem
    {
        public String FragmentID;
        public List<Entity> Entities = new List<Entity>();

        public FROGObjectiveItem()
        {
        }

        /// <summary>
        /// FragmentID is optional; each entity ID is resolved with no ContainsKey check.
        /// </summary>
        public void LoadFromJson(JsonData data, IImmutableOrderedDictionary<string, Entity> entityResolver)
        {
            if (data.Exists("FragmentID"))
            {
                FragmentID = data["FragmentID"].ToString();
            }
            JsonData jsonEntities = data["Entities"];
            for (var i = 0; i < jsonEntities.Count; i++)
            {
                string id = jsonEntities[i].ToString();
                Entities.Add(entityResolver[id]);
            }
        }

        public JsonData SaveToJson()
        {
            JsonData result = new JsonData();
            // Written only when set, which matches the optional read in LoadFromJson.
            if (!String.IsNullOrEmpty(FragmentID))
            {
                result["FragmentID"] = FragmentID;
            }
            result["Entities"] = new JsonData(JsonType.Array);
            for (var i = 0; i < Entities.Count; i++)
            {
                result["Entities"].Add(Entities[i].ID);
            }
            return result;
        }
    }
}
