/*
 * Shows a busy indicator on another form: the designer-built panel is moved onto the parent form,
 * centred, and animated by a timer. StartProcess sets the texts, starts the 75 ms timer and
 * attaches the panel to the parent. Each tick redraws the spinner rotated a further 10 degrees
 * over its background and pulses the header text's gray shade. StopProcess stops the timer and
 * detaches the panel again.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace LanriDor.AppMon.AmAdminConsole
{
	public class ClientMonProgressBar : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Form TheParentForm;
        private int X;
        private int Y;
        private Bitmap PSpin;
        private Bitmap PBackground;
        private bool HasStart = false;
        private int ColorDif = 20;
        private float angle = 360f;
        private int iAngle = 0;

        private System.Windows.Forms.Timer HeaderTimer;
        public System.Windows.Forms.Panel panelProcess;
        private System.Windows.Forms.Panel panelLoad;
        private System.Windows.Forms.Panel panelText;
        private System.Windows.Forms.Panel panelSpin;
        private System.Windows.Forms.Label lblHeaderText;
        private System.Windows.Forms.Label lblProgressText;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

		public ClientMonProgressBar(System.Windows.Forms.Form TheParentForm)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            this.TheParentForm = TheParentForm;
            // The centre is computed once from the parent's size at construction, so later resizes
            // of the parent do not move the panel; e.g. a parent of 800x600 with the 250x250 panel
            // gives (275, 175).
            X = (TheParentForm.Size.Width - panelProcess.Size.Width) / 2;
            Y = (TheParentForm.Size.Height - panelProcess.Size.Height) / 2;

            // Both bitmaps come from embedded resources, are kept for the form's lifetime as the
            // untouched sources of every frame, and are released in Dispose.
            PSpin = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("AmConsViews.Images.ProgressLoad.png"));
            PBackground = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("AmConsViews.Images.ProgressPlan.png"));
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
				PSpin.Dispose();
				PBackground.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.lblProgressText = new System.Windows.Forms.Label();
            this.HeaderTimer = new System.Windows.Forms.Timer(this.components);
            this.panelProcess = new System.Windows.Forms.Panel();
            this.panelText = new System.Windows.Forms.Panel();
            this.lblHeaderText = new System.Windows.Forms.Label();
            this.panelLoad = new System.Windows.Forms.Panel();
            this.panelSpin = new System.Windows.Forms.Panel();
            this.panelProcess.SuspendLayout();
            this.panelText.SuspendLayout();
            this.panelLoad.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblProgressText
            // 
            this.lblProgressText.BackColor = System.Drawing.Color.White;
            this.lblProgressText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(222)));
            this.lblProgressText.ForeColor = System.Drawing.Color.Gray;
            this.lblProgressText.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.lblProgressText.Location = new System.Drawing.Point(10, 60);
            this.lblProgressText.Name = "lblProgressText";
            this.lblProgressText.Size = new System.Drawing.Size(230, 28);
            this.lblProgressText.TabIndex = 0;
            this.lblProgressText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // HeaderTimer
            // 
            this.HeaderTimer.Interval = 75;
            this.HeaderTimer.Tick += new System.EventHandler(this.HeaderTimer_Tick);
            // 
            // panelProcess
            // 
            this.panelProcess.BackColor = System.Drawing.Color.White;
            this.panelProcess.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelProcess.Controls.Add(this.panelText);
            this.panelProcess.Controls.Add(this.panelLoad);
            this.panelProcess.Location = new System.Drawing.Point(64, 36);
            this.panelProcess.Name = "panelProcess";
            this.panelProcess.Size = new System.Drawing.Size(250, 250);
            this.panelProcess.TabIndex = 1;
            // 
            // panelText
            // 
            this.panelText.Controls.Add(this.lblHeaderText);
            this.panelText.Controls.Add(this.lblProgressText);
            this.panelText.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelText.Location = new System.Drawing.Point(0, 150);
            this.panelText.Name = "panelText";
            this.panelText.Size = new System.Drawing.Size(248, 98);
            this.panelText.TabIndex = 2;
            // 
            // lblHeaderText
            // 
            this.lblHeaderText.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(222)));
            this.lblHeaderText.Location = new System.Drawing.Point(10, 10);
            this.lblHeaderText.Name = "lblHeaderText";
            this.lblHeaderText.Size = new System.Drawing.Size(230, 40);
            this.lblHeaderText.TabIndex = 1;
            this.lblHeaderText.Text = "Generating";
            this.lblHeaderText.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // panelLoad
            // 
            this.panelLoad.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(14)))), ((int)(((byte)(91)))), ((int)(((byte)(141)))));
            this.panelLoad.Controls.Add(this.panelSpin);
            this.panelLoad.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelLoad.Location = new System.Drawing.Point(0, 0);
            this.panelLoad.Name = "panelLoad";
            this.panelLoad.Size = new System.Drawing.Size(248, 150);
            this.panelLoad.TabIndex = 1;
            // 
            // panelSpin
            // 
            this.panelSpin.Location = new System.Drawing.Point(75, 29);
            this.panelSpin.Name = "panelSpin";
            this.panelSpin.Size = new System.Drawing.Size(100, 106);
            this.panelSpin.TabIndex = 0;
            // 
            // ClientMonProgressBar
            // 
            this.AutoScale = false;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(392, 348);
            this.ControlBox = false;
            this.Controls.Add(this.panelProcess);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClientMonProgressBar";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Loading";
            this.TopMost = true;
            this.panelProcess.ResumeLayout(false);
            this.panelText.ResumeLayout(false);
            this.panelLoad.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        public void StartProcess(string TextHeader, string TextProgress)
        {
            ShowHeader(TextHeader, TextProgress);

            HeaderTimer.Enabled = true;
            HeaderTimer.Start();

            // Adding the panel to the parent's Controls moves it out of this form, since a
            // WinForms control has only one parent.
            TheParentForm.Controls.Add(panelProcess);
            panelProcess.BringToFront();
            panelProcess.Location = new Point(X, Y);

            // StopProcess does nothing until this is set; it is never cleared, so further
            // StopProcess calls just stop the timer and remove the panel again.
            HasStart = true;
        }

        /// <summary>
        /// Same steps as the other overload, with the header fixed to "Generating".
        /// </summary>
        public void StartProcess(string TextProgress)
        {
            ShowHeader("Generating", TextProgress);

            HeaderTimer.Enabled = true;
            HeaderTimer.Start();

            TheParentForm.Controls.Add(panelProcess);
            panelProcess.BringToFront();
            panelProcess.Location = new Point(X, Y);

            HasStart = true;
        }

        public void StopProcess()
        {
            if (HasStart)
            {
                HeaderTimer.Stop();
                HeaderTimer.Enabled = false;
                TheParentForm.Controls.Remove(panelProcess);
            }
        }
        
        private void RunProcess()
        {
            panelProcess.SuspendLayout();

            // iAngle steps 0, 10, …, 350 and wraps, and the negation turns the image
            // counterclockwise; a full turn takes 36 ticks, about 2.7 s at 75 ms.
            iAngle = (iAngle + 10) % 360;
            angle = -iAngle;

            Bitmap TempSpin = (Bitmap)PSpin.Clone();
            Bitmap TempBackground = (Bitmap)PBackground.Clone();

            Graphics g = Graphics.FromImage(TempSpin);
            Graphics h = Graphics.FromImage(TempBackground);

            // The frame is built in layers: the background covers the spin clone, the original
            // spinner is drawn rotated about (50, 56) over it, and that composite is copied onto
            // the background clone that the panel displays.
            g.DrawImage(TempBackground, new Rectangle(0, 0, 100, 106), 0, 0, 100, 106, GraphicsUnit.Pixel);
            Matrix matrix = new Matrix();
            float rpx = 50f; float rpy = 56f;

            matrix.RotateAt(angle, new PointF(rpx, rpy));
            g.Transform = matrix;
            g.DrawImage(PSpin, new Rectangle(0, 0, 100, 106), 0, 0, 100, 106, GraphicsUnit.Pixel);
            
            h.DrawImage(TempSpin, new Rectangle(0, 0, 100, 106), 0, 0, 100, 106, GraphicsUnit.Pixel);
            // TempSpin is no longer needed once copied; TempBackground lives on as the panel image
            // until the next tick replaces it.
            g.Dispose(); h.Dispose(); matrix.Dispose(); TempSpin.Dispose();
            // The last tick's picture is released once the new one is shown.
            Image OldBackground = panelSpin.BackgroundImage;
            panelSpin.BackgroundImage = TempBackground;
            if (OldBackground != null)
                OldBackground.Dispose();

            Color Gray = lblHeaderText.ForeColor;
            // The shade moves by 20 and bounces between 100 and 230: from 220 the next value 240
            // is clamped to 230 and the step flips to -20, so the following tick gives 210.
            int iColor = Gray.R + ColorDif;

            if (iColor > 230)
            {
                iColor = 230;
                ColorDif = -20;
            }

            if (iColor < 100)
            {
                iColor = 100;
                ColorDif = 20;
            }

            lblHeaderText.ForeColor = Color.FromArgb(iColor, iColor, iColor);

            panelProcess.ResumeLayout();
        }

        private void ShowHeader(string TextHeader, string TextProgress)
        {
            // A null progress text is shown as empty.
            if (TextProgress == null)
                TextProgress = "";

            lblHeaderText.Text = TextHeader;
            lblProgressText.Text = TextProgress;

        }

        /// <summary>
        /// The Windows Forms timer raises Tick on the UI thread, so RunProcess can change controls
        /// directly.
        /// </summary>
        private void HeaderTimer_Tick(object sender, System.EventArgs e)
        {
            RunProcess();
        }

	}
}
