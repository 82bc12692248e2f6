/*
 * Shows a fixed-size dialog with a checked list of channel names and their starting check states,
 * and reports each later check change through ChannelChanged. A populating flag is set during
 * construction so that the initial checks raise no events. Selecting a different item toggles its
 * check, and the resulting ItemCheck raises the event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using JalreNex;

namespace EasySense_Software
{
	public class DialogChannelSelection : MIRORIA_Dialog
	{

		#region Variables

		private System.ComponentModel.IContainer components;
		private CheckedListBox checkedListBox1;
		private Boolean m_bPopulating;
		private Int32 m_nOldSel;

		#endregion

		#region Delegates and Events

		public delegate void ChannelChangedEventHandler( Object sender, EventArgsGeneralUse e );
		public event ChannelChangedEventHandler ChannelChanged;

		#endregion


		#region Dispose

		protected override void Dispose( Boolean disposing )
		{

			if ( disposing && ( this.components != null ) )
			{
				this.components.Dispose();
			}

			base.Dispose ( disposing );

		}



		#endregion

		#region Initialization Code

		private void InitializeComponent()
		{
			this.checkedListBox1 = new CheckedListBox();
			this.SuspendLayout();
			// 
			// checkedListBox1
			// 
			this.checkedListBox1.Location = new Point( 8, 8 );
			this.checkedListBox1.Name = "checkedListBox1";
			this.checkedListBox1.Size = new Size( 224, 154 );
			this.checkedListBox1.TabIndex = 5;
			this.checkedListBox1.SelectedIndexChanged += new System.EventHandler( this.checkedListBox1_SelectedIndexChanged );
			this.checkedListBox1.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler( this.checkedListBox1_ItemCheck );
			// 
			// DialogChannelSelection
			// 
			this.AutoScaleDimensions = new SizeF( 6F, 13F );
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size( 242, 168 );
			this.Controls.Add( this.checkedListBox1 );
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DialogChannelSelection";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Channel Selection";
			this.ResumeLayout ( false );

		}

		#endregion

		#region Constructor

		/// <summary>
		/// Both arrays are read by the same index, so abNames must be at least as long as
		/// astrNames.
		/// </summary>
		public DialogChannelSelection( String[] astrNames, Boolean[] abNames )
		{
			
			// Items added as checked fire ItemCheck, which returns early while this flag is set.
			m_bPopulating = true;

			InitializeComponent();
			
			base.SetLanguageOverride( new MIRORIA_Dialog.MessageSetting[]{ new MIRORIA_Dialog.MessageSetting( this, "DLG_CS_TITLE" ) } );

			for ( Int32 nIndex = 0; nIndex < astrNames.Length; nIndex++ )
			{
				this.checkedListBox1.Items.Add( astrNames[nIndex], abNames[nIndex] );
			}

			m_bPopulating = false;
			// Starting at -1 makes the first selection of any item toggle it.
			m_nOldSel = -1;

		}

		#endregion

		#region Interface Event Handlers

		private void checkedListBox1_ItemCheck(System.Object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{

			if ( m_bPopulating )
				return;

			EventArgsGeneralUse e1 = new EventArgsGeneralUse();
			// The event carries the item index and 1 or 0 for the new state; unchecking item 2
			// sends nP0=2, nP1=0.
			e1.nP0 = e.Index;
			if ( e.NewValue == CheckState.Checked )
				e1.nP1 = 1;
			else
				e1.nP1 = 0;

			if ( ChannelChanged != null )
				ChannelChanged( this, e1 );
			
		}
		
		private void checkedListBox1_SelectedIndexChanged(System.Object sender, System.EventArgs e)
		{

			// Selecting a different item toggles its check state
			Int32 nCurr = this.checkedListBox1.SelectedIndex;
			// Reselecting the same item does nothing, so only moving to another item toggles a
			// check.
			if ( nCurr != m_nOldSel )
			{
				if ( checkedListBox1.GetItemChecked( nCurr ) )
					this.checkedListBox1.SetItemCheckState( nCurr, CheckState.Unchecked );
				else
					this.checkedListBox1.SetItemCheckState( nCurr, CheckState.Checked );
			}
			m_nOldSel = nCurr;

		}

		#endregion


	}
}
