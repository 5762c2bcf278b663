/*
 * Enumerates the states of a timed action; running is zero and so is the default value.
 */
using UnityEngine;

namespace ELLEDEX.Utils
{
    public enum eTimeActionStatus
    {
        running,
        paused,
        interrupted,
        finished
    }
}
