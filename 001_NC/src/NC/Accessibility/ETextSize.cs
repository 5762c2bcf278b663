/*
 * Text size steps, where Normal is zero and One to Three map to the integers one to three.
 */
using UnityEngine;

namespace NC.Accessibility
{
    public enum ETextSize
    {
        Normal,
        One,                    // +1 size
        Two,                    // +2 size
        Three,                  // +3 size
    }
}
