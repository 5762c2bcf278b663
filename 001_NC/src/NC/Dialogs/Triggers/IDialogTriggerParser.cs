/*
 * Contract for parsers that accept an action trigger or user-data strings, each returning a bool,
 * and that reset through Clear.
 */
using System.Collections.Generic;

namespace NC.Dialogs.Triggers
{
    public interface IDialogTriggerParser
    {
        bool Parse(NCActionTrigger trigger);

        bool ParseUserData(List<string> user_data);

        void Clear();
    }
}
