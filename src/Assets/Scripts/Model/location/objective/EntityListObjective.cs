/*
 * Models a find-the-items objective whose item groups are split into pages that are played one
 * after another. LoadFromJson reads items and page configurations, then either restores saved
 * pages or builds new ones with PreparePages, which removes every entity it places from the shared
 * notUsedInObjectives list. During play GetReaction turns clicks on current-page entities into
 * PickUp reactions and GetHint points at one of them. NextPage picks up the page's PickOnFinish
 * entities, then either advances PageIndex (firing CurrentPageChanged) or finishes the objective.
 * SaveToJson writes the chosen pages and index so that a reload restores the same layout.
 */
using CustomCollections;
using HOGFramework.model.entity;
using HOGFramework.model.entity.inputbehaviour;
using HOGFramework.model.scenario;
using HOGFramework.model.scenario.action;
using HOGFramework.model.scenario.reaction;
using LitJson;
using System;

namespace HOGFramework.model.location.objective
{
    /// <summary>
    /// Pages hold references to the same item objects stored in items, so a page entry and its
    /// entry in items are one object.
    /// </summary>
    public class EntityListObjective : Objective
    {
        /// <summary>
        /// Keyed by item ID in JSON order; SaveToJson walks it by position, and saved page IDs are
        /// resolved back through it.
        /// </summary>
        private OrderedDictionary<string, EntityListObjectiveItem> items =
            new OrderedDictionary<string, EntityListObjectiveItem>();
        /// <summary>
        /// One configuration per page, in page order; PreparePages builds exactly this many pages.
        /// </summary>
        private List<EntityListObjectivePageConfiguration> pagingConfiguration =
            new List<EntityListObjectivePageConfiguration>();
        /// <summary>
        /// Null until LoadFromJson restores it or calls PreparePages, so CurrentPage, NextPage and
        /// SaveToJson need a prior load.
        /// </summary>
        private List<List<EntityListObjectiveItem>> pages;

        /// <summary>
        /// LoadFromJson writes this field directly, so restoring a save does not raise
        /// CurrentPageChanged.
        /// </summary>
        private int pageIndex;
        public Callback<EntityListObjective> CurrentPageChanged;

        /// <summary>
        /// Shared by all instances and used only for the random fill in PreparePages.
        /// </summary>
        private static readonly System.Random random = new System.Random();

        public EntityListObjective()
        {
        }

        /// <summary>
        /// Every set notifies listeners, even when the new value equals the old one.
        /// </summary>
        private int PageIndex
        {
            get { return pageIndex; }
            set
            {
                pageIndex = value;
                if (CurrentPageChanged != null)
                {
                    CurrentPageChanged(this);
                }
            }
        }

        public List<EntityListObjectiveItem> CurrentPage
        {
            get { return pages[pageIndex]; }
        }

        /// <summary>
        /// True if at least one of the item's entities is in entityList; the loop never stops
        /// early, and an item with no entities gives false.
        /// </summary>
        private bool AnyEntityInList(EntityListObjectiveItem item, List<Entity> entityList)
        {
            var anyEntityInList = false;
            for (var i = 0; i < item.Entities.Count; i++)
            {
                anyEntityInList |= entityList.Contains(item.Entities[i]);
            }
            return anyEntityInList;
        }

