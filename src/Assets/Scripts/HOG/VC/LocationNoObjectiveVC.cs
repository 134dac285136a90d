/*
 * Drives an eight-cell inventory bar that groups inventory entities by caption, or by ID when the
 * caption is empty. Each cell shows one group's representative with a "have/total" counter, and
 * the bar scrolls in pages of eight. Start wires the cell widgets and subscribes to inventory add
 * and remove events. Those handlers create or destroy EntityVC objects under an "EntityContainer"
 * object and rebuild the grouping. CustomUpdate maps groups to cells, returns displaced bodies to
 * the container and sets the scroll buttons. Teardown undoes Start, and the static scratch buffers
 * are shared by every instance.
 */
using System;
using UnityEngine;
using HOGFramework.Constants;
using HOGFramework.model;
using HOGFramework;
using FlatFramework;


using CustomCollections;

public class LocationNoObjectiveVC : LocationObjectiveVC
{
    private const int INV_SIZE = 8; // inventory size
    
    
    /// <summary>
    /// Each entity's view controller; created on demand by AddEntity, including from CustomUpdate
    /// and OnDetachFromCursor when one is missing.
    /// </summary>
    private OrderedDictionary<Entity, EntityVC> entityVCs;

    
    
    private Button ScrollLeftButton;
    private Button ScrollRightButton;
    
    private List<Image> entityImages;
    private List<Label> entityCounters;
    private GameObject entityContainer;

    private Entity currentTipEntity;

    /// <summary>
    /// Index in entitiesOrder of the group shown in cell 0; TrimInventoryOffset keeps it within
    /// 0..max(0, groups - 8).
    /// </summary>
    private int inventoryOffset;
    
    /// <summary>
    /// Group keys in first-seen order; the group at index i goes to cell i - inventoryOffset.
    /// </summary>
    private List<string> entitiesOrder; // which inventory cells by order so far
    /// <summary>
    /// After UpdateEntitiesDistribution every list is non-empty and its element 0 is the group's
    /// representative.
    /// </summary>
    private Dictionary<string, List<Entity>> entitiesDistribution; // how different kinds of entities distributed along the cells
    /// <summary>
    /// Denominator of each cell counter; it stays 0 when the entity has no model group.
    /// </summary>
    private Dictionary<string, int> entitiesLimit;

    public OrderedDictionary<Entity, EntityVC> EntityVCs
    {
        get
        {
            if (entityVCs == null)
                entityVCs = new OrderedDictionary<Entity, EntityVC>();
            return entityVCs;
        }
    }

    public List<Image> EntityImages
    {
        get
        {
            if (entityImages == null)
                entityImages = new List<Image>();
            return entityImages;
        }
    }

    public List<Label> EntityCounters
    {
        get
        {
            if (entityCounters == null)
                entityCounters = new List<Label>();
            return entityCounters;
        }
    }

    public void Start()
    {
        entitiesOrder = new List<string>();
        entitiesLimit = new Dictionary<string, int>();
        entitiesDistribution = new Dictionary<string, List<Entity>>();

        Player.currentPlayer.Inventory.EntityAdded += EntityAddedHandler;
        Player.currentPlayer.Inventory.EntityRemoved += EntityRemovedHandler;
        currentTipEntity = null;
        
        for (int i = 0; i < INV_SIZE; ++i)
        {
          // The two-digit format gives widget paths "Obj01" to "Obj08", with counters at
          // "Obj01/Count" and so on.
          Image image = ControlsContainer.GetWidgetByPath(string.Format("Obj{0:00}", i+1)) as Image;
          Label caption = ControlsContainer.GetWidgetByPath(string.Format("Obj{0:00}/Count", i+1)) as Label;

          image.OnMouseDown += InventoryItemMouseDown;
          image.OnMouseEnter += InventoryItemMouseEnter;
          image.OnMouseLeave += InventoryItemMouseLeave;
          // The counter label takes no mouse input.
          caption.allowMouse = false;
          
          EntityCounters.Add(caption);
          EntityImages.Add(image);
        }
       
        // Builds the grouping from the inventory as it is at Start; view controllers for
        // representatives are created later by CustomUpdate.
        UpdateEntitiesDistribution();

        ScrollLeftButton = ControlsContainer.GetWidgetByPath("BtnLeft") as Button;
        ScrollLeftButton.OnMouseDown = ScrollLeftButtonMouseDown;
        // Both buttons start disabled; CustomUpdate enables them when scrolling is possible.
        ScrollLeftButton.Enabled = false;

        ScrollRightButton = ControlsContainer.GetWidgetByPath("BtnRight") as Button;
        ScrollRightButton.OnMouseDown = ScrollRightButtonMouseDown;
        ScrollRightButton.Enabled = false;
        
        // Holds every EntityVC that is not currently placed in a cell.
        entityContainer = new GameObject("EntityContainer");
        FlatFramework.Utils.ControlledSetParentTransform(entityContainer, ControlsContainer);
        
    }

