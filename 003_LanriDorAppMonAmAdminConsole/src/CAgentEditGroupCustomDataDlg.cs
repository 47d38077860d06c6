/*
 * A dialog for editing a list of strings held in the public GroupValues hashtable, where each
 * string is stored as both key and value. On load, DrawValueList fills the list view from the
 * table. Add and Edit lay a hidden text box over the chosen row, and leaving that box commits the
 * text, removes the row or rejects a duplicate. UpdateCustomList then rebuilds GroupValues from
 * the rows. The AddClick and EditClick flags record which in-place edit is pending, and
 * UpdateCommandUI uses them to enable or disable the buttons.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace LanriDor.AppMon.AmAdminConsole
{
	public class CAgentEditGroupCustomDataDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ListView lstValue;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.ColumnHeader columnValue;
		/// <summary>
		/// True while the text box edits a newly added blank row; txtValue_Leave uses it to discard
		/// that row if its text turns out to be a duplicate.
		/// </summary>
		private bool AddClick;
		private bool EditClick;
		private System.Windows.Forms.TextBox txtValue;
		/// <summary>
		/// Replaced with a new Hashtable by UpdateCustomList after every change, so a reference
		/// taken earlier does not see later edits.
		/// </summary>
		public Hashtable GroupValues;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CAgentEditGroupCustomDataDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lstValue = new System.Windows.Forms.ListView();
			this.columnValue = new System.Windows.Forms.ColumnHeader();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnClose = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnEdit = new System.Windows.Forms.Button();
			this.btnAdd = new System.Windows.Forms.Button();
			this.txtValue = new System.Windows.Forms.TextBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// lstValue
			// 
			this.lstValue.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					   this.columnValue});
			this.lstValue.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstValue.FullRowSelect = true;
			this.lstValue.GridLines = true;
			this.lstValue.HideSelection = false;
			this.lstValue.Location = new System.Drawing.Point(0, 0);
			this.lstValue.MultiSelect = false;
			this.lstValue.Name = "lstValue";
			this.lstValue.Size = new System.Drawing.Size(242, 234);
			this.lstValue.TabIndex = 0;
			this.lstValue.View = System.Windows.Forms.View.Details;
			this.lstValue.DoubleClick += new System.EventHandler(this.lstValue_DoubleClick);
			this.lstValue.SelectedIndexChanged += new System.EventHandler(this.lstValue_SelectedIndexChanged);
			// 
			// columnValue
			// 
			this.columnValue.Text = "Value";
			this.columnValue.Width = 216;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Gainsboro;
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.btnClose,
																				 this.btnDelete,
																				 this.btnEdit,
																				 this.btnAdd});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 234);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(242, 32);
			this.panel1.TabIndex = 1;
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnClose.Location = new System.Drawing.Point(185, 6);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(50, 20);
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "Close";
			// 
			// btnDelete
			// 
			this.btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnDelete.Location = new System.Drawing.Point(117, 6);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(50, 20);
			this.btnDelete.TabIndex = 2;
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnEdit
			// 
			this.btnEdit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnEdit.Location = new System.Drawing.Point(61, 6);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(50, 20);
			this.btnEdit.TabIndex = 1;
			this.btnEdit.Text = "Edit";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnAdd.Location = new System.Drawing.Point(5, 6);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(50, 20);
			this.btnAdd.TabIndex = 0;
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// txtValue
			// 
			this.txtValue.Location = new System.Drawing.Point(48, 88);
			this.txtValue.Name = "txtValue";
			this.txtValue.TabIndex = 2;
			this.txtValue.Text = "textBox1";
			this.txtValue.Visible = false;
			this.txtValue.Leave += new System.EventHandler(this.txtValue_Leave);
			// 
			// CAgentEditGroupCustomDataDlg
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(242, 266);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.txtValue,
																		  this.lstValue,
																		  this.panel1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CAgentEditGroupCustomDataDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Custom Data List";
			this.Load += new System.EventHandler(this.CAgentEditCustomDataListDlg_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void DrawValueList()
		{
			// A null table is treated as empty, so the dialog can open with no values.
			if(GroupValues==null) GroupValues = new Hashtable();

			SuspendLayout();
			lstValue.Items.Clear();
			ListViewItem item;
			foreach(string name in GroupValues.Values) 
			{
				if(name==null) continue;
				// Empty and single-space strings are skipped, the same texts txtValue_Leave treats
				// as empty.
				if(name=="" || name==" ") continue;
					
				item = new ListViewItem(new string[] {name}, 0);
				item.Tag = name;
				lstValue.Items.Add(item);
			}
			if (lstValue.Items.Count>0) 
			{
				// Selecting the first row lets UpdateCommandUI enable Edit and Delete.
				lstValue.Items[0].Selected = true;
			}
			lstValue.Select();
			ResumeLayout();
			UpdateCommandUI();
		}

		private void CAgentEditCustomDataListDlg_Load(object sender, System.EventArgs e)
		{
			DrawValueList();
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			// The blank row is added before measuring, so GetItemRect can give the text box that
			// row's position and size.
			ListViewItem item = new ListViewItem();
			lstValue.Items.Add(item);
			item.Selected = true;
			if (lstValue.SelectedIndices==null) return;			
			int selectedIndex = 0;
			if (lstValue.SelectedIndices.Count>0)
				selectedIndex = lstValue.SelectedIndices[0];
			else {
				return;
			}
			Rectangle rect = lstValue.GetItemRect(selectedIndex);
			txtValue.Text = "";
			txtValue.Location = new Point(rect.X, rect.Y);
			txtValue.Width = rect.Width + 2;
			txtValue.Height = rect.Height;
			txtValue.Visible = true;
			AddClick = true;
			EditClick = false;
			UpdateCommandUI();
			txtValue.Select();
		}

		private void txtValue_Leave(object sender, System.EventArgs e)
		{
			// An empty or single-space text removes the selected row, even when it was an existing
			// value being edited.
			ListViewItem item = null;
			// if there is no items return
			if (lstValue.Items.Count<=0) return;
			// get selected item
			if (lstValue.SelectedItems!=null && lstValue.SelectedItems.Count>0) item = lstValue.SelectedItems[0];
			// if there is no selected items return
			if (item==null) return;

			// check item value
			if (txtValue.Text=="" || txtValue.Text==" ") 
			{
				lstValue.Items.Remove(item);
			}
			else 
			{
				bool Duplicate = false;
				foreach(ListViewItem eachitem in lstValue.Items) 
				{
					
					// The check ignores case, so typing "Alpha" when "alpha" exists counts as a
					// duplicate. The row being edited is skipped by index, so saving it unchanged
					// is not flagged.
					if (eachitem.Index!=item.Index && eachitem.SubItems[0].Text.ToLower()==txtValue.Text.ToLower()) 
					{
						Duplicate = true;
						break;
					}
				}
				
				// if there is a duplicated item
				if (Duplicate) 
				{
					CMsgBox.Error(this, "Duplicated value."); 
					// A rejected new row is removed, while a rejected edit keeps the row's old
					// text because the assignment below is skipped.
					if (AddClick) 
					{
						lstValue.Items.Remove(item);				
					}

				}else 
				{
					item.SubItems[0].Text = txtValue.Text;	
				}
			}

			txtValue.Visible = false;
			// The flags are cleared only after the table is rebuilt, and UpdateCommandUI then
			// re-enables the buttons.
			UpdateCustomList();
			AddClick = false;
			EditClick = false;
			UpdateCommandUI();
		}

		private void UpdateCustomList()
		{
			{
				GroupValues = new Hashtable();
				for(int i = 0; i < lstValue.Items.Count; i++)
				{
					ListViewItem item = lstValue.Items[i];
					string value = item.SubItems[0].Text;
					// A text already present as a key is not added again, so the table holds each
					// exact-case text once.
					if (GroupValues[value]==null) GroupValues.Add(value, value);
				}
			}
		}

		private void lstValue_DoubleClick(object sender, System.EventArgs e)
		{
			// Double-clicking reuses the Edit handler, which ignores its sender and event
			// arguments.
			btnEdit_Click(null, null);
		}

		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			ListViewItem item = null;
			// if there is no items return
			if (lstValue.Items.Count<=0) return;
			if (lstValue.SelectedIndices==null) return;
			int selectedIndex = 0;
			if (lstValue.SelectedIndices.Count>0) 
				selectedIndex = lstValue.SelectedIndices[0];
			else return;
			item = lstValue.Items[selectedIndex];
			if (item==null) return;

			Rectangle rect = lstValue.GetItemRect(selectedIndex);
			txtValue.Text = item.SubItems[0].Text;
			txtValue.Location = new Point(rect.X, rect.Y);
			txtValue.Width = rect.Width + 2;
			txtValue.Height = rect.Height;
			txtValue.Visible = true;
			AddClick = false;
			EditClick = true;
			UpdateCommandUI();
			txtValue.Select();
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			ListViewItem item = null;
			// if there is no items return
			if (lstValue.Items.Count<=0) return;
			// get selected item
			if (lstValue.SelectedItems!=null && lstValue.SelectedItems.Count>0) item = lstValue.SelectedItems[0];
			// if there is no selected items return
			if (item==null) return;
			
			lstValue.Items.Remove(item);			
			UpdateCustomList();
			UpdateCommandUI();
		}

		private void UpdateCommandUI()
		{
			btnAdd.Enabled = true;
			btnEdit.Enabled = true;
			btnDelete.Enabled = true;

			if (lstValue.SelectedItems.Count<=0) 
			{
				btnEdit.Enabled = false;
				btnDelete.Enabled = false;
			}
			
			// While an add is pending only Add stays enabled, and the early return skips the
			// EditClick check.
			if (AddClick) 
			{
				btnEdit.Enabled = false;
				btnDelete.Enabled = false;
				return;
			}
			
			if (EditClick) 
			{
				// While an edit is pending all three buttons are disabled until the text box loses
				// focus.
				btnAdd.Enabled = false;
				btnEdit.Enabled = false;
				btnDelete.Enabled = false;
			}
		}

		private void lstValue_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateCommandUI();
		}
	}
}
