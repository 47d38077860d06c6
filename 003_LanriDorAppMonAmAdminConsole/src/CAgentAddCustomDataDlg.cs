/*
 * Collects a new custom data field's caption, type and choice values. Load copies CustomCaption
 * and CustomType into the controls. Changing the type redraws the values list and enables the list
 * only for the choice type. The "..." button hands GroupValues to CAgentEditGroupCustomDataDlg and
 * takes back what that dialog holds afterwards. OK writes the controls back into the public
 * fields, so the same fields carry the input in and the result out.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// Asks the caption, type and, for a choice field, the values of a new custom data field.
	/// The caller checks the caption.
	/// </summary>
	public class CAgentAddCustomDataDlg : System.Windows.Forms.Form
	{
		public string CustomCaption = "";
		/// <summary>
		/// Index into cboType's items, in the order Free Text, Choice; Load casts it straight to
		/// SelectedIndex, so a value outside that range throws there.
		/// </summary>
		public long CustomType = 0;
		/// <summary>
		/// Choice values, key and value the same string; null for a free-text field.
		/// </summary>
		public Hashtable GroupValues;

		private System.Windows.Forms.Label labCaption;
		private System.Windows.Forms.TextBox txtCaption;
		private System.Windows.Forms.Label labType;
		private System.Windows.Forms.ComboBox cboType;
		private System.Windows.Forms.Label labValues;
		private System.Windows.Forms.ListBox lstValues;
		private System.Windows.Forms.Button btnValues;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public CAgentAddCustomDataDlg()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labCaption = new System.Windows.Forms.Label();
			this.txtCaption = new System.Windows.Forms.TextBox();
			this.labType = new System.Windows.Forms.Label();
			this.cboType = new System.Windows.Forms.ComboBox();
			this.labValues = new System.Windows.Forms.Label();
			this.lstValues = new System.Windows.Forms.ListBox();
			this.btnValues = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labCaption
			// 
			this.labCaption.Location = new System.Drawing.Point(10, 13);
			this.labCaption.Name = "labCaption";
			this.labCaption.Size = new System.Drawing.Size(60, 16);
			this.labCaption.Text = "Caption:";
			// 
			// txtCaption
			// 
			this.txtCaption.Location = new System.Drawing.Point(75, 10);
			this.txtCaption.Name = "txtCaption";
			this.txtCaption.Size = new System.Drawing.Size(180, 20);
			this.txtCaption.TabIndex = 0;
			// 
			// labType
			// 
			this.labType.Location = new System.Drawing.Point(10, 41);
			this.labType.Name = "labType";
			this.labType.Size = new System.Drawing.Size(60, 16);
			this.labType.Text = "Type:";
			// 
			// cboType
			// 
			this.cboType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboType.Items.AddRange(new object[] { "Free Text", "Choice" });
			this.cboType.Location = new System.Drawing.Point(75, 38);
			this.cboType.Name = "cboType";
			this.cboType.Size = new System.Drawing.Size(180, 21);
			this.cboType.TabIndex = 1;
			this.cboType.SelectedIndexChanged += new System.EventHandler(this.cboType_SelectedIndexChanged);
			// 
			// labValues
			// 
			this.labValues.Location = new System.Drawing.Point(10, 69);
			this.labValues.Name = "labValues";
			this.labValues.Size = new System.Drawing.Size(60, 16);
			this.labValues.Text = "Values:";
			// 
			// lstValues
			// 
			this.lstValues.Location = new System.Drawing.Point(75, 66);
			this.lstValues.Name = "lstValues";
			this.lstValues.Size = new System.Drawing.Size(150, 95);
			this.lstValues.Sorted = true;
			this.lstValues.TabIndex = 2;
			// 
			// btnValues
			// 
			this.btnValues.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnValues.Location = new System.Drawing.Point(230, 66);
			this.btnValues.Name = "btnValues";
			this.btnValues.Size = new System.Drawing.Size(25, 25);
			this.btnValues.TabIndex = 3;
			this.btnValues.Text = "...";
			this.btnValues.Click += new System.EventHandler(this.btnValues_Click);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(99, 172);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 25);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(180, 172);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 25);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// CAgentAddCustomDataDlg
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(267, 207);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.labCaption, this.txtCaption,
																		  this.labType, this.cboType,
																		  this.labValues, this.lstValues, this.btnValues,
																		  this.btnOK, this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CAgentAddCustomDataDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Custom Data";
			this.Load += new System.EventHandler(this.CAgentAddCustomDataDlg_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void CAgentAddCustomDataDlg_Load(object sender, System.EventArgs e)
		{
			txtCaption.Text = CustomCaption;
			cboType.SelectedIndex = (int)CustomType;
			DrawValues();
		}

		private bool IsChoice()
		{
			return (int)LanriDor.AppMon.AmConsInt.CustomType.CT_CHOICE == cboType.SelectedIndex;
		}

		private void DrawValues()
		{
			lstValues.Items.Clear();
			if ( null != GroupValues )
			{
				foreach ( string value in GroupValues.Values )
					lstValues.Items.Add(value);
			}
			// With a free-text type the values stay listed but greyed; OK then drops them.
			lstValues.Enabled = IsChoice();
			btnValues.Enabled = IsChoice();
		}

		private void cboType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			DrawValues();
		}

		private void btnValues_Click(object sender, System.EventArgs e)
		{
			// The list dialog edits the values in place of GroupValues, as for an existing field.
			CAgentEditGroupCustomDataDlg dlg = new CAgentEditGroupCustomDataDlg();
			// The edit dialog's result is not checked, so whatever GroupValues it holds after
			// closing is kept, on Cancel too.
			dlg.GroupValues = GroupValues;
			dlg.ShowDialog(this);
			GroupValues = dlg.GroupValues;
			DrawValues();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			CustomCaption = txtCaption.Text;
			CustomType = cboType.SelectedIndex;
			// Values edited before switching to free text are discarded here, not when the combo
			// changes.
			if ( !IsChoice() )
				GroupValues = null;
		}
	}
}
