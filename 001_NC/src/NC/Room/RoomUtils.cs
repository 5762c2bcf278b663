/*
 * Debug helpers that unlock random clues that are still locked. Document clues are also added to
 * the desk in the scene, and other clues are pinned to the board. The manager-side unlock happens
 * even when the desk or board is missing.
 */
using UnityEngine;
using System.Linq;
using NC.Investigation;

namespace NC.Room
{
    public static class RoomUtils
    {
        public static void CheatUnlockDocument(int count = 3)
        {
            // Candidates are locked document clues, shuffled by sorting on a random key and capped
            // at count. Example: count 3 with only 2 locked documents unlocks those 2.
            InvestigationClue[] clues = InvestigationManager.instance.investigation.clues
                .Where(c => InvestigationManager.instance.IsClueUnlocked(c.id) == false && c.is_document == true)
                .OrderBy(c => Random.Range(0f, 1f))
                .Take(count)
                .ToArray();

            RoomInvestigationDesk desk = GameObject.FindObjectOfType<RoomInvestigationDesk>();

            if (clues.Length > 0)
            {
                foreach (InvestigationClue clue in clues)
                {
                    InvestigationManager.instance.UnlockClue(clue.id);
                    // The manager unlock runs even with no desk in the scene; only the desk
                    // display is skipped.
                    if (desk != null)
                        desk.UseClue(clue, true, true);
                }
            }
        }

        public static void CheatUnlockClues(int count = 5)
        {
            // Same selection as above, but for locked non-document clues, with a default of 5.
            // Those clues go to the board instead of the desk.
            InvestigationClue[] clues = InvestigationManager.instance.investigation.clues
                .Where(c => InvestigationManager.instance.IsClueUnlocked(c.id) == false && c.is_document == false)
                .OrderBy(c => Random.Range(0f, 1f))
                .Take(count)
                .ToArray();

            RoomInvestigationBoard board = GameObject.FindObjectOfType<RoomInvestigationBoard>();

            if (clues.Length > 0)
            {
                foreach (InvestigationClue clue in clues)
                {
                    InvestigationManager.instance.UnlockClue(clue.id);
                    if (board != null)
                        board.AddClue(clue);
                }
            }
        }
    }
}
