namespace VisionLaunch
{
	/// <summary>
	/// This class just contains string constants to be used as 
	/// message IDs in all the UI.
	/// </summary>
	internal static class MessageID
	{
		/// <summary>
		/// Keys passed to MT.LU; dialogs use them by literal string, so renaming an entry here does
		/// not update those callers.
		/// </summary>
		public static readonly string[] m_ID = { "MNU_E_POP",
												"MNU_E_CLOSE",
												"MNU_S_POP",
												"MNU_S_REMOVE",
												"MNU_S_INSTALL",	
												"DLG_INST_TITLE",
												"DLG_INST_S1",
												"DLG_INST_S2",
												"DLG_INST_S3",
												"DLG_REM_TITLE",
												"DLG_REM_S1",
												"DLG_REM_S2",
												"DLG_REM_S3",
												"DLG_USB_S1",
												"DLG_APP_S1",
												"DLG_PASS_S1",
												"DLG_ERR_S1",
												"DLG_ERR_S2",
												"DLG_WEB_S1",
		};
	}	
}
