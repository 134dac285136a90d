/*
 * Runs a five-slot combination lock in which each slot holds an index into eight symbol images. Up
 * buttons step a slot's index down and Down buttons step it up, and UpdateSlot redraws the symbol
 * and queues button-graphic states on the main channel. When every slot matches correctState, Skip
 * records PuzzleFinished, queues the open animation and objective changes, and disables the puzzle
 * UI. Slot state lives in this instance, and Reset runs only on the first Activate.
 */
using HOGFramework.model;
using HOGFramework.model.scenario.reaction;

public class TownTavernBackRoomPuzzle : PuzzleScript
{
    /// <summary>
    /// Guards Activate so slots are reset only the first time, keeping progress across later
    /// activations.
    /// </summary>
    bool initialized;

    string[] slotGfx = new string[] {
        "Game/TownTavernBackRoomPuzzle/Symbol_Werewolf.png",
        "Game/TownTavernBackRoomPuzzle/Symbol_Eclipse.png",
        "Game/TownTavernBackRoomPuzzle/Symbol_Sun.png",
        "Game/TownTavernBackRoomPuzzle/Symbol_MHead.png",
        "Game/TownTavernBackRoomPuzzle/Symbol_Heart.png",
        "Game/TownTavernBackRoomPuzzle/Symbol_WHead.png",
        "Game/TownTavernBackRoomPuzzle/Symbol_Moon.png",
        "Game/TownTavernBackRoomPuzzle/Symbol_Wolf.png",
    };
    /// <summary>
    /// Current symbol index per slot, each 0 to 7; the five entries match the entities numbered 01
    /// to 05.
    /// </summary>
    int[] slotState = new int[5];
    /// <summary>
    /// Target symbol index per slot, compared in ButtonDown.
    /// </summary>
    int[] correctState = new int[] {3, 1, 0, 1, 7};


    public TownTavernBackRoomPuzzle(Location location) : base(location)
    {
        initialized = false;
    }

    /// <summary>
    /// Shows the slot's symbol and sets its buttons; names use two-digit numbers, so slot 0 maps to
    /// Symbol01, Up01 and Down01. At index 0 the Up button gets the disabled look and stops
    /// responding, and at the last index the Down button does. In between, both get normal looks
    /// and respond again only while the puzzle is enabled and not finished.
    /// </summary>
    void UpdateSlot(int index)
    {
        Location.Entities[string.Format("Symbol{0:00}", index+1)].LocationAppearence.GraphicsURL =  slotGfx[slotState[index]];
        if (slotState[index] == 0)
        {
            MainChannel.Enqueue(new ButtonGfxState(Location, Location.Entities[string.Format("Up{0:00}", index+1)], "Game/TownTavernBackRoomPuzzle/BtnDis01.ani"));
            MainChannel.Enqueue(new ButtonGfxState(Location, Location.Entities[string.Format("Down{0:00}", index+1)], "Game/TownTavernBackRoomPuzzle/BtnUp02.ani"));
            Location.Entities[string.Format("Up{0:00}", index+1)].LocationAppearence.Performance.Enabled = false;
        }
        else if (slotState[index]==slotGfx.Length - 1 )
        {
            MainChannel.Enqueue(new ButtonGfxState(Location, Location.Entities[string.Format("Up{0:00}", index+1)], "Game/TownTavernBackRoomPuzzle/BtnUp01.ani"));
            MainChannel.Enqueue(new ButtonGfxState(Location, Location.Entities[string.Format("Down{0:00}", index+1)], "Game/TownTavernBackRoomPuzzle/BtnDis02.ani"));
            Location.Entities[string.Format("Down{0:00}", index+1)].LocationAppearence.Performance.Enabled =false;
        }
        else
        {
            MainChannel.Enqueue(new ButtonGfxState(Location, Location.Entities[string.Format("Up{0:00}", index+1)], "Game/TownTavernBackRoomPuzzle/BtnUp01.ani"));
            MainChannel.Enqueue(new ButtonGfxState(Location, Location.Entities[string.Format("Down{0:00}", index+1)], "Game/TownTavernBackRoomPuzzle/BtnUp02.ani"));
            if (!Location.MetaProperties.ContainsKey("PuzzleFinished") && Location.MetaProperties.ContainsKey("PuzzleEnabled") && Location.MetaProperties["PuzzleEnabled"]=="1")
            {
                Location.Entities[string.Format("Up{0:00}", index+1)].LocationAppearence.Performance.Enabled =true;
                Location.Entities[string.Format("Down{0:00}", index+1)].LocationAppearence.Performance.Enabled =true;
            }
        }
    }

    public override void Activate()
    {
        base.Activate();

		if (!initialized) {
			Reset ();
			initialized = true;
		}

        // When the puzzle UI should show, the InteractionArea is hidden and made unclickable, and
        // all five slots are redrawn so the buttons follow the current meta properties.
        if (ShowPuzzleUIAutomatically())
        {
            Location.Entities["InteractionArea"].LocationAppearence.Performance.Enabled = false;
            Location.Entities["InteractionArea"].LocationAppearence.Enabled = false;
            for(int i=1;i<6;i++)
            {
                UpdateSlot(i-1);
            }
        }
    }

