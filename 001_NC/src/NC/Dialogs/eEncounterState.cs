/*
 * Encounter states; undecided and undefined are aliases that share waiting's value of zero, so the
 * default is waiting.
 */
using UnityEngine;

namespace NC.Dialogs
{
    public enum eEncounterState
    {
        waiting,
        accepted,
        refused,
        finished,
        undecided = waiting,
        undefined = waiting
    }
}
