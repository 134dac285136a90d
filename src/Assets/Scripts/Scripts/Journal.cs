using System;
using System.Collections.Generic;
using UnityEngine;
using HOGFramework;
using HOGFramework.Constants;
using HOGFramework.model;
using FlatFramework;
using Utils = FlatFramework.Utils;

/// <summary>
/// Journal window with two tabs, journal pages and objectives. The static fields keep their state
/// between openings.
/// </summary>
public class Journal : Window
{
    private const int OBJECTIVES_COUNT = 7;

    public static Journal Instance;
    /// <summary>
    /// Per-entry layout offsets. Add throws on a duplicate name. Entries with no offset get zero.
    /// </summary>
    public static Dictionary<string, Vector2> entriesOffset = new Dictionary<string, Vector2>();

    private bool hudVisibility;

    public List<List<Widget>> pages;
    public int pageIndex;
    public Button journalButton;
    public Button objectivesButton;
    public List<Image> objectiveLabels;
    public int openAtIndex;

    private AudioManager.AudioEntry voiceEntry;

    private bool firstUpdate;

    /// <summary>
    /// Spread that was last turned to. -1 means none is remembered.
    /// </summary>
    private static int LastPageIndex = -1;

    public static StartupPageEnum StartupPage;
    public static string EntryToOpenAt;

    public static bool NewPageAcquired;

    private static void AddEntryOffset(string name, float dx, float dy)
    {
        entriesOffset.Add(name, new Vector2(dx, dy));
    }

    private Vector2 GetEntryOffset(string name)
    {
        return entriesOffset.ContainsKey(name) ? entriesOffset[name] : Vector2.zero;
    }

    protected override string WindowURL
    {
        get { return "Journal/Journal.wgt"; }
    }

    protected override string WidgetName
    {
        get { return "Journal"; }
    }

    protected override bool BlocksLossFocusHandler
    {
        get { return true; }
    }

    public override void Close()
    {
        base.Close();
        Instance = null;
        
        GameController.Instance.hud.JournalBookClosed.OnActivate();
        GameController.Instance.hud.JournalBookOpened.OnActivate();
    }

    private void HideChildren(Widget widget)
    {
        List<Widget> list = new List<Widget>();
        Widget.GetChildWidgets(list, widget.gameObject);
        foreach(Widget other in list)
        {
            other.Active = false;
        }
    }

    /// <summary>
    /// Splits the unlocked entries into pages by height. For example, with a page height of 500,
    /// entries of 200, 200 and 200 give two pages: 400 fits, but 600 does not.
    /// </summary>
    private void PreparePages()
    {
        this.pages = new List<List<Widget>>();

        List<Widget> page = null;

        float maxY = this["Journal/Journal/Page01"].Size.y;

        float currentY = 0;
        this.openAtIndex = -1;

        foreach (string name in Player.currentPlayer.JournalEntries)
        {
            // Names with '#' are sub-entries. They are switched on inside their parent entry in
            // UpdateCurrentPage and take no page space.
            if (name.Contains("#")) continue; // this is subentry

            if (page == null)
            {
                currentY = 0;
                this.pages.Add(page = new List<Widget>());
            }

            Widget entry = this[String.Format("Journal/Journal/Entries/{0}", name)];

            if (currentY + entry.Size.y + this.GetEntryOffset(name).y <= maxY)
            {
                page.Add(entry);
            }
            else
            {
                // An entry taller than a whole page goes alone on an empty page. Page is set to
                // null so that the next entry starts a fresh page.
                if (page.Count == 0)
                {
                    page.Add(entry);
                    currentY = 0;
                    page = null;
                }
                else
                {
                    this.pages.Add(page = new List<Widget>());
                    page.Add(entry);
                    currentY = 0;
                }
            }

            // Records the page that holds the requested entry. EntryToOpenAt is then cleared so
            // the request applies only once.
            if (entry.gameObject.name == EntryToOpenAt)
            {
                this.openAtIndex = pages.Count - 1;
                EntryToOpenAt = String.Empty;
            }

            currentY += entry.Size.y + this.GetEntryOffset(name).y;
        }
    }

