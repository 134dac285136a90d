/*
 * Runs a puzzle of three overlapping rings, each holding three numbered token entities in slots at
 * 270, 150 and 30 degrees around the ring's centre, with three tokens shared between pairs of
 * rings. The gears table holds the logical state. Clicking a ring starts an animated 120-degree
 * turn in Update; when the turn ends, RotateGear cycles that ring's slots and copies the shared
 * slots to the neighbouring rings. CheckPuzzleState then lights glows for correct slots and solves
 * the puzzle when all nine match correctGearsState. Reset builds the starting layout by undoing
 * turns from the solved state, and the gears table is saved to and loaded from JSON.
 */
using HOGFramework;
using HOGFramework.Constants;
using HOGFramework.model;
using FlatFramework;
using UnityEngine;
using System;
using CustomCollections;
using HOGFramework.model.scenario.action;
using HOGFramework.model.scenario.reaction;

public class Fouquets_CylinderPuzzlePopUp : PuzzleScript
{
    private const float RADIUS = 120;
    private const float SPEED = 160;

    #region Fields
    private bool isMoving = false;
    /// <summary>
    /// Token entity names in each ring's three slots. The pairs gears[0][2]/gears[1][0],
    /// gears[0][1]/gears[2][0] and gears[1][1]/gears[2][2] are the same physical slot, and
    /// RotateGear keeps each pair equal.
    /// </summary>
    private string[][] gears = new string[][]{
        new string[]{"01", "02", "03"},
        new string[]{"03", "05", "06"},
        new string[]{"02", "04", "05"}
    };

    /// <summary>
    /// Solved layout; it also keeps the shared pairs equal, holding 05, 04 and 02.
    /// </summary>
    private string[][] correctGearsState = new string[][]{
        new string[]{"06", "04", "05"},
        new string[]{"05", "02", "03"},
        new string[]{"04", "01", "02"}
    };

    /// <summary>
    /// Glow entity per slot. Shared slots use the same glow, and both entries receive the same
    /// value while the shared slots agree.
    /// </summary>
    private string[][] glowNames = new string[][]{
        new string[]{"Glow01", "Glow02", "Glow03"},
        new string[]{"Glow03", "Glow05", "Glow06"},
        new string[]{"Glow02", "Glow04", "Glow05"}
    };

    public List<CenterRotatedEntity> centerGears = new List<CenterRotatedEntity>();
    /// <summary>
    /// Ring centres. Shared slots coincide: for example, ring 0 slot 2 at 30 degrees lands near
    /// (613, 396) and ring 1 slot 0 at 270 degrees lands near (614, 398).
    /// </summary>
    private Vector2[] gearsPosition = new Vector2[]{
        new Vector2(509, 336),
        new Vector2(614, 518),
        new Vector2(405, 518)
    };

    /// <summary>
    /// Angles in degrees for slots 0, 1 and 2 of the ring being drawn; Update advances them during
    /// a turn.
    /// </summary>
    private float[] currAngles = new float[]{270.0f, 150, 30};

    public int movingGearIndex;

    #endregion


    public Fouquets_CylinderPuzzlePopUp(HOGFramework.model.Location location)
        :base(location)
    {
        
        // Places each ring graphic at its centre with zero rotation before it is wrapped below.
        for (int i = 0; i < 3; i++) {
            location.Entities[string.Format("Gear{0:00}", i+1)].LocationAppearence.Rotation = 0;
            FlatBounds bounds = location.Entities[string.Format("Gear{0:00}", i+1)].LocationAppearence.Bounds;
            bounds.Center = gearsPosition[i];
            location.Entities[string.Format("Gear{0:00}", i+1)].LocationAppearence.Bounds = bounds;
        }

        centerGears.Add(new CenterRotatedEntity(location.Entities["Gear01"]));
        centerGears.Add(new CenterRotatedEntity(location.Entities["Gear02"]));
        centerGears.Add(new CenterRotatedEntity(location.Entities["Gear03"]));

        Reset();
    }

