/*
 * Asset, created from the editor menu, that holds one DialogStyle each for stage directions,
 * passenger lines and driver lines.
 */
using UnityEngine;

namespace NC.Dialogs.Display
{
    [CreateAssetMenu(fileName = "DialogStyleProperties",
                     menuName = "Night Call/Dialog Style")]
    public class DialogStyleProperties : ScriptableObject
    {
        public DialogStyle stage_directions;
        public DialogStyle passengers;
        public DialogStyle driver;
    }
}
