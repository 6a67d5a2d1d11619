/*
 * Supplies a property collection that keeps changing, for checking how a property view copes with
 * changing entries. A DispatcherTimer on the current application's dispatcher fires about once a
 * second at idle priority. Each tick clears the collection and adds three double properties. The
 * names alternate between short and longer versions on each tick, and a material entry is always
 * added last. The collection stays empty until the first tick. Application.Current must exist when
 * the constructor runs.
 */
using System.Collections.ObjectModel;
using ElvoTra.ParticleScout.Data;
using System;
using System.Windows;
using ElvoTra.TrueMatch.Contracts;
using System.Windows.Threading;

namespace ElvoTra.ParticleScout.ParticleManager
{
	public class DummyProperties : ObservableCollection<PropertyBaseVM>
	{
		public DummyProperties()
		{
			// The lambda captures this local, so its value carries over from one tick to the next
			// and makes the names alternate.
			bool switchEntries = true;

			var timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle, Application.Current.Dispatcher);
			timer.Interval = TimeSpan.FromMilliseconds(1000);
			timer.Tick += (sender, e) =>
			{
				if (switchEntries)
				{
					this.Clear();
					this.Add(new DoublePropertyVM(new DoubleProperty("Test1", "µm", 1.234)));
					this.Add(new DoublePropertyVM(new DoubleProperty("Test2", "µm", 2.234)));
					this.Add(new DoublePropertyVM(new DoubleProperty("Test3", "µm", 3.234)));
				}
				else
				{
					this.Clear();
					this.Add(new DoublePropertyVM(new DoubleProperty("Test1 Long", "µm", 1.234)));
					this.Add(new DoublePropertyVM(new DoubleProperty("Test2 Long", "µm", 2.234)));
					this.Add(new DoublePropertyVM(new DoubleProperty("Test3 Noch longer", "µm", 3.234)));
				}
				this.Add(new MaterialPropertyTypeVM(new Material("TestMaterial", new DatabaseSearchResult(DatabaseIdentifier.CreateNew(), 42.123456789))));

				switchEntries = !switchEntries;
			};
			timer.Start();
		}
	}
}
