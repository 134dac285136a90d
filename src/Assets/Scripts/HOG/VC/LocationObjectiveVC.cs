/*
 * Base controller for a location's objective panel. It holds the panel's ControlsContainer,
 * reports CountMisses as false, and gives subclasses empty hooks for the F5 key and for cursor
 * detach. CustomUpdate calls KeyDownF5 on an F5 press only when the "Cheats" config flag is true,
 * and defaults to false when the flag is absent.
 */
using UnityEngine;
using HOGFramework.model;
using HOGFramework;


public class LocationObjectiveVC : CustomMonoBehaviour
{

    private Widget controlsContainer;

    public virtual Widget ControlsContainer
    {
        get { return controlsContainer; }
        set { HOGFramework.Utils.SetReadOnly(ref controlsContainer, value); }
    }

    public virtual bool CountMisses
    {
        get
        {
            return false;
        }
    }

    protected virtual void KeyDownF5()
    {

    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();
        // Both conditions must hold, because the unbraced if nests the key check under the config
        // check.
        if(Config.Data.AsBool("Cheats", false))
        if (Input.GetKeyDown(KeyCode.F5))
        {
            KeyDownF5();
        }
    }

    /// <summary>
    /// Called with returnToInventory false when the item does not go back; LocationNoObjectiveVC
    /// overrides it to pick the next cursor item.
    /// </summary>
    public virtual void OnDetachFromCursor(Entity entity, bool returnToInventory)
    {

    }
}
