/*
 * Shows, edits and saves the remote "ClientTaking" schedule. On load it asks the "ServerAdmin"
 * service for the schedule and passes itself to the query engine. The query callbacks read the
 * returned XML into the shared Task object and then into the weekly and monthly controls. OK turns
 * the controls back into Task and sends it with "set_schedule" only when its XML has changed.
 * While the status label is visible, OK and the enable checkbox stay disabled.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

using LanriDor.AppMon.Entities;
using LanriDor.AppMon.AmAdminEvent;

namespace LanriDor.AppMon.AmAdminConsole
{
	public class CClientTakingSchedDlg : System.Windows.Forms.Form, IAmQueryListener
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.PictureBox picIcon;
		private System.Windows.Forms.Label labMachineName;
		private System.Windows.Forms.Label labStatus;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox chkEnableSched;
		private System.Windows.Forms.CheckBox chkEveryWeek;
		private System.Windows.Forms.CheckBox chkEveryMonth;
		private System.Windows.Forms.ComboBox cboMonthDay;
		private System.Windows.Forms.CheckBox chkMonday;
		private System.Windows.Forms.CheckBox chkTuesday;
		private System.Windows.Forms.CheckBox chkWednesday;
		private System.Windows.Forms.CheckBox chkThursday;
		private System.Windows.Forms.CheckBox chkFriday;
		private System.Windows.Forms.CheckBox chkSaturday;
		private System.Windows.Forms.CheckBox chkSunday;

		/// <summary>
		/// QueryEngine, Server and Port are read without checks when the form loads, so they must
		/// be set before the dialog is shown.
		/// </summary>
		public IAmQueryEngine QueryEngine;
		public string Server;
		private System.Windows.Forms.DateTimePicker dtWeekTime;
		private System.Windows.Forms.DateTimePicker dtMonthTime;
		private System.Windows.Forms.GroupBox grpWeek;
		private System.Windows.Forms.GroupBox grpMonth;
		public int Port;

		private System.Windows.Forms.Button btnOK;
		private string Service = "ServerAdmin";
		/// <summary>
		/// Holds the schedule read from the server, and is rebuilt from the controls on each OK
		/// click.
		/// </summary>
		private CSchedTask Task = new CSchedTask();
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CClientTakingSchedDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Day 1 until a day is chosen or read from the schedule, so monthly runs never get day 0.
			cboMonthDay.SelectedIndex = 0;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CClientTakingSchedDlg));
			this.panel1 = new System.Windows.Forms.Panel();
			this.picIcon = new System.Windows.Forms.PictureBox();
			this.labMachineName = new System.Windows.Forms.Label();
			this.labStatus = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.dtWeekTime = new System.Windows.Forms.DateTimePicker();
			this.chkEnableSched = new System.Windows.Forms.CheckBox();
			this.chkEveryWeek = new System.Windows.Forms.CheckBox();
			this.chkEveryMonth = new System.Windows.Forms.CheckBox();
			this.cboMonthDay = new System.Windows.Forms.ComboBox();
			this.grpWeek = new System.Windows.Forms.GroupBox();
			this.chkMonday = new System.Windows.Forms.CheckBox();
			this.chkTuesday = new System.Windows.Forms.CheckBox();
			this.chkWednesday = new System.Windows.Forms.CheckBox();
			this.chkThursday = new System.Windows.Forms.CheckBox();
			this.chkFriday = new System.Windows.Forms.CheckBox();
			this.chkSaturday = new System.Windows.Forms.CheckBox();
			this.chkSunday = new System.Windows.Forms.CheckBox();
			this.grpMonth = new System.Windows.Forms.GroupBox();
			this.dtMonthTime = new System.Windows.Forms.DateTimePicker();
			this.label1 = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.grpWeek.SuspendLayout();
			this.grpMonth.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.picIcon,
																				  this.labMachineName,
																				  this.labStatus});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(302, 84);
			this.panel1.TabIndex = 8;
			// 
			// picIcon
			// 
			this.picIcon.BackColor = System.Drawing.Color.Transparent;
			this.picIcon.Image = ((System.Drawing.Image)(resources.GetObject("picIcon.Image")));
			this.picIcon.Location = new System.Drawing.Point(20, 20);
			this.picIcon.Name = "picIcon";
			this.picIcon.Size = new System.Drawing.Size(56, 50);
			this.picIcon.TabIndex = 6;
			this.picIcon.TabStop = false;
			// 
			// labMachineName
			// 
			this.labMachineName.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(222)));
			this.labMachineName.Location = new System.Drawing.Point(80, 20);
			this.labMachineName.Name = "labMachineName";
			this.labMachineName.Size = new System.Drawing.Size(292, 28);
			this.labMachineName.TabIndex = 4;
			this.labMachineName.Text = "Taking Schedule";
			// 
			// labStatus
			// 
			this.labStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.labStatus.ForeColor = System.Drawing.Color.DimGray;
			this.labStatus.Location = new System.Drawing.Point(118, 56);
			this.labStatus.Name = "labStatus";
			this.labStatus.Size = new System.Drawing.Size(176, 20);
			this.labStatus.TabIndex = 3;
			this.labStatus.Text = "...";
			this.labStatus.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(216, 312);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			// 
			// dtWeekTime
			// 
			this.dtWeekTime.CustomFormat = "hh:mm tt";
			this.dtWeekTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtWeekTime.Location = new System.Drawing.Point(124, 12);
			this.dtWeekTime.Name = "dtWeekTime";
			this.dtWeekTime.ShowUpDown = true;
			this.dtWeekTime.Size = new System.Drawing.Size(96, 20);
			this.dtWeekTime.TabIndex = 2;
			// 
			// chkEnableSched
			// 
			this.chkEnableSched.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkEnableSched.Location = new System.Drawing.Point(12, 88);
			this.chkEnableSched.Name = "chkEnableSched";
			this.chkEnableSched.Size = new System.Drawing.Size(120, 24);
			this.chkEnableSched.TabIndex = 1;
			this.chkEnableSched.Text = "Enable Schedule";
			this.chkEnableSched.Click += new System.EventHandler(this.chkEnableSched_Click);
			// 
			// chkEveryWeek
			// 
			this.chkEveryWeek.BackColor = System.Drawing.SystemColors.Control;
			this.chkEveryWeek.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkEveryWeek.Location = new System.Drawing.Point(8, 8);
			this.chkEveryWeek.Name = "chkEveryWeek";
			this.chkEveryWeek.Size = new System.Drawing.Size(116, 24);
			this.chkEveryWeek.TabIndex = 1;
			this.chkEveryWeek.Text = "Run every week at";
			this.chkEveryWeek.Click += new System.EventHandler(this.chkEveryWeek_Click);
			// 
			// chkEveryMonth
			// 
			this.chkEveryMonth.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkEveryMonth.Location = new System.Drawing.Point(8, 8);
			this.chkEveryMonth.Name = "chkEveryMonth";
			this.chkEveryMonth.Size = new System.Drawing.Size(116, 24);
			this.chkEveryMonth.TabIndex = 1;
			this.chkEveryMonth.Text = "Run every month at";
			this.chkEveryMonth.Click += new System.EventHandler(this.chkEveryMonth_Click);
			// 
			// cboMonthDay
			// 
			this.cboMonthDay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboMonthDay.Items.AddRange(new object[] {
															 "1",
															 "2",
															 "3",
															 "4",
															 "5",
															 "6",
															 "7",
															 "8",
															 "9",
															 "10",
															 "11",
															 "12",
															 "13",
															 "14",
															 "15",
															 "16",
															 "17",
															 "18",
															 "19",
															 "20",
															 "21",
															 "22",
															 "23",
															 "24",
															 "25",
															 "26",
															 "27",
															 "28",
															 "29",
															 "30",
															 "31"});
			this.cboMonthDay.Location = new System.Drawing.Point(128, 36);
			this.cboMonthDay.Name = "cboMonthDay";
			this.cboMonthDay.Size = new System.Drawing.Size(96, 21);
			this.cboMonthDay.TabIndex = 2;
			// 
			// grpWeek
			// 
			this.grpWeek.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.chkMonday,
																				  this.chkTuesday,
																				  this.chkWednesday,
																				  this.chkThursday,
																				  this.chkFriday,
																				  this.chkSaturday,
																				  this.chkSunday,
																				  this.chkEveryWeek,
																				  this.dtWeekTime});
			this.grpWeek.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.grpWeek.Location = new System.Drawing.Point(12, 120);
			this.grpWeek.Name = "grpWeek";
			this.grpWeek.Size = new System.Drawing.Size(280, 116);
			this.grpWeek.TabIndex = 3;
			this.grpWeek.TabStop = false;
			// 
			// chkMonday
			// 
			this.chkMonday.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkMonday.Location = new System.Drawing.Point(52, 44);
			this.chkMonday.Name = "chkMonday";
			this.chkMonday.Size = new System.Drawing.Size(88, 16);
			this.chkMonday.TabIndex = 2;
			this.chkMonday.Text = "Monday";
			// 
			// chkTuesday
			// 
			this.chkTuesday.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkTuesday.Location = new System.Drawing.Point(52, 60);
			this.chkTuesday.Name = "chkTuesday";
			this.chkTuesday.Size = new System.Drawing.Size(88, 16);
			this.chkTuesday.TabIndex = 3;
			this.chkTuesday.Text = "Tuesday";
			// 
			// chkWednesday
			// 
			this.chkWednesday.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkWednesday.Location = new System.Drawing.Point(52, 76);
			this.chkWednesday.Name = "chkWednesday";
			this.chkWednesday.Size = new System.Drawing.Size(88, 16);
			this.chkWednesday.TabIndex = 4;
			this.chkWednesday.Text = "Wednesday";
			// 
			// chkThursday
			// 
			this.chkThursday.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkThursday.Location = new System.Drawing.Point(156, 44);
			this.chkThursday.Name = "chkThursday";
			this.chkThursday.Size = new System.Drawing.Size(88, 16);
			this.chkThursday.TabIndex = 5;
			this.chkThursday.Text = "Thursday";
			// 
			// chkFriday
			// 
			this.chkFriday.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkFriday.Location = new System.Drawing.Point(156, 60);
			this.chkFriday.Name = "chkFriday";
			this.chkFriday.Size = new System.Drawing.Size(88, 16);
			this.chkFriday.TabIndex = 6;
			this.chkFriday.Text = "Friday";
			// 
			// chkSaturday
			// 
			this.chkSaturday.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkSaturday.Location = new System.Drawing.Point(156, 76);
			this.chkSaturday.Name = "chkSaturday";
			this.chkSaturday.Size = new System.Drawing.Size(88, 16);
			this.chkSaturday.TabIndex = 7;
			this.chkSaturday.Text = "Saturday";
			// 
			// chkSunday
			// 
			this.chkSunday.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkSunday.Location = new System.Drawing.Point(156, 92);
			this.chkSunday.Name = "chkSunday";
			this.chkSunday.Size = new System.Drawing.Size(88, 16);
			this.chkSunday.TabIndex = 8;
			this.chkSunday.Text = "Sunday";
			// 
			// grpMonth
			// 
			this.grpMonth.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.dtMonthTime,
																				   this.chkEveryMonth,
																				   this.cboMonthDay,
																				   this.label1});
			this.grpMonth.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.grpMonth.Location = new System.Drawing.Point(12, 236);
			this.grpMonth.Name = "grpMonth";
			this.grpMonth.Size = new System.Drawing.Size(280, 68);
			this.grpMonth.TabIndex = 4;
			this.grpMonth.TabStop = false;
			// 
			// dtMonthTime
			// 
			this.dtMonthTime.CustomFormat = "hh:mm tt";
			this.dtMonthTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtMonthTime.Location = new System.Drawing.Point(128, 12);
			this.dtMonthTime.Name = "dtMonthTime";
			this.dtMonthTime.ShowUpDown = true;
			this.dtMonthTime.Size = new System.Drawing.Size(96, 20);
			this.dtMonthTime.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(36, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 16);
			this.label1.TabIndex = 16;
			this.label1.Text = "Day";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// btnOK
			// 
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(136, 312);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// CClientTakingSchedDlg
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(302, 340);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnOK,
																		  this.grpWeek,
																		  this.chkEnableSched,
																		  this.btnCancel,
																		  this.panel1,
																		  this.grpMonth});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CClientTakingSchedDlg";
			this.ShowInTaskbar = false;
			this.Text = "Client Taking Schedule";
			this.Load += new System.EventHandler(this.CClientTakingSchedDlg_Load);
			this.panel1.ResumeLayout(false);
			this.grpWeek.ResumeLayout(false);
			this.grpMonth.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region IAmQueryListener Members

		/// <summary>
		/// Shows the service's message and hides the status label, so UpdateCommandUI re-enables OK
		/// and the enable checkbox.
		/// </summary>
		public void QueryError(object sender, CAmEventArgs ea)
		{
			string message = (string) ea.Data["message"];
			
			CMsgBox.Error(this, message);
			
			labStatus.Visible = false;
			UpdateCommandUI();
		}

		public void QueryStart(object sender, CAmEventArgs ea)
		{
			string function = (string) ea.Data["@function"];

			// Any function other than "get_schedule" is shown as "Processing...".
			if ("get_schedule" == function)
			{
				labStatus.Text = "Querying...";
			}
			else
			{
				labStatus.Text = "Processing...";
			}
			labStatus.Visible = true;
			UpdateCommandUI();
		}

		public void QueryProgress(object sender, CAmEventArgs ea)
		{
		}

		public void QueryResult(object sender, CAmEventArgs ea)
		{
			// Hidden first so that the UpdateCommandUI call at the end re-enables OK.
			labStatus.Visible = false;
			string function = (string) ea.Data["@function"];
			
			// Any exception from parsing or applying the result is ignored and the controls keep
			// their current values, but UpdateCommandUI still runs.
			try
			{
				if ("get_schedule" == function)
				{
					string strData = (string) ea.Data["data"];
					XmlDocument xdoc = new XmlDocument();
					xdoc.LoadXml(strData);
					// Only the task named ClientTaking is used; if it is absent or FromXml returns
					// false, the controls are left unchanged.
					XmlNode xFunc = xdoc.SelectSingleNode("/details/function/task[@name='ClientTaking']");
                    
					if (xFunc != null && Task.FromXml(xFunc))
					{
						CSchedTaskToControls();
					}
				}
				if ("set_schedule" == function)
				{
					CMsgBox.Inform(this, "Setting schedule succeeds.");
					this.Close();
				}
			}
			catch
			{
			}
			UpdateCommandUI();
		}

		#endregion

		/// <summary>
		/// The group boxes follow the enable checkbox, and each option's inner controls follow
		/// their own checkbox.
		/// </summary>
		private void UpdateCommandUI()
		{
			grpWeek.Enabled = chkEnableSched.Checked;
			grpMonth.Enabled = chkEnableSched.Checked;

			dtWeekTime.Enabled = chkEveryWeek.Checked;
			chkMonday.Enabled = chkEveryWeek.Checked;
			chkTuesday.Enabled = chkEveryWeek.Checked;
			chkWednesday.Enabled = chkEveryWeek.Checked;
			chkThursday.Enabled = chkEveryWeek.Checked;
			chkFriday.Enabled = chkEveryWeek.Checked;
			chkSaturday.Enabled = chkEveryWeek.Checked;
			chkSunday.Enabled = chkEveryWeek.Checked;

			dtMonthTime.Enabled = chkEveryMonth.Checked;
			cboMonthDay.Enabled = chkEveryMonth.Checked;
			
			btnOK.Enabled = !labStatus.Visible;
			chkEnableSched.Enabled = !labStatus.Visible;
		}

		private void CSchedTaskToControls()
		{
			// An option counts as on when Task has at least one entry of that kind; the schedule
			// counts as enabled when either option is on.
			chkEveryWeek.Checked = Task.Weekly.Count > 0;
			chkEveryMonth.Checked = Task.Monthly.Count > 0;
			chkEnableSched.Checked = (chkEveryMonth.Checked || chkEveryWeek.Checked);

			chkSunday.Checked = false;
			chkMonday.Checked = false;
			chkTuesday.Checked = false;
			chkWednesday.Checked = false;
			chkThursday.Checked = false;
			chkFriday.Checked = false;
			chkSaturday.Checked = false;

			string hhmm = null;
			
			try
			{
				foreach (CSchedTask.SWeekly week in Task.Weekly)
				{
					// All days share one time, taken from the first weekly entry; for example,
					// Hour 9 and Minute 5 become "9:5" before conversion.
					if (hhmm == null)
						hhmm = string.Format("{0}:{1}", week.Hour, week.Minute);
						
					// Weekday 0 is Sunday through 6 Saturday; any other value checks no box.
					switch (week.Weekday)
					{
						case 0:
							chkSunday.Checked = true;
							break;
						case 1:
							chkMonday.Checked = true;
							break;
						case 2:
							chkTuesday.Checked = true;
							break;
						case 3:
							chkWednesday.Checked = true;
							break;
						case 4:
							chkThursday.Checked = true;
							break;
						case 5:
							chkFriday.Checked = true;
							break;
						case 6:
							chkSaturday.Checked = true;
							break;
					}
				}

				if (hhmm != null)
					dtWeekTime.Value = Convert.ToDateTime(hhmm);
			}
			catch
			{
				// A failed time conversion turns the weekly option off, but any day boxes already
				// checked stay checked.
				chkEveryWeek.Checked = false;
			}

			if (chkEveryMonth.Checked)
			{
				try
				{
					// Only the first monthly entry is read; day 1 to 31 maps to list index 0 to
					// 30, and an index outside the list throws and turns the monthly option off.
					CSchedTask.SMonthly month = (CSchedTask.SMonthly) Task.Monthly[0];
					dtMonthTime.Value = Convert.ToDateTime(string.Format("{0}:{1}", month.Hour, month.Minute));
					cboMonthDay.SelectedIndex = month.Day - 1;
				}
				catch
				{
					chkEveryMonth.Checked = false;
				}
			}
		}

		/// <summary>
		/// Rebuilds Task from the controls and returns true only if its XML differs from the XML it
		/// had before.
		/// </summary>
		private bool ControlsToCSchedTask()
		{
			Task.FunctionName = "create_job";
			Task.ModuleName = "ClientMonSvr";
			Task.Parameters = "<parameters><param name='jobname' value='client_taking'/></parameters>";
			Task.TaskName = "ClientTaking";
			// The snapshot is taken after the fixed fields are set, so only schedule entries can
			// make the two XML strings differ.
			string oldXml = Task.ToXml();

			// Cleared first, so unchecked options and a disabled schedule leave no old entries
			// behind.
			Task.ResetSchedule();

			if (chkEnableSched.Checked)
			{
                if (chkEveryWeek.Checked)
				{
					int h = dtWeekTime.Value.Hour;
					int m = dtWeekTime.Value.Minute;

					if (chkSunday.Checked)
						Task.AddWeekly(h, m, 0);
					if (chkMonday.Checked)
						Task.AddWeekly(h, m, 1);
					if (chkTuesday.Checked)
						Task.AddWeekly(h, m, 2);
					if (chkWednesday.Checked)
						Task.AddWeekly(h, m, 3);
					if (chkThursday.Checked)
						Task.AddWeekly(h, m, 4);
					if (chkFriday.Checked)
						Task.AddWeekly(h, m, 5);
					if (chkSaturday.Checked)
						Task.AddWeekly(h, m, 6);
				}

				if (chkEveryMonth.Checked)
				{
					int h = dtMonthTime.Value.Hour;
					int m = dtMonthTime.Value.Minute;
					int d = cboMonthDay.SelectedIndex + 1;
					
					// One entry is added for each of the 12 months with the same day and time; for
					// example, day index 14 gives day 15 in months 1 to 12.
					for (int M = 1; M <= 12; M++)
						Task.AddMonthly(h, m, d, M);
				}
			}

			return (oldXml != Task.ToXml());
		}
		
		private void CClientTakingSchedDlg_Load(object sender, System.EventArgs e)
		{
			string parameters = "<parameters>";
			parameters += "<param name='taskname' value='ClientTaking'/>";
			parameters += "</parameters>";

			// Requests the stored schedule; the reply arrives through QueryStart, QueryResult or
			// QueryError.
			QueryEngine.CallServiceFunction(this, Server, Port, Service, "get_schedule", parameters, null, true);
		}

		/// <summary>
		/// Each checkbox click only recomputes which controls are enabled.
		/// </summary>
		private void chkEnableSched_Click(object sender, System.EventArgs e)
		{
			UpdateCommandUI();
		}

		private void chkEveryWeek_Click(object sender, System.EventArgs e)
		{
			UpdateCommandUI();
		}

		private void chkEveryMonth_Click(object sender, System.EventArgs e)
		{
			UpdateCommandUI();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// If nothing changed, the dialog closes without calling the service.
			if ( ControlsToCSchedTask() )
			{
				// Task's XML is placed inside the param element as child content, not in its value
				// attribute.
				string parameters = "<parameters><param name='task' value='inner xml'>";
				parameters += Task.ToXml();
				parameters += "</param></parameters>";

				QueryEngine.CallServiceFunction(this, Server, Port, Service, "set_schedule", parameters, null, true);
			}
			else
			{
				this.Close();
			}
		}
	}
}
