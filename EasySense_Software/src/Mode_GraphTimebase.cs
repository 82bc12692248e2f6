using System;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// Graph logging against time with a set duration and interval, and triggers: the
	/// "Graphical" mode of the home screen. The wizard offers the logger's durations (with the
	/// advanced level also its intervals and a number of samples) and the trigger settings;
	/// logging itself is the real-time logging of Mode_GraphBase.
	/// </summary>
	public class Mode_GraphTimebase : Mode_GraphBase
	{
		public Mode_GraphTimebase(MainFrame parent)
			: base(parent)
		{
			DS.nProgMode = DS.ProgramModeType.Graph_Timebase;
			// The default setup is 1001 samples 50 ms apart, 50 s in all, as MainFrame's
			// defaults for a logging setup.
			m_nSetupNumSamples = 1001;
			m_tsSetupIntersample = new TimeSpan(0, 0, 0, 0, 50);

			DS.NewData(DS.DataModeType.Continuous, m_nSetupNumSamples);
			DS.nMaxDisplayReading = m_nSetupNumSamples - 1;
			DS.tsMaxDisplayTime = new TimeSpan((m_nSetupNumSamples - 1) * m_tsSetupIntersample.Ticks);
			DS.ResetTimeFormat();
			DS.tsInterval = m_tsSetupIntersample;
		}

		public override void DoWizard()
		{
			// A viewer takes its setup from the controller.
			if (SSClient.Started)
				return;
			if (m_Parent.CheckDirtyAndSave() == false)
				return;

			InterfaceBase.Capabilities caps = m_Parent.m_if.GetCapabilities();
			DialogGraphicalWizard.WizardScreens ws = LevelOptions.b(LevelOptions.Index.AdvancedWizard)
				? DialogGraphicalWizard.WizardScreens.InstallBasicAndAdvanced
				: DialogGraphicalWizard.WizardScreens.InstallAndBasic;
			DialogGraphicalWizard dlg = new DialogGraphicalWizard(ws, DialogGraphicalWizard.WizardMode.RealTime, caps.bHasTriggerOnEnter,
				caps.bSupportsPreTrigger, caps.bHasTriggerOnTime, caps.bHasTriggerOnDigital, caps.nMaxNumSamples);

			InterfaceBase.BasicRTI[] abrti;
			m_Parent.m_if.GetBasicRealTimeChoices(out abrti);
			dlg.SetBasicDurationDetails(abrti);
			if (ws == DialogGraphicalWizard.WizardScreens.InstallBasicAndAdvanced)
			{
				InterfaceBase.AdvancedII[] aii;
				m_Parent.m_if.GetAdvancedRealTimeIntersamples(out aii);
				dlg.SetAdvancedRealTimeIntersampleDetails(aii);
			}
			dlg.tsMinIntersampleRealTime = new TimeSpan(0, 0, 0, 0, caps.nMinIntersampleTimeForRealTimeInMs);
			dlg.nNumSamples = m_nSetupNumSamples;
			dlg.tsIntersample = m_tsSetupIntersample;
			Wizard_SetTriggerState(dlg);

			dlg.Redetect += new DialogGraphicalWizard.RedetectEventHandler(m_Parent.Wizard_Redetect);
			dlg.RangeChange += new DialogGraphicalWizard.RangeChangeEventHandler(m_Parent.Wizard_RangeChange);
			m_Parent.Wizard_SetSensorDetailsAndState(dlg);

			// Cancel leaves the data, channels and settings untouched.
			if (dlg.ShowDialog() != DialogResult.OK)
				return;

			// A new setup starts from the default scale and offset with no functions.
			DS.alPreFunctions.Clear();
			DS.Override_Clear();
			m_Parent.Wizard_GetSelectionState(dlg);
			Wizard_GetTriggerState(dlg);
			m_nSetupNumSamples = dlg.nNumSamples;
			m_tsSetupIntersample = dlg.tsIntersample;
			// An interval below the logger's real-time minimum is logged by the logger itself
			// (fast logging, with the trigger and pre-trigger), as a setup's IntersampleTime sets.
			m_bLoggingIsRemote = m_tsSetupIntersample.Ticks < caps.nMinIntersampleTimeForRealTimeInMs * 10000L;

			DS.NewData(DS.DataModeType.Continuous, m_nSetupNumSamples);
			m_Parent.SetFormTitle();
			DS.nMaxDisplayReading = m_nSetupNumSamples - 1;
			DS.tsMaxDisplayTime = new TimeSpan((m_nSetupNumSamples - 1) * m_tsSetupIntersample.Ticks);
			DS.ResetTimeFormat();
			DS.tsInterval = m_tsSetupIntersample;
			SetupNewChannels(Mode_GraphBase.NewSetupAction.All_Channels_Visible, Mode_GraphBase.NewSetupActionP2.Normal);
			m_graphical.ClearAllDataAfterNew();
		}
	}
}
