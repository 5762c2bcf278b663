/*
 * Map icon for an investigation point of interest. When locked it is drawn 45% of the way toward
 * black and reports itself as not selectable.
 */
using NC.Map.UI;
using UnityEngine;

namespace NC.Investigation
{
    public class InvestigationIcon : PointOfInterestIcon
    {
        public bool locked = false;

        public InvestigationPoI investigation_data { get; set; }

        protected override void Start()
        {
            base.Start();

            if (locked)
            {
                _icon_renderer.color = Color.Lerp(Color.white, Color.black, 0.45f);
            }
            else
            {
                _icon_renderer.color = Color.white;
            }
        }

        public override bool is_selectable { get { return !locked; } }
    }
}
