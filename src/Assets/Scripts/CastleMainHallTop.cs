/*
 * Loads the Unity scene "FinalScreen" when SwitchToNextLocation is called.
 */
using UnityEngine;
using HOGFramework.model;

public class CastleMainHallTop : LocationScript 
{
    public CastleMainHallTop(Location location) : base(location)
    {
    }

    public void SwitchToNextLocation()
    {
        Application.LoadLevel("FinalScreen");
    }
}