    /// <summary>
    /// Rebuilds the grouping in four passes. First it drops entities that have left the inventory,
    /// then removes empty groups. It then appends new inventory entities, with new keys added at
    /// the end, and finally recomputes limits. Existing groups keep their positions, so cells do
    /// not shuffle when items arrive.
    /// </summary>
    public void UpdateEntitiesDistribution()
    {
        foreach (List<Entity> entitiesGroup in entitiesDistribution.Values)
        {
            // The index advances only when nothing is removed, because RemoveAt shifts the later
            // items down.
            for (int i = 0; i < entitiesGroup.Count; )
            {
                Entity entity = entitiesGroup[i];
                if(!Player.currentPlayer.Inventory.Entities.Contains(entity))
                    entitiesGroup.RemoveAt(i);
                else
                    ++i;
            }
        }

        // Empty keys are collected first because changing a Dictionary while enumerating its Keys
        // throws InvalidOperationException.
        UpdateEntitiesDistribution_removeList.Clear();
        var emptyEntitiesKeys = UpdateEntitiesDistribution_removeList;

        foreach (string entityName in entitiesDistribution.Keys)
            if (entitiesDistribution[entityName].Count == 0)
                emptyEntitiesKeys.Add(entityName);

        foreach (string entityName in emptyEntitiesKeys)
        {
            entitiesDistribution.Remove(entityName);
            entitiesOrder.Remove(entityName);
        }

        for (int i = 0; i < Player.currentPlayer.Inventory.Entities.Count; ++i)
        {
            Entity entity = Player.currentPlayer.Inventory.Entities[i];
            if (entity.InventoryAppearence == null)
                continue; // nothing to show in a cell (AddEntity warns of it)

            // For example, two entities captioned "Key" share one cell, while an entity with an
            // empty caption is grouped under its ID.
            string entityCaption = !string.IsNullOrEmpty(entity.Caption) ? entity.Caption : entity.ID;

            if (entitiesOrder.Contains(entityCaption))
            {
                if (!entitiesDistribution[entityCaption].Contains(entity))
                    entitiesDistribution[entityCaption].Add(entity);
            }
            else
            {
                entitiesOrder.Add(entityCaption);
                entitiesDistribution[entityCaption] = new List<Entity>();
                entitiesDistribution[entityCaption].Add(entity);
            }
        }

        // The limit counts the model group plus the representative, each as 1 when its PickupCount
        // is 0 or it is in the inventory, minus one for each alternative removed. For example,
        // group {A, B} plus representative R, all held, gives 3; if A's alternatives are {A, B}, B
        // is removed and the limit is 2.
        foreach(string entityName in entitiesDistribution.Keys)
        {
            var entitySumSize = 0;
            entitiesLimit[entityName] = 0;

            // Safe to index 0: empty groups were removed above.
            Entity repEntity = entitiesDistribution[entityName][0];

            var modelGroup = Player.currentPlayer.EntityGroups.GetGroup(repEntity);
            if(modelGroup == null)
                continue;

            var group = new List<Entity>(); // a copy: the model's group stays whole
            group.AddRange(modelGroup);

            // The representative is counted together with its model group.
            group.Add(repEntity);

            foreach (Entity entity in group)
            {
                if(entity.PickupCount == 0 || Player.currentPlayer.Inventory.Entities.Contains(entity)) // count fixed or exists
                    entitySumSize += 1;
            }


            for (int i = 0; i < group.Count; ++i)
            {
                var item = group[i];
                var alternatives = Player.currentPlayer.EntityGroups.GetAlternatives(item);

                if(alternatives == null)
                    continue;

                foreach (Entity alt in alternatives)
                {
                    if(alt == item)
                        continue;

                    // Remove returns true only when the alternative was still in the list, so each
                    // one is subtracted at most once.
                    if(group.Remove(alt))
                        entitySumSize -= 1;
                }
            }


            group.Remove(repEntity);

            entitiesLimit[entityName] = entitySumSize;

        }

    }

