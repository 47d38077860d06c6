/*
 * Provides one caption-and-text row of a custom data editor. The check box shows the caption of
 * the assigned CCustomData, and the text box edits its Value in place, so typing writes straight
 * back to that object. Toggling the check box raises DelEvent through Invoke, and any exception
 * from the handler is shown with CMsgBox.Error.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using LanriDor.AppMon;
using LanriDor.AppMon.Entities;

namespace LanriDor.AppMon.AmAdminConsole
{
	public class CustomCaptionType1 : System.Windows.Forms.UserControl
		,ICustomCaptionType
	{
		public DeleteButtonEventHandler		DelEvent ;

		private CCustomData					CustData ;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.CheckBox chkCaption;
		private System.Windows.Forms.TextBox txtValue;
		private CAgentCustomDataDlgV2 owner ;
		/// <summary> 
		/// 필수 디자이너 변수입니다.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CustomCaptionType1()
		{
			// 이 호출은 Windows.Forms 폼 디자이너에 필요합니다.
			InitializeComponent();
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
			this.txtValue = new System.Windows.Forms.TextBox();
			this.chkCaption = new System.Windows.Forms.CheckBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.txtValue);
			this.panel1.Controls.Add(this.chkCaption);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(300, 25);
			this.panel1.TabIndex = 0;
			// 
			// txtValue
			// 
			this.txtValue.BackColor = System.Drawing.Color.White;
			this.txtValue.Location = new System.Drawing.Point(112, 3);
			this.txtValue.Name = "txtValue";
			this.txtValue.Size = new System.Drawing.Size(150, 20);
			this.txtValue.TabIndex = 1;
			this.txtValue.Text = "";
			this.txtValue.TextChanged += new System.EventHandler(this.txtValue_TextChanged);
			// 
			// chkCaption
			// 
			this.chkCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, (System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold), System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.chkCaption.Location = new System.Drawing.Point(10, 3);
			this.chkCaption.Name = "chkCaption";
			this.chkCaption.Size = new System.Drawing.Size(100, 20);
			this.chkCaption.TabIndex = 0;
			this.chkCaption.Text = "Caption";
			this.chkCaption.CheckedChanged += new System.EventHandler(this.chkCaption_CheckedChanged);
			// 
			// CustomCaptionType1
			// 
			this.Controls.Add(this.panel1);
			this.Name = "CustomCaptionType1";
			this.Size = new System.Drawing.Size(300, 25);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Assigning copies Caption and Value into the controls. Setting txtValue.Text fires
		/// txtValue_TextChanged, which writes the same text back because CustData is already
		/// stored. A null assignment leaves the controls showing the previous values.
		/// </summary>
		public CCustomData CustomData {
			get { return this.CustData ; }
			set {
				this.CustData = value ;
				if ( CustData != null ) {
					this.chkCaption.Text	= CustData.Caption ;
					this.txtValue.Text		= CustData.Value ;
				}
			}
		}

		public void SetOwner( CAgentCustomDataDlgV2 owner ) {
			this.owner = owner ;
		}
		private void txtValue_TextChanged(object sender, System.EventArgs e)
		{
			if ( CustomData != null )
				CustomData.Value = this.txtValue.Text ;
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
		/// <summary>
		/// Setting this to a different state fires chkCaption_CheckedChanged and so raises
		/// DelEvent, just as a user click would.
		/// </summary>
		public bool CustomChecked {
			get { return this.chkCaption.Checked ; }
			set { this.chkCaption.Checked = value ; }
		}

		public void SetValueEnable(bool Enable) {
			this.txtValue.Enabled = Enable ;
		}
		#endregion
	}
}
