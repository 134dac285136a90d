/*
 * Raises the current chapter to ChapterNumber but never lowers it: at chapter 3, ChapterNumber 2
 * leaves 3 and ChapterNumber 5 gives 5.
 */
using UnityEngine;
using HOGFramework.model.scenario.reaction;

public class SetChapterScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(SetChapter reaction)
    {
        HOGFramework.model.Player.currentPlayer.CurrentChapter = Mathf.Max(reaction.ChapterNumber, HOGFramework.model.Player.currentPlayer.CurrentChapter);
    }
}