    /// <summary>
    /// Shows two pages side by side: page pageIndex on Page01 and pageIndex+1 on Page02, if it
    /// exists.
    /// </summary>
    private void UpdateCurrentPage()
    {
        Widget[] parents = { this["Journal/Journal/Page01"], this["Journal/Journal/Page02"] };
        Widget entries = this["Journal/Journal/Entries"];
        foreach (Widget parent in parents)
        {
            // Walks backwards because reparenting a child to Entries removes it from this parent's
            // child list.
            for (int i = parent.gameObject.transform.childCount - 1; i >= 0; i--)
            {
                Widget child = parent.gameObject.transform.GetChild(i).GetComponent<Widget>();
                if(child != null)
                {
                    child.Active = false;
                    child.CustomUpdate();
                    Utils.ControlledSetParentTransform(child, entries);
                    parent.ZOrderer.Remove(child.ZOrderer);
                }
            }
        }

        for (int parentIndex = this.pageIndex; parentIndex <= Mathf.Min(this.pageIndex + 1, this.pages.Count - 1); parentIndex++)
        {
            // Entries are stacked downward from the top of the parent. With a parent height of
            // 600, an entry of 150 and an offset of 10, the entry sits at 440, and the next entry
            // starts from 440.
            float currentY = parents[parentIndex - pageIndex].Size.y;
            Widget parent = parents[parentIndex - pageIndex];
            for (int entryIndex = 0; entryIndex < this.pages[parentIndex].Count; entryIndex++)
            {
                Widget entry = this.pages[parentIndex][entryIndex];
                Utils.ControlledSetParentTransform(entry, parent);
                parent.ZOrderer.AddStartingAt(parent.ZOrdererChildrenLowBound, entry.ZOrderer);
                entry.gameObject.SetActiveRecursively(true);
                // Every sub-entry is hidden first. Only those listed as "entry#sub" in
                // JournalEntries are then shown.
                if (entry.transform.Find("Entry") != null)
                {
                    this.HideChildren(entry.GetWidgetByPath("Entry"));
                }
                foreach (string name in Player.currentPlayer.JournalEntries)
                {
                    String entryName = entry.gameObject.name;
                    if (name.StartsWith(entryName + "#"))
                    {
                        // Strips the "entry#" prefix, so "entry#sub" becomes "sub".
                        string subEntryName = name.Remove(0, entryName.Length + 1);
                        entry.GetWidgetByPath("Entry/" + subEntryName).Active = true;
                    }
                }

                entry.position.x = this.GetEntryOffset(entry.gameObject.name).x;
                entry.position.y = currentY - (entry.Size.y + this.GetEntryOffset(entry.gameObject.name).y);

                currentY -= entry.Size.y + this.GetEntryOffset(entry.gameObject.name).y;
            }
        }
        
        this["Journal/BtnLeft"].Active = this["Journal/Journal"].Active && this.pageIndex > 0;
        // The right arrow appears only if a further spread exists. With 5 pages at pageIndex 2, 4
        // <= 4, so it is shown.
        this["Journal/BtnRight"].Active = this["Journal/Journal"].Active && this.pageIndex + 2 <= this.pages.Count - 1;
    }