    public override void Teardown()
    {
        base.Teardown();

        // A final layout pass runs before the cells lose their bodies.
        CustomUpdate();

        for (int i = 0; i < INV_SIZE; ++i)
        {
          EntityImages[i].Body = null;
          EntityImages[i].OnMouseDown -= InventoryItemMouseDown;
          EntityImages[i].OnMouseEnter -= InventoryItemMouseEnter;
          EntityImages[i].OnMouseLeave -= InventoryItemMouseLeave;
        }

        FlatFramework.Utils.ControlledDestroy(entityContainer);

        Player.currentPlayer.Inventory.EntityAdded -= EntityAddedHandler;
        Player.currentPlayer.Inventory.EntityRemoved -= EntityRemovedHandler;
    }

    public void OnDestroy()
    {
        Teardown();
    }

    private void ShowInventoryTip(Widget widget)
    {
        // No tip is shown while the HUD sliding panel has a sliding type other than None.
        if(GameController.Instance.hud.SlidingPanel.slidingType != SlidingPanel.SlidingType.None)
            return;

        var entityVC = (widget as Image).Body.GetComponent<EntityVC>();
        currentTipEntity = entityVC.Entity;
        // The tip text uses the same caption-or-ID rule as the grouping key.
        GameController.Instance.hud.ShowInventoryTip(widget, !String.IsNullOrEmpty(entityVC.Entity.Caption) ? entityVC.Entity.Caption : entityVC.Entity.ID);
    }

    private void HideInventoryTip(Widget widget)
    {
        var entityVC = (widget as Image).Body.GetComponent<EntityVC>();
        // The tip is hidden only when it belongs to this cell's entity, so leaving one cell does
        // not close a tip another cell has just opened.
        if (entityVC.Entity == currentTipEntity)
        {
            GameController.Instance.hud.HideInventoryTip();
            currentTipEntity = null;
        }
    }

    private void TrimInventoryOffset()
    {
      // For example, with 11 groups an offset of 8 becomes min(3, 8) = 3; with 5 groups, 5 - 8 =
      // -3, so the offset clamps to 0.
      inventoryOffset = Mathf.Max(0, Mathf.Min(entitiesOrder.Count - INV_SIZE, inventoryOffset));
    }

    private void ScrollLeftButtonMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
    {
      if (!sender.Active)
        return;

      // Pages by a full bar; from offset 3 this gives -5, which the trim raises to 0.
      inventoryOffset -= INV_SIZE;
      TrimInventoryOffset();
    }

    private void ScrollRightButtonMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
    {
      if (!sender.Active)
        return;

      inventoryOffset += INV_SIZE;
      TrimInventoryOffset();
    }

    private void InventoryItemMouseEnter(Widget sender, Vector2 localPosition)
    {
        Image senderImage = sender as Image;
        // Cells with no body, or with the body named "Empty", show no tip.
        if (senderImage.Body == null || senderImage.Body.gameObject.name == "Empty")
            return;
        ShowInventoryTip(sender);
    }

    private void InventoryItemMouseLeave(Widget sender, Vector2 localPosition)
    {
        Image senderImage = sender as Image;
        if (senderImage.Body == null || senderImage.Body.gameObject.name == "Empty")
            return;
        HideInventoryTip(sender);
    }

