/*
 * Builds and plays a scrolling credits list. Import is run from the editor context menu and
 * rebuilds the children from a CreditScript. It adds a tall start spacer, then each category
 * title, its entries and a spacer, then ten spacers, a fixed dedication text and a tall end
 * spacer. On enable, a 120-second linear tween moves the scroll value from top to bottom. Update
 * copies that value into the scrollbar, lets input speed it up or pause it, and lets a skip end it
 * early. ScrollOver marks the roll as over and raises OnScrollOver.
 */
using NC.Inputs;
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NC.UI
{
    public class CreditRoller : MonoBehaviour
    {
        [SerializeField] private CreditScript _credit_script = null;
        [SerializeField] private GameObject _credit_category_prefab = null;
        [SerializeField] private GameObject _credit_content_prefab = null;
        [SerializeField] private GameObject _credit_spacer_prefab = null;
        [SerializeField] private ScrollRect _scroll_rect = null;
        [SerializeField] private bool _show_main_only = false;

        /// <summary>
        /// Reset to false in OnEnable and set to true only by ScrollOver; other scripts poll it.
        /// </summary>
        public bool is_over { get; private set; }

        [ContextMenu("Import")]
        private void Import()
        {
            // Destroy allready existing content
            int children_count = transform.childCount;
            // Children are destroyed back to front because each immediate destroy shrinks the
            // child list and would shift later indices.
            for (int i = children_count - 1; i >= 0; i--)
            {
                DestroyImmediate(transform.GetChild(i).gameObject);
            }

            // START
            GameObject spacer_obj = Instantiate<GameObject>(_credit_spacer_prefab, transform);
            // A 1080-high spacer at each end lets the first and last entries scroll fully in and
            // out of a view up to that height.
            spacer_obj.GetComponent<LayoutElement>().preferredHeight = 1080;
            spacer_obj.name = "---START---";

            foreach (CreditCategory credit_cat in _credit_script.categories)
            {
                // Create category prefab
                GameObject cat_title_obj = Instantiate<GameObject>(_credit_category_prefab, transform);
                cat_title_obj.name = credit_cat.title;
                cat_title_obj.GetComponent<TextMeshProUGUI>().text = "<u>" + credit_cat.title + "</u>";

                foreach (CreditContent content in credit_cat.credit_content)
                {
                    // Skip non main people
                    if (_show_main_only == true && content.main == false) { continue; }


                    // Setup content
                    GameObject content_obj = Instantiate<GameObject>(_credit_content_prefab, transform);
                    content_obj.name = content.name;

                    string final_text = content.name;
                    // Only the second role entry is shown, as a small italic dash suffix. An empty
                    // role or comment adds nothing, so name "X" with role "Art" becomes
                    // "X<size=30><i>— Art</i></size>".
                    final_text += string.IsNullOrEmpty(content.role[1]) == false ? "<size=30><i>— " + content.role[1] + "</i></size>" : string.Empty;
                    final_text += string.IsNullOrEmpty(content.comment) == false ? "<size=30><i> (" + content.comment + ")<i></size>" : string.Empty;

                    
                    // Setup content prefab graphics
                    content_obj.GetComponent<TextMeshProUGUI>().text = final_text;
                }

                // Create final spacer
                GameObject end_spacer_obj = Instantiate<GameObject>(_credit_spacer_prefab, transform);
                end_spacer_obj.name = "--SPACER--";
            }

            // SPECIAL
            for (int i = 0; i < 10; i++)
            {
                GameObject spacer_special = Instantiate<GameObject>(_credit_spacer_prefab, transform);
                spacer_special.name = "--SPACER--";
            }

            GameObject special_content_obj = Instantiate<GameObject>(_credit_content_prefab, transform);
            special_content_obj.name = "special";

            string special_text = "A toi, la plus grande de toutes les détectives." +
                "\nA toi à qui je dois tout." +
                "\nA toi que j'espère rendre fière malgré tout." +
                "\nTu me manques terriblement.";

            special_content_obj.GetComponent<TextMeshProUGUI>().text = special_text;


            // CLOSE
            GameObject spacer_obj2 = Instantiate<GameObject>(_credit_spacer_prefab, transform);
            spacer_obj2.name = "---END---";
            spacer_obj2.GetComponent<LayoutElement>().preferredHeight = 1080;
        }

        private float _scroll_value = 0f;
        private Tweener _scroller;

        public Action OnScrollOver;

        private void OnEnable()
        {
            // A scrollbar value of 1 is the top of a vertical ScrollRect, so each enable restarts
            // the roll from the top.
            _scroll_value = 1f;
            _scroll_rect.verticalScrollbar.value = _scroll_value;
            is_over = false;
            // Takes 120 seconds at time scale 1; Update changes timeScale, which stretches or
            // shortens this.
            _scroller = DOTween.To(() => _scroll_value, x => _scroll_value = x, 0f, 120f).SetEase(Ease.Linear).OnComplete(() => 
            {
                ScrollOver();
            });
        }

        private void OnDisable()
        {
            if (_scroller != null)
            {
                _scroller.Kill();
                // Killing the tween here means ScrollOver never runs, so disabling mid-roll never
                // raises OnScrollOver.
                _scroll_value = 0f;
            }
        }

        private void ScrollOver()
        {
            if (_scroller != null)
            {
                // Clearing the tween stops Update from driving the scrollbar and from calling
                // ScrollOver again on a skip.
                _scroller.Kill();
                _scroller = null;
            }
            is_over = true;

            if (OnScrollOver != null)
            {
                OnScrollOver();
            }
        }


        private void Update()
        {
            if (_scroller != null)
            {
                // Holding validate runs the tween ten times faster (a full roll in 12 seconds),
                // holding cancel freezes it, and otherwise it runs at normal speed.
                _scroll_rect.verticalScrollbar.value = _scroll_value;
                if (InputManager.instance.Actions.validate.IsPressed == true)
                {
                    _scroller.timeScale = 10f;
                } else if (InputManager.instance.Actions.cancel.IsPressed == true)
                {
                    _scroller.timeScale = 0f;
                } else 
                {
                    _scroller.timeScale = 1f;
                }

                // The device's Command button or Escape ends the roll at once, wherever the scroll
                // is.
                if (InputManager.instance.Actions.ActiveDevice.Command.WasPressed == true || Input.GetKeyDown(KeyCode.Escape))
                {
                    ScrollOver();
                }
            }
        }
    }
}
