/*
 * Turns light-gate samples into timing results, one sample per call: each ASI_ method is a small
 * state machine that watches inputs A and B (true while a gate is blocked) and a time in seconds,
 * writes results into m_afSMData plus a TimeSpan in m_tsSMData, and returns true when a new result
 * is ready. The SetupTiming_ methods must run first, because they choose the machine through
 * m_nStateMachine and set m_bUseB, m_nPPMode and the picket buffers. Progress between calls lives
 * in shared fields (m_nState, m_nState2, m_fTemp*, done flags). ShowCalcInitial_ methods fill a
 * DialogShowCalc's fixed labels from MT.LU keys. ShowCalcDetails_ methods format one row of
 * DS.afTimingFullData into its value labels.
 */
#region imports
using System;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Diagnostics;	// Trace
using System.Windows.Forms;	// Timer class
using JalreNex;	// misc support
#endregion


namespace EasySense_Software
{
	public partial class Mode_Timing : Mode_GraphBase
	{
		/// <summary>
		/// Single-interrupt reading at gate A: the time A goes blocked is kept, and on unblocking
		/// the blocked duration gives speed = m_fSegLength / duration. Example: blocked at 1.00 s,
		/// clear at 1.05 s, m_fSegLength 0.05 gives duration 0.05, speed 1.0, momentum m_fMassA·1.0
		/// and kinetic energy 0.5·m_fMassA·1.0². Slots 2, 3, 5 and 7 are set to NaN because this
		/// reading supplies no acceleration, first-segment values or interval.
		/// </summary>
		private bool ASI_AtA_DInt_2Readings( bool StatusA, bool StatusB, double fTime )
		{
			bool bData = false;

			// S0 waits for A to become blocked and S1 waits for it to clear, so a gate that stays
			// blocked never produces a result.
			switch( m_nState )
			{
				case StateType.S0:
					if( StatusA )
					{
						m_fTemp0 = fTime;
						m_nState = StateType.S1;
					}
					break;

				case StateType.S1:
					if( !StatusA )
					{
						m_afSMData[ 6 ] = (float)( fTime - m_fTemp0 );
						m_afSMData[ 4 ] = (float)( m_fSegLength / ( fTime - m_fTemp0 ) );
						m_afSMData[ 0 ] = m_fMassA * m_afSMData[ 4 ];
						m_afSMData[ 1 ] = 0.5f * m_fMassA * m_afSMData[ 4 ] * m_afSMData[ 4 ];
						m_afSMData[ 2 ] = float.NaN;
						m_afSMData[ 3 ] = float.NaN;
						m_afSMData[ 5 ] = float.NaN;
						m_afSMData[ 7 ] = float.NaN;

						// The result is stamped at the middle of the blocked interval, (1.00 +
						// 1.05) / 2 = 1.025 s in the example. TimeSpan counts 100 ns ticks, so
						// seconds × 10,000,000 gives 10,250,000 ticks; the cast to long truncates
						// anything below one tick.
						double fDoubleTime = ( fTime + m_fTemp0 ) / 2.0;
						m_tsSMData = new System.TimeSpan( (long)( fDoubleTime * 10000000.0 ) );

						m_nState = StateType.S0;
						bData = true;
					}
					break;
			}

			return bData;
		}

		/// <summary>
		/// Gate-A-only acceleration reuses the A-or-B double-interrupt machine with the B half
		/// switched off.
		/// </summary>
		private void SetupTiming_Accel_atA_DInt()
		{
			m_nStateMachine = StateMachine.AtAorB_DInt;
			m_bUseB = false;
		}

		/// <summary>
		/// Only the fixed caption labels are set here. The value labels (7, 8, 11) are filled per
		/// row by ShowCalcDetails_Accel_atA_DInt.
		/// </summary>
		private void ShowCalcInitial_Accel_atA_DInt( DialogShowCalc dlg )
		{
			dlg.SetLabelText( 0, MT.LU( "TM_AAAD_S7" ) );
			dlg.SetLabelText( 1, MT.LU( "TM_AAAD_S8" ) );

			dlg.SetLabelText( 3, MT.LU( "TM_AAAD_S9" ) );
			dlg.SetLabelText( 4, MT.LU( "TM_AAAD_S10" ) );
			dlg.SetLabelText( 5, MT.LU( "TM_AAAD_S11" ) );

			dlg.SetLabelText( 9, MT.LU( "TM_AAAD_S12" ) );
		}

