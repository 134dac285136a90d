/*
 * Runs a slider puzzle of four knobs, each dragged along a fixed track and snapped to one of three
 * stops, with a spring and a stick entity per knob redrawn to follow it. The button mouse-down
 * handlers record which knob is held and the grab offset. Update then drags that knob with the
 * mouse each frame and, on release, calls KnobMouseUp, which snaps the knob and passes it to
 * CheckSequence. A wrong stop sends every knob back to the B end of its track through Reset, and
 * when all four match their targets a queued Skip finishes the puzzle. The meta properties
 * PuzzleEnabled and PuzzleFinished gate input, hints and the puzzle UI.
 */
using HOGFramework.Constants;
using HOGFramework.model;
using HOGFramework;
using FlatFramework;
using UnityEngine;

public class FouquetsSalonPuzzle : PuzzleScript
{
    #region Constants

    /// <summary>
    /// Spring geometry at progress 0: Min.y is SpringTop and the height is SpringHeight, so the far
    /// edge sits at 356 + 231 = 587, and SetSpringPos keeps that edge fixed while it shrinks the
    /// spring.
    /// </summary>
    private const float SpringTop = 356f;
    private const float SpringHeight = 231f;
    private const float SpringWidth = 43f;
    #endregion

    #region Fields

    /// <summary>
    /// Vertical offset between the mouse and the held knob's Min.y, captured on mouse-down so the
    /// knob does not jump to the cursor while it is dragged.
    /// </summary>
    private float Dy;
    private bool puzzleUIShown = false;
    /// <summary>
    /// Index 0-3 of the knob being dragged, or -1 when none is held; Update drags and releases only
    /// while it is not -1.
    /// </summary>
    private int movingKnob;
    private bool[] knobMoved = new bool[4];
    #endregion

    /// <summary>
    /// Track for each knob: A and B share an x, so knobs move only in y, from 293 (progress 0) to
    /// 511 (progress 1).
    /// </summary>
    private KnobLine[] knobLines = new KnobLine[]
    {
        new KnobLine(){A = new Vector2(305,293),    B = new Vector2(305,511)},
        new KnobLine(){A = new Vector2(420,293),    B = new Vector2(420,511)},
        new KnobLine(){A = new Vector2(534,293),    B = new Vector2(534,511)},
        new KnobLine(){A = new Vector2(648,293),    B = new Vector2(648,511)}
    };

    private class KnobLine
    {
        public Vector2 A;
        public Vector2 B;
    }

    public FouquetsSalonPuzzle(HOGFramework.model.Location location)
        :base(location)
    {
        Reset();
    }

    public override void Deactivate()
    {
        base.Deactivate();
        // Cleared so that Update enables the puzzle UI again the next time this location runs.
        puzzleUIShown = false;
    }

    public override void Close()
    {
        (LocationVC as PuzzleVC).DisablePuzzleUI();
        base.Close();
    }

    public override void Reset()
    {
        movingKnob = -1;
        for(int i=0;i<4;i++)
        {
            knobMoved[i] = false;
            SetKnobPos(i, knobLines[i].B.y);
        }
    }

    private bool IsActionAllowed() {
        // True only while PuzzleEnabled is "1" and PuzzleFinished is absent; Hint uses it to
        // choose the puzzle hint over the base one.
        return Location.MetaProperties.ContainsKey("PuzzleEnabled") && (Location.MetaProperties["PuzzleEnabled"])=="1" && !Location.MetaProperties.ContainsKey("PuzzleFinished");
    }

    public override Hint Hint()
    {
        if (!IsActionAllowed()) return base.Hint();
        return new Hint("$This puzzle represents the four elements of Fire, Water, Air and Earth. Each element should be selected.$");
    }

    public override void Skip()
    {
        base.Skip();

        (LocationVC as PuzzleVC).DisablePuzzleUI();

        for(int i=0;i<4;i++)
        {
            Location.Entities[string.Format("Btn{0:00}", i+1)].LocationAppearence.Performance.Enabled = false;
        }

        MainChannel.AddLocAnimation("FinishPuzzle");
        // Once set, Update stops showing the UI and stops dragging knobs, and IsActionAllowed
        // turns false.
        Location.MetaProperties["PuzzleFinished"] = "1";

        AudioManager.Instance.PlaySound(Sound.ItemReward);

    }

    public override void Activate()
    {
        base.Activate();
        // Every activation puts all knobs back at the B end, so partial progress is not kept
        // between visits.
        Reset();
    }

