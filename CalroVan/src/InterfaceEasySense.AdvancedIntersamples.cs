/*
 * Builds the list of interval choices offered for one device model, each an AdvancedII made from
 * an MT.LU result, a TimeSpan and a small integer, ordered from shortest to longest interval. The
 * switch on m_nModel picks an array size and writes that model's own short-interval entries first.
 * Then a shared tail of 17 entries, from 50 ms to 60 minutes, is appended to every model. The
 * cursor i carries over from the switch into the tail, so each case's array size must equal its
 * own entry count plus 17.
 */
using System;
using System.Windows.Forms;
using JalreNex;
using TimeSpan=System.TimeSpan;

namespace CalroVan
{
	public partial class InterfaceEasySense : InterfaceBase
	{
		/// <summary>
		/// Always returns a new array. Because every size matches its entries, no element is left
		/// null.
		/// </summary>
		public override void GetAdvancedRealTimeIntersamples(out AdvancedII[]	aAii)
		{
			// Write cursor shared by the switch cases and the common tail. After the switch it
			// equals the number of model-specific entries, and the tail continues from there.
			int i=0;
			switch(m_nModel)
			{
				case Model.Q3:
				case Model.Q5:
				case Model.Interface:
				case Model.RealTime:
					// These models add nothing before the tail, so 0 + 17 = 17 and the list starts
					// at 50 ms.
					aAii = new AdvancedII[17];
					break;
				case Model.Logger:
				case Model.Professional:
					// 3 model entries (10, 20 and 25 ms) + 17 tail entries = 20.
					aAii = new AdvancedII[20];
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S11"),	new TimeSpan(0,0,0,0,10),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S12"),	new TimeSpan(0,0,0,0,20),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S13"),	new TimeSpan(0,0,0,0,25),	8);
					break;
				case Model.Advanced:
				case Model.Fast:
					// 11 + 17 = 28. The one-argument TimeSpan constructor counts 100 ns ticks, so
					// 350 gives 35 µs and 5000 gives 500 µs.
					aAii = new AdvancedII[28];
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S3"),	new TimeSpan(350),			1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S4"),	new TimeSpan(500),			1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S5"),	new TimeSpan(1000),			2);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S6"),	new TimeSpan(2000),			5);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S7"),	new TimeSpan(5000),			8);
					// The five-argument constructor takes days, hours, minutes, seconds and
					// milliseconds, so this is 1 ms. It is the next step above the 500 µs tick
					// entry, which keeps the order ascending.
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S8"),	new TimeSpan(0,0,0,0,1),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S9"),	new TimeSpan(0,0,0,0,2),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S10"),	new TimeSpan(0,0,0,0,5),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S11"),	new TimeSpan(0,0,0,0,10),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S12"),	new TimeSpan(0,0,0,0,20),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S13"),	new TimeSpan(0,0,0,0,25),	8);
					break;
				case Model.QAdvanced:
					// 12 + 17 = 29, starting at 200 ticks = 20 µs. The third argument rises 1, 1,
					// 2, 4, then stays 8 from 200 µs upward.
					aAii = new AdvancedII[29];
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S1"),	new TimeSpan(200),			1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S2"),	new TimeSpan(250),			1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S4"),	new TimeSpan(500),			2);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S5"),	new TimeSpan(1000),			4);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S6"),	new TimeSpan(2000),			8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S7"),	new TimeSpan(5000),			8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S8"),	new TimeSpan(0,0,0,0,1),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S9"),	new TimeSpan(0,0,0,0,2),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S10"),	new TimeSpan(0,0,0,0,5),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S11"),	new TimeSpan(0,0,0,0,10),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S12"),	new TimeSpan(0,0,0,0,20),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S13"),	new TimeSpan(0,0,0,0,25),	8);
					break;
				case Model.Flash:
					// Only 20 ms and 25 ms come before the tail: 2 + 17 = 19.
					aAii = new AdvancedII[19];
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S12"),	new TimeSpan(0,0,0,0,20),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S13"),	new TimeSpan(0,0,0,0,25),	8);
					break;
				case Model.Link:
					// Same entries as the QAdvanced case without the 20 µs one, so 11 + 17 = 28.
					aAii = new AdvancedII[28];
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S2"),	new TimeSpan(250),			1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S4"),	new TimeSpan(500),			2);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S5"),	new TimeSpan(1000),			4);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S6"),	new TimeSpan(2000),			8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S7"),	new TimeSpan(5000),			8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S8"),	new TimeSpan(0,0,0,0,1),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S9"),	new TimeSpan(0,0,0,0,2),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S10"),	new TimeSpan(0,0,0,0,5),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S11"),	new TimeSpan(0,0,0,0,10),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S12"),	new TimeSpan(0,0,0,0,20),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S13"),	new TimeSpan(0,0,0,0,25),	8);
					break;
				case Model.QTimer:
					// Gets the same 17 tail-only entries as the default case.
					aAii = new AdvancedII[17];
					break;
				case Model.Q3p:
					aAii = new AdvancedII[19];
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S12"),	new TimeSpan(0,0,0,0,20),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S13"),	new TimeSpan(0,0,0,0,25),	8);
					break;
				case Model.Q5p:
					// Starts at 1 ms: 6 + 17 = 23.
					aAii = new AdvancedII[23];
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S8"),	new TimeSpan(0,0,0,0,1),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S9"),	new TimeSpan(0,0,0,0,2),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S10"),	new TimeSpan(0,0,0,0,5),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S11"),	new TimeSpan(0,0,0,0,10),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S12"),	new TimeSpan(0,0,0,0,20),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S13"),	new TimeSpan(0,0,0,0,25),	8);
					break;
				case Model.E1L:
					// Same twelve intervals as the E3L group (12 + 17 = 29). Here the third
					// argument stays 1 through the 10 ms entry and only becomes 8 at 20 ms.
					aAii = new AdvancedII[29];
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S1"),	new TimeSpan(200),			1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S2"),	new TimeSpan(250),			1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S4"),	new TimeSpan(500),			1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S5"),	new TimeSpan(1000),			1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S6"),	new TimeSpan(2000),			1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S7"),	new TimeSpan(5000),			1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S8"),	new TimeSpan(0,0,0,0,1),	1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S9"),	new TimeSpan(0,0,0,0,2),	1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S10"),	new TimeSpan(0,0,0,0,5),	1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S11"),	new TimeSpan(0,0,0,0,10),	1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S12"),	new TimeSpan(0,0,0,0,20),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S13"),	new TimeSpan(0,0,0,0,25),	8);
					break;
				case Model.E3L:
				case Model.E4L:
				case Model.VisionCE:
					// These three models share one list, identical to the QAdvanced case.
					aAii = new AdvancedII[29];
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S1"),	new TimeSpan(200),			1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S2"),	new TimeSpan(250),			1);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S4"),	new TimeSpan(500),			2);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S5"),	new TimeSpan(1000),			4);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S6"),	new TimeSpan(2000),			8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S7"),	new TimeSpan(5000),			8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S8"),	new TimeSpan(0,0,0,0,1),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S9"),	new TimeSpan(0,0,0,0,2),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S10"),	new TimeSpan(0,0,0,0,5),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S11"),	new TimeSpan(0,0,0,0,10),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S12"),	new TimeSpan(0,0,0,0,20),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S13"),	new TimeSpan(0,0,0,0,25),	8);
					break;
				case Model.VisionPC:
					aAii = new AdvancedII[19];
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S12"),	new TimeSpan(0,0,0,0,20),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S13"),	new TimeSpan(0,0,0,0,25),	8);
					break;
				case Model.PrimaryLogger:
					// Same two entries and size 19 as the Flash, Q3p and VisionPC cases.
					aAii = new AdvancedII[19];
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S12"),	new TimeSpan(0,0,0,0,20),	8);
					aAii[i++] = new AdvancedII(MT.LU("IG_INT_S13"),	new TimeSpan(0,0,0,0,25),	8);
					break;
				default:
					// Any model not listed gets only the common tail.
					aAii = new AdvancedII[17];
					break;
			}
			// Common tail, written at index i for every model. If a case's array were one slot
			// short, the last write here would throw IndexOutOfRangeException. If it were one slot
			// long, the final element would stay null.
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S14"),				new TimeSpan(0,0,0,0,50),	8);
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S15"),				new TimeSpan(0,0,0,0,100),	8);
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S16"),				new TimeSpan(0,0,0,0,200),	8);
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S17"),				new TimeSpan(0,0,0,0,500),	8);
			// From here the entries step in whole seconds: 1, 2, 5, 10, 20 and 30.
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S18"),				new TimeSpan(0,0,0,1,0),	8);
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S19"),				new TimeSpan(0,0,0,2,0),	8);
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S20"),				new TimeSpan(0,0,0,5,0),	8);
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S21"),				new TimeSpan(0,0,0,10,0),	8);
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S22"),				new TimeSpan(0,0,0,20,0),	8);
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S23"),				new TimeSpan(0,0,0,30,0),	8);
			// From here the entries step in whole minutes: 1, 2, 5, 10, 20, 30 and 60.
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S24"),				new TimeSpan(0,0,1,0,0),	8);
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S25"),				new TimeSpan(0,0,2,0,0),	8);
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S26"),				new TimeSpan(0,0,5,0,0),	8);
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S27"),				new TimeSpan(0,0,10,0,0),	8);
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S28"),				new TimeSpan(0,0,20,0,0),	8);
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S29"),				new TimeSpan(0,0,30,0,0),	8);
			// 60 minutes is passed in the minutes field, and TimeSpan normalises it to one hour.
			// This is the seventeenth tail entry, so i ends equal to aAii.Length.
			aAii[i++] = new AdvancedII(MT.LU("IG_INT_S30"),				new TimeSpan(0,0,60,0,0),	8);
		}
	}
}
