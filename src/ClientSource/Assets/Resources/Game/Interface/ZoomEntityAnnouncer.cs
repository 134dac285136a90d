/*
 * An entity announcer laid out by its own .wgt: once the base has started, it sizes the entity
 * image to its body's static bounds and centres it in the root.
 */
using FlatFramework;


using HOGFramework.model.entity.inputbehaviour;
using UnityEngine;


using Utils = FlatFramework.Utils;

public class ZoomEntityAnnouncer : EntityAnnouncer
{
  protected override string WindowURL { get { return "UI/ZoomEntityAnnouncer.wgt"; } }
  
  protected override string WidgetName { get { return "Root"; } }
  
  protected override Image EntityImage { get { return this["Root/Entity"] as Image; } }
  
  public override void Start()
  {
    base.Start();
    
    Widget root = this[WidgetName];
    
    EntityImage.Size = EntityImage.Body.LocalBoundsStatic.Size;
    // For example, a 400x300 root and a 100x50 image give the position 0.5 * (300, 250) = (150,
    // 125).
    EntityImage.position = 0.5f * (root.Size - EntityImage.Size);
  }
}
