using System;
using NC.Notebook;
using UnityEngine;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>
    /// The room's notebook. Its pages are filled when the room starts; the page-turn animation's
    /// events (raised by the engine from the clip, here called as the clip would) move the pages on.
    /// </summary>
    [Collection("engine")]
    public class RoomNotebookTests : IDisposable
    {
        public void Dispose()
        {
            EngineLoop.Reset();
        }

        private static NotebookPage Page(NotebookLogic notebook, string field)
        {
            return (NotebookPage)typeof(NotebookLogic).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(notebook);
        }

        [Fact]
        public void PagesAreFilledAtStartAndFollowTheTurn()
        {
            RoomTests.BootRoom(2);
            GameHarness.Seconds(0.5f);
            var notebook = GameHarness.Find<NotebookLogic>();
            NotebookPage left = Page(notebook, "_left_page"), right = Page(notebook, "_right_page"), mid = Page(notebook, "_mid_page");
            Assert.NotNull(left.recto);
            Assert.NotNull(right.verso);

            var turning = GameHarness.Find<NotebookTurningPage>();
            turning.PageTurnStarted();
            // The sheet lifted off the right page shows that page's front.
            Assert.Same(right.recto, mid.recto);
            Assert.NotNull(mid.verso);
            turning.SwapLeftStatic();
            // Once turned, the left page shows the sheet's back.
            Assert.Same(mid.verso, left.verso);
            turning.SwapRightStatic();
            Assert.NotNull(right.recto);
        }
    }
}
