/*
 * Popup that shows a story item's title and description; SetContent hides the inherited action
 * prompt when the item is locked.
 */
using NC.UI;
using TMPro;
using UnityEngine;

namespace NC.StorySelect
{
    public class StoryItemPopUp : UIPopUp
    {
        [SerializeField] protected TextMeshProUGUI _title;
        [SerializeField] protected TextMeshProUGUI _desc;

        public void SetContent(string title, string desc, bool locked = false)
        {
            _title.text = title;
            _desc.text = desc;
            _action_prompt.gameObject.SetActive(!locked);
        }
    }    
}
