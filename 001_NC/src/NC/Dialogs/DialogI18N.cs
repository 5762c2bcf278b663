/*
 * A serializable pair that ties one dialog to the language it is written in.
 */
using Prompter.Runtime;
using System;
using UnityEngine;

namespace NC.Dialogs
{
    [Serializable]
    public struct DialogI18N
    {
        public eLanguage lang;
        public Dialog dialog;
    }
}