    private void CheckPuzzleState()
    {
        bool correct = true;
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++) 
            {
                Location.Entities[glowNames[i][j]].LocationAppearence.Enabled = gears[i][j] == correctGearsState[i][j];
                // correct ends true only if all nine slots match, and a solved state calls Skip
                // directly.
                correct &= gears[i][j] == correctGearsState[i][j];
            }
        }

        if (correct) 
        {
            Skip();
        }
    }

    private void RotateGearBackward(int index)
    {
        // Two forward turns of a three-slot cycle equal one backward turn.
        RotateGear(index);
        RotateGear(index);
    }

    private void RotateGear(int index)
    {
        // Cycles the slots left: slot 0 takes slot 1, slot 1 takes slot 2, and slot 2 takes the
        // old slot 0. This matches the animation, which moves the token at 150 degrees to 270.
        string tmp = gears[index][0];
        gears[index][0] = gears[index][1];
        gears[index][1] = gears[index][2];
        gears[index][2] = tmp;

        // Copies this ring's shared slots into the neighbouring rings so the shared pairs stay
        // equal.
        if (index == 0) {
            gears[1][0] = gears[0][2];
            gears[2][0] = gears[0][1];
        }
        if (index == 1) {
            gears[0][2] = gears[1][0];
            gears[2][2] = gears[1][1];
        }

        if (index == 2) {
            gears[0][1] = gears[2][0];
            gears[1][1] = gears[2][2];
        }
    }

    public override bool ShowPuzzleUIAutomatically()
    {
        // Shown automatically only before the puzzle is solved and once the closed cylinder is no
        // longer visible.
        return !Location.MetaProperties.ContainsKey("PuzzleSolved") && !Location.Entities["ClosedCylinder"].LocationAppearence.Enabled;
    }

    private void SetCirclesPosition()
    {
        // Rebuilds every token's position from the gears table, placing slot j of ring i at RADIUS
        // from that ring's centre at 270, 150 or 30 degrees. Shared tokens are placed twice, at
        // nearly the same point.
        currAngles = new float[]{270.0f, 150, 30};
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++) 
            {
                Entity e = Location.Entities[gears[i][j]];
                Vector2 center = centerGears[i].Center;
                FlatBounds bounds = e.LocationAppearence.Bounds;
                bounds.Center = new Vector2(center.x + RADIUS * Mathf.Cos(Mathf.Deg2Rad*currAngles[j]), center.y + RADIUS * Mathf.Sin(Mathf.Deg2Rad*currAngles[j]));
                e.LocationAppearence.Bounds = bounds;
            }
        }
    }

    public override void Activate()
    {
        base.Activate();
        isMoving = false;
        currAngles = new float[]{270.0f, 150, 30};
        SetCirclesPosition();
        // Raises an EnterLocation scenario action for this location once the tokens are placed.
        ScenarioVC.Instance.Action(new EnterLocation(Location));
    }

    public override void Reset()
    {
        isMoving = false;
        currAngles = new float[]{270.0f, 150, 30};
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++) 
            {
                // Starting from the solved state and undoing five turns yields a layout that
                // forward turns can bring back to solved.
                gears[i][j] = correctGearsState[i][j];
            }
        }

        RotateGearBackward(2);
        RotateGearBackward(0);
        RotateGearBackward(0);
        RotateGearBackward(2);
        RotateGearBackward(0);

        SetCirclesPosition();

        // Lights the glows for slots that are already correct in the scrambled layout.
        CheckPuzzleState();
    }

    private void HideGlowings() 
    {
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++) 
                Location.Entities[glowNames[i][j]].LocationAppearence.Enabled = false;
        }
    }

    public override void Skip()
    {
        // Set to "1" here; clicking the opened cylinder later sets it to "2".
        Location.MetaProperties["PuzzleSolved"]="1";
        AudioManager.Instance.PlaySound(Sound.ItemReward);

        (LocationVC as CloseupPuzzleVC).DisablePuzzleUI();
        LocationVC.PlayAnimation("OpenCylinder");
    }

    public void ClosedCylinder_MouseDown() 
    {
        LocationVC.PlayAnimation("StartPuzzle");
        (LocationVC as CloseupPuzzleVC).EnablePuzzleUI();
    }

    public void OpenedCylinder_MouseDown() 
    {
        // Records the second stage, closes this pop-up and re-enters the player's current
        // location.
        Location.MetaProperties["PuzzleSolved"]="2";
        Close();
        ScenarioVC.Instance.Action(new EnterLocation(Player.currentPlayer.CurrentLocation));
    }

    public void Gear01_MouseDown() 
    {
        // Clicks are ignored during a turn, so only one ring animates at a time.
        if (isMoving)
            return;
        movingGearIndex = 0;
        isMoving = true;
        // Glows stay hidden for the turn and are redrawn by CheckPuzzleState when it ends.
        HideGlowings();
        AudioManager.Instance.PlaySound("Game/Fouquets_CylinderPuzzlePopUp/Sounds/Rotate.ogg");
    }
    public void Gear02_MouseDown() 
    {
        if (isMoving)
            return;
        movingGearIndex = 1;
        isMoving = true;
        HideGlowings();
        AudioManager.Instance.PlaySound("Game/Fouquets_CylinderPuzzlePopUp/Sounds/Rotate.ogg");
    }
    public void Gear03_MouseDown() 
    {
        if (isMoving)
            return;
        movingGearIndex = 2;
        isMoving = true;
        HideGlowings();
        AudioManager.Instance.PlaySound("Game/Fouquets_CylinderPuzzlePopUp/Sounds/Rotate.ogg");
    }

    public override Hint Hint()
    {
        // Hints follow the stages: cylinder closed, then puzzle unsolved, then solved with the
        // opened cylinder still to click.
        if (Location.Entities["ClosedCylinder"].LocationAppearence.Enabled)
        {
            return new Hint("$I need to open the cylinder.$", new Hint.EntityPosition(Location.Entities["ClosedCylinder"]));
        }
        if (!Location.MetaProperties.ContainsKey("PuzzleSolved"))
        {
            return new Hint("$Lower numbers should go to the top and left, higher numbers to the bottom$");
        }
        else
        {
            return new Hint("$I need to take the poem.$", new Hint.EntityPosition(Location.Entities["OpenedCylinder"]));
        }
    }

    public override void LoadFromJson(LitJson.JsonData data)
    {
        base.LoadFromJson(data);
        // Without saved gears a fresh scrambled layout is built; loaded tokens are positioned by
        // the next Activate.
        if (data.Exists("Gears"))
        {
            for (int i=0;i<3;i++)
                for (int j=0;j<3;j++) {
                    gears[i][j] = data["Gears"][string.Format("{0}, {1}",i,j)].ToString();
                }
        }else
        {
            Reset();
        }
    }

    public override LitJson.JsonData SaveToJson()
    {
        LitJson.JsonData data = base.SaveToJson();

        LitJson.JsonData gearsData = new LitJson.JsonData(LitJson.JsonType.Object);
        data["Gears"] = gearsData;
        for (int i=0;i<3;i++)
            for (int j=0;j<3;j++) {
                // Keys are "i, j" strings, such as "0, 2" for ring 0 slot 2, matching
                // LoadFromJson.
                gearsData[string.Format("{0}, {1}",i,j)] = gears[i][j];
            }

        return data;
    }

	public override void Update ()
    {
		base.Update ();
        if (isMoving)
        {
            for (int i = 0; i < 3; ++i) {
                // All three slot angles advance at 160 degrees per second, so a 120-degree turn
                // takes about 0.75 seconds.
                currAngles[i] += SPEED * Time.deltaTime;
            }

            // Overshoot is clamped to the end angles 390, 270 and 150, which are the positions of
            // slots 2, 0 and 1.
            if (currAngles[0] >= 390) {
                currAngles = new float[]{390.0f, 270, 150};
            }

            // Turns the ring graphic together with its tokens.
            centerGears[movingGearIndex].Angle += SPEED * Time.deltaTime;
            for (int i = 0; i < 3; i++) {
                Entity e = Location.Entities[gears[movingGearIndex][i]];
                Vector2 center = centerGears[movingGearIndex].Center;
                FlatBounds bounds = e.LocationAppearence.Bounds;
                bounds.Center = new Vector2(center.x + RADIUS * Mathf.Cos(Mathf.Deg2Rad*currAngles[i]), center.y + RADIUS * Mathf.Sin(Mathf.Deg2Rad*currAngles[i]));
                e.LocationAppearence.Bounds = bounds;
            }

            // The exact comparison works because the clamp above assigns exactly 390; only then is
            // the logical rotation applied and the state checked.
            if (currAngles[0] == 390) {
                isMoving = false;
                currAngles = new float[]{270.0f, 150, 30};
                RotateGear(movingGearIndex);
                CheckPuzzleState();
            }
        }
	}

}
