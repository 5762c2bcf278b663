// The start: the investigation room scene.
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using NC.I18N;
using NC.Investigation;
using NC.Notebook;
using NC.Room;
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
        /// What the scene holds beyond its root components and the wiring: the three spots (bed,
        /// board, desk) with their cameras and warpers, the board's suspect slots, clue and guess
        /// templates and pop-ups, the desk's pop-up, the notebook's pages, the room's mess and bed.
        /// </summary>
        private static void Room(GameObject[] roots, SceneWiring wiring)
        {
            var board = roots[4].GetComponent<RoomInvestigationBoard>();
            var desk = roots[5].GetComponent<RoomInvestigationDesk>();
            var flow = roots[9].GetComponent<RoomFlow>();
            var room_props = AssetStore.Load(typeof(RoomProperties), nameof(RoomProperties)) as RoomProperties;

            // Cameras: the room's main camera follows the spots' virtual cameras through its brain.
            var brain = SceneRoot("Main Camera").AddComponent<CinemachineBrain>();
            Set(flow, "_cinemachine_brain", brain);
            var board_cam = roots[3].AddComponent<CinemachineVirtualCamera>();
            var desk_cam = new GameObject("DeskCamera", typeof(CinemachineVirtualCamera)).GetComponent<CinemachineVirtualCamera>();
            var desk_parallax = wiring.Use(desk_cam.gameObject.AddComponent<RoomCameraBehaviour>());
            var bed_cam = new GameObject("BedCamera", typeof(CinemachineVirtualCamera)).GetComponent<CinemachineVirtualCamera>();
            Set(board, "_board_cam", board_cam);

            // The spots; the bed comes first (RoomFlowGoToBed walks the list up to the bed).
            Set(flow, "_spots", new List<RoomSpotData>
            {
                new RoomSpotData { spot = ERoomSpot.bed, camera = bed_cam, investigation_logic = wiring.Use(bed_cam.gameObject.AddComponent<RoomMainSpot>()) },
                new RoomSpotData { spot = ERoomSpot.board, camera = board_cam, investigation_logic = board, parallax = roots[3].GetComponent<RoomCameraBehaviour>(), warper = RoomWarper(board.transform, ERoomSpot.desk, wiring) },
                new RoomSpotData { spot = ERoomSpot.desk, camera = desk_cam, investigation_logic = desk, parallax = desk_parallax, warper = RoomWarper(desk.transform, ERoomSpot.board, wiring) },
            });

            var mess = new List<GameObject>();
            for (int i = 0; i <= room_props.mess_variation.Select(m => m.mess_variation_id).DefaultIfEmpty(0).Max(); i++)
                mess.Add(RoomChild(flow.transform, "Mess" + i));
            Set(flow, "_mess_variations", mess);
            flow.hidden_icons = new[] { AssetStore.Load(typeof(Sprite), "icon_hidden") as Sprite, AssetStore.Load(typeof(Sprite), "icon_visible") as Sprite };

            // The board: one suspect slot per suspect of the largest investigation, the board zone,
            // the clue and guess templates (kept under an inactive holder, as hidden templates) and
            // the pop-ups. The cards are on a world-space canvas in front of the board camera (away
            // from the desk); a suspect card's polaroid (a clue card's paper) is what the pointer
            // hits, and its event trigger focuses the card on pointer enter and releases it on exit.
            board.transform.position = new Vector3(10f, 0f, 3f);
            roots[3].transform.position = new Vector3(10f, 0f, 0f);
            var board_canvas = new GameObject("Cards", typeof(RectTransform), typeof(Canvas));
            board_canvas.transform.SetParent(board.transform, false);
            board_canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            Set(board, "_item_root", board_canvas.transform);
            int slots = Configurator.instance.game_props.investigation.investigations.Max(i => i.suspects.Length);
            var suspects = new List<BoardItemSuspect>();
            for (int i = 0; i < slots; i++)
            {
                var slot = wiring.Use(new GameObject("Suspect" + i, typeof(RectTransform)).AddComponent<BoardItemSuspect>());
                slot.transform.SetParent(board_canvas.transform, false);
                slot.transform.localPosition = new Vector3(-1.5f + 3f * i / Mathf.Max(1, slots - 1), 1f, 0f);
                Set(slot, "_text", RoomText(slot.transform, "Name"));
                var polaroid = new GameObject("Polaroid", typeof(RectTransform), typeof(Image));
                polaroid.transform.SetParent(slot.transform, false);
                ((RectTransform)polaroid.transform).sizeDelta = new Vector2(0.8f, 1f);
                Set(slot, "_polaroid", polaroid.GetComponent<Image>());
                RoomCardPointer(slot.gameObject);
                suspects.Add(slot);
            }
            Set(board, "_suspects_items", suspects);
            var zone = RoomChild(board.transform, "Zone").AddComponent<BoxCollider>();
            zone.size = new Vector3(4f, 2.5f, 0.1f);
            Set(board, "_board", zone);
            var templates = RoomChild(board.transform, "Templates");
            templates.SetActive(false);
            var clue = new GameObject("BoardItemClue", typeof(RectTransform)).AddComponent<BoardItemClue>();
            clue.transform.SetParent(templates.transform, false);
            Set(clue, "_text", RoomText(clue.transform, "Title", true));
            var paper = new GameObject("Paper", typeof(RectTransform), typeof(Image));
            paper.transform.SetParent(clue.transform, false);
            ((RectTransform)paper.transform).sizeDelta = new Vector2(0.5f, 0.35f);
            Set(clue, "_paper", paper.GetComponent<Image>());
            RoomCardPointer(clue.gameObject);
            wiring.Use(clue);
            Set(board, "_clue_prefabs", new[] { new RoomInvestigationBoard.CluePrefab { prefab = clue.gameObject, max_chars = int.MaxValue } });
            var guess = RoomChild(templates.transform, "BoardItemGuess").AddComponent<BoardItemGuess>();
            Set(guess, "_clue_text", RoomText(guess.transform, "Title", true));
            Set(guess, "_strokes", new[] { AssetStore.Load(typeof(Sprite), "guess_stroke") as Sprite });
            wiring.Use(guess);
            Set(board, "_guess_prefab", guess.gameObject);
            var popup_clue = RoomPopUp<BoardItemPopUpClue>(board.transform, wiring);
            var popup_suspect = RoomPopUp<BoardItemPopUpSuspect>(board.transform, wiring);
            // The texts the pop-ups localize: all three of the clue's, the suspect's bio.
            foreach (BoardItemPopUp popup in new BoardItemPopUp[] { popup_clue, popup_suspect, RoomPopUp<BoardItemPopUpConfirmSuspect>(board.transform, wiring) })
            {
                Set(popup, "_title", RoomText(popup.transform, "Title", popup == popup_clue));
                Set(popup, "_content1", RoomText(popup.transform, "Content1", !(popup is BoardItemPopUpConfirmSuspect)));
                Set(popup, "_content2", RoomText(popup.transform, "Content2", popup == popup_clue));
            }

            // The desk: in front of the camera, its three document slots and the point a document
            // is brought to; its pop-up and its UI (a canvas group it fades).
            desk.transform.position = new Vector3(0f, 0f, 3f);
            string[] desk_points = { "_doc1_slot", "_doc2_slot", "_doc3_slot", "_camera_point" };
            for (int i = 0; i < desk_points.Length; i++)
            {
                var point = RoomChild(desk.transform, desk_points[i].Trim('_')).transform;
                point.localPosition = i < 3 ? new Vector3(i - 1f, -0.5f, 0f) : new Vector3(0f, 0f, -1.5f);
                Set(desk, desk_points[i], point);
            }
            var popup_doc = RoomPopUp<DeskItemPopUp>(desk.transform, wiring);
            Set(popup_doc, "_text_title", RoomText(popup_doc.transform, "Title", true));
            Set(popup_doc, "_text_content", RoomText(popup_doc.transform, "Content", true));
            roots[6].AddComponent<CanvasGroup>();

            // The notebook: three pages on renderers (woken before the notebook, which turns
            // them), the turning page, the page art.
            var pages = new[] { "NotebookPage_1", "NotebookPage_2" }.Select(n => (NoteBookPageScript)AssetStore.Load(typeof(NoteBookPageScript), n)).ToArray();
            var notebook_root = new GameObject("Notebook");
            foreach (string page in new[] { "_left_page", "_right_page", "_mid_page" })
            {
                var go = RoomChild(notebook_root.transform, page.Trim('_'));
                go.AddComponent<MeshRenderer>().sharedMaterial = AssetStore.Load(typeof(Material), "notebook_paper") as Material;
                var p = go.AddComponent<NotebookPage>();
                Set(p, "_page_recto_def", pages[0]);
                Set(p, "_page_verso_def", pages[pages.Length - 1]);
                wiring.Use(p);
            }
            var notebook = RoomChild(notebook_root.transform, "NotebookLogic").AddComponent<NotebookLogic>();
            foreach (string page in new[] { "_left_page", "_right_page", "_mid_page" })
                Set(notebook, page, notebook_root.transform.Find(page.Trim('_')).GetComponent<NotebookPage>());
            Set(notebook, "_pages", pages);
            wiring.Use(notebook);

            // The clue notice: its text is localized (the toast turns the localizer off to format it).
            var toast = roots[7].GetComponent<NotificationToast>();
            var toast_panel = RoomChild(toast.transform, "Notification");
            Set(toast, "_panel", toast_panel);
            Set(toast, "_text", RoomText(toast_panel.transform, "Text", true));

            // The dialog box's choice list (the reveal call asks a question), the action hints
            // and the pause menu's buttons.
            var dialog = roots[2].GetComponent<NC.Dialogs.Display.DialogDisplay>();
            DialogBox(dialog, dialog.transform, wiring);

            var actions = RoomChild(flow.transform, "Actions").AddComponent<ActionDisplayPanel>();
            actions.gameObject.AddComponent<CanvasGroup>();
            var action_list = new ActionDisplay[4];
            for (int i = 0; i < action_list.Length; i++)
            {
                var panel = RoomChild(actions.transform, "Action" + i);
                action_list[i] = new ActionDisplay
                {
                    panel = panel,
                    background = RoomChild(panel.transform, "Background").AddComponent<Image>(),
                    button = wiring.Use(RoomChild(panel.transform, "Button").AddComponent<Image>().gameObject.AddComponent<UIDynamicButton>()),
                    text = RoomText(panel.transform, "Text", true),
                };
            }
            Set(actions, "_actions", action_list);
            Set(flow, "_actions_display", wiring.Use(actions));

            PauseMenu(roots[8].GetComponent<PausePanel>(), wiring);
        }

        /// <summary>A board card's event trigger: pointer enter focuses the card (the one it is on, also once copied), exit releases it.</summary>
        private static void RoomCardPointer(GameObject card)
        {
            BoardItem Card(BaseEventData e) => ((PointerEventData)e).pointerEnter.GetComponentInParent<BoardItem>();
            var trigger = card.AddComponent<EventTrigger>();
            var enter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            enter.callback.AddListener(e => Card(e).GetFocus());
            var exit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            exit.callback.AddListener(e => { if (Card(e) != null) Card(e).LoseFocus(); });
            trigger.triggers.Add(enter);
            trigger.triggers.Add(exit);
        }

        private static GameObject RoomChild(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>A text, with its localizer when the code localizes it.</summary>
        private static TextMeshProUGUI RoomText(Transform parent, string name, bool localized = false)
        {
            var text = RoomChild(parent, name).AddComponent<TextMeshProUGUI>();
            if (localized)
                text.gameObject.AddComponent<LocalizedText>();
            return text;
        }

        /// <summary>A pop-up: a UI rect with its canvas group and a rect panel inside.</summary>
        private static T RoomPopUp<T>(Transform parent, SceneWiring wiring) where T : UIPopUp
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            canvas.transform.SetParent(parent, false);
            var go = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(CanvasGroup));
            go.transform.SetParent(canvas.transform, false);
            var panel = new GameObject("Panel", typeof(RectTransform));
            panel.transform.SetParent(go.transform, false);
            var popup = go.AddComponent<T>();
            typeof(UIPopUp).GetField("_root_panel", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(popup, panel);
            return wiring.Use(popup);
        }

        /// <summary>The marker that leads to another spot, with the collider the cursor points at.</summary>
        private static RoomSpotWarper RoomWarper(Transform parent, ERoomSpot next, SceneWiring wiring)
        {
            var go = RoomChild(parent, "WarperTo" + next);
            go.transform.localPosition = new Vector3(2.5f, -1.5f, 0f);
            go.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.1f);
            var warper = go.AddComponent<RoomSpotWarper>();
            Set(warper, "_next_spot", next);
            return wiring.Use(warper);
        }
    }
}
