namespace Game.DailyLogin
{
	/// <summary>
	/// Values of DailyRewardData.WeekType (the server's "week_type").
	/// </summary>
	public static class EWeekType
	{
		public const int Continous = 1;
	}
}
