/*
 * Provides one caption-and-choice row of a custom data editor: the check box shows the caption of
 * the assigned CCustomData, the drop-down list offers its GroupValues, and the selected entry is
 * written back to its Value. Assigning CustomData rebuilds the list. The edit button lets the
 * group values be changed in a dialog and then reassigns CustomData to rebuild the list again, and
 * user selections raise SelectedEvent. FirstAssign, set in the constructor and around the
 * programmatic selection, keeps that selection from raising SelectedEvent. Every delegate is
 * raised through Invoke, with exceptions shown by CMsgBox.Error.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using LanriDor.AppMon;
using LanriDor.AppMon.Entities;

namespace LanriDor.AppMon.AmAdminConsole
{
	public class CustomCaptionType2 : System.Windows.Forms.UserControl
		,ICustomCaptionType
	{
		private bool						FirstAssign ;

		public CustomDataEventHandler		CustomEvent ;
		public DeleteButtonEventHandler		DelEvent ;
		public SelectedDataEditEventHandler	SelectedEvent ;

		private CCustomData					CustData ;
		private CAgentCustomDataDlgV2 owner ;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.CheckBox chkCaption;
		private System.Windows.Forms.ComboBox cboValue;
		private System.Windows.Forms.Button btnEdit;
		/// <summary> 
		/// 필수 디자이너 변수입니다.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CustomCaptionType2()
		{
			// 이 호출은 Windows.Forms 폼 디자이너에 필요합니다.
			InitializeComponent();

			this.FirstAssign	= true ;
		}

		/// <summary> 
		/// 사용 중인 모든 리소스를 정리합니다.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// 디자이너 지원에 필요한 메서드입니다.
		/// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnEdit = new System.Windows.Forms.Button();
			this.cboValue = new System.Windows.Forms.ComboBox();
			this.chkCaption = new System.Windows.Forms.CheckBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnEdit);
			this.panel1.Controls.Add(this.cboValue);
			this.panel1.Controls.Add(this.chkCaption);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(300, 25);
			this.panel1.TabIndex = 0;
			// 
			// btnEdit
			// 
			this.btnEdit.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnEdit.Location = new System.Drawing.Point(265, 3);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(20, 20);
			this.btnEdit.TabIndex = 6;
			this.btnEdit.Text = "...";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// cboValue
			// 
			this.cboValue.BackColor = System.Drawing.Color.White;
			this.cboValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboValue.Location = new System.Drawing.Point(112, 3);
			this.cboValue.Name = "cboValue";
			this.cboValue.Size = new System.Drawing.Size(150, 21);
			this.cboValue.Sorted = true;
			this.cboValue.TabIndex = 2;
			this.cboValue.SelectedIndexChanged += new System.EventHandler(this.cboValue_SelectedIndexChanged);
			// 
			// chkCaption
			// 
			this.chkCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, (System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold), System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.chkCaption.Location = new System.Drawing.Point(10, 3);
			this.chkCaption.Name = "chkCaption";
			this.chkCaption.Size = new System.Drawing.Size(100, 20);
			this.chkCaption.TabIndex = 1;
			this.chkCaption.Text = "Caption";
			this.chkCaption.CheckedChanged += new System.EventHandler(this.chkCaption_CheckedChanged);
			// 
			// CustomCaptionType2
			// 
			this.Controls.Add(this.panel1);
			this.Name = "CustomCaptionType2";
			this.Size = new System.Drawing.Size(300, 25);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		public CCustomData CustomData {
			get { return this.CustData ; }
			set {
				this.CustData = value ;
				bool	enable_edit	= false ;

				// 값 정의에 대하여 중복 데이터(값)이 있을 수 있으므로 중복 데이터(값)을 제거하는 루틴을 추가한다.
				Hashtable	userReqMap	= new Hashtable( );
				// The map starts as the set of items already in the list. Each entry that is still
				// wanted is removed from it below, so whatever remains afterwards is stale and is
				// removed from the list.
				foreach( string val in this.cboValue.Items ) {
					if( userReqMap[val] == null )
					{
						userReqMap.Add( val, val	);
					}
				}

				if ( CustData != null ) {
					this.chkCaption.Text = CustData.Caption ;
					int		selectedIndex	= 0;
					int		indexing		= 0;

					if ( (CustData.GroupValues != null) && (CustData.GroupValues.Count > 0) ) {
						enable_edit = true ;
						this.cboValue.Enabled = true ;
						if( userReqMap["<Select Value>"] == null )
						{
							this.cboValue.Items.Add("<Select Value>");
						}
						else
						{
							userReqMap.Remove("<Select Value>");
						}

						// Group values are counted from 1 in enumeration order; a value found
						// there is selected by its text, since the list is sorted.
						indexing++;
						// Example: GroupValues holding A and B with Value B gives indexing 1 for A
						// and 2 for B, so selectedIndex is 2 and B is then looked up by its text.
						// If Value matches neither, selectedIndex stays 0 and the placeholder is
						// selected.
						foreach( string temp in CustData.GroupValues.Values ) {
							if( userReqMap[temp] == null )
							{
								this.cboValue.Items.Add(temp);
							}
							else
							{
								userReqMap.Remove( temp	);
							}

							if ( temp == CustData.Value )
							{
								selectedIndex = indexing ;
							}
							indexing++;
						}
						foreach( object temp in userReqMap.Values ) {
							this.cboValue.Items.Remove( temp );
						}
						FirstAssign = true ;
						this.cboValue.SelectedIndex	= this.cboValue.Items.IndexOf( 0 == selectedIndex ? "<Select Value>" : CustData.Value );
						// An unchanged index raises no event, so the flag is cleared here as well.
						FirstAssign = false ;
					}
				}

				// With null data or null or empty GroupValues, the list is emptied and disabled
				// instead of rebuilt.
				if ( !enable_edit ) {
					this.cboValue.Items.Clear();
					this.cboValue.Text = "";
					this.cboValue.Enabled = false;
				}
			}
		}

		public void SetOwner( CAgentCustomDataDlgV2 owner ) {
			this.owner = owner ;
		}
		/// <summary>
		/// The dialog's GroupValues are copied back however the dialog was closed. Reassigning
		/// CustomData to itself reruns the setter to rebuild the list before CustomEvent receives
		/// the caption and the new group values.
		/// </summary>
		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			if ( CustomData != null ) {
				CAgentEditGroupCustomDataDlg	el = new CAgentEditGroupCustomDataDlg();
				el.GroupValues	= this.CustomData.GroupValues ;
				el.ShowDialog(this);
				this.CustomData.GroupValues = el.GroupValues ;
				this.CustomData	= this.CustomData ;

				if ( CustomEvent != null ) {
					try {
						Invoke( CustomEvent, new object[] { this.CustomData.Caption, el.GroupValues } ) ;
					}catch( System.Exception ex ) {
						string	tempstr = ex.Message ;
						CMsgBox.Error( this, tempstr ) ;
					}
				}
			}
		}

		private void cboValue_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if ( CustomData != null ) {
				// The placeholder is stored as an empty value; a value sorted before it is kept.
				if ( this.cboValue.Text == "<Select Value>" )
					CustomData.Value = "";
				else
					CustomData.Value = this.cboValue.Text ;

				// Only a selection made after FirstAssign has been cleared reaches SelectedEvent;
				// the first change after the flag was set only updates Value and clears the flag.
				if ( FirstAssign != true ) {
					if ( SelectedEvent != null ) {
						try {
							Invoke( SelectedEvent, new object[] { this.CustomData.Caption, this.CustomData.Value } ) ;
						}catch( System.Exception ex ) {
							string	tempstr = ex.Message ;
							CMsgBox.Error( this, tempstr ) ;
						}
					}
				}
				else {
					FirstAssign = false ;
				}
			}
		}

		private void chkCaption_CheckedChanged(object sender, System.EventArgs e)
		{
			if ( DelEvent != null ) {
				try {
					Invoke( DelEvent ) ;
				}catch( System.Exception ex ) {
					string	tempstr = ex.Message ;
					CMsgBox.Error( this, tempstr ) ;
				}
			}
		}

		#region Interface
		public bool CustomChecked {
			get { return chkCaption.Checked ; }
			set { chkCaption.Checked = value ; }
		}

		public void SetValueEnable(bool Enable) {
		}
		#endregion
	}
}
