// The start: the car scene, where the night is played.
using System;
using System.Collections.Generic;
using NC.Dialogs.Display;
using NC.Map.Navigation;
using NC.Map.Visualizer;
using NC.Cameras;
using NC.Roaming.UI;
using NC.UI;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Start
{
    public static partial class GameScenes
    {
        /// <summary>
        /// What the scene holds beyond its root components and the wiring: the A* component beside
        /// the navigator, the map camera (looking down on the map layer) and the car's camera, the
        /// map's bounds, the map icons' prefabs, the dialog box (text and choice animators, three
        /// choice buttons), the ride's windows, the gas station's screen, the end of shift's sheet,
        /// the clue notice, the pause menu, the roaming actions, the game's UI input module, the
        /// car's lights and the prefabs the flow instantiates. Everything the pointer reaches has
        /// a place on the screen (1920×1080).
        /// </summary>
        private static void Car(GameObject[] roots, SceneWiring wiring)
        {
            CursorOnCanvas();
            roots[3].AddComponent<AstarPath>();
            // The map camera: orthographic, looking down on the map plane (world x, z), drawing
            // the map layer; the viewport resizer lays it out beside the car's camera.
            int map_layer = LayerMask.NameToLayer("Map");
            var map_cam = roots[5].AddComponent<Camera>();
            map_cam.orthographic = true;
            map_cam.transform.rotation = Quaternion.Euler(90, 0, 0);
            map_cam.cullingMask = 1 << map_layer;
            Set(roots[10].GetComponent<ViewportResizer>(), "cam_map", map_cam);
            // The map camera stays over the map: its whole rect (12 800 map units square around
            // the centre, as the map settings give it).
            var distance_field = wiring.Use(new GameObject("Distance field").AddComponent<DistanceFieldGenerator>());
            distance_field.transform.SetParent(roots[4].transform, false);
            Set(distance_field, "_boundaries", new Bounds(Vector3.zero, new Vector3(12800, 0, 12800)));
            Set(roots[10].GetComponent<ViewportResizer>(), "cam_car", new GameObject("Car camera", typeof(Camera)).GetComponent<Camera>());
            foreach (var prefab in ((NC.Map.PointsOfInterestConfiguration)AssetStore.Load(typeof(NC.Map.PointsOfInterestConfiguration), "PointsOfInterestConfiguration")).prefabs)
                MapIcon(prefab.prefab, prefab.poi_type, map_layer);
            Transform canvas = UI("Canvas", roots[11].transform, typeof(Canvas)).transform;
            ((RectTransform)canvas).sizeDelta = new Vector2(Screen.width, Screen.height);
            canvas.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            DialogBox(roots[11].GetComponent<DialogDisplay>(), canvas, wiring);
            ModalWindows(roots[12].GetComponent<DialogModalWindows>(), canvas, wiring);
            GasStation(roots[16].GetComponent<NC.GasStation.UI.GasStationPanel>(), canvas, wiring);
            // The scene's UI events come through the game's input module (the game's cursor and buttons).
            SceneRoot("EventSystem").AddComponent<CustomInputModule>();
            wiring.Use(ActionBar(canvas));

            // The end of shift's sheet: its two pages are UI rects (the pop-up follows the second's
            // size); the company cut line's text in the scene is the key the panel formats.
            var shift = roots[18].GetComponent<EndShiftPanel>();
            var shift_root = UI("Root", roots[18].transform);
            Set(shift, "_root", shift_root);
            Set(shift, "_panel1", UI("Page 1", shift_root.transform));
            Set(shift, "_panel2", UI("Page 2", shift_root.transform));
            var cut = UI("Company cut", shift_root.transform, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
            cut.text = "UI.ENDSHIFT.COMPANY.CUT";
            Set(shift, "_company_cut_desc", cut);
            // The night's reveals, shown over the sheet: a passidex card and the reveal's text.
            var reveals = wiring.Use(UI("Reveals", shift_root.transform).AddComponent<NC.Passengers.UI.PassidexRevealEndDayPanel>());
            Set(reveals, "_profile", PassidexCard(reveals.transform, wiring));
            Set(shift, "_reveal_panel", reveals);

            // The clue notice: its text is localized (the toast turns the localizer off to format it).
            var toast = roots[22].GetComponent<NotificationToast>();
            var toast_panel = UI("Notification", canvas);
            Set(toast, "_panel", toast_panel);
            Set(toast, "_text", Text("Text", toast_panel.transform));

            PauseMenu(roots[23].GetComponent<PausePanel>(), wiring);

            // The car's lights, with the materials of the renderers they light.
            var lights = wiring.Use(new GameObject("Car lights").AddComponent<CarLightsController>());
            lights.transform.SetParent(roots[8].transform, false);
            foreach (string part in new[] { "GodRayLeft", "GodRayRight", "CarInternals" })
            {
                var renderer = new GameObject(part).AddComponent<MeshRenderer>();
                renderer.transform.SetParent(lights.transform, false);
                renderer.material = (Material)AssetStore.Load(typeof(Material), part);
                lights.GetType().GetField(part).SetValue(lights, renderer);
            }

            // The characters' prefabs: a skeleton, its animation logic and its animator's clips
            // (the passengers' and the driver's, as the character test scene gives them).
            var characters = new List<NC.Passengers.PassengerObjectScript>(Configurator.instance.game_props.passengers.available_passengers);
            var driver = (NC.Passengers.PassengerObjectScript)AssetStore.Load(typeof(NC.Passengers.PassengerObjectScript), "PassengerObjectScript");
            characters.Add(driver);
            foreach (var character in characters)
                foreach (string path in character.skeletons ?? new string[0])
                {
                    var prefab = Resources.Load<GameObject>(path);
                    if (prefab != null && prefab.GetComponent<MM.SkeletalSystem.UnitySkeleton>() == null)
                    {
                        prefab.AddComponent<MM.SkeletalSystem.UnitySkeleton>();
                        prefab.AddComponent<MM.Animation.AnimationLogic>();
                        new GameObject("camtrack").transform.SetParent(prefab.transform, false);
                        string[] clips = character == driver ? new[] { "idle_car_rd_00_12", "idle_fix_rd_00_24", "thinking", "thinking_rev", "looking_mirror", "looking_mirror_rev" }
                            : new[] { "idle", "talk", "laugh", "look_window", "look_window_rev" };
                        var controller = new RuntimeAnimatorController { name = prefab.name };
                        controller.animationClips = System.Array.ConvertAll(clips, c => new AnimationClip { name = c });
                        prefab.AddComponent<Animator>().runtimeAnimatorController = controller;
                    }
                }

            // The houses along the road: none queued when the scene starts.
            var houses = wiring.Use(new GameObject("Houses").AddComponent<HouseGenerator>());
            houses.transform.SetParent(roots[7].transform, false);
            Set(houses, "housesToGenerate", new List<House>());
            Set(houses, "wallPixels", new List<Vector2>());
            Set(houses, "roofPixels", new List<Vector2>());

            // The roaming actions: two buttons, each on a panel of its own, at the screen's right
            // edge; the pointer focuses them and a click picks the action. The panel fades in and
            // out with its canvas group.
            var roaming = roots[15].GetComponent<RoamingPanel>();
            roots[15].AddComponent<CanvasGroup>();
            foreach (string action in new[] { "radio", "newspaper" })
            {
                var panel = UI(action + " panel", canvas);
                var button = UI(action, panel.transform, typeof(Image), typeof(UnityEngine.EventSystems.EventTrigger)).AddComponent<RoamingActionButton>();
                button.transform.position = new Vector3(Screen.width * 0.93f, Screen.height * (action == "radio" ? 0.3f : 0.45f), 0);
                var trigger = button.GetComponent<UnityEngine.EventSystems.EventTrigger>();
                On(trigger, UnityEngine.EventSystems.EventTriggerType.PointerEnter, () => roaming.Focus(button));
                On(trigger, UnityEngine.EventSystems.EventTriggerType.PointerExit, () => roaming.LoseFocus(button));
                On(trigger, UnityEngine.EventSystems.EventTriggerType.PointerClick, action == "radio" ? (UnityEngine.Events.UnityAction)roaming.ListenToRadio : roaming.ReadNewspaper);
                var tooltip = UI(action + " tooltip", panel.transform, typeof(CanvasGroup)).AddComponent<RoamingActionPopUp>();
                PopUp(tooltip);
                Set(tooltip, "_title", Text("Title", tooltip.transform));
                NoPointer(tooltip.gameObject);
                Set(button, "_tooltip", tooltip);
                Set(button, "_key", "UI.ROAMING." + action.ToUpperInvariant());
                Set(button, "_not_available_key", "UI.ROAMING." + action.ToUpperInvariant() + ".UNAVAILABLE");
                Set(roaming, "_" + action, button);
            }
        }

        /// <summary>
        /// A map icon's prefab: on the map layer, its collider the icon's size (the icon is drawn
        /// 400 map units wide at scale 1, about 50 pixels at the default zoom), its sprite, its
        /// edge arrow; a passenger's icon also holds the passenger's picture and the unknown
        /// silhouette under a mask.
        /// </summary>
        private static void MapIcon(GameObject prefab, NC.Map.EPoIType type, int layer)
        {
            if (prefab.GetComponent<NC.Map.UI.PointOfInterestIcon>() != null)
                return;
            prefab.layer = layer;
            var collider = prefab.AddComponent<BoxCollider>();
            collider.size = new Vector3(400, 1, 400);
            Type kind = type == NC.Map.EPoIType.Passenger ? typeof(NC.Map.UI.MapPassengerIcon) : type == NC.Map.EPoIType.GasStation ? typeof(NC.Map.UI.GasStationIcon)
                : type == NC.Map.EPoIType.Investigation ? typeof(NC.Investigation.InvestigationIcon) : typeof(NC.Map.UI.PointOfInterestIcon);
            var icon = prefab.AddComponent(kind);
            Set(icon, "_box_collider", collider);
            Set(icon, "_icon_renderer", Sprite("Icon", prefab.transform));
            var arrow = Sprite("Arrow", prefab.transform);
            arrow.gameObject.SetActive(false);
            Set(icon, "_arrow", arrow.gameObject);
            Set(icon, "_arrow_link_sprite_renderer", arrow);
            Set(icon, "_arrow_link_sprite", AssetStore.Load(typeof(Sprite), "map_arrow_link"));
            if (icon is NC.Map.UI.MapPassengerIcon)
            {
                var passenger = new GameObject("Passenger");
                passenger.transform.SetParent(prefab.transform, false);
                Set(icon, "_passenger", passenger);
                Set(icon, "_passenger_renderer", Sprite("Picture", passenger.transform));
                Set(icon, "_unknow_passenger", Sprite("Unknown", prefab.transform).gameObject);
                var mask = new GameObject("Mask", typeof(SpriteMask));
                mask.transform.SetParent(prefab.transform, false);
                Set(icon, "_mask", mask.GetComponent<SpriteMask>());
            }
        }

        private static SpriteRenderer Sprite(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(SpriteRenderer));
            go.transform.SetParent(parent, false);
            go.layer = parent.gameObject.layer;
            return go.GetComponent<SpriteRenderer>();
        }

        /// <summary>
        /// The ride's windows: the offer (its texts, the passenger's face, the accept and refuse
        /// buttons the pointer clicks, each on a panel of its own, side by side at the bottom of
        /// the screen) and the receipt; each fades with its canvas group.
        /// </summary>
        private static void ModalWindows(DialogModalWindows windows, Transform canvas, SceneWiring wiring)
        {
            var selection = wiring.Use(UI("Passenger selection", canvas, typeof(CanvasGroup)).AddComponent<NC.Passengers.UI.PassengerSelection>());
            var panel = UI("Panel", selection.transform);
            Set(selection, "_root_panel", panel);
            Set(selection, "_root_passenger", UI("Passenger", selection.transform));
            foreach (string field in new[] { "_passenger_name", "_price_text", "_distance_text", "_passenger_intro" })
                Set(selection, field, UI(field.Trim('_'), panel.transform, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
            Set(selection, "_passenger_face", UI("Face", panel.transform, typeof(Image)).GetComponent<Image>());
            foreach (string button in new[] { "accept", "refuse" })
            {
                var holder = UI(button + " panel", panel.transform);
                var image = UI(button, holder.transform, typeof(Image), typeof(UnityEngine.EventSystems.EventTrigger)).GetComponent<Image>();
                var rect = (RectTransform)image.transform;
                rect.sizeDelta = new Vector2(300, 100);
                rect.position = new Vector3(button == "accept" ? Screen.width * 0.65f : Screen.width * 0.35f, Screen.height * 0.15f, 0);
                var trigger = image.GetComponent<UnityEngine.EventSystems.EventTrigger>();
                On(trigger, UnityEngine.EventSystems.EventTriggerType.PointerEnter, () => selection.FocusButton(image));
                On(trigger, UnityEngine.EventSystems.EventTriggerType.PointerExit, () => selection.StopFocusButton(image));
                if (button == "accept")
                    On(trigger, UnityEngine.EventSystems.EventTriggerType.PointerClick, selection.AcceptPassenger);
                else
                    On(trigger, UnityEngine.EventSystems.EventTriggerType.PointerClick, selection.RefusePassenger);
                Set(selection, "_" + button + "_button", image);
            }
            Set(windows, "_passenger_selection", selection);

            var end = wiring.Use(UI("End dialog", canvas, typeof(CanvasGroup)).AddComponent<NC.Passengers.UI.EndDialog>());
            var root = UI("Root", end.transform);
            Set(end, "_root", root);
            foreach (string field in new[] { "_fares_text", "_tip_text", "_profits_text" })
                Set(end, field, UI(field.Trim('_'), root.transform, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
            Set(end, "_prompt", UI("Prompt", root.transform, typeof(Image)).GetComponent<Image>());
            Set(windows, "_end_dialog", end);
        }

        /// <summary>
        /// The gas station's screen: the pump, the shop and the way out, three areas the pointer
        /// selects (the pump's details and pop-up; the shop's entrance pop-up and its five items,
        /// each with its buy pop-up); the scratch ticket view with one ticket per kind.
        /// </summary>
        private static void GasStation(NC.GasStation.UI.GasStationPanel station, Transform canvas, SceneWiring wiring)
        {
            // The station's own screen-sized canvas, under the station, whose areas find it as their parent.
            var panel = UI("Gas station", station.transform, typeof(Canvas));
            ((RectTransform)panel.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            panel.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            Set(station, "_panel", panel);

            var pump = Area<NC.GasStation.UI.GasStationPumpArea>(station, "Pump", panel.transform, new Vector2(0.25f, 0.5f), wiring);
            var details = UI("Details", pump.transform);
            Set(pump, "_details_panel", details);
            foreach (string field in new[] { "_price_info", "_volume_info" })
            {
                var scrolling = wiring.Use(UI(field.Trim('_'), details.transform).AddComponent<UIScrollingText>());
                Set(scrolling, "text", UI("Text", scrolling.transform, typeof(Text)).GetComponent<Text>());
                Set(pump, field, scrolling);
            }
            Set(pump, "_filler", UI("Filler", details.transform, typeof(Image)).GetComponent<Image>());
            foreach (string field in new[] { "_fill_panel", "_full_panel", "_nomoney_panel" })
                Set(pump, field, UI(field.Trim('_'), details.transform));

            var shop = Area<NC.GasStation.UI.GasStationShopArea>(station, "Shop", panel.transform, new Vector2(0.7f, 0.5f), wiring);
            Set(shop, "_enter_action", shop.GetComponentInChildren<NC.GasStation.UI.GasStationPopUp>(true));
            Set(shop, "_fader", UI("Fader", panel.transform, typeof(Image)).GetComponent<Image>());
            var items = UI("Items", panel.transform, typeof(CanvasGroup));
            Set(shop, "_choices_panel", items);
            var item = UI("Item", items.transform, typeof(Text), typeof(NC.I18N.LocalizedText)).GetComponent<Text>();
            item.text = "NEWSPAPER";
            Set(shop, "_current_choice_text", item);
            Set(shop, "_current_choice_price_text", UI("Price", items.transform, typeof(Text)).GetComponent<Text>());
            var kinds = new[] { NC.GasStation.EGasStationShopChoice.newspaper, NC.GasStation.EGasStationShopChoice.ticket_cash_cash_cash, NC.GasStation.EGasStationShopChoice.ticket_versailles,
                NC.GasStation.EGasStationShopChoice.ticket_joyeux_sourire, NC.GasStation.EGasStationShopChoice.tips };
            for (int i = 0; i < kinds.Length; i++)
            {
                var choice = wiring.Use(UI(kinds[i].ToString(), items.transform, typeof(Image), typeof(UnityEngine.EventSystems.EventTrigger)).AddComponent<NC.GasStation.UI.GasStationShopChoice>());
                choice.choice = kinds[i];
                choice.buy_action = GasPopUp("Buy", choice.transform, wiring);
                ((RectTransform)choice.transform).sizeDelta = new Vector2(150, 150);
                choice.transform.position = new Vector3(Screen.width * (0.15f + 0.15f * i), Screen.height * 0.85f, 0);
                var trigger = choice.GetComponent<UnityEngine.EventSystems.EventTrigger>();
                On(trigger, UnityEngine.EventSystems.EventTriggerType.PointerEnter, () => shop.SelectChoice(choice));
                On(trigger, UnityEngine.EventSystems.EventTriggerType.PointerExit, () => shop.UnselectChoice(choice));
            }

            Area<NC.GasStation.UI.GasStationArea>(station, "Exit", panel.transform, new Vector2(0.85f, 0.15f), wiring);

            var view = UI("Scratch ticket", panel.transform).AddComponent<NC.GasStation.UI.ScratchTicketViewPanel>();
            var tickets = new List<NC.GasStation.UI.ScratchTicketPanel>();
            foreach (var kind in new[] { kinds[1], kinds[2], kinds[3] })
            {
                var ticket = UI(kind.ToString(), view.transform).AddComponent<NC.GasStation.UI.ScratchTicketPanel>();
                ticket._ticket_type = kind;
                Set(ticket, "_price", UI("Price", ticket.transform, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
                Set(ticket, "_gain", UI("Gain", ticket.transform, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
                Set(ticket, "_scratch_zone", UI("Zone", ticket.transform).GetComponent<RectTransform>());
                Set(ticket, "_raw", UI("Scratch", ticket.transform, typeof(RawImage)).GetComponent<RawImage>());
                tickets.Add(ticket);
            }
            Set(view, "_tickets", tickets.ToArray());
            Set(station, "_scratch_ticket_view", view);
        }

        /// <summary>A gas station area: a picture the pointer enters (selecting it) and leaves, with its action pop-up.</summary>
        private static T Area<T>(NC.GasStation.UI.GasStationPanel station, string name, Transform parent, Vector2 at, SceneWiring wiring) where T : NC.GasStation.UI.GasStationArea
        {
            var area = wiring.Use(UI(name, parent, typeof(Image), typeof(UnityEngine.EventSystems.EventTrigger)).AddComponent<T>());
            ((RectTransform)area.transform).sizeDelta = new Vector2(400, 300);
            area.transform.position = new Vector3(Screen.width * at.x, Screen.height * at.y, 0);
            Set(area, "_action_panel", GasPopUp(name + " pop-up", area.transform, wiring));
            var trigger = area.GetComponent<UnityEngine.EventSystems.EventTrigger>();
            On(trigger, UnityEngine.EventSystems.EventTriggerType.PointerEnter, () => station.SelectArea(area));
            On(trigger, UnityEngine.EventSystems.EventTriggerType.PointerExit, () => station.LeaveArea(area));
            return area;
        }

        private static NC.GasStation.UI.GasStationPopUp GasPopUp(string name, Transform parent, SceneWiring wiring)
        {
            var popup = UI(name, parent, typeof(CanvasGroup)).AddComponent<NC.GasStation.UI.GasStationPopUp>();
            PopUp(popup);
            popup._not_buyable_panel = UI("Not buyable", popup.transform);
            popup._not_enough_money = UI("Not enough money", popup.transform);
            NoPointer(popup.gameObject);
            return popup;
        }

        /// <summary>A pop-up follows the cursor: its pictures and texts do not catch the pointer.</summary>
        private static void NoPointer(GameObject popup)
        {
            foreach (var graphic in popup.GetComponentsInChildren<UnityEngine.UI.Graphic>(true))
                graphic.raycastTarget = false;
        }

        private static void On(UnityEngine.EventSystems.EventTrigger trigger, UnityEngine.EventSystems.EventTriggerType type, UnityEngine.Events.UnityAction call)
        {
            var entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = type };
            entry.callback.AddListener(e => call());
            trigger.triggers.Add(entry);
        }

        /// <summary>
        /// The pause menu's five choices, labelled with their keys, under the menu's root (shown
        /// only while paused); the options panel prefab (kept under an inactive holder) and the
        /// animator that opens the album (the boot scene's).
        /// </summary>
        internal static void PauseMenu(PausePanel panel, SceneWiring wiring)
        {
            var pause_root = UI("Pause menu", panel.transform, typeof(CanvasGroup));
            pause_root.SetActive(false);
            var prefabs = UI("Prefabs", panel.transform);
            prefabs.SetActive(false);
            Set(panel, "_options_panel_prefab", MenuOptions(prefabs.transform, wiring));
            Set(panel, "_passidex", UI("Passidex animator", pause_root.transform).AddComponent<NC.UI.MainMenu.MainMenuPassidexAnimator>());
            Set(panel, "_root", pause_root);
            Set(panel, "_canvas_group", pause_root.GetComponent<CanvasGroup>());
            var pause_choices = UI("Pause choices", pause_root.transform).AddComponent<PauseChoices>();
            var pause_buttons = new List<NC.UI.Menu.ChoiceButton>();
            string[] labels = { "UI.MENU.CONTINUE", "UI.MENU.OPTIONS", "UI.MENU.PASSIDEX", "UI.BACK", "UI.MENU.QUIT" };
            foreach (string field in new[] { "_continue_button", "_options_button", "_passidex_button", "_back_to_menu_button", "_exit_button" })
            {
                var b = wiring.Use(UI(field.Trim('_'), pause_choices.transform).AddComponent<NC.UI.Menu.ChoiceButton>());
                var label = Text("Text", b.transform);
                label.text = labels[pause_buttons.Count];
                Set(b, "_choice_text", label);
                Set(pause_choices, field, b);
                pause_buttons.Add(b);
            }
            Set(pause_choices, "_menu_choices", pause_buttons);
            Set(panel, "_choices", wiring.Use(pause_choices));
        }

        /// <summary>The dialog box: the text animator and the choice animator with its buttons.</summary>
        internal static void DialogBox(DialogDisplay display, Transform canvas, SceneWiring wiring)
        {
            var text = wiring.Use(UI("Dialog text", canvas, typeof(Image)).AddComponent<DialogTextAnimator>());
            // The dialog's lines are the story's own text, not localization keys.
            Set(text, "_text", UI("Text", text.transform, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
            Set(text, "_client_id_text", UI("Speaker", text.transform, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
            Set(text, "_background_img", text.GetComponent<Image>());
            Set(display, "_text_animator", text);

            var choices = wiring.Use(UI("Dialog choices", canvas).AddComponent<DialogChoiceAnimator>());
            var buttons = new List<DialogChoiceButton>();
            for (int i = 0; i < 3; i++)
            {
                var button = wiring.Use(UI("Choice " + (i + 1), choices.transform, typeof(Image)).AddComponent<DialogChoiceButton>());
                Set(button, "_raycast_image", button.GetComponent<Image>());
                Set(button, "_background_image", UI("Background", button.transform, typeof(Image)).GetComponent<Image>());
                Set(button, "_choice_text", UI("Text", button.transform, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
                Set(button, "_emoticon", UI("Emoticon", button.transform, typeof(Image)).GetComponent<Image>());
                buttons.Add(button);
            }
            Set(choices, "_dialog_choices", buttons);
            Set(choices, "_choice_arrow_mask", UI("Arrow mask", choices.transform).transform);
            Set(choices, "_choice_arrow", UI("Arrow", choices.transform, typeof(Image)).GetComponent<Image>());
            Set(display, "_choice_animator", choices);
        }
    }
}
