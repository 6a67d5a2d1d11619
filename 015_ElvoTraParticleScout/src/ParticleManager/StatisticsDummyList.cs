/*
 * Preview statistics list with one "Test1" entry whose five text fields are all set to the same
 * fixed value.
 */
using System.Collections.Generic;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
	public class StatisticsDummyList : List<StatisticsPropertyVM>
	{
		public StatisticsDummyList()
		{
			var v1 = new StatisticsPropertyVM(new NameAndUnit("Test1", "µm"));
			v1.Min = "123.52";
			v1.Max = "123.52";
			v1.Avg = "123.52";
			v1.StdDev = "123.52";
			v1.Median = "123.52";

			this.Add(v1);
		}
	}
}
