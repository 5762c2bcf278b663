using System.Runtime.CompilerServices;
using NC.I18N;
using NC.Investigation;
using NC.Music;
using NC.Room;
using NC.Save;
using NC.Timeline;
using NC.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NC.Tests.Faults
{
    /// <summary>A desk document's time cost is checked and previewed with the difficulty's analysis multiplier.</summary>
    [Collection("engine")]
    public class RoomDeskFaultTests : FaultTestBase
    {
        Image _preview;

        /// <summary>The room at the desk, in a new save with doc_analysis_mul 2 and the given room time; returns the focused document.</summary>
        DeskItem FocusDocument(float room_blocks, float cost)
        {
            Configure(p =>
            {
                p.money_props = ScriptableObject.CreateInstance<MoneyProperties>();
                p.gas_station_props = ScriptableObject.CreateInstance<NC.GasStation.GasStationProperties>();
                p.investigation = ScriptableObject.CreateInstance<InvestigationProperties>();
                p.investigation.difficulties = Difficulty(2f);
                p.sound_props = ScriptableObject.CreateInstance<SoundProperties>();
                p.room_max_blocks = room_blocks;
            });
            LoadNewSave(0);
            Make<MusicManager>();
            _preview = new GameObject("preview").AddComponent<Image>();
            TimelinePanel timeline = Make<TimelinePanel>(t =>
            {
                Set(t, "_clock_white", new GameObject("clock").AddComponent<TextMeshProUGUI>());
                Set(t, "_clock_black", new GameObject("clock_shadow").AddComponent<TextMeshProUGUI>());
                Set(t, "_bar", new GameObject("bar").AddComponent<Image>());
                Set(t, "_preview", _preview);
                Set(t, "_root", new GameObject("root"));
            });
            Make<TimelineManager>(m => Set(m, "_display", timeline));
            RoomFlow room = Make<RoomFlow>(f => Set(f, "_intro_mask", new GameObject("mask").AddComponent<Image>()));
            room.enabled = false;
            Set(room, "_current_state", RuntimeHelpers.GetUninitializedObject(typeof(RoomFlowDesk)));
            CursorBehaviour cursor = Make<CursorBehaviour>(c => c.gameObject.AddComponent<RectTransform>());
            cursor.enabled = false;
            Canvas canvas = new GameObject("canvas").AddComponent<Canvas>();
            canvas.gameObject.AddComponent<RectTransform>();
            DeskItemPopUp popup = Make<DeskItemPopUp>(p =>
            {
                p.gameObject.AddComponent<RectTransform>();
                p.transform.SetParent(canvas.transform);
                p.gameObject.AddComponent<CanvasGroup>();
                Set(p, "_root_panel", new GameObject("panel"));
                Set(p, "_text_title", Text("title"));
                Set(p, "_text_content", Text("content"));
                Set(p, "_subline", new GameObject("subline"));
                Set(p, "_out_of_time", new GameObject("out_of_time"));
            });
            popup.enabled = false;
            RoomInvestigationDesk desk = Make<RoomInvestigationDesk>(d => { Set(d, "_popup_document", popup); Set(d, "_camera_point", new GameObject("camera_point").transform); });
            desk.enabled = false;
            DeskItem doc = new GameObject("doc").AddComponent<DeskItem>();
            doc.clue = new InvestigationClue { id = "doc", cost = cost };

            desk.DocumentGotFocus(doc);
            return doc;
        }

        static TextMeshProUGUI Text(string name)
        {
            TextMeshProUGUI text = new GameObject(name).AddComponent<TextMeshProUGUI>();
            text.gameObject.AddComponent<LocalizedText>();
            return text;
        }

        [Fact]
        public void Focus_DocumentCostingMoreThanTheTimeLeft_IsNotAnalyzable()
        {
            // Cost 1 doubled by the difficulty: 2 blocks, with 1.5 left.
            DeskItem doc = FocusDocument(1.5f, 1f);

            Assert.False(doc.analyzable);
        }

        [Fact]
        public void UseClue_DocumentWhoseArtHasNoPrefab_AddsNoDocument()
        {
            FocusDocument(4f, 1f);
            RoomInvestigationDesk desk = Object.FindObjectOfType<RoomInvestigationDesk>();
            Configurator.instance.game_props.investigation.desk_items_prefabs = new DeskItemPrefab[0];

            Call(desk, "UseClue", new InvestigationClue { id = "letter", art = "letter", type = EClueType.Document }, true, true);

            Assert.Equal(0, desk.desk_document_count);
        }

        [Fact]
        public void Focus_PreviewShowsTheScaledCost()
        {
            // Cost 1 doubled: 2 of the 4 room blocks, so the preview covers half of the bar.
            DeskItem doc = FocusDocument(4f, 1f);
            EngineLoop.RunFrames(15);

            Assert.True(doc.analyzable);
            Assert.Equal(0.5f, _preview.fillAmount, 3);
        }
    }
}
