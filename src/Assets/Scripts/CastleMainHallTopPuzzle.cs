/*
 * Runs a six-picture flip puzzle in which each picture shows side A (state 0) or side B (state 1).
 * Each of four buttons flips a fixed set of pictures and plays one animation per flipped picture.
 * Presses are ignored during a one-second lock counted down in Update, and the state is checked
 * only when that lock ends; six pictures on side B calls Skip. InitPuzzle lays out the picture
 * entities from pictureState, which is saved and loaded as a JSON array of strings.
 */
using FlatFramework;
using HOGFramework.Constants;
using HOGFramework.model;
using System;
using UnityEngine;
using System.Linq;

public class CastleMainHallTopPuzzle : PuzzleScript
{
    bool isRotating;
    float timePassed;
    /// <summary>
    /// Side of each picture, 0 for A and 1 for B; Reset restores this start layout.
    /// </summary>
    int[] pictureState = { 1, 0, 0, 0, 0, 1 };
    /// <summary>
    /// Picture indices flipped by each button: Btn01 flips 3,4,5, Btn02 flips 1,3, Btn03 flips
    /// 0,1,2 and Btn04 flips 2,4. From the start state, Btn02 then Btn04 turns indices 1 to 4 to B
    /// and solves the puzzle.
    /// </summary>
    int[][] buttonsDestination = { new int[] { 3, 4, 5 }, new int[] { 1, 3 }, new int[] { 0, 1, 2 }, new int[] { 2, 4 } };

    bool puzzleUIShown;

    public CastleMainHallTopPuzzle(Location location) : base(location)
    {
        Reset();
    }

    public override void Deactivate()
    {
        base.Deactivate();
        puzzleUIShown = false;
    }

    public override void Close()
    {
        (LocationVC as PuzzleVC).DisablePuzzleUI();
        base.Close();
    }

    void RotatePictures(int btnIndex)
    {
        // Presses are ignored until Update ends the one-second lock.
        if (isRotating)
        {
            return;
        }

        isRotating = true;
        timePassed = 0;

        AudioManager.Instance.PlaySound("Game/CastleMainHallTopPuzzle/Sounds/Rotate.ogg");

        for (int i = 0; i < buttonsDestination[btnIndex].Length; i++)
        {
            // Names use the 1-based picture number padded to two digits, so index 0 on side A
            // plays "Pic01AB".
            string animationName;
            if (pictureState[buttonsDestination[btnIndex][i]] == 0)
            {
                // start state is A - start animation from side A to side B
                animationName = String.Format("Pic{0:00}AB", buttonsDestination[btnIndex][i] + 1);
            } else
            {
                // start state is B - start animation from side B to side A
                animationName = String.Format("Pic{0:00}BA", buttonsDestination[btnIndex][i] + 1);
            }

            LocationVC.PlayAnimation(animationName);

            // switch start state to the opposite one
            pictureState[buttonsDestination[btnIndex][i]] = (pictureState[buttonsDestination[btnIndex][i]] + 1) % 2;
        }
    }

    void CheckState()
    {
        bool isSolved = true;
        for (int i =0; i < pictureState.Length; i++)
        {
            // Solved only when every picture is on side B.
            isSolved &= pictureState[i] == 1;
        }

        if (isSolved)
        {
            Skip();
        }
    }

    void InitPuzzle()
    {
        isRotating = false;

        for (int i = 0; i < pictureState.Length; i++)
        {
            // Picture i occupies a 108x399 column at x = 187 + 108*i, y 206, so index 5 starts at
            // x 727. The B entity gets the same bounds, and only the entity matching the state is
            // enabled.
            Entity aPic = Location.Entities[String.Format("PicA{0:00}", i + 1)];
            FlatBounds aBounds = aPic.LocationAppearence.Bounds;
            aBounds.Size = new Vector2(108, 399);
            aBounds.Min = new Vector2(187 + i * 108, 206);
            aPic.LocationAppearence.Bounds = aBounds;
            aPic.LocationAppearence.Enabled = (pictureState[i] == 0);

            Entity bPic = Location.Entities[String.Format("PicB{0:00}", i + 1)];

            bPic.LocationAppearence.Bounds = aBounds;
            bPic.LocationAppearence.Enabled = (pictureState[i] == 1);
        }
    }

    /// <summary>
    /// Unlike Activate, which only redraws, Reset also restores the start state.
    /// </summary>
    public override void Reset()
    {
        pictureState = new int[] { 1, 0, 0, 0, 0, 1 };

        InitPuzzle();
    }

    public override void Skip()
    {
        base.Skip();
        Location.MetaProperties["PuzzleFinished"] = "1";
        AudioManager.Instance.PlaySound(Sound.ItemReward);
        Close();
    }

    public override Hint Hint()
    {
        return new Hint("$The Royal Family control many powerful merchant ships. I should restore the side of the picture with the ships$");
    }

    public override void Activate()
    {
        base.Activate();
        // Redraws from the current pictureState without resetting it, so loaded or earlier
        // progress is kept; this also clears any rotation lock.
        InitPuzzle();
    }

    public void Btn01_MouseDown()
    {
        RotatePictures(0);
    }

    public void Btn02_MouseDown()
    {
        RotatePictures(1);
    }

    public void Btn03_MouseDown()
    {
        RotatePictures(2);
    }

    public void Btn04_MouseDown()
    {
        RotatePictures(3);
    }

    public override void Update()
    {
        base.Update();
        
        // Enables the puzzle UI once per activation, as soon as a view controller exists.
        if (LocationVC != null && !puzzleUIShown)
        {
            puzzleUIShown = true;
            (LocationVC as PuzzleVC).EnablePuzzleUI();
        }

        if (isRotating)
        {
            timePassed += Time.deltaTime;
            // CheckState runs only here. RotatePictures flips the state immediately, but success
            // is checked only after the animation time has passed.
            if (timePassed >= 1f)
            {
                isRotating = false;
                CheckState();
            }
        }
        
    }

    public override void LoadFromJson(LitJson.JsonData data)
    {
        base.LoadFromJson(data);
        // Entries are parsed from strings to match SaveToJson; without the key the puzzle starts
        // from Reset. The entities are redrawn the next time InitPuzzle runs.
        if (data.Exists("PictureState"))
        {
            for (int i = 0; i < pictureState.Length; i++)
            {
                pictureState[i] = Convert.ToInt32(data["PictureState"][i].ToString());
            }
        } else
        {
            Reset();
        }
    }

    public override LitJson.JsonData SaveToJson()
    {
        var data = base.SaveToJson();
        var pictureStateJson = new LitJson.JsonData(LitJson.JsonType.Array);
        data["PictureState"] = pictureStateJson;
        for (int i = 0; i < pictureState.Length; i++)
        {
            // Stored as strings, which LoadFromJson parses back with Convert.ToInt32.
            pictureStateJson.Add(pictureState[i].ToString());
        }

        return data;
    }
}