	/// <summary>
	/// True only while PuzzleEnabled is "1" and PuzzleFinished is absent; any value of
	/// PuzzleFinished counts as finished.
	/// </summary>
	public override bool ShowPuzzleUIAutomatically () {
        return !Location.MetaProperties.ContainsKey("PuzzleFinished") && Location.MetaProperties.ContainsKey("PuzzleEnabled") && Location.MetaProperties["PuzzleEnabled"]=="1";
	}

    /// <summary>
    /// Every slot starts at index 2, which is neither end, so both buttons start in the middle case
    /// of UpdateSlot.
    /// </summary>
    public override void Reset() {
		base.Reset();

        for(int i=0; i<slotState.Length; i++)
        {
            slotState[i] = 2;
            UpdateSlot(i);
        }
	}

	public override void Close() {
		base.Close();

		ScenarioReactionVC.Invoke(new ExitCloseUp());
    }

    /// <summary>
    /// Forces every slot to its correct symbol and locks all ten buttons. PuzzleFinished is set
    /// only after the loop, so UpdateSlot's middle case can still re-enable buttons; the two lines
    /// after it switch them off again.
    /// </summary>
    public override void Skip()
    {
        base.Skip();

        for(int i=1; i<6; i++)
        {
            slotState[i-1] = correctState[i-1];
            UpdateSlot(i-1);
            Location.Entities[string.Format("Up{0:00}", i)].LocationAppearence.Performance.Enabled =false;
            Location.Entities[string.Format("Down{0:00}", i)].LocationAppearence.Performance.Enabled =false;
        }
        Location.MetaProperties["PuzzleFinished"] = "1";
        MainChannel.AddLocAnimation("Open");
        MainChannel.AddCompleteObjective("OpenFlameJugglerBox");
        MainChannel.AddAddObjective("FindAnnePeloisInSanctum", "I must find the inner sanctum where Anne Pelois is hiding out.");

        (this.LocationVC as CloseupPuzzleVC).DisablePuzzleUI();
    }

    public override Hint Hint() {
        if (!ShowPuzzleUIAutomatically())
        {
            return base.Hint();
        }
        return new Hint("$I need to enter the correct combination to open the box. Have I seen it somewhere before?$");
    }

    /// <summary>
    /// Steps the slot by mode, -1 from Up or 1 from Down, adding the length first so the remainder
    /// stays non-negative: index 3 with -1 gives (3-1+8)%8 = 2. The pressed button then plays its
    /// press animation, using the to-disabled variant when the slot lands on an end. The slot is
    /// redrawn, and all five slots are compared, with Skip called on a full match.
    /// </summary>
    void ButtonDown(int index, int mode)
    {
        slotState[index] = (slotState[index] + mode + slotGfx.Length) % slotGfx.Length;
        if (mode == -1)
        {
            if (slotState[index] == 0)
            {
                MainChannel.Enqueue(new ButtonAnimationState(Location, Location.Entities[string.Format("Up{0:00}", index+1)], "Game/TownTavernBackRoomPuzzle/BtnDownToDis01.ani"));
            }
            else
            {
                MainChannel.Enqueue(new ButtonAnimationState(Location, Location.Entities[string.Format("Up{0:00}", index+1)], "Game/TownTavernBackRoomPuzzle/BtnDown01.ani"));
            }
        }
        else if (mode == 1)
        {
            if (slotState[index] == slotGfx.Length - 1 )
            {
                MainChannel.Enqueue(new ButtonAnimationState(Location, Location.Entities[string.Format("Down{0:00}", index+1)], "Game/TownTavernBackRoomPuzzle/BtnDownToDis02.ani"));
            }
            else
            {
                MainChannel.Enqueue(new ButtonAnimationState(Location, Location.Entities[string.Format("Down{0:00}", index+1)], "Game/TownTavernBackRoomPuzzle/BtnDown02.ani"));
            }
        }
        UpdateSlot(index);

        bool correct = true;
        // &= keeps checking every slot, and any mismatch leaves correct false.
        for (int i=0;i< slotState.Length; i++) {
            correct &= (slotState [i] == correctState [i]);
        }
        if (correct) {
            Skip ();
        }
    }

    #region buttonevents

    /// <summary>
    /// Each handler maps its two-digit button name to a zero-based slot; Up decreases the index and
    /// Down increases it.
    /// </summary>
    public void Up01_MouseDown()
    {
        ButtonDown(0, -1);
    }

    public void Down01_MouseDown()
    {
        ButtonDown(0, 1);
    }

    public void Up02_MouseDown()
    {
        ButtonDown(1, -1);
    }

    public void Down02_MouseDown()
    {
        ButtonDown(1, 1);
    }

    public void Up03_MouseDown()
    {
        ButtonDown(2, -1);
    }

    public void Down03_MouseDown()
    {
        ButtonDown(2, 1);
    }

    public void Up04_MouseDown()
    {
        ButtonDown(3, -1);
    }

    public void Down04_MouseDown()
    {
        ButtonDown(3, 1);
    }

    public void Up05_MouseDown()
    {
        ButtonDown(4, -1);
    }

    public void Down05_MouseDown()
    {
        ButtonDown(4, 1);
    }

    #endregion
}
