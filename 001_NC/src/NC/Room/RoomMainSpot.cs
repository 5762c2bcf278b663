/*
 * Room spot with no behaviour of its own: selection, focus and leave do nothing.
 */
namespace NC.Room
{
    public class RoomMainSpot : RoomSpot
    {
        public override void OnSelectionComplete() { }

        public override void SetFocused(bool is_focused) { }

        public override void OnLeave() { }
    }
}