		/// <summary>
		/// Reads columns 4 and 3 (second and first speed), 7 (interval between the segment
		/// midpoints) and 2 (acceleration). These are the slots where ASI_AtAorB_DInt stores its
		/// gate-A results. Numbers are shown in the current culture, with the decimal places and
		/// unit chosen by DS's velocity, time and acceleration indexes.
		/// </summary>
		private void ShowCalcDetails_Accel_atA_DInt( DialogShowCalc dlg, int nIndex )
		{
			StringBuilder strBld = new StringBuilder();
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1} - {2} {3}",
				DS.fToS( DS.afTimingFullData[ nIndex, 4 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ],
				DS.fToS( DS.afTimingFullData[ nIndex, 3 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ]
				);
			dlg.SetLabelText( 7, strBld.ToString() );

			// Setting Length to 0 empties the builder so it can be reused for the next label.
			strBld.Length = 0;
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
				DS.fToS( DS.afTimingFullData[ nIndex, 7 ], DS.nTimeNDP ), DS.strTimeUnit[ DS.nTimeIndex ]
				);
			dlg.SetLabelText( 8, strBld.ToString() );

			strBld.Length = 0;
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
				DS.fToS( DS.afTimingFullData[ nIndex, 2 ], DS.nAccelerationNDP ), DS.strAccelerationUnit[ DS.nAccelerationIndex ]
				);
			dlg.SetLabelText( 11, strBld.ToString() );
		}

		/// <summary>
		/// Same double-interrupt machine as the gate-A-only setup, but m_bUseB lets gate B produce
		/// its own results as well.
		/// </summary>
		private void SetupTiming_Accel_atAorB_DInt()
		{
			m_nStateMachine = StateMachine.AtAorB_DInt;
			m_bUseB = true;
		}

		/// <summary>
		/// Labels 12–18 hold the second result group, for gate B, and are made visible only for
		/// this mode.
		/// </summary>
		private void ShowCalcInitial_Accel_atAorB_DInt( DialogShowCalc dlg )
		{
			dlg.SetLabelsVisible( new int[] {
				18,
				17,
				16,
				15,
				14,
				13,
				12
			} );

			dlg.SetLabelText( 0, MT.LU( "TM_AAAOBD_S13" ) );
			dlg.SetLabelText( 1, MT.LU( "TM_AAAOBD_S14" ) );

			dlg.SetLabelText( 3, MT.LU( "TM_AAAOBD_S15" ) );
			dlg.SetLabelText( 4, MT.LU( "TM_AAAOBD_S16" ) );
			dlg.SetLabelText( 5, MT.LU( "TM_AAAOBD_S17" ) );

			dlg.SetLabelText( 9, MT.LU( "TM_AAAOBD_S18" ) );

			dlg.SetLabelText( 18, MT.LU( "TM_AAAOBD_S19" ) );
			dlg.SetLabelText( 14, MT.LU( "TM_AAAOBD_S20" ) );
		}

		/// <summary>
		/// A row holds results for either gate A or gate B. NaN in acceleration column 2 blanks the
		/// A labels, and NaN in column 8 blanks the B labels. ASI_AtAorB_DInt writes NaN into the
		/// other gate's columns when one gate completes.
		/// </summary>
		private void ShowCalcDetails_Accel_atAorB_DInt( DialogShowCalc dlg, int nIndex )
		{
			StringBuilder strBld = new StringBuilder();
			if( !Single.IsNaN( DS.afTimingFullData[ nIndex, 2 ] ) )
			{
				strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1} - {2} {3}",
					DS.fToS( DS.afTimingFullData[ nIndex, 4 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ],
					DS.fToS( DS.afTimingFullData[ nIndex, 3 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ]
					);
				dlg.SetLabelText( 7, strBld.ToString() );

				strBld.Length = 0;
				strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
					DS.fToS( DS.afTimingFullData[ nIndex, 7 ], DS.nTimeNDP ), DS.strTimeUnit[ DS.nTimeIndex ]
					);
				dlg.SetLabelText( 8, strBld.ToString() );

				strBld.Length = 0;
				strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
					DS.fToS( DS.afTimingFullData[ nIndex, 2 ], DS.nAccelerationNDP ), DS.strAccelerationUnit[ DS.nAccelerationIndex ]
					);
				dlg.SetLabelText( 11, strBld.ToString() );
			}
			else
			{
				dlg.SetLabelText( 7, "" );
				dlg.SetLabelText( 8, "" );
				dlg.SetLabelText( 11, "" );
			}

			// Gate B columns: 10 and 9 are its speeds, 13 is its interval and 8 its acceleration,
			// each shown in labels 16, 15 and 12.
			if( !Single.IsNaN( DS.afTimingFullData[ nIndex, 8 ] ) )
			{
				strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1} - {2} {3}",
					DS.fToS( DS.afTimingFullData[ nIndex, 10 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ],
					DS.fToS( DS.afTimingFullData[ nIndex, 9 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ]
					);
				dlg.SetLabelText( 16, strBld.ToString() );

				strBld.Length = 0;
				strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
					DS.fToS( DS.afTimingFullData[ nIndex, 13 ], DS.nTimeNDP ), DS.strTimeUnit[ DS.nTimeIndex ]
					);
				dlg.SetLabelText( 15, strBld.ToString() );

				strBld.Length = 0;
				strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
					DS.fToS( DS.afTimingFullData[ nIndex, 8 ], DS.nAccelerationNDP ), DS.strAccelerationUnit[ DS.nAccelerationIndex ]
					);
				dlg.SetLabelText( 12, strBld.ToString() );
			}
			else
			{
				dlg.SetLabelText( 16, "" );
				dlg.SetLabelText( 15, "" );
				dlg.SetLabelText( 12, "" );
			}
		}

		/// <summary>
		/// Double interrupt: an object with two opaque segments blocks gate A twice. The four edge
		/// times are t0 blocked, t1 clear, t2 blocked and t3 clear. Each speed is m_fSegLength
		/// divided by how long the gate was blocked. Acceleration is the change in speed divided by
		/// the time between the midpoints of the two blockings.
		/// </summary>
		private bool ASI_AtAorB_DInt( bool StatusA, bool StatusB, double fTime )
		{
			bool bData = false;
			double fDoubleTime;

			switch( m_nState )
			{
				case StateType.S0:
					if( StatusA )
					{
						m_fTemp0 = fTime;
						m_nState = StateType.S1;
					}
					break;

				// S1 and S2 record the end of the first blocking and the start of the second. A
				// sample in which nothing changes leaves the state as it is.
				case StateType.S1:
					if( !StatusA )
					{
						m_fTemp1 = fTime;
						m_nState = StateType.S2;
					}
					break;

				case StateType.S2:
					if( StatusA )
					{
						m_fTemp2 = fTime;
						m_nState = StateType.S3;
					}
					break;

				case StateType.S3:
					if( !StatusA )
					{
						m_fTemp3 = fTime;

						// Example: t0=1.00, t1=1.05, t2=1.20, t3=1.24 and m_fSegLength 0.05. The
						// midpoints are 1.025 and 1.22, so the interval is 0.195 s. The first
						// speed is 0.05/0.05 = 1.0 and the second is 0.05/0.04 = 1.25, giving
						// acceleration 0.25/0.195 ≈ 1.28.
						fDoubleTime = ( ( ( m_fTemp3 + m_fTemp2 ) / 2.0 ) - ( ( m_fTemp1 + m_fTemp0 ) / 2.0 ) );
						m_afSMData[ 7 ] = (float)fDoubleTime;
						m_afSMData[ 5 ] = (float)( m_fTemp1 - m_fTemp0 );
						m_afSMData[ 6 ] = (float)( m_fTemp3 - m_fTemp2 );
						m_afSMData[ 3 ] = (float)( m_fSegLength / ( m_fTemp1 - m_fTemp0 ) );
						m_afSMData[ 4 ] = (float)( m_fSegLength / ( m_fTemp3 - m_fTemp2 ) );
						m_afSMData[ 2 ] = (float)( ( m_afSMData[ 4 ] - m_afSMData[ 3 ] ) / fDoubleTime );
						// Momentum and kinetic energy use the first-segment speed in slot 3, not
						// the second.
						m_afSMData[ 0 ] = m_fMassA * m_afSMData[ 3 ];
						m_afSMData[ 1 ] = 0.5f * m_fMassA * m_afSMData[ 3 ] * m_afSMData[ 3 ];
						// Slots 8–13 belong to the gate-B results, so a gate-A result marks them
						// NaN.
						m_afSMData[ 8 ] = float.NaN;
						m_afSMData[ 9 ] = float.NaN;
						m_afSMData[ 10 ] = float.NaN;
						m_afSMData[ 11 ] = float.NaN;
						m_afSMData[ 12 ] = float.NaN;
						m_afSMData[ 13 ] = float.NaN;

						// The result is stamped at the midpoint of the first blocking, not at the
						// moment the sequence completes.
						fDoubleTime = ( m_fTemp1 + m_fTemp0 ) / 2.0;
						m_tsSMData = new System.TimeSpan( (long)( fDoubleTime * 10000000.0 ) );

						m_nState = StateType.S0;
						bData = true;
					}
					break;
			}

			// Gate B runs its own four-edge sequence in m_nState2 with separate m_fTemp2x times.
			// It advances on the same samples as A and does not wait for it.
			if( m_bUseB )
			{
				switch( m_nState2 )
				{
					case StateType.S0:
						if( StatusB )
						{
							m_fTemp20 = fTime;
							m_nState2 = StateType.S1;
						}
						break;

					case StateType.S1:
						if( !StatusB )
						{
							m_fTemp21 = fTime;
							m_nState2 = StateType.S2;
						}
						break;

					case StateType.S2:
						if( StatusB )
						{
							m_fTemp22 = fTime;
							m_nState2 = StateType.S3;
						}
						break;

					case StateType.S3:
						if( !StatusB )
						{
							m_fTemp23 = fTime;

							// Same arithmetic as the gate-A sequence, stored in slots 8–13. Slots
							// 0–7 are set to NaN so the row reads as a gate-B result.
							double fDoubleTime2 = ( ( m_fTemp23 + m_fTemp22 ) / 2.0 ) - ( ( m_fTemp21 + m_fTemp20 ) / 2.0 );
							m_afSMData[ 13 ] = (float)fDoubleTime2;
							m_afSMData[ 11 ] = (float)( m_fTemp21 - m_fTemp20 );
							m_afSMData[ 12 ] = (float)( m_fTemp23 - m_fTemp22 );
							m_afSMData[ 9 ] = (float)( m_fSegLength / ( m_fTemp21 - m_fTemp20 ) );
							m_afSMData[ 10 ] = (float)( m_fSegLength / ( m_fTemp23 - m_fTemp22 ) );
							m_afSMData[ 8 ] = (float)( ( m_afSMData[ 10 ] - m_afSMData[ 9 ] ) / fDoubleTime2 );
							m_afSMData[ 0 ] = float.NaN;
							m_afSMData[ 1 ] = float.NaN;
							m_afSMData[ 2 ] = float.NaN;
							m_afSMData[ 3 ] = float.NaN;
							m_afSMData[ 4 ] = float.NaN;
							m_afSMData[ 5 ] = float.NaN;
							m_afSMData[ 6 ] = float.NaN;
							m_afSMData[ 7 ] = float.NaN;

							fDoubleTime2 = ( m_fTemp21 + m_fTemp20 ) / 2.0;
							m_tsSMData = new System.TimeSpan( (long)( fDoubleTime2 * 10000000.0 ) );

							m_nState2 = StateType.S0;
							bData = true;
						}
						break;
				}
			}

			return bData;
		}

		/// <summary>
		/// Uses a machine that combines one double interrupt at A with a later one at B, so that
		/// two accelerations can be compared.
		/// </summary>
		private void SetupTiming_Accel_atAthenB_DInt()
		{
			m_nStateMachine = StateMachine.AtAthenB_DInt;
		}

		/// <summary>
		/// Same label layout as the A-or-B mode, with this mode's text keys.
		/// </summary>
		private void ShowCalcInitial_Accel_atAthenB_DInt( DialogShowCalc dlg )
		{
			dlg.SetLabelsVisible( new int[] {
				18,
				17,
				16,
				15,
				14,
				13,
				12
			} );

			dlg.SetLabelText( 0, MT.LU( "TM_AAATABD_S13" ) );
			dlg.SetLabelText( 1, MT.LU( "TM_AAATABD_S14" ) );

			dlg.SetLabelText( 3, MT.LU( "TM_AAATABD_S15" ) );
			dlg.SetLabelText( 4, MT.LU( "TM_AAATABD_S16" ) );
			dlg.SetLabelText( 5, MT.LU( "TM_AAATABD_S17" ) );

			dlg.SetLabelText( 9, MT.LU( "TM_AAATABD_S18" ) );

			dlg.SetLabelText( 18, MT.LU( "TM_AAATABD_S19" ) );
			dlg.SetLabelText( 14, MT.LU( "TM_AAATABD_S20" ) );
		}

		/// <summary>
		/// The column layout is shifted down by one from the A-or-B mode. Columns 3 and 2 are A's
		/// speeds, 6 its interval and 1 its acceleration. Columns 9 and 8 are B's speeds, 12 its
		/// interval and 7 its acceleration.
		/// </summary>
		private void ShowCalcDetails_Accel_atAthenB_DInt( DialogShowCalc dlg, int nIndex )
		{
			StringBuilder strBld = new StringBuilder();
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1} - {2} {3}",
				DS.fToS( DS.afTimingFullData[ nIndex, 3 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ],
				DS.fToS( DS.afTimingFullData[ nIndex, 2 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ]
				);
			dlg.SetLabelText( 7, strBld.ToString() );

			strBld.Length = 0;
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
				DS.fToS( DS.afTimingFullData[ nIndex, 6 ], DS.nTimeNDP ), DS.strTimeUnit[ DS.nTimeIndex ]
				);
			dlg.SetLabelText( 8, strBld.ToString() );

			strBld.Length = 0;
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
				DS.fToS( DS.afTimingFullData[ nIndex, 1 ], DS.nAccelerationNDP ), DS.strAccelerationUnit[ DS.nAccelerationIndex ]
				);
			dlg.SetLabelText( 11, strBld.ToString() );

			strBld.Length = 0;
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1} - {2} {3}",
				DS.fToS( DS.afTimingFullData[ nIndex, 9 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ],
				DS.fToS( DS.afTimingFullData[ nIndex, 8 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ]
				);
			dlg.SetLabelText( 16, strBld.ToString() );

			strBld.Length = 0;
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
				DS.fToS( DS.afTimingFullData[ nIndex, 12 ], DS.nTimeNDP ), DS.strTimeUnit[ DS.nTimeIndex ]
				);
			dlg.SetLabelText( 15, strBld.ToString() );

			strBld.Length = 0;
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
				DS.fToS( DS.afTimingFullData[ nIndex, 7 ], DS.nAccelerationNDP ), DS.strAccelerationUnit[ DS.nAccelerationIndex ]
				);
			dlg.SetLabelText( 12, strBld.ToString() );
		}

		/// <summary>
		/// Same state machine as the A-then-B mode. Only the dialog methods differ, and they also
		/// show the difference between the two accelerations.
		/// </summary>
		private void SetupTiming_Accel_atAthenBDif_DInt()
		{
			m_nStateMachine = StateMachine.AtAthenB_DInt;
		}

		/// <summary>
		/// Labels 19–21 are added to show the difference between the two accelerations.
		/// </summary>
		private void ShowCalcInitial_Accel_atAthenBDif_DInt( DialogShowCalc dlg )
		{
			dlg.SetLabelsVisible( new int[] {
				18,
				17,
				16,
				15,
				14,
				13,
				12,
				21,
				20,
				19
			} );

			dlg.SetLabelText( 0, MT.LU( "TM_AAATABDD_S14" ) );
			dlg.SetLabelText( 1, MT.LU( "TM_AAATABDD_S15" ) );

			dlg.SetLabelText( 3, MT.LU( "TM_AAATABDD_S16" ) );
			dlg.SetLabelText( 4, MT.LU( "TM_AAATABDD_S17" ) );
			dlg.SetLabelText( 5, MT.LU( "TM_AAATABDD_S18" ) );

			dlg.SetLabelText( 9, MT.LU( "TM_AAATABDD_S19" ) );

			dlg.SetLabelText( 18, MT.LU( "TM_AAATABDD_S20" ) );
			dlg.SetLabelText( 14, MT.LU( "TM_AAATABDD_S21" ) );

			dlg.SetLabelText( 21, MT.LU( "TM_AAATABDD_S22" ) );
		}

		private void ShowCalcDetails_Accel_atAthenBDif_DInt( DialogShowCalc dlg, int nIndex )
		{
			StringBuilder strBld = new StringBuilder();
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1} - {2} {3}",
				DS.fToS( DS.afTimingFullData[ nIndex, 3 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ],
				DS.fToS( DS.afTimingFullData[ nIndex, 2 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ]
				);
			dlg.SetLabelText( 7, strBld.ToString() );

			strBld.Length = 0;
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
				DS.fToS( DS.afTimingFullData[ nIndex, 6 ], DS.nTimeNDP ), DS.strTimeUnit[ DS.nTimeIndex ]
				);
			dlg.SetLabelText( 8, strBld.ToString() );

			strBld.Length = 0;
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
				DS.fToS( DS.afTimingFullData[ nIndex, 1 ], DS.nAccelerationNDP ), DS.strAccelerationUnit[ DS.nAccelerationIndex ]
				);
			dlg.SetLabelText( 11, strBld.ToString() );

			strBld.Length = 0;
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1} - {2} {3}",
				DS.fToS( DS.afTimingFullData[ nIndex, 9 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ],
				DS.fToS( DS.afTimingFullData[ nIndex, 8 ], DS.nVelocityNDP ), DS.strVelocityUnit[ DS.nVelocityIndex ]
				);
			dlg.SetLabelText( 16, strBld.ToString() );

			strBld.Length = 0;
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
				DS.fToS( DS.afTimingFullData[ nIndex, 12 ], DS.nTimeNDP ), DS.strTimeUnit[ DS.nTimeIndex ]
				);
			dlg.SetLabelText( 15, strBld.ToString() );

			strBld.Length = 0;
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
				DS.fToS( DS.afTimingFullData[ nIndex, 7 ], DS.nAccelerationNDP ), DS.strAccelerationUnit[ DS.nAccelerationIndex ]
				);
			dlg.SetLabelText( 12, strBld.ToString() );

			// Column 0 is B's acceleration minus A's, as computed at the end of ASI_AtAthenB_DInt.
			strBld.Length = 0;
			strBld.AppendFormat( CultureInfo.CurrentCulture, "{0} {1}",
				DS.fToS( DS.afTimingFullData[ nIndex, 0 ], DS.nAccelerationNDP ), DS.strAccelerationUnit[ DS.nAccelerationIndex ]
				);
			dlg.SetLabelText( 19, strBld.ToString() );
		}

		/// <summary>
		/// Gate A and gate B each record a four-edge double interrupt. One result is emitted only
		/// after both have finished, and then both are cleared.
		/// </summary>
		private bool ASI_AtAthenB_DInt( bool StatusA, bool StatusB, double fTime )
		{
			bool bData = false;

			switch( m_nState )
			{
				case StateType.S0:
					// m_bStateDoneA stops A from starting a new sequence while the combined result
					// is still waiting for B.
					if( StatusA && !m_bStateDoneA )
					{
						m_fTemp0 = fTime;
						m_nState = StateType.S1;
						m_bStateAStarted = true;
					}
					break;

				case StateType.S1:
					if( !StatusA )
					{
						m_fTemp1 = fTime;
						m_nState = StateType.S2;
					}
					break;

				case StateType.S2:
					if( StatusA )
					{
						m_fTemp2 = fTime;
						m_nState = StateType.S3;
					}
					break;

				case StateType.S3:
					if( !StatusA )
					{
						m_fTemp3 = fTime;
						m_nState = StateType.S0;
						// A returns to S0 but stays idle, because of m_bStateDoneA, until the
						// result below resets the flag.
						m_bStateDoneA = true;
					}
					break;
			}

			switch( m_nState2 )
			{
				case StateType.S0:
					// B may start only after A has started. A's switch runs first, so B can start
					// on the same sample on which A becomes blocked.
					if( StatusB && m_bStateAStarted )
					{
						m_fTemp20 = fTime;
						m_nState2 = StateType.S1;
					}
					break;

				case StateType.S1:
					if( !StatusB )
					{
						m_fTemp21 = fTime;
						m_nState2 = StateType.S2;
					}
					break;

				case StateType.S2:
					if( StatusB )
					{
						m_fTemp22 = fTime;
						m_nState2 = StateType.S3;
					}
					break;

				case StateType.S3:
					if( !StatusB )
					{
						m_fTemp23 = fTime;
						m_nState2 = StateType.S0;
						m_bStateDoneB = true;
					}
					break;
			}

			// Both sequences are computed with the same formulas as the double-interrupt mode. A's
			// results go to slots 1–6 and B's to slots 7–12.
			if( m_bStateDoneA && m_bStateDoneB )
			{
				double fDoubleTime = ( ( ( m_fTemp3 + m_fTemp2 ) / 2.0 ) - ( ( m_fTemp1 + m_fTemp0 ) / 2.0 ) );
				m_afSMData[ 6 ] = (float)fDoubleTime;
				m_afSMData[ 4 ] = (float)( m_fTemp1 - m_fTemp0 );
				m_afSMData[ 5 ] = (float)( m_fTemp3 - m_fTemp2 );
				m_afSMData[ 2 ] = (float)( m_fSegLength / ( m_fTemp1 - m_fTemp0 ) );
				m_afSMData[ 3 ] = (float)( m_fSegLength / ( m_fTemp3 - m_fTemp2 ) );
				m_afSMData[ 1 ] = (float)( ( m_afSMData[ 3 ] - m_afSMData[ 2 ] ) / fDoubleTime );

				double fDoubleTime2 = ( ( ( m_fTemp23 + m_fTemp22 ) / 2.0 ) - ( ( m_fTemp21 + m_fTemp20 ) / 2.0 ) );
				m_afSMData[ 12 ] = (float)fDoubleTime2;
				m_afSMData[ 10 ] = (float)( m_fTemp21 - m_fTemp20 );
				m_afSMData[ 11 ] = (float)( m_fTemp23 - m_fTemp22 );
				m_afSMData[ 8 ] = (float)( m_fSegLength / ( m_fTemp21 - m_fTemp20 ) );
				m_afSMData[ 9 ] = (float)( m_fSegLength / ( m_fTemp23 - m_fTemp22 ) );
				m_afSMData[ 7 ] = (float)( ( m_afSMData[ 9 ] - m_afSMData[ 8 ] ) / fDoubleTime2 );

				// Slot 0 = B's acceleration − A's. For example, A 1.28 and B 1.50 give 0.22.
				m_afSMData[ 0 ] = m_afSMData[ 7 ] - m_afSMData[ 1 ];

				// Stamped at the midpoint of A's first blocking.
				double fDoubleTime3 = ( m_fTemp1 + m_fTemp0 ) / 2.0;
				m_tsSMData = new System.TimeSpan( (long)( fDoubleTime3 * 10000000.0 ) );

				// Clearing all three flags is needed before A can start a new sequence.
				m_bStateDoneA = false;
				m_bStateDoneB = false;
				m_bStateAStarted = false;
				bData = true;
			}

			return bData;
		}

		/// <summary>
		/// The picket and pulley setups differ only in the PicketPulleyMode they choose and in the
		/// step distance that the general setup derives.
		/// </summary>
		private void SetupTiming_Distance_atA_Picket()
		{
			m_nStateMachine = StateMachine.Picket_Pulley;
			m_nPPMode = PicketPulleyMode.Distance;
			Setup_General_Picket();
		}

		private void SetupTiming_Distance_atA_Pulley()
		{
			m_nStateMachine = StateMachine.Picket_Pulley;
			m_nPPMode = PicketPulleyMode.Distance;
			Setup_General_Pulley();
		}

		private void SetupTiming_Speed_atA_Picket()
		{
			m_nStateMachine = StateMachine.Picket_Pulley;
			m_nPPMode = PicketPulleyMode.Velocity;
			Setup_General_Picket();
		}

		private void SetupTiming_Speed_atA_Pulley()
		{
			m_nStateMachine = StateMachine.Picket_Pulley;
			m_nPPMode = PicketPulleyMode.Velocity;
			Setup_General_Pulley();
		}

		private void SetupTiming_Accel_atA_Picket()
		{
			m_nStateMachine = StateMachine.Picket_Pulley;
			m_nPPMode = PicketPulleyMode.Acceleration;
			Setup_General_Picket();
		}

		private void SetupTiming_Accel_atA_Pulley()
		{
			m_nStateMachine = StateMachine.Picket_Pulley;
			m_nPPMode = PicketPulleyMode.Acceleration;
			Setup_General_Pulley();
		}

		/// <summary>
		/// The MKE setups use Velocity mode. ASI_Picket_Pulley fills momentum and kinetic energy
		/// whenever it computes a speed.
		/// </summary>
		private void SetupTiming_MKE_atA_Picket()
		{
			m_nStateMachine = StateMachine.Picket_Pulley;
			m_nPPMode = PicketPulleyMode.Velocity;
			Setup_General_Picket();
		}

		private void SetupTiming_MKE_atA_Pulley()
		{
			m_nStateMachine = StateMachine.Picket_Pulley;
			m_nPPMode = PicketPulleyMode.Velocity;
			Setup_General_Pulley();
		}

		/// <summary>
		/// Each blocking edge counts as one picket pitch of travel. m_nPicketIncrement is the
		/// number of steps one speed reading spans, and the times buffer is sized to match.
		/// </summary>
		private void Setup_General_Picket()
		{
			m_fPicketSMDistance = m_fPicketPitch;
			m_nPicketSMIncrement = m_nPicketIncrement;
			m_afPicketSMTimes = new double[m_nPicketSMIncrement];
			m_nPicketSMIndex = 0;
			// Starting at minus one step makes the first blocking edge report distance 0.
			m_fPicketSMCalcedDistance = ( - m_fPicketSMDistance );
			m_bPicketSMAccelerationOK = false;
		}

		private void Setup_General_Pulley()
		{
			// Distance per spoke edge is the circumference divided by the number of spokes. For
			// example, diameter 0.05 with 10 spokes gives π·0.05/10 ≈ 0.0157.
			m_fPicketSMDistance = Math.PI * (double)m_fPullyDiameter / (double)m_nPullyNumSpokes;
			m_nPicketSMIncrement = m_nPullyIncrement;
			m_afPicketSMTimes = new double[m_nPicketSMIncrement];
			m_nPicketSMIndex = 0;
			m_fPicketSMCalcedDistance = ( - m_fPicketSMDistance );
			m_bPicketSMAccelerationOK = false;
		}

		/// <summary>
		/// Acts only on edges where A becomes blocked. S1 simply waits for A to clear again, so
		/// each picket or spoke counts once. Every such edge adds one step of distance. The mode
		/// decides whether the call emits distance, speed or acceleration.
		/// </summary>
		private bool ASI_Picket_Pulley( bool StatusA, bool StatusB, double fTime )
		{
			bool bData = false;

			switch( m_nState )
			{
				case StateType.S0:
					if( StatusA )
					{
						m_fPicketSMCalcedDistance += m_fPicketSMDistance;
						m_afSMData[ 4 ] = (float)( m_fPicketSMCalcedDistance );

						double fDoubleTime;
						// Distance mode emits a result on every edge, stamped at the edge time.
						if( m_nPPMode == PicketPulleyMode.Distance )
						{
							fDoubleTime = fTime;
							m_tsSMData = new System.TimeSpan( (long)( fDoubleTime * 10000000.0 ) );
							bData = true;
						}
						else
						{
							// The first m_nPicketSMIncrement edges only fill the buffer. A speed
							// becomes available from the next edge on.
							if( m_nPicketSMIndex != m_nPicketSMIncrement )
							{
								m_afPicketSMTimes[ m_nPicketSMIndex ] = fTime;
								m_nPicketSMIndex++;
							}
							else
							{
								// Speed is taken over the last N steps: distance N·step divided by
								// the time since the oldest buffered edge, and stamped at the
								// midpoint of that span. Example: N=4, step 0.01, edges at 0.0,
								// 0.1, 0.2, 0.3, then 0.4 gives 0.04/0.4 = 0.1 at 0.2 s.
								m_fVelMidTime = ( fTime + m_afPicketSMTimes[ 0 ] ) / 2.0;
								m_fVelocity = m_fPicketSMDistance * m_nPicketSMIncrement / ( fTime - m_afPicketSMTimes[ 0 ] );
								m_afSMData[ 3 ] = (float)( m_fVelocity );
								m_afSMData[ 1 ] = (float)( m_fMassA * m_fVelocity );
								m_afSMData[ 2 ] = (float)( 0.5 * m_fMassA * m_fVelocity * m_fVelocity );

								if( m_nPPMode == PicketPulleyMode.Velocity )
								{
									fDoubleTime = m_fVelMidTime;
									m_tsSMData = new System.TimeSpan( (long)( fDoubleTime * 10000000.0 ) );
									bData = true;
								}
								else
								{
									// The first speed only primes the history. Acceleration needs
									// two speeds, so no result is emitted yet.
									if( !m_bPicketSMAccelerationOK )
									{
										m_bPicketSMAccelerationOK = true;
									}
									else
									{
										fDoubleTime = ( ( m_fVelMidTime + m_fVelMidTimeHistory ) / 2.0 );
										m_tsSMData = new System.TimeSpan( (long)( fDoubleTime * 10000000.0 ) );

										// Acceleration is the change between consecutive speed
										// readings divided by the time between their midpoints. It
										// is stamped halfway between those midpoints.
										m_afSMData[ 0 ] = (float)( ( m_fVelocity - m_fVelocityHistory ) /
											( m_fVelMidTime - m_fVelMidTimeHistory ) );
										bData = true;
									}

									// The history is updated after every speed reading, including
									// the first one, which only primes it.
									m_fVelMidTimeHistory = m_fVelMidTime;
									m_fVelocityHistory = m_fVelocity;
								}

								// The buffer slides by one edge. The oldest time drops out and the
								// current time becomes the newest, so the next speed reading
								// overlaps this one by N−1 steps.
								for( int nIndex = 0; nIndex < ( m_nPicketSMIncrement - 1 ); nIndex++ )
								{
									m_afPicketSMTimes[ nIndex ] = m_afPicketSMTimes[ nIndex + 1 ];
								}
								m_afPicketSMTimes[ m_nPicketSMIncrement - 1 ] = fTime;
							}
						}

						// The state moves to S1 on every blocking edge, whatever the mode.
						m_nState = StateType.S1;
					}
					break;

				case StateType.S1:
					if( !StatusA )
					{
						m_nState = StateType.S0;
					}
					break;
			}

			return bData;
		}

		private void SetupTiming_Raw_atA()
		{
			m_nStateMachine = StateMachine.Raw_atAorB;
			m_bUseB = false;
		}

		private void SetupTiming_Raw_atAorB()
		{
			m_nStateMachine = StateMachine.Raw_atAorB;
			m_bUseB = true;
		}

		/// <summary>
		/// Logs every sample without edge detection and always returns true, so each call produces
		/// a row.
		/// </summary>
		private bool ASI_Raw_atAorB( bool StatusA, bool StatusB, double fTime )
		{
			// Slot 0 is the sample time, and slots 1 and 2 hold the gate states as 1 or 0.
			m_afSMData[ 0 ] = (float)fTime;
			if( StatusA )
				m_afSMData[ 1 ] = 1;
			else
				m_afSMData[ 1 ] = 0;
			// When only gate A is used, slot 2 is NaN rather than 0, so an unused gate can be told
			// apart from one that is clear.
			if( m_bUseB )
			{
				if( StatusB )
					m_afSMData[ 2 ] = 1;
				else
					m_afSMData[ 2 ] = 0;
			}
			else
				m_afSMData[ 2 ] = Single.NaN;
			// Stamped at the sample time itself, in 100 ns ticks.
			m_tsSMData = new System.TimeSpan( (long)( fTime * 10000000.0 ) );
			return true;
		}
	}
}
