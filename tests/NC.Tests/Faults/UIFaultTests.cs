using NC.Dialogs;
using NC.Dialogs.Display;
using NC.I18N;
using NC.Investigation;
using NC.Music;
using NC.Save;
using NC.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NC.Tests.Faults
{
    /// <summary>The toast text for a new place, a play time of 24 h or more, the thought brackets shown again.</summary>
    [Collection("engine")]
    public class UIFaultTests : FaultTestBase
    {
        NotificationToast MakeToast()
        {
            Configure(p => p.default_language = eLanguage.eng);
            Make<LocalizationManager>(m => Set(m, "_lang_holder", Resources.Load<LangHolder>("LangHolder")));
            Make<MusicManager>();
            TextMeshProUGUI text = new GameObject("text").AddComponent<TextMeshProUGUI>();
            text.gameObject.AddComponent<LocalizedText>();
            NotificationToast toast = Make<NotificationToast>(t =>
            {
                Set(t, "_panel", new GameObject("panel"));
                Set(t, "_animator", t.gameObject.AddComponent<Animator>());
                Set(t, "_background", new GameObject("bg").AddComponent<Image>());
                Set(t, "_text", text);
                Set(t, "_helper_background", new GameObject("hbg").AddComponent<Image>());
                Set(t, "_helper_text", new GameObject("htext").AddComponent<TextMeshProUGUI>());
            });
            // One frame lets the toast and the managers run their Start before the first Show.
            EngineLoop.RunFrame();
            return toast;
        }

        static string ToastText(NotificationToast toast)
        {
            return ((TextMeshProUGUI)Get(toast, "_text")).text;
        }

        [Fact]
        public void Toast_NewPlaces_ShowThePlaceText()
        {
            NotificationToast toast = MakeToast();

            // The first Show stands alone, so the text counts a single place.
            toast.Show(EClueType.POI);
            EngineLoop.RunFrames(15);
            Assert.Equal("1 new place", ToastText(toast));

            // 150 frames let the first toast finish, so the next Shows begin a new count.
            EngineLoop.RunFrames(150);
            toast.Show(EClueType.POI);
            // Two Shows in a row before the toast appears add up to one toast counting 2.
            toast.Show(EClueType.POI);
            EngineLoop.RunFrames(15);
            Assert.Equal("2 new places", ToastText(toast));

            EngineLoop.RunFrames(150);
            // A clue uses its own text, counted on its own, not merged with places.
            toast.Show(EClueType.Clue);
            EngineLoop.RunFrames(15);
            Assert.Equal("1 new clue", ToastText(toast));
        }

        /// <summary>
        /// 90000 s is exactly 25 h, so no minutes are shown; hours are not wrapped at 24.
        /// </summary>
        [Theory]
        [InlineData(90000L, "25h")]
        [InlineData(93720L, "26h2m")]
        [InlineData(3725L, "1h2m")]
        public void PlayTime_CountsWholeHoursPastOneDay(long seconds, string shown)
        {
            SaveSlot slot = new SaveSlot();
            slot.total_play_time = seconds;

            Assert.Equal(shown, slot.total_play_time_string);
        }

        [Fact]
        public void Parenthesis_ThoughtsAfterHide_ShowTheBracketsAgain()
        {
            // Short dialog timings, so each fade ends within the ten frames run after it.
            Configure(p => { p.normal_dialog = 0.1f; p.dialog_fadein_factor = 1f; p.dialog_fadeout_factor = 1f; });
            Image left = new GameObject("left").AddComponent<Image>();
            Image right = new GameObject("right").AddComponent<Image>();
            DialogParenthesisAnimator brackets = Make<DialogParenthesisAnimator>(a => { Set(a, "_lparenthesis_img", left); Set(a, "_rparenthesis_img", right); });
            EngineLoop.RunFrame();

            brackets.OnPassengerSpeaking(DialogSpeaker.thoughts);
            EngineLoop.RunFrames(10);
            // Alpha is compared to 3 decimals, as a fade may stop just short of 1.
            Assert.Equal(1f, left.color.a, 3);

            // The dialog box disappears, then the next dialog opens on a thought.
            brackets.Hide();
            EngineLoop.RunFrames(10);
            Assert.Equal(0f, left.color.a, 3);

            brackets.OnPassengerSpeaking(DialogSpeaker.thoughts);
            EngineLoop.RunFrames(10);
            Assert.Equal(1f, left.color.a, 3);
            Assert.Equal(1f, right.color.a, 3);
        }
    }
}