    /// <summary>
    /// Lists New and Completed objectives in up to OBJECTIVES_COUNT slots.
    /// </summary>
    private void PrepareObjectives()
    {
        List<PlayerObjective> objectives = new List<PlayerObjective>();
        int completedCount = 0;
        foreach (PlayerObjective objective in Player.currentPlayer.Objectives)
        {
            if (objective.State == PlayerObjective.ObjectiveState.New ||
                objective.State == PlayerObjective.ObjectiveState.Completed)
            {
                objectives.Add(objective);
                if (objective.State == PlayerObjective.ObjectiveState.Completed)
                {
                    ++completedCount;
                }
            }
        }
        // With too many objectives, Completed ones are dropped from the front and marked
        // CompletedWatched. This stops at the slot limit or when no Completed ones remain, so New
        // ones are never dropped.
        if (objectives.Count > OBJECTIVES_COUNT)
        {
            int i = 0;
            while (i < objectives.Count)
            {
                if (objectives[i].State == PlayerObjective.ObjectiveState.Completed)
                {
                    objectives[i].State = PlayerObjective.ObjectiveState.CompletedWatched;
                    objectives.RemoveAt(i);
                    --completedCount;
                }
                else
                {
                    ++i;
                }
                if (objectives.Count == OBJECTIVES_COUNT || completedCount == 0)
                {
                    break;
                }
            }
        }
        int index = 0;
        foreach (PlayerObjective objective in objectives)
        {
            if (objective.State == PlayerObjective.ObjectiveState.CompletedWatched) continue;
            this.objectiveLabels[index].Active = true;
            this.objectiveLabels[index].GetWidgetByPath<Label>("Label").Text = objective.Text;
            if (objective.State == PlayerObjective.ObjectiveState.New)
            {
                this.objectiveLabels[index].GetWidgetByPath<Image>("Completed").Active = false;
            }
            else
            {
                // Strips Completed02 and Completed03 cover the second and third label lines. A
                // 2-line label turns on 02 and off 03. A 1-line label turns both off.
                Image completedStrip = this.objectiveLabels[index].GetWidgetByPath<Image>("Completed");
                completedStrip.Active = true;
                int linesCount = this.objectiveLabels[index].GetWidgetByPath<Label>("Label").LinesCount;
                if (linesCount > 1)
                {
                    for (int i = 2; i <= Mathf.Min(linesCount, 3); ++i)
                    {
                        completedStrip.GetWidgetByPath<Image>(String.Format("Completed{0:00}", i)).Active = true;
                    }
                }
                for (int i = Mathf.Min(linesCount + 1, 4); i <= 3; ++i)
                {
                    completedStrip.GetWidgetByPath<Image>(String.Format("Completed{0:00}", i)).Active = false;
                }
                // A completed objective is shown struck out once, then becomes CompletedWatched
                // and is left out next time.
                objective.State = PlayerObjective.ObjectiveState.CompletedWatched;
            }
            ++index;
            if (index == OBJECTIVES_COUNT) break;
        }
    }

    private void JournalButtonMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
    {
        // Switching to a tab that is already showing does nothing.
        if (this["Journal/Journal"].Active) return;
        this["Journal/Objectives"].Active = false;
        this["Journal/Journal"].Active = true;
        this.journalButton.Active = false;
        this.objectivesButton.Active = true;

        this["Journal/BtnLeft"].Active = this.pageIndex > 0;
        this["Journal/BtnRight"].Active = this.pageIndex + 2 <= this.pages.Count - 1;
        
        this.UpdateCurrentPage();
    }

    private void ObjectivesButtonMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
    {
        if (this["Journal/Objectives"].Active) return;
        this["Journal/Objectives"].Active = true;
        this["Journal/Journal"].Active = false;
        this.journalButton.Active = true;
        this.objectivesButton.Active = false;
        this["Journal/BtnLeft"].Active = false;
        this["Journal/BtnRight"].Active = false;
    }

    /// <summary>
    /// A voice clip is loaded by its path without extension. voiceEntry is kept so that closing the
    /// journal can stop it.
    /// </summary>
    public void PlayVoice(string voiceUrl)
    {
        this.voiceEntry = null;

        if (!String.IsNullOrEmpty(voiceUrl))
        {
            this.voiceEntry = AudioManager.Instance.PlayDialogue(
                Bundles.LoadResource(
                    Utils.UrlConvert(
                        voiceUrl,
                        UrlType.ResourcesRelative,
                        UrlType.ResourcesRelativeWithoutExtension),
                    typeof(AudioClip)) as AudioClip,
                Sound.Volume.Full,
                Sound.Pan.Center);
        }
    }