    private void InventoryItemMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
    {
        if (mouseButton != MouseButton.Left)
            return;

        Image senderImage = sender as Image;
        if (senderImage.Body == null)
            return;

        var vc = senderImage.Body.GetComponent<EntityVC>();
        HideInventoryTip(sender);
        AudioManager.Instance.PlaySound(Sound.InventoryTakeItem, Sound.Volume.Full, Sound.Pan.Center, this);
        // With the entity's VC on the cursor, the next CustomUpdate treats its appearance as the
        // cursor body and fills the cell from the rest of the group.
        GameController.Instance.CursorEntityVC = vc;
    }

    private void AddEntity(Entity entity)
    {
        // The view object is named after the entity ID and is parented under the container with
        // the Inventory disposition.
        var vc = new GameObject(entity.ID).AddComponent<EntityVC>();
        FlatFramework.Utils.ControlledSetParentTransform(vc, entityContainer);
        vc.Disposition = EntityDisposition.Inventory;
        vc.Entity = entity;
        EntityVCs[entity] = vc;

        if (vc.InventoryAppearenceVC == null)
            Debug.LogWarning(string.Format("Entity {0} doesn't have InventoryAppearence", entity));
        else
            vc.InventoryAppearenceVC.Active = false;
    }

    private void EntityAddedHandler(Entity entity)
    {
        AddEntity(entity);
        UpdateEntitiesDistribution();
        // Jumps to the last page even when the entity joined an existing group; with 10 groups the
        // offset becomes 2.
        inventoryOffset = Mathf.Max(0, entitiesOrder.Count - INV_SIZE);
    }

    private void EntityRemovedHandler(Entity entity)
    {
        if (EntityVCs.ContainsKey(entity))
        {
            EntityVC vc = EntityVCs[entity];
            // The VC is destroyed only while it is a direct child of the container; the dictionary
            // entry is removed in either case.
            if (vc.transform.parent == entityContainer.transform)
                FlatFramework.Utils.ControlledDestroy(vc);
        }

        EntityVCs.Remove(entity);
        UpdateEntitiesDistribution();
    }

