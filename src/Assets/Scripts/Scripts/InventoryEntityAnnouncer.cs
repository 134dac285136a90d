using UnityEngine;
using HOGFramework;
using FlatFramework;
using HOGFramework.model;
using Utils = FlatFramework.Utils;

public class InventoryEntityAnnouncer : EntityAnnouncer
{
    protected override string WindowURL
    {
        get { return "UI/InventoryEntityAnnouncer.wgt"; }
    }

    protected override string WidgetName
    {
        get { return "Root"; }
    }

    protected override Image EntityImage
    {
        get { return this["Root/Back/ObjIco"] as Image; }
    }

    private ColoredRectangle background;

    public override void Start()
    {
        base.Start();

        this.EntityImage.SaveProportions = true;

        (this["Root/Back/ObjName"] as Label).Text = this.entity.Caption;

        // A half-transparent black rectangle, 1280 by 768, dims everything behind the announcer.
        this.background = new GameObject("DarkBackground").AddComponent<ColoredRectangle>();
        this.background.color = new Color(0, 0, 0, 0.5f);

        this.background.position = new Vector3(0, 0);
        this.background.Size = new Vector2(1280, 768);

        Utils.ControlledSetParentTransform(this.background, this[WidgetName]);
        // Inserting at the lowest child slot keeps the dark background behind the announcer's own
        // widgets.
        this[WidgetName].ZOrderer.Insert(this[WidgetName].ZOrdererChildrenLowBound, this.background.ZOrderer);
        this.background.Reveal();
    }
}
