namespace ClientSDK.Renrevel
{
	/// <summary>
	/// The market day sales data class.
	/// </summary>
	public class MarketDaySales
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public MarketDaySales()
		{
		}
		
		/// <summary>
		/// The day the sales occurred.
		/// </summary>
		public MarketDay DayOfWeek;
		
		/// <summary>
		/// The number of items sold for this day of the week.
		/// </summary>
		public int SoldCount;
	}
}
