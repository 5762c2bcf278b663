using NC.GasStation;

namespace NC.Map.UI
{
	/// <summary>
	/// Map icon of a gas station; it carries the station's prices for the visit.
	/// </summary>
	public class GasStationIcon : PointOfInterestIcon
	{
		public GasStationObject gas_station { get; set; }
	}
}
