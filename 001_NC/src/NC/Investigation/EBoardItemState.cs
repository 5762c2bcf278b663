/*
 * Board item states; Normal is zero, and the other two record who dismissed the item.
 */
namespace NC.Investigation
{
    public enum EBoardItemState
    {
        Normal,
        DismissedByCop,
        DismissedByPlayer,
    }
}