    public override void OnDetachFromCursor(Entity entity, bool returnToInventory)
    {
        base.OnDetachFromCursor(entity, returnToInventory);
        // When the item leaves the cursor without returning, the first entity of the same model
        // group still in the inventory becomes the player's cursor, and the search stops at that
        // first match.
        if (!returnToInventory)
        {
            var group = Player.currentPlayer.EntityGroups.GetGroup(entity);
            if (group == null)
                return;
            foreach (Entity item in group)
                if (Player.currentPlayer.Inventory.Entities.Contains(item))
                {
                    if (!entityVCs.ContainsKey(item))
                        AddEntity(item);
                    if (entityVCs.ContainsKey(item))
                    {
                        Player.currentPlayer.Cursor = item;
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Static scratch buffers shared by all instances, each sized to the eight cells.
    /// </summary>
    private static readonly List<string> UpdateEntitiesDistribution_removeList =
        new List<string>();
    private static readonly Body[] Update_bodies = new Body[INV_SIZE];
    private static readonly int[] Update_counts = new int[INV_SIZE];
    private static readonly int[] Update_totalCount = new int[INV_SIZE];
    private static readonly List<Body> Update_processedBodies = new List<Body>();

    /// <summary>
    /// First fills per-cell arrays of bodies, counts and totals from the visible window of groups,
    /// then swaps the cell bodies. Any appearance that is left active outside a cell and off the
    /// cursor is then hidden and reparented.
    /// </summary>
    public override void CustomUpdate()
    {
        base.CustomUpdate();

        var bodies = Update_bodies;
        Array.Clear(bodies, 0, INV_SIZE);
        int[] counts = Update_counts;
        Array.Clear(counts, 0, INV_SIZE);
        int[] totalCount = Update_totalCount;
        Array.Clear(totalCount, 0, INV_SIZE);
        
        Body extraBody = null;

        TrimInventoryOffset();
        for (int i = 0; i < entitiesOrder.Count; ++i)
        {
            var group = entitiesDistribution[entitiesOrder[i]];
            Entity some = group[0];

            if (!EntityVCs.ContainsKey(some))
                AddEntity(some);

            var vc = EntityVCs[some];

            var gridPos = i - inventoryOffset;
            if (gridPos < 0 || gridPos >= INV_SIZE)
            {
                // Groups outside the window keep their appearance hidden.
                vc.InventoryAppearenceVC.Active = false;
            }
            else
            {
                vc.InventoryAppearenceVC.Active = true;
                counts[gridPos] = group.Count;
                totalCount[gridPos] = entitiesLimit[entitiesOrder[i]];
                // When the representative is on the cursor, the cell shows the group's second
                // entity, if any, and the count drops by one; a group of 3 shows group[1] with 2
                // on the counter.
                if (vc == GameController.Instance.CursorEntityVC)
                {
                    extraBody = vc.InventoryAppearenceVC;
                    if (group.Count > 1)
                    {
                        some = group[1];

                        if (!EntityVCs.ContainsKey(some))
                            AddEntity(some);

                        vc = EntityVCs[some];

                        vc.InventoryAppearenceVC.Active = true;
                        bodies[gridPos] = vc.InventoryAppearenceVC;
                    }
                    --counts[gridPos];
                }
                else
                {
                    bodies[gridPos] = vc.InventoryAppearenceVC;
                }
            }
        }

        // update bodies
        Update_processedBodies.Clear();
        var processedBodies = Update_processedBodies;
        
            for (int i = 0; i < INV_SIZE; ++i)
            {
              // A cell is hidden only when its current body is the cursor's appearance and no new
              // body replaces it.
              EntityImages[i].Active = EntityImages[i].Body != extraBody || bodies[i] != null;

              // For example, count 2 with total 5 shows "2/5"; a total of 1, or a count of 0,
              // shows nothing.
              if (totalCount[i] > 1 && counts[i] > 0)
                EntityCounters[i].Text = string.Format("{0}/{1}", counts[i], totalCount[i]);
              else
                EntityCounters[i].Text = string.Empty;

              if (bodies[i] == EntityImages[i].Body)
                continue;

              // The old body is hidden and sent back to the container unless it is the "Empty"
              // placeholder or the cursor body. It is also kept when it was already placed in an
              // earlier cell during this pass, so a body moved from cell 3 to cell 1 stays
              // visible.
              if (EntityImages[i].Body != null && EntityImages[i].Body.gameObject.name != "Empty" && EntityImages[i].Body != extraBody && !processedBodies.Contains(EntityImages[i].Body))
              {
                var vc = EntityImages[i].Body.GetComponent<EntityVC>();
                vc.InventoryAppearenceVC.Active = false;
                FlatFramework.Utils.ControlledSetParentTransform(EntityImages[i].Body, entityContainer);
              }

              EntityImages[i].Body = bodies[i];
              if (bodies[i] != null)
                processedBodies.Add(bodies[i]);
            }

        // The list is reused to collect the bodies of active cells for the sweep below.
        processedBodies.Clear();
        for (int i = 0; i < INV_SIZE; ++i)
        {
            if (EntityImages[i].Active)
                processedBodies.Add(EntityImages[i].Body);
        }
        foreach (var vc in EntityVCs.Values)
        {
            if (vc.InventoryAppearenceVC != null && !processedBodies.Contains(vc.InventoryAppearenceVC) && GameController.Instance.CursorEntityVC != vc && vc.InventoryAppearenceVC.Active)
            {
                vc.InventoryAppearenceVC.Active = false;
                FlatFramework.Utils.ControlledSetParentTransform(vc, entityContainer);
                vc.InventoryAppearenceVC.CustomUpdate();
            }
        }

        // With 11 groups, offset 0 enables Right, since 11 > 8; offset 3 disables it, since 8 > 8
        // is false.
        ScrollLeftButton.Enabled = inventoryOffset > 0;
        ScrollRightButton.Enabled = (entitiesOrder.Count - inventoryOffset) > INV_SIZE;
    }
          
}
