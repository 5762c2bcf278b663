// The start: the car scene, where the night is played.
using System.Collections.Generic;
using NC.Dialogs.Display;
using NC.Map.Navigation;
using NC.Map.Visualizer;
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
        /// the navigator, the map camera, the dialog box (text and choice animators, three choice
        /// buttons), the panels' action bars and buttons, the car's lights and the prefabs the flow
        /// instantiates.
        /// </summary>
        private static void Car(GameObject[] roots, SceneWiring wiring)
        {
            CursorOnCanvas();
            roots[3].AddComponent<AstarPath>();
            roots[5].AddComponent<Camera>();
            Transform canvas = UI("Canvas", roots[11].transform, typeof(Canvas)).transform;
            ((RectTransform)canvas).sizeDelta = new Vector2(Screen.width, Screen.height);
            canvas.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            DialogBox(roots[11].GetComponent<DialogDisplay>(), canvas, wiring);
            wiring.Use(ActionBar(canvas));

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

            // The characters' prefabs: a skeleton and its animation logic.
            var characters = new List<NC.Passengers.PassengerObjectScript>(Configurator.instance.game_props.passengers.available_passengers);
            characters.Add((NC.Passengers.PassengerObjectScript)AssetStore.Load(typeof(NC.Passengers.PassengerObjectScript), "PassengerObjectScript"));
            foreach (var character in characters)
                foreach (string path in character.skeletons ?? new string[0])
                {
                    var prefab = Resources.Load<GameObject>(path);
                    if (prefab != null && prefab.GetComponent<MM.SkeletalSystem.UnitySkeleton>() == null)
                    {
                        prefab.AddComponent<MM.SkeletalSystem.UnitySkeleton>();
                        prefab.AddComponent<MM.Animation.AnimationLogic>();
                    }
                }

            // The cutscene player's prefabs (made at the first cutscene): a video player drawing
            // into a render texture, and the raw image showing it.
            var texture = (RenderTexture)AssetStore.Load(typeof(RenderTexture), "cutscene_texture");
            var video = (GameObject)AssetStore.Load(typeof(GameObject), "video_player_prefab");
            var player = video.GetComponent<UnityEngine.Video.VideoPlayer>() ?? video.AddComponent<UnityEngine.Video.VideoPlayer>();
            if (player.targetTexture == null)
                player.targetTexture = texture;
            var raw = (GameObject)AssetStore.Load(typeof(GameObject), "raw_image_prefab");
            raw.AddComponent<RectTransform>();
            var image = raw.GetComponent<RawImage>() ?? raw.AddComponent<RawImage>();
            if (image.texture == null)
                image.texture = texture;
            // The boot's wiring already gave the player's runtime field a video player: it draws
            // into the same texture.
            var boot_player = NC.Cutscenes.CutscenePlayer.instance != null ? NC.Cutscenes.CutscenePlayer.instance._video_player : null;
            if (boot_player != null && boot_player.targetTexture == null)
                boot_player.targetTexture = texture;

            // The houses along the road: none queued when the scene starts.
            var houses = wiring.Use(new GameObject("Houses").AddComponent<HouseGenerator>());
            houses.transform.SetParent(roots[7].transform, false);
            Set(houses, "housesToGenerate", new List<House>());
            Set(houses, "wallPixels", new List<Vector2>());
            Set(houses, "roofPixels", new List<Vector2>());

            // The roaming actions: two buttons, each on a panel of its own.
            var roaming = roots[15].GetComponent<RoamingPanel>();
            foreach (string action in new[] { "radio", "newspaper" })
            {
                var panel = UI(action + " panel", canvas);
                Set(roaming, "_" + action, UI(action, panel.transform, typeof(Image)).AddComponent<RoamingActionButton>());
            }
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
                SetBase(button, "_raycast_image", button.GetComponent<Image>());
                SetBase(button, "_background_image", UI("Background", button.transform, typeof(Image)).GetComponent<Image>());
                SetBase(button, "_choice_text", UI("Text", button.transform, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
                SetBase(button, "_emoticon", UI("Emoticon", button.transform, typeof(Image)).GetComponent<Image>());
                buttons.Add(button);
            }
            Set(choices, "_dialog_choices", buttons);
            Set(choices, "_choice_arrow_mask", UI("Arrow mask", choices.transform).transform);
            Set(choices, "_choice_arrow", UI("Arrow", choices.transform, typeof(Image)).GetComponent<Image>());
            Set(display, "_choice_animator", choices);
        }
    }
}