        /// <summary>
        /// Works in two passes so that items fixed by any page are claimed before random filling
        /// begins.
        /// </summary>
        private void PreparePages(List<Entity> notUsedInObjectives)
        {
            pages = new List<List<EntityListObjectiveItem>>();
            // Candidate pool: items that have entities, whose first entity's PickupCount is 0, and
            // that share at least one entity with notUsedInObjectives. For example, an item with
            // entities A and B qualifies when only B is in the list, as long as A is unpicked.
            var unUsedEntities = new OrderedDictionary<string, EntityListObjectiveItem>();
            foreach (var item in items)
            {
                if (item.Value.Entities.Count > 0 &&
                    item.Value.Entities[0].PickupCount == 0 &&
                    AnyEntityInList(item.Value, notUsedInObjectives))
                {
                    unUsedEntities.Add(item.Key, item.Value);
                }
            }

            for (var i = 0; i < pagingConfiguration.Count; i++)
            {
                var configuration = pagingConfiguration[i];
                var pageItemList = new List<EntityListObjectiveItem>();
                for (var j = 0; j < configuration.Items.Count; j++)
                {
                    // A fixed item must still be in the pool; if it was claimed by an earlier
                    // page, already picked up, or has no entity in notUsedInObjectives, Remove
                    // returns false and loading throws.
                    if (!unUsedEntities.Remove(configuration.Items[j].ID))
                    {
                        throw new Exception("PreparePages. Item not found");
                    }
                    // Remove from secret list of entities
                    for (var k = 0; k < configuration.Items[j].Entities.Count; k++)
                    {
                        if (notUsedInObjectives.Contains(configuration.Items[j].Entities[k]))
                        {
                            notUsedInObjectives.Remove(configuration.Items[j].Entities[k]);
                        }
                    }
                    // Fixed items go in configuration order here; the later Shuffle mixes them
                    // with the random ones.
                    pageItemList.Add(configuration.Items[j]);
                }
                pages.Add(pageItemList);
            }

            // Runs only after every page has claimed its fixed items, so a random draw cannot take
            // an item that a later page lists as fixed.
            for (var i = 0; i < pagingConfiguration.Count; i++)
            {
                var configuration = pagingConfiguration[i];
                var pageItemList = pages[i];
                var usedCapacity = pageItemList.Count;
                // usedCapacity is captured before the loop, so the bound does not shrink as items
                // are added. Example: PageSize 6 with 2 fixed items adds at most 4 items; if the
                // fixed items already reach PageSize, none are added.
                for (var j = 0; j < configuration.PageSize - usedCapacity; j++)
                {
                    if (unUsedEntities.Count == 0)
                    {
                        break;
                    }
                    // The upper bound of Next is exclusive, so the index is always valid for the
                    // current pool size.
                    var randomIndex = random.Next(0, unUsedEntities.Count);
                    pageItemList.Add(unUsedEntities[randomIndex]);
                    // Remove from secret list of entities
                    for (var k = 0; k < unUsedEntities[randomIndex].Entities.Count; k++)
                    {
                        if (notUsedInObjectives.Contains(unUsedEntities[randomIndex].Entities[k]))
                        {
                            notUsedInObjectives.Remove(unUsedEntities[randomIndex].Entities[k]);
                        }
                    }
                    // Removing the drawn item keeps it from landing on two pages.
                    unUsedEntities.RemoveAt(randomIndex);
                }
                pageItemList.Shuffle();
            }
        }

        /// <summary>
        /// Also auto-collects the current page's PickOnFinish entities that are still unpicked,
        /// before moving on.
        /// </summary>
        public void NextPage()
        {
            // The configuration and the page share one index.
            var pickupList = pagingConfiguration[PageIndex].PickOnFinish;
            if (pickupList != null)
            {
                for (var i = 0; i < pickupList.Entities.Count; i++)
                {
                    if (pickupList.Entities[i].PickupCount == 0)
                    {
                        PickableInputBehaviour[] pickupBehaviour = pickupList.Entities[i].LocationAppearence.Performance.FindInputBehaviours<PickableInputBehaviour>();
                        // The mode comes from the entity's first PickableInputBehaviour, else
                        // Generic; GetReaction uses the same lookup.
                        PickUpMode pickupMode = PickUpMode.Generic;
                        if (pickupBehaviour.Length > 0)
                            pickupMode = pickupBehaviour[0].PickUpMode;
                        ScenarioVC.Instance.InvokeReaction(new HOGFramework.model.scenario.reaction.PickUp(pickupList.Entities[i], pickupMode));
                    }
                }
            }
            // Example: with 3 pages, indices 0 and 1 advance; at index 2 the objective finishes
            // and PageIndex stays at 2.
            if (PageIndex < pages.Count - 1)
            {
                PageIndex = PageIndex + 1;
            }
            else
            {
                Player.currentPlayer.TopmostLocation.FinishCurrentObjective();
            }
        }

