using NC.Map;
using NC.Narrative;
using UnityEngine;

namespace NC.Investigation
{
    /// <summary>
    /// A PoI container for this investigation.
    /// </summary>
    [System.Serializable]
    public class InvestigationPoI : PoILocation
    {
        /// <summary>
        /// Background art.
        /// </summary>
        public Sprite background;

        /// <summary>
        /// Narratives adapted to this PoI context.
        /// </summary>
        public PointOfInteresetNarratives dialogs;
        

        /// <summary>
        /// Audio ambiant ref.
        /// </summary>
        [FMODUnity.EventRefAttribute]
        public string ambiant_ref;

        /// <summary>
        /// Audio music ref.
        /// </summary>
        [FMODUnity.EventRefAttribute]
        public string music_ref;
        
        public TextAsset GetDialog()
        {
            // Throws if no narratives are assigned.
            return dialogs.GetNarrative();
        }

        public override string ToString()
        {
            return key;
        }
    }
}
