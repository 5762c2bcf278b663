// The start: the story select scene.
using System;
using NC.I18N;
using NC.StorySelect;
using NC.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NC.Start
{
    public static partial class GameScenes
    {
        /// <summary>
        /// The board: a canvas holding the polaroids' row (laid out side by side), the two slots of
        /// the validated cards, the card pop-up and the action bar; the polaroid prefab.
        /// </summary>
        private static void StorySelect(GameObject[] roots, SceneWiring wiring)
        {
            var select = roots[1].GetComponent<NC.StorySelect.StorySelect>();
            CursorOnCanvas();
            // An overlay canvas: screen-sized, its centre at the screen's.
            Transform board = UI("Board", roots[1].transform, typeof(Canvas)).transform;
            ((RectTransform)board).sizeDelta = new Vector2(Screen.width, Screen.height);
            board.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            Set(select, "_canvas_board", board.GetComponent<Canvas>());
            var row = UI("Polaroids", board, typeof(HorizontalLayoutGroup));
            row.GetComponent<HorizontalLayoutGroup>().spacing = 20;
            Set(select, "_polaroids_root", row.transform);
            // The validated cards go to the board's upper corners, off the row of cards to pick.
            Transform investigation_slot = UI("Investigation slot", board).transform;
            investigation_slot.localPosition = new Vector3(-700, 350, 0);
            Set(select, "_validated_investigation_position", investigation_slot);
            Transform difficulty_slot = UI("Difficulty slot", board).transform;
            difficulty_slot.localPosition = new Vector3(700, 350, 0);
            Set(select, "_validated_difficulty_position", difficulty_slot);
            Set(select, "_actions", ActionBar(board));

            var popup = UI("Card pop-up", board, typeof(CanvasGroup)).AddComponent<StoryItemPopUp>();
            PopUp(popup);
            // The pop-up shows the card's title and description, keys of the tables (as the data
            // gives them). It is saved hidden: its texts wake with their first keys.
            Set(popup, "_title", Text("Title", popup.transform));
            Set(popup, "_desc", Text("Description", popup.transform));
            popup.gameObject.SetActive(false);
            Set(select, "_select_popup", popup);

            // The polaroid: a card the cursor points at (pointer enter and exit focus it).
            GameObject polaroid = (GameObject)AssetStore.Load(typeof(GameObject), "polaroid_prefab");
            if (polaroid.GetComponent<StoryItem>() == null)
            {
                Prefab(polaroid, typeof(CanvasGroup));
                var item = polaroid.AddComponent<StoryItem>();
                Set(item, "_frame", UI("Frame", polaroid.transform).transform);
                Set(item, "_polaroid", UI("Polaroid", polaroid.transform, typeof(Image)).GetComponent<Image>());
                Set(item, "_profile_picture", UI("Picture", polaroid.transform, typeof(Image)).GetComponent<Image>());
                Set(item, "_text", Text("Title", polaroid.transform));
                var trigger = polaroid.AddComponent<EventTrigger>();
                var enter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
                enter.callback.AddListener(e => ((PointerEventData)e).pointerEnter.GetComponent<StoryItem>().GetFocus());
                var exit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
                exit.callback.AddListener(e => ((PointerEventData)e).pointerEnter.GetComponent<StoryItem>().LoseFocus());
                trigger.triggers.Add(enter);
                trigger.triggers.Add(exit);
                ((RectTransform)polaroid.transform).sizeDelta = new Vector2(200, 260);
            }
        }

        // ---- UI pieces the scenes' canvases hold ----

        /// <summary>
        /// The pop-ups place themselves from the cursor's RectTransform: the boot scene's cursor is
        /// a UI object (the boot builder leaves it a plain Transform).
        /// </summary>
        internal static void CursorOnCanvas()
        {
            if (CursorBehaviour.instance != null)
                CursorBehaviour.instance.gameObject.AddComponent<RectTransform>();
        }

        /// <summary>A UI object (with a RectTransform) under parent, with the given components.</summary>
        internal static GameObject UI(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null)
                go.transform.SetParent(parent, false);
            foreach (Type t in components)
                go.AddComponent(t);
            return go;
        }

        /// <summary>A text the game localizes (TextMeshPro with its LocalizedText).</summary>
        internal static TextMeshProUGUI Text(string name, Transform parent)
        {
            return UI(name, parent, typeof(TextMeshProUGUI), typeof(LocalizedText)).GetComponent<TextMeshProUGUI>();
        }

        /// <summary>Gives a blank prefab (a UI one) a RectTransform and the given components.</summary>
        internal static void Prefab(GameObject prefab, params Type[] components)
        {
            prefab.AddComponent<RectTransform>();
            foreach (Type t in components)
                prefab.AddComponent(t);
        }

        /// <summary>The action bar: four slots (panel, background, input icon, localized label).</summary>
        internal static ActionDisplayPanel ActionBar(Transform parent)
        {
            var bar = UI("Actions", parent, typeof(CanvasGroup)).AddComponent<ActionDisplayPanel>();
            var actions = new ActionDisplay[4];
            for (int i = 0; i < 4; i++)
            {
                var panel = UI("Action " + (i + 1), bar.transform, typeof(Image));
                actions[i] = new ActionDisplay
                {
                    panel = panel,
                    background = panel.GetComponent<Image>(),
                    button = UI("Button", panel.transform, typeof(Image)).AddComponent<UIDynamicButton>(),
                    text = Text("Label", panel.transform),
                };
            }
            Set(bar, "_actions", actions);
            return bar;
        }

        /// <summary>A pop-up's inner panel and action prompt.</summary>
        internal static void PopUp(UIPopUp popup)
        {
            Set(popup, "_root_panel", UI("Panel", popup.transform));
            Set(popup, "_action_prompt", UI("Prompt", popup.transform, typeof(Image)).GetComponent<Image>());
        }
    }
}