    private Vector2 GetMousePos()
    {
        // Converts the camera's world mouse position into this location view's local space, which
        // is the space of the knob bounds and track coordinates.
        return GameController.Instance.GetLocationVC(Location).transform.worldToLocalMatrix.MultiplyPoint3x4(CameraController.WorldMousePosition);
    }

    private void CheckSequence(int movedKnob)
    {
        // Target progress per knob: knobs 0, 2 and 3 must sit at the A end (0) and knob 1 at the
        // midpoint (0.5). A knob counts as placed when it is within 0.25 of its target.
        float[] coeffs = new float[]{0,1.0f/2,0,0};
        float progress;
        

        FlatBounds bounds = Location.Entities[string.Format("Btn{0:00}", movedKnob+1)].LocationAppearence.Bounds;

        KnobLine line = knobLines[movedKnob];
        // Progress is measured from the button's Min.y; for example, Min.y 402 on knob 1 gives
        // (402 - 293) / 218 = 0.5.
        progress = (bounds.Min.y - line.A.y)/(line.B.y - line.A.y);

        bool correct = Mathf.Abs(progress-coeffs[movedKnob])<0.25f;
        if (!correct)
        {
            AudioManager.Instance.PlaySound("Game/FouquetsSalonPuzzle/Sounds/BoxPuzzle_WrongUseAllGoBack.ogg");
            // A wrong stop on the released knob resets all four knobs, not just that one.
            Reset();
        }else{
            AudioManager.Instance.PlaySound("Game/FouquetsSalonPuzzle/Sounds/BoxPuzzle_CorrectPosition.ogg");

            // Reached only when the released knob is right; every knob is then re-measured, so the
            // puzzle finishes on whichever release completes the set.
            bool allSet = true;
            for (int i = 0; i < 4; i++)
            {
                bounds = Location.Entities[string.Format("Btn{0:00}", i+1)].LocationAppearence.Bounds;

                line = knobLines[i];
                progress = (bounds.Min.y - line.A.y)/(line.B.y - line.A.y);
                allSet &= Mathf.Abs(progress-coeffs[i])<0.25f;
            }
            if (allSet)
            {
                
                // Skip is queued on the main channel as a named method call instead of being
                // called directly.
                MainChannel.AddMethodCall("Skip");
            }

        }
        
            
    }

    public void Btn01_MouseDown(){
        if (Location.MetaProperties.ContainsKey("PuzzleEnabled") && (Location.MetaProperties["PuzzleEnabled"])=="1") {
            // Records the grab offset and the knob index; the dragging itself happens in Update.
            Dy = GetMousePos().y -  Location.Entities["Btn01"].LocationAppearence.Bounds.Min.y; movingKnob = 0;
        }
    }
    public void Btn02_MouseDown(){
        if (Location.MetaProperties.ContainsKey("PuzzleEnabled") && (Location.MetaProperties["PuzzleEnabled"])=="1") {
            Dy = GetMousePos().y -  Location.Entities["Btn02"].LocationAppearence.Bounds.Min.y; movingKnob = 1;
        }
    }
    public void Btn03_MouseDown(){
        if (Location.MetaProperties.ContainsKey("PuzzleEnabled") && (Location.MetaProperties["PuzzleEnabled"])=="1") {
            Dy = GetMousePos().y -  Location.Entities["Btn03"].LocationAppearence.Bounds.Min.y; movingKnob = 2;
        }
    }
    public void Btn04_MouseDown(){
        if (Location.MetaProperties.ContainsKey("PuzzleEnabled") && (Location.MetaProperties["PuzzleEnabled"])=="1") {
            Dy = GetMousePos().y -  Location.Entities["Btn04"].LocationAppearence.Bounds.Min.y; movingKnob = 3;
        }
    }

