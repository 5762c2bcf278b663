using System;
using System.Collections.Generic;
using UnityEngine;

namespace NC.UI
{
    /// <summary>
    /// The credits that CreditRoller rolls, by category.
    /// </summary>
    public class CreditScript : ScriptableObject
    {
        public List<CreditCategory> categories = new List<CreditCategory>();
    }

    [Serializable]
    public class CreditCategory
    {
        public string title;
        public List<CreditContent> credit_content = new List<CreditContent>();
    }

    /// <summary>
    /// role holds the role per language; CreditRoller shows role[1].
    /// </summary>
    [Serializable]
    public class CreditContent
    {
        public bool main;
        public string name;
        public string[] role;
        public string comment;
    }
}