    public override void Start()
    {
        base.Start();

        this.CursorController.Cursor = GameController.Instance.CursorContainer[CursorType.Pointer];

        this["Journal/BtnClose"].OnMouseDown = OnBtnCloseMouseDown;

        this["Journal/BtnLeft"].OnMouseDown = OnBtnLeftMouseDown;
        this["Journal/BtnLeft"].Active = StartupPage == StartupPageEnum.Journal;

        this["Journal/BtnRight"].OnMouseDown = OnBtnRightMouseDown;
        this["Journal/BtnRight"].Active = StartupPage == StartupPageEnum.Journal;

        this["Journal/Journal/Entries"].Active = false;

        this["Journal/Journal"].alphaHitTest = true;
        this["Journal/Objectives"].alphaHitTest = true;

        this.journalButton = this["Journal/BtnJournal"] as Button;
        this.journalButton.allowMouse = true;
        this.journalButton.alphaHitTest = true;
        this.journalButton.Active = StartupPage == StartupPageEnum.Objective;
        this.journalButton.OnMouseDown += JournalButtonMouseDown;

        this.objectivesButton = this["Journal/BtnObjectives"] as Button;
        this.objectivesButton.allowMouse = true;
        this.objectivesButton.alphaHitTest = true;
        this.objectivesButton.Active = StartupPage == StartupPageEnum.Journal;
        this.objectivesButton.OnMouseDown = ObjectivesButtonMouseDown;

        this["Journal/Objectives"].Active = StartupPage == StartupPageEnum.Objective;
        this["Journal/Objectives"].CustomUpdate(); // update labels

        this["Journal/Journal"].Active = StartupPage == StartupPageEnum.Journal;
        this["Journal/Journal"].CustomUpdate();

        // The pages must exist before pageIndex is chosen and before UpdateCurrentPage runs.
        this.PreparePages();

        this.pageIndex = 0;

        // After a new page is unlocked, the remembered spread is dropped so the journal opens at
        // the end.
        if (NewPageAcquired)
        {
            LastPageIndex = -1;
        }
        NewPageAcquired = false;

        // Target page count: up to the requested entry's page, else the remembered spread, else
        // all pages.
        int desiredPageIndex = this.openAtIndex >= 0 ? this.openAtIndex + 1 :
            LastPageIndex != -1 ? LastPageIndex + 1 :
            this.pages.Count;
        // Advances by whole spreads to the even index whose spread holds the last target page. 5
        // pages with nothing requested gives 0, then 2, then 4. An entry on page 3 gives 2.
        while (this.pageIndex + 2 < desiredPageIndex)
        {
            this.pageIndex += 2;
        }

        this.UpdateCurrentPage();

        this.objectiveLabels = new List<Image>();
        for (int i = 0; i < OBJECTIVES_COUNT; ++i)
        {
            Image img = this[String.Format("Journal/Objectives/Task{0:00}", i + 1)] as Image;
            this.objectiveLabels.Add(img);
            img.Active = false;
        }
        this.PrepareObjectives();

        // The next opening shows the journal tab unless StartupPage is set again first.
        StartupPage = StartupPageEnum.Journal;
    }

    private void OnBtnLeftMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
    {
        // Turning a spread is remembered for the next opening.
        this.pageIndex -= 2;
        LastPageIndex = this.pageIndex;
        this.UpdateCurrentPage();
    }

    private void OnBtnRightMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
    {
        this.pageIndex += 2;
        LastPageIndex = this.pageIndex;
        this.UpdateCurrentPage();
    }

    private void OnBtnCloseMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
    {
        // The dialogue is stopped only if this window started a voice.
        if (this.voiceEntry != null)
        {
            AudioManager.Instance.StopDialogue();
            this.voiceEntry = null;
        }
        this.Hide();
    }

    public enum StartupPageEnum
    {
        Journal,
        Objective
    }
    
    /// <summary>
    /// entryToOpenAt forces the journal tab and the page that holds that entry. Does nothing while
    /// a copy is open.
    /// </summary>
    public static void Show(Transform parentTransform, String voiceUrl, String entryToOpenAt)
    {
        if (Instance == null)
        {
            if (!String.IsNullOrEmpty(entryToOpenAt))
            {
                StartupPage = StartupPageEnum.Journal;
                EntryToOpenAt = entryToOpenAt;
            }
            Instance = Window.Show<Journal>(parentTransform);
            if (!String.IsNullOrEmpty(voiceUrl))
            {
                Instance.PlayVoice(voiceUrl);
            }
        }
    }

    public static void Show(Transform parentTransform, String voiceUrl)
    {
        if (Instance == null)
        {
            // Clears any entry request left over from an earlier call.
            EntryToOpenAt = string.Empty;
            Instance = Window.Show<Journal>(parentTransform);
            if (!String.IsNullOrEmpty(voiceUrl))
            {
                Instance.PlayVoice(voiceUrl);
            }
        }
    }

    public static void Show(Transform parentTransform)
    {
        Show(parentTransform, String.Empty);
    }
}
