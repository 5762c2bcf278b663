/*
 * Speaker kinds that a DialogStyle can be tied to; driver is zero and so is the default.
 */
namespace NC.Dialogs.Display
{
    public enum DialogSpeaker
    {
        driver,
        passengers,
        thoughts,
    }
}
