/*
 * A Windows Forms base view that receives query engine callbacks through IAmQueryListener, moves
 * each one onto the form's UI thread with Invoke, and passes it to a virtual handler that
 * subclasses override. Results are routed by the "@function" entry of the event data, either to
 * the function list handler or to the general call result handler. The header icon, the two labels
 * and the status bar are reached through protected properties, and both labels are cleared when
 * the form loads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using LanriDor.AppMon;
using LanriDor.AppMon.AmAdminEvent;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// Summary description for CAmConsoleView.
	/// </summary>
	public class CAmConsoleView : System.Windows.Forms.Form, IAmQueryListener
		{

		/// <summary>
		/// Built once in the constructor and passed to Invoke, so that each callback runs its
		/// matching On... handler on the thread that owns the form.
		/// </summary>
		protected AmAdminEventHandler ThreadGate_QueryError;
		protected AmAdminEventHandler ThreadGate_QueryStart;
		protected AmAdminEventHandler ThreadGate_QueryProgress;
		protected AmAdminEventHandler ThreadGate_QueryResult;
		
		public IAmQueryEngine QueryEngine;
		public String ViewName;
		public String Server;
		public int Port;
		public String Service;
		
		private System.Windows.Forms.PictureBox picIcon;
		private System.Windows.Forms.Label labBigText;
		private System.Windows.Forms.Panel panelGrey;
		private System.Windows.Forms.Panel panelWhite;
		private System.Windows.Forms.StatusBar StatusBar;
		private System.Windows.Forms.Label labSmallText;



		private System.ComponentModel.Container components = null;
		

		public CAmConsoleView()
			{
			ThreadGate_QueryError = new AmAdminEventHandler(this.OnQueryError);
			ThreadGate_QueryStart = new AmAdminEventHandler(this.OnQueryStart);
			ThreadGate_QueryProgress = new AmAdminEventHandler(this.OnQueryProgress);
			ThreadGate_QueryResult = new AmAdminEventHandler(this.OnQueryResult);
			InitializeComponent();
			}

		
		protected override void Dispose( bool disposing )
			{
			if (disposing)
				{
				if (components != null)
					{
					components.Dispose();
					}
				}
			base.Dispose( disposing );
			}

		#region Windows Form Designer generated code
		private void InitializeComponent()
			{	
			 this.StatusBar = new System.Windows.Forms.StatusBar();
			 this.panelGrey = new System.Windows.Forms.Panel();
			 this.picIcon = new System.Windows.Forms.PictureBox();
			 this.panelWhite = new System.Windows.Forms.Panel();
			 this.labBigText = new System.Windows.Forms.Label();
			 this.labSmallText = new System.Windows.Forms.Label();
			 this.panelGrey.SuspendLayout();
			 this.SuspendLayout();
			 //
			 // StatusBar
			 //
			 this.StatusBar.Location = new System.Drawing.Point(0, 298);
			 this.StatusBar.Name = "StatusBar";
			 this.StatusBar.Size = new System.Drawing.Size(574, 16);
			 this.StatusBar.TabIndex = 3;
			 //
			 // panelGrey
			 //
			 this.panelGrey.BackColor = System.Drawing.Color.White;
			 this.panelGrey.Controls.Add(this.picIcon);
			 this.panelGrey.Controls.Add(this.panelWhite);
			 this.panelGrey.Controls.Add(this.labBigText);
			 this.panelGrey.Controls.Add(this.labSmallText);
			 this.panelGrey.Dock = System.Windows.Forms.DockStyle.Top;
			 this.panelGrey.Location = new System.Drawing.Point(0, 0);
			 this.panelGrey.Name = "panelGrey";
			 this.panelGrey.Size = new System.Drawing.Size(574, 75);
			 this.panelGrey.TabIndex = 4;
			 //
			 // picIcon
			 //
			 this.picIcon.BackColor = System.Drawing.Color.Transparent;
			 this.picIcon.Location = new System.Drawing.Point(8, 8);
			 this.picIcon.Name = "picIcon";
			 this.picIcon.Size = new System.Drawing.Size(56, 50);
			 this.picIcon.TabIndex = 8;
			 this.picIcon.TabStop = false;
			 //
			 // panelWhite
			 //
			 this.panelWhite.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			 this.panelWhite.Location = new System.Drawing.Point(-16, 64);
			 this.panelWhite.Name = "panelWhite";
			 this.panelWhite.Size = new System.Drawing.Size(2024, 96);
			 this.panelWhite.TabIndex = 1;
			 //
			 // labBigText
			 //
			 this.labBigText.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, 
GraphicsUnit.Point, ((System.Byte)(222)));
			 this.labBigText.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			 this.labBigText.Location = new System.Drawing.Point(60, 8);
			 this.labBigText.Name = "labBigText";
			 this.labBigText.Size = new System.Drawing.Size(476, 24);
			 this.labBigText.TabIndex = 0;
			 this.labBigText.Text = "Label Big Text";
			 //
			 // labSmallText
			 //
			 this.labSmallText.ForeColor = System.Drawing.Color.Gray;
			 this.labSmallText.Location = new System.Drawing.Point(68, 32);
			 this.labSmallText.Name = "labSmallText";
			 this.labSmallText.Size = new System.Drawing.Size(468, 16);
			 this.labSmallText.TabIndex = 2;
			 this.labSmallText.Text = "Label Small Text";
			 //
			 // CAmConsoleView
			 //
			 this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			 this.ClientSize = new System.Drawing.Size(574, 314);
			 this.Controls.Add(this.panelGrey);
			 this.Controls.Add(this.StatusBar);
			 this.Name = "CAmConsoleView";
			 this.ShowInTaskbar = false;
			 this.Text = "AmConsoleView";
			 this.TransparencyKey = System.Drawing.Color.Transparent;
			 this.Load += new System.EventHandler(this.CAmConsoleView_Load);
			 this.panelGrey.ResumeLayout(false);
			 this.ResumeLayout(false);

			}
		#endregion

		
		/// <summary>
		/// Wrappers that let subclasses set the header and status text without touching the
		/// controls; like any control access, they belong on the UI thread.
		/// </summary>
		protected string TextLabelBig{
			get{
				return labBigText.Text;
			}
			set{
				labBigText.Text = value;		
			}
		}
		
		protected string TextLabelSmall{
			get{
			 return labSmallText.Text;
			}
			set{
				labSmallText.Text = value;
			}
		}
			
		protected string TextStatusBar{
			get{
				return StatusBar.Text;
			}
			set{
				StatusBar.Text = value;
			}
		}
		
		protected System.Drawing.Image ImageIcon{
			get{
				return picIcon.Image;
			}
			set{
				picIcon.Image = value;
			}
		}
		
		
		#region IAmQueryListener Members
		public void QueryError( object sender, CAmEventArgs ea )
		{
			try{
				// Invoke blocks the engine's thread until the handler returns on the UI thread;
				// any exception from Invoke or from the handler is discarded here, so the caller
				// never sees it.
				Invoke(ThreadGate_QueryError, new object[]{ sender, ea } );
				
			}catch{}
		}
		
		public void QueryStart( object sender, CAmEventArgs ea )
		{
			try{
				Invoke(ThreadGate_QueryStart, new object[]{ sender, ea } );
				
			}catch{}
		}

		public void QueryProgress( object sender, CAmEventArgs ea )
		{
			try{
				Invoke(ThreadGate_QueryProgress, new object[]{ sender, ea } );
				
			}catch{}
		}
		
		public void QueryResult( object sender, CAmEventArgs ea )
		{
			try{
				Invoke(ThreadGate_QueryResult, new object[]{ sender, ea } );
				
			}catch{}
		}

		//------------------------------------------------------------------------------

		protected virtual void OnQueryResult( object sender, CAmEventArgs ea )
		{
			// A value that is not a string makes this cast throw; a null value fails the
			// comparison below and goes to FunctionCallResult.
			string functionName = (string)ea.Data["@function"];
			
			if("get_function_list" == functionName)
				{
				FunctionListResult(sender , ea);
				}else{
				FunctionCallResult(sender, ea);
				}
		}
		
		/// <summary>
		/// Empty hooks that subclasses override; they run on the UI thread.
		/// </summary>
		protected virtual void OnQueryStart( object sender, CAmEventArgs ea )
		{
			// dummy code, override it
		}
		
		protected virtual void OnQueryProgress( object sender, CAmEventArgs ea )
		{
			// dummy code, override it
		}
		
		protected virtual void OnQueryError( object sender, CAmEventArgs ea )
		{
			// dummy code, override it
		}
		
		protected virtual void FunctionListResult( object sender, CAmEventArgs ea ){
			// dummy code, override it
		}
		
		protected virtual void FunctionCallResult( object sender, CAmEventArgs ea ){
			// dummy code, override it
		}
		
		protected virtual void LetterReply( object sender, CAmEventArgs ea )
		{
			// dummy code, override it
		}
		#endregion

		/// <summary>
		/// Clears the designer's placeholder texts, so a subclass that never sets them shows a
		/// blank header.
		/// </summary>
		private void CAmConsoleView_Load(object sender, System.EventArgs e)
		{
			TextLabelBig	= "";
			TextLabelSmall	= "";
		}

		} // CAmConsoleView
} // namespace LanriDor.AppMon.AmAdminConsole
