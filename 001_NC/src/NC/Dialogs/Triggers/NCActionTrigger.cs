/*
 * Holds a trigger's raw string alongside an action name and its parameter strings.
 */
namespace NC.Dialogs.Triggers
{
    public struct NCActionTrigger
    {
        public string raw;
        public string action;
        public string[] parameters;
    }
}