    /// <summary>
    /// Snaps the released knob to the nearest stop at progress 0, 0.5 or 1, then checks it.
    /// </summary>
    public void KnobMouseUp() 
    {
        FlatBounds bounds = Location.Entities[string.Format("Btn{0:00}", movingKnob+1)].LocationAppearence.Bounds;

        KnobLine line = knobLines[movingKnob];
        float progress = (bounds.Min.y - line.A.y)/(line.B.y - line.A.y);

        // downD rounds progress down to a multiple of 0.5, and upD rounds it to the nearest
        // multiple. For example, 0.3 gives downD 0 and upD 0.5, so the else branch snaps to 0.5;
        // 0.2 gives 0 for both and stays at 0.
        float downD = Mathf.FloorToInt(progress/0.5f)*0.5f;
        float upD = Mathf.FloorToInt((progress+0.25f)/0.5f)*0.5f;

        if (Mathf.Abs(downD - upD) < float.Epsilon ) 
        {
            SetKnobPos(movingKnob, (line.B.y- line.A.y)*downD + line.A.y);
        }else{
            SetKnobPos(movingKnob, (line.B.y- line.A.y)*upD + line.A.y);
        }

        // CheckSequence may call Reset, which already clears movingKnob; the clearing below covers
        // the correct case.
        CheckSequence(movingKnob);
        movingKnob = -1;
        Dy = 0;
    }

    private void SetSpringPos(int index, float dx){
        KnobLine line = knobLines[index];

        FlatBounds bounds = Location.Entities[string.Format("Spring{0:00}", index+1)].LocationAppearence.Bounds;
        Vector2 size = new Vector2(SpringWidth, SpringHeight);
        
        // The spring loses 200 units of height over the full track while its Min.y moves by the
        // same amount. For example, progress 1 gives height 31 at y 556, which still ends at 587.
        size -= new Vector2(0, 200*dx);
        Vector2 min = new Vector2(bounds.Min.x, (SpringTop + 200*dx));
        bounds.SetOriginSize(min, size);
        Location.Entities[string.Format("Spring{0:00}", index+1)].LocationAppearence.Bounds = bounds;

        bounds = Location.Entities[string.Format("Stick{0:00}", index+1)].LocationAppearence.Bounds;
        size = bounds.Size;
        // The stick keeps its size and only moves: its Min.y goes from 50 at progress 0 to 180 at
        // progress 1.
        min = new Vector2(bounds.Min.x, (50 + 130*dx));
        bounds.SetOriginSize(min, size);
        Location.Entities[string.Format("Stick{0:00}", index+1)].LocationAppearence.Bounds = bounds;
    }

    /// <summary>
    /// Places a knob at y clamped to its track, sets its x from the same progress, and updates its
    /// spring and stick to match.
    /// </summary>
    private void SetKnobPos(int knob, float y)
    {
        KnobLine line = knobLines[knob];

        // Clamping keeps progress within 0-1 however far the mouse is dragged past either end.
        if (y<line.A.y){
            y=line.A.y;
        }

       if (y>line.B.y) {
            y=line.B.y;
       }

       

       float progress = (y-line.A.y)/(line.B.y - line.A.y);

       FlatBounds bounds = Location.Entities[string.Format("Btn{0:00}", knob+1)].LocationAppearence.Bounds;
       Vector2 size = bounds.Size;
       Vector2 origin = new Vector2((line.B.x - line.A.x)*progress + line.A.x, y);
       bounds.SetOriginSize(origin, size);
       Location.Entities[string.Format("Btn{0:00}", knob+1)].LocationAppearence.Bounds = bounds;

       SetSpringPos(knob, progress);
    }

    public override void Update()
    {
        base.Update ();
        if (Location.MetaProperties.ContainsKey("PuzzleEnabled") && (Location.MetaProperties["PuzzleEnabled"])=="1") {

            if (!Location.MetaProperties.ContainsKey("PuzzleFinished") || Location.MetaProperties["PuzzleFinished"]!="1") {
                // puzzleUIShown makes EnablePuzzleUI run once per activation, and only after the
                // view exists.
                if (LocationVC!=null && !puzzleUIShown) {
                    puzzleUIShown = true;
                    (LocationVC as PuzzleVC).EnablePuzzleUI();
                }
            }

            if (!Location.MetaProperties.ContainsKey("PuzzleFinished") || Location.MetaProperties["PuzzleFinished"]!="1") {
                // The release is handled before the drag step, and KnobMouseUp clears movingKnob,
                // so the released knob is not moved again in the same frame.
                if(Input.GetMouseButtonUp(0) && movingKnob > -1) {
                    KnobMouseUp();
                }
                    
                if (movingKnob > -1) 
                {
                    Debug.Log("Moving");
                    Vector2 mousePos = GetMousePos();
                    // Subtracting Dy keeps the grabbed point of the knob under the cursor.
                    SetKnobPos(movingKnob, mousePos.y-Dy);
                }
            }
        }
    }


}