        /// <summary>
        /// Compares by reference across every entity of every item on the current page.
        /// </summary>
        public bool IsOnCurrentPage(Entity entity)
        {
            for (var i = 0; i < CurrentPage.Count; i++)
            {
                for (var j = 0; j < CurrentPage[i].Entities.Count; j++)
                {
                    if (CurrentPage[i].Entities[j] == entity)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses a random unpicked entity on the current page. If that entity's item has an
        /// enabled HiddenBy entity, the hint points at the hiding entity instead. Returns null when
        /// everything on the page is picked up.
        /// </summary>
        public override Hint GetHint()
        {
            var entities = new List<Entity>();
            var hiddenBys = new Dictionary<Entity, Entity>();
            foreach (var item in CurrentPage)
            {
                foreach (Entity entity in item.Entities)
                {
                    if (entity.PickupCount == 0)
                    {
                        entities.Add(entity);
                        // An entity listed in several items keeps the HiddenBy of the last item
                        // visited.
                        hiddenBys[entity] = item.HiddenBy;
                    }
                }
            }

            if (entities.Count == 0)
                return null;

            // Creates a new Random on each call instead of using the static field.
            var randomEntity = entities[new System.Random().Next(entities.Count)];
            if (hiddenBys[randomEntity] != null && hiddenBys[randomEntity].LocationAppearence.Enabled)
            {
                return new Hint("$Take a look here$", new Hint.EntityPosition(hiddenBys[randomEntity]));
            }
            return new Hint("$Pick this up$", new Hint.EntityPosition(randomEntity));
        }

        /// <summary>
        /// A MouseDown on an unpicked entity yields a PickUp only if the entity belongs to a
        /// current-page item whose HiddenBy is absent or disabled. Clicks on entities of other
        /// pages, blocked clicks and all other actions fall through to the base objective.
        /// </summary>
        public override ScenarioReaction[] GetReaction(ScenarioAction scenarioAction)
        {
            MouseDown mouseDown = scenarioAction as MouseDown;

            if (mouseDown != null)
            {
                var entity = mouseDown.Entity;
                if (entity.PickupCount == 0)
                {
                    foreach (var item in CurrentPage)
                    {
                        if (item.Entities.Contains(entity))
                        {
                            if (item.HiddenBy == null || !item.HiddenBy.LocationAppearence.Enabled)
                            {
                                PickableInputBehaviour[] pickupBehaviour = entity.LocationAppearence.Performance.FindInputBehaviours<PickableInputBehaviour>();
                                PickUpMode pickupMode = PickUpMode.Generic;
                                if (pickupBehaviour.Length > 0)
                                    pickupMode = pickupBehaviour[0].PickUpMode;
                                return new ScenarioReaction[]
                                {
                                    new HOGFramework.model.scenario.reaction.PickUp(entity, pickupMode)
                                };
                            }
                        }
                    }
                }
            }
            return base.GetReaction(scenarioAction);
        }

        public override void LoadFromJson(JsonData data, IImmutableOrderedDictionary<string, Entity> entityResolver, List<Entity> notUsedInObjectives)
        {
            base.LoadFromJson(data, entityResolver, notUsedInObjectives);

            // Both collections are cleared first, so loading again replaces the state rather than
            // appending to it.
            items.Clear();
            pagingConfiguration.Clear();
            JsonData jsonItems = data["Items"];
            for (var i = 0; i < jsonItems.Count; i++)
            {
                EntityListObjectiveItem item = new EntityListObjectiveItem();
                item.LoadFromJson(jsonItems[i], entityResolver);
                items.Add(item.ID, item);
            }

            // Configurations resolve item IDs through items, so they must be read after it; when
            // the key is absent PreparePages builds zero pages.
            if (data.Exists("PagingConfiguration"))
            {
                jsonItems = data["PagingConfiguration"];
                for (var i = 0; i < jsonItems.Count; i++)
                {
                    EntityListObjectivePageConfiguration item = new EntityListObjectivePageConfiguration();
                    item.LoadFromJson(jsonItems[i], items);
                    pagingConfiguration.Add(item);
                }
            }

            // A Pages array marks saved state: pages are rebuilt from item IDs and PreparePages is
            // skipped, so this method does not remove these entities from notUsedInObjectives.
            if (data.Exists("Pages"))
            {
                pages = new List<List<EntityListObjectiveItem>>();
                JsonData jsonPages = data["Pages"];
                for (var i = 0; i < jsonPages.Count; i++)
                {
                    pages.Add(new List<EntityListObjectiveItem>());
                    JsonData jsonPage = data["Pages"][i];
                    for (var j = 0; j < jsonPage.Count; j++)
                    {
                        pages[i].Add(items[jsonPage[j].ToString()]);
                    }
                }
                if (data.Exists("PageIndex"))
                {
                    var savedIndex = data["PageIndex"].AsInt32();
                    // An out-of-range saved index is ignored, and pageIndex keeps its current
                    // value.
                    if (savedIndex >= 0 && savedIndex < pages.Count)
                    {
                        pageIndex = savedIndex;
                    }
                }
            }
            else
            {
                PreparePages(notUsedInObjectives);
            }
        }

        /// <summary>
        /// Includes the built pages, so a reload takes the restore branch instead of drawing new
        /// random items.
        /// </summary>
        public override JsonData SaveToJson()
        {
            JsonData result = base.SaveToJson();

            //Save items
            result["Items"] = new JsonData(JsonType.Array);
            for (var i = 0; i < items.Count; i++)
            {
                // Items are read by position here, giving their load order.
                result["Items"].Add(items[i].SaveToJson());
            }

            //Save paging configurations
            result["PagingConfiguration"] = new JsonData(JsonType.Array);
            for (var i = 0; i < pagingConfiguration.Count; i++)
            {
                result["PagingConfiguration"].Add(pagingConfiguration[i].SaveToJson());
            }

            //Save pages
            result["Pages"] = new JsonData(JsonType.Array);
            for (var i = 0; i < pages.Count; i++)
            {
                result["Pages"].Add(new JsonData(JsonType.Array));
                for (var j = 0; j < pages[i].Count; j++)
                {
                    result["Pages"][i].Add(pages[i][j].ID);
                }
            }

            // LoadFromJson reads this back only when Pages is present.
            result["PageIndex"] = PageIndex;

            return result;
        }
    }

    /// <summary>
    /// One target of the list: a group of entities, plus an optional HiddenBy entity that blocks
    /// pickup while its LocationAppearence is enabled.
    /// </summary>
    public class EntityListObjectiveItem
    {
        public string ID { get; private set; }

        public string Caption { get; private set; }

        public List<Entity> Entities { get; private set; }

        public Entity HiddenBy;

        public EntityListObjectiveItem()
        {
            Entities = new List<Entity>();
        }

        /// <summary>
        /// Caption falls back to ID. HiddenBy and every listed entity must resolve, otherwise this
        /// throws with the missing ID.
        /// </summary>
        public void LoadFromJson(JsonData data, IImmutableOrderedDictionary<string, Entity> entityResolver)
        {
            ID = data["ID"].ToString();
            Caption = ID;
            if (data.Exists("Caption"))
            {
                Caption = data["Caption"].ToString();
            }
            string hiddenBy = data.AsString("HiddenBy", string.Empty);
            if (!string.IsNullOrEmpty(hiddenBy))
            {
                if (entityResolver.ContainsKey(hiddenBy))
                {
                    HiddenBy = entityResolver[hiddenBy];
                }
                else
                {
                    throw new Exception("[HiddenBy] Entity not found: " + hiddenBy);
                }
            }
            JsonData jsonEntities = data["Entities"];
            Entities.Clear();
            for (var i = 0; i < jsonEntities.Count; i++)
            {
                if (entityResolver.ContainsKey(jsonEntities[i].ToString()))
                {
                    Entities.Add(entityResolver[jsonEntities[i].ToString(), true]);
                }
                else
                {
                    throw new Exception("Entity not found: " + jsonEntities[i]);
                }
            }
        }

        public JsonData SaveToJson()
        {
            JsonData result = new JsonData();
            result["ID"] = ID;
            result["Caption"] = Caption;
            if (HiddenBy != null)
            {
                result["HiddenBy"] = HiddenBy.ID;
            }

            result["Entities"] = new JsonData(JsonType.Array);
            for (var i = 0; i < Entities.Count; i++)
            {
                result["Entities"].Add(Entities[i].ID);
            }

            return result;
        }
    }

    /// <summary>
    /// One page's layout: PageCapacity, the fixed Items, PageSize, and an optional PickOnFinish
    /// item that is collected when the page ends.
    /// </summary>
    public class EntityListObjectivePageConfiguration
    {
        List<EntityListObjectiveItem> items = new List<EntityListObjectiveItem>();

        public EntityListObjectivePageConfiguration()
        {
        }

        public int PageCapacity { get; private set; }

        public int PageSize { get; private set; }

        public EntityListObjectiveItem PickOnFinish { get; private set; }

        public IImmutableList<EntityListObjectiveItem> Items
        {
            get { return items; }
        }

        /// <summary>
        /// PageSize starts equal to PageCapacity, and a trailing STOP entry sets it to its own
        /// position, which is the number of fixed items before it. Example: Items [a, b, STOP] with
        /// PageCapacity 5 gives PageSize 2, so no random items are added; without STOP, PageSize
        /// stays 5 and up to 3 random items are added.
        /// </summary>
        public void LoadFromJson(JsonData data, IImmutableOrderedDictionary<string, EntityListObjectiveItem> itemResolver)
        {
            items.Clear();
            PageCapacity = data["PageCapacity"].AsInt32();
            PageSize = PageCapacity;
            if (data.Exists("PickOnFinish"))
            {
                PickOnFinish = itemResolver[data.AsString("PickOnFinish", String.Empty)];
            }
            JsonData itemIDs = data["Items"];
            for (var i = 0; i < itemIDs.Count; i++)
            {
                string itemID = itemIDs[i].ToString();
                if (itemID == "STOP")
                {
                    if (i < itemIDs.Count - 1)
                    {
                        // STOP anywhere but last is rejected.
                        throw new Exception();
                    }
                    PageSize = i;
                }
                else
                {
                    items.Add(itemResolver[itemID, true]);
                }
            }
        }

        /// <summary>
        /// STOP is not written out; Items holds only the resolved fixed items.
        /// </summary>
        public JsonData SaveToJson()
        {
            JsonData result = new JsonData();
            result["PageCapacity"] = PageCapacity;
            result["PageSize"] = PageSize;

            if (PickOnFinish != null)
            {
                result["PickOnFinish"] = PickOnFinish.ID;
            }

            result["Items"] = new JsonData(JsonType.Array);
            for (var i = 0; i < Items.Count; i++)
            {
                result["Items"].Add(Items[i].ID);
            }
            return result;
        }
    }
}
