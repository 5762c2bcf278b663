// The start: the menu scenes (splash screen, main menu, developer menu).
using System.Collections.Generic;
using NC.Accessibility;
using NC.I18N;
using NC.Passengers;
using NC.Passengers.UI;
using NC.UI;
using NC.UI.MainMenu;
using NC.UI.Menu;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NC.Start
{
    public static partial class GameScenes
    {
        /// <summary>The splash screen holds only its Splashscreen.</summary>
        private static void Splash(GameObject[] roots, SceneWiring wiring)
        {
        }

        /// <summary>
        /// The main menu's panels under one root menu: the title screen, the menu and its buttons
        /// (Continue and Load first, the two the animator hides without saves), the slot cards,
        /// the action prompts, the passidex grid, the credits and, among the scene's inactive
        /// prefabs, the options panel with its three sections.
        /// </summary>
        private static void MainMenu(GameObject[] roots, SceneWiring wiring)
        {
            var panel = roots[0].GetComponent<MainMenuPanel>();
            // The prefabs the menu instantiates, held under an inactive object of the scene (their
            // copies come out active).
            Transform prefabs = MenuNode(panel.transform, "Prefabs", false).transform;
            GameObject root_menu = MenuNode(panel.transform, "RootMenu");
            GameObject title_screen = MenuNode(root_menu.transform, "TitleScreen");
            GameObject main_menu = MenuNode(root_menu.transform, "MainMenu");
            GameObject buttons_panel = MenuNode(main_menu.transform, "Buttons");
            Set(panel, "_root_menu", root_menu);
            Set(panel, "_title_screen", title_screen);
            Set(panel, "_main_menu", main_menu);
            Set(panel, "_buttons_panel", buttons_panel);
            Set(panel, "_press_start_text", MenuLabel(title_screen.transform, "PressStart", "UI.PRESS_START"));

            var animator = wiring.Use(MenuNode(buttons_panel.transform, "MenuButtons").AddComponent<MainMenuButtonAnimator>());
            var buttons = new List<ChoiceButton>();
            foreach (string name in new[] { "continue", "load", "new", "freeroam", "passidex", "settings", "credits", "quit" })
            {
                ChoiceButton button = MenuButton<ChoiceButton>(animator.transform, "UI.MENU." + name.ToUpperInvariant(), wiring);
                Set(animator, "_" + name + "_button", button);
                buttons.Add(button);
            }
            Set(animator, "_menu_choices", buttons);
            Set(panel, "_menu_animator", animator);
            Set(panel, "_continue_preview", MenuSlotCard(main_menu.transform, wiring));

            // The slot selection, saved hidden (its title's key is read when first shown): its example
            // slot stands in the list the five cards are copied into.
            var slots = wiring.Use(MenuNode(root_menu.transform, "SlotSelection", false).AddComponent<SlotSelectionPanel>());
            Set(slots, "_title_text", MenuLocalized(MenuNode(slots.transform, "Title").AddComponent<UnityEngine.UI.Text>(), "UI.MENU.NEW"));
            GameObject list = MenuNode(slots.transform, "Slots");
            list.AddComponent<VerticalLayoutGroup>();
            Set(slots, "_slot_prefab", MenuSlotCard(list.transform, wiring).gameObject);
            Set(panel, "_slot_selection", slots);

            var actions = wiring.Use(MenuNode(root_menu.transform, "Actions").AddComponent<ActionDisplayPanel>());
            actions.gameObject.AddComponent<CanvasGroup>();
            var displays = new ActionDisplay[4];
            for (int i = 0; i < displays.Length; i++)
            {
                GameObject action = MenuNode(actions.transform, "Action" + (i + 1));
                displays[i].panel = action;
                displays[i].background = action.AddComponent<Image>();
                GameObject icon = MenuNode(action.transform, "Button");
                icon.AddComponent<Image>();
                displays[i].button = wiring.Use(icon.AddComponent<UIDynamicButton>());
                displays[i].text = MenuLabel(action.transform, "Text", ActionDisplayPanel.SELECT_KEY);
            }
            Set(actions, "_actions", displays);
            Set(panel, "_actions_display", actions);

            Set(panel, "_passidex_animator", MenuNode(root_menu.transform, "PassidexAnimator").AddComponent<MainMenuPassidexAnimator>());

            var credits = wiring.Use(MenuNode(root_menu.transform, "Credits").AddComponent<MainMenuCreditsAnimator>());
            Set(credits, "_credits", MenuCreditRoller(credits.transform, prefabs, wiring));
            Set(panel, "_credits_animator", credits);

            Set(panel, "_options_panel_prefab", MenuOptions(prefabs, wiring));
        }

        /// <summary>
        /// The developer menu: the main menu (hidden; Back shows it) with the MenuTester panel over
        /// it, whose sliders have their ranges and whose buttons call it; the event system's input
        /// module (the game's) navigates them, the launch button selected first.
        /// </summary>
        private static void DevMainMenu(GameObject[] roots, SceneWiring wiring)
        {
            MainMenu(roots, wiring);
            var panel = roots[0].GetComponent<MainMenuPanel>();
            panel.menu.SetActive(false);
            var tester = roots[roots.Length - 1].GetComponent<MenuTester>();
            Set(tester, "_main", panel);
            foreach (var (field, min, max) in new[] { ("_slot", 1f, 5f), ("_nights", 1f, 7f), ("_gas", 0f, 50f), ("_money", 0f, 10000f) })
            {
                var slider = new GameObject(field.Trim('_')).AddComponent<Slider>();
                slider.transform.SetParent(tester.transform, false);
                slider.minValue = min;
                slider.maxValue = max;
                slider.wholeNumbers = field == "_slot" || field == "_nights";
                Set(tester, field, slider);
            }
            // Night 1 with its intro, as the tester's own night rule sets it.
            var intro = new GameObject("watch_intro").AddComponent<Toggle>();
            intro.transform.SetParent(tester.transform, false);
            intro.isOn = true;
            Set(tester, "_watch_intro", intro);
            var events = SceneRoot("EventSystem");
            events.AddComponent<CustomInputModule>();
            foreach (string call in new[] { "LaunchGame", "LoadCharacterTester", "ResetData", "Back" })
            {
                var button = new GameObject(call).AddComponent<UnityEngine.UI.Button>();
                button.transform.SetParent(tester.transform, false);
                button.onClick.AddPersistentListener(tester, call);
                if (call == "LaunchGame")
                    events.GetComponent<UnityEngine.EventSystems.EventSystem>().firstSelectedGameObject = button.gameObject;
            }
        }

        private static GameObject MenuNode(Transform parent, string name, bool active = true)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        /// <summary>A text whose authored content is a localization key, translated by its LocalizedText.</summary>
        private static T MenuLocalized<T>(T text, string key) where T : Component
        {
            if (text is UnityEngine.UI.Text std) std.text = key; else ((TMP_Text)(object)text).text = key;
            text.gameObject.AddComponent<LocalizedText>();
            return text;
        }

        private static TextMeshProUGUI MenuLabel(Transform parent, string name, string key)
        {
            return MenuLocalized(MenuNode(parent, name).AddComponent<TextMeshProUGUI>(), key);
        }

        /// <summary>A choice button with its localized label; its images are wired.</summary>
        private static T MenuButton<T>(Transform parent, string key, SceneWiring wiring) where T : ChoiceButton
        {
            var button = MenuNode(parent, key).AddComponent<T>();
            TextMeshProUGUI label = MenuLabel(button.transform, "Text", key);
            label.gameObject.AddComponent<UIAccessibility>();
            Set(button, "_choice_text", label);
            return wiring.Use(button);
        }

        /// <summary>A save slot card: its informations under "infos", a delete button that fades, one screenshot per night.</summary>
        private static SlotSelection MenuSlotCard(Transform parent, SceneWiring wiring)
        {
            var card = MenuNode(parent, "Slot {0}").AddComponent<SlotSelection>();
            card.gameObject.AddComponent<CanvasGroup>();
            card.canvas_group = card.GetComponent<CanvasGroup>();
            card.friction = card.gameObject.AddComponent<UIFriction>();
            card.infos = MenuNode(card.transform, "Infos");
            foreach (string field in new[] { "_night", "_nights_count", "_date", "_play_time" })
                Set(card, field, MenuNode(card.infos.transform, field.Trim('_')).AddComponent<TextMeshProUGUI>());
            Set(card, "_killer", MenuLabel(card.infos.transform, "killer", "UI.NIGHT"));
            card.delete_button = MenuNode(card.transform, "Delete");
            card.delete_button.AddComponent<CanvasGroup>();
            card.images = new Sprite[7];
            for (int i = 0; i < card.images.Length; i++)
                card.images[i] = (Sprite)AssetStore.Load(typeof(Sprite), "slot_night_" + (i + 1));
            return wiring.Use(card);
        }

        /// <summary>
        /// The passidex, over the whole screen: its grid root (the cards side by side across the
        /// screen's middle), its example card, the reveal detail panel with its example row (whose
        /// text localizes the locked reveals' key only).
        /// </summary>
        internal static void MenuPassidex(Transform parent, Transform prefabs, SceneWiring wiring)
        {
            var passidex = wiring.Use(MenuNode(parent, "Passidex").AddComponent<Passidex>());
            ((RectTransform)passidex.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            passidex.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            var grid = MenuNode(passidex.transform, "Grid");
            grid.AddComponent<HorizontalLayoutGroup>().spacing = 20;
            Set(passidex, "_grid_root", grid.transform);
            Set(passidex, "_canvas_group", passidex.gameObject.AddComponent<CanvasGroup>());
            Set(passidex, "_thumbnail_prefab", PassidexCard(prefabs, wiring).gameObject);

            var detail = wiring.Use(MenuNode(passidex.transform, "RevealDetail").AddComponent<PassidexRevealDetailPanel>());
            var row = wiring.Use(MenuNode(prefabs, "RevealDetail").AddComponent<PassidexRevealDetail>());
            var text = MenuNode(row.transform, "Text").AddComponent<TextMeshProUGUI>();
            text.gameObject.AddComponent<LocalizedText>().is_active = false;
            Set(row, "_reveal_text", text);
            Set(detail, "_reveal_prefab", row.gameObject);
            Set(passidex, "_reveal_detail_ui", detail);
        }

        /// <summary>
        /// A passidex card: its polaroid, which the pointer points at (the card's event trigger
        /// calls its pointer callbacks), one photo per layout, a name and the reveal marks.
        /// </summary>
        internal static PassidexProfile PassidexCard(Transform parent, SceneWiring wiring)
        {
            var card = wiring.Use(MenuNode(parent, "PassidexProfile").AddComponent<PassidexProfile>());
            ((RectTransform)card.transform).sizeDelta = new Vector2(200, 260);
            var polaroid = MenuNode(card.transform, "Polaroid").AddComponent<Image>();
            ((RectTransform)polaroid.transform).sizeDelta = new Vector2(200, 260);
            Set(card, "_polaroid_renderer", polaroid);
            for (int n = 1; n <= 4; n++)
            {
                var layout = new PassidexProfile.ProfileLayout { _root = MenuNode(card.transform, "Layout" + n), _thumbnail_renderer = new Image[n] };
                for (int i = 0; i < n; i++)
                    layout._thumbnail_renderer[i] = MenuNode(layout._root.transform, "Photo" + (i + 1)).AddComponent<Image>();
                Set(card, "_layout" + n, layout);
            }
            Set(card, "_max_random_angle", 5f);
            var trigger = card.gameObject.AddComponent<EventTrigger>();
            foreach (var type in new[] { EventTriggerType.PointerEnter, EventTriggerType.PointerExit })
            {
                var entry = new EventTrigger.Entry { eventID = type };
                // The card left may be on its way out (hidden, or its scene unloading).
                entry.callback.AddListener(e =>
                {
                    var profile = ((PointerEventData)e).pointerEnter.GetComponentInParent<PassidexProfile>();
                    if (profile != null && type == EventTriggerType.PointerEnter) profile.OnPointerEnter();
                    else if (profile != null) profile.OnPointerExit();
                });
                trigger.triggers.Add(entry);
            }
            return card;
        }

        /// <summary>
        /// The credits roller over its scroll view, holding the credits it rolls as the editor's
        /// Import (its context menu) laid them out in the saved scene from the credits asset.
        /// </summary>
        private static CreditRoller MenuCreditRoller(Transform parent, Transform prefabs, SceneWiring wiring)
        {
            var view = MenuNode(parent, "ScrollView").AddComponent<ScrollRect>();
            view.verticalScrollbar = MenuNode(view.transform, "Scrollbar").AddComponent<Scrollbar>();
            var roller = MenuNode(view.transform, "Content").AddComponent<CreditRoller>();
            Set(roller, "_scroll_rect", view);
            Set(roller, "_credit_script", AssetStore.Load(typeof(CreditScript), nameof(CreditScript)));
            Set(roller, "_credit_category_prefab", MenuNode(prefabs, "CreditCategory").AddComponent<TextMeshProUGUI>().gameObject);
            Set(roller, "_credit_content_prefab", MenuNode(prefabs, "CreditContent").AddComponent<TextMeshProUGUI>().gameObject);
            Set(roller, "_credit_spacer_prefab", MenuNode(prefabs, "CreditSpacer").AddComponent<LayoutElement>().gameObject);
            typeof(CreditRoller).GetMethod("Import", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(roller, null);
            return wiring.Use(roller);
        }

        /// <summary>The options panel prefab: the top level's three buttons and a section for each, with its example option row.</summary>
        internal static OptionsMenu MenuOptions(Transform prefabs, SceneWiring wiring)
        {
            var options = wiring.Use(MenuNode(prefabs, "OptionsMenu").AddComponent<OptionsMenu>());
            GameObject top = MenuNode(options.transform, "TopLevel");
            Set(options, "_top_level", top);
            var buttons = new List<ChoiceButton>();
            foreach (string section in new[] { "general", "video", "audio" })
            {
                ChoiceButton button = MenuButton<ChoiceButton>(top.transform, "UI.OPTIONS." + section.ToUpperInvariant(), wiring);
                buttons.Add(button);
                Set(options, "_" + section + "_button", button);
                GameObject go = MenuNode(options.transform, section);
                OptionsSubMenu menu = section == "general" ? go.AddComponent<OptionsGeneral>() : section == "video" ? (OptionsSubMenu)go.AddComponent<OptionsVideo>() : go.AddComponent<OptionsAudio>();
                Set(menu, "_menu_choices", new List<ChoiceButton>());
                var title = go.AddComponent<UnityEngine.UI.Text>();
                title.text = "UI.OPTIONS." + section.ToUpperInvariant();
                Set(menu, "_title", title);
                Set(menu, "_panel", MenuNode(go.transform, "Rows"));
                var row = MenuButton<OptionComponent>(MenuNode(go.transform, "RowPrefab", false).transform, "UI.OPTIONS.LANGUAGE", wiring);
                TextMeshProUGUI value = MenuLabel(row.transform, "Value", "ENG");
                value.gameObject.AddComponent<UIAccessibility>();
                Set(row, "_value", value);
                typeof(OptionsSubMenu).GetField("_option_prefab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(menu, row);
                Set(options, "_" + section, wiring.Use(menu));
            }
            Set(options, "_menu_choices", buttons);
            return options;
        }
    }
}
