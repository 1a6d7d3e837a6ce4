/*
 * A Windows Forms dialog for choosing a numerosity reduction mode, held as a byte code from 1 to
 * 5, and a normalization on/off flag. The two-argument constructor checks the radio button
 * matching each incoming value. OK reads the checked radios back into the same fields and closes
 * the form, while Cancel only closes it. Callers read NR_OPT and NORM after the form has closed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TORLENIA.TimeSeries
{
	/// <summary>
	/// Summary description for Options.
	/// </summary>
	public class Options : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioNRMonotonic;
		private System.Windows.Forms.RadioButton radioNRMindist;
		private System.Windows.Forms.RadioButton radioNRTrivial;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.RadioButton radioNRNone;
		/// <summary>
		/// Codes are 1 none, 2 differs from the last string, 3 non-zero MINDIST, 4 non-monotonic
		/// and 5 non-overlapping windows; the constructor and buttonOK_Click must keep this mapping
		/// identical.
		/// </summary>
		private byte NR_option;
		private bool Norm;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton radioNormOff;
		private System.Windows.Forms.RadioButton radioNormOn;
		private System.Windows.Forms.RadioButton radioNRComplete;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Leaves NR_option at 0 and Norm false until OK is pressed, although the designer
		/// pre-checks the Trivial and On radios.
		/// </summary>
		public Options()
		{
			InitializeComponent();
		}

		public Options(byte opt, bool norm)
		{
			InitializeComponent();
			NR_option = opt;
			Norm = norm;
			// Any code outside 1 to 4, such as 0 or 9, checks the Complete radio.
			if (NR_option == 1)
				radioNRNone.Checked = true;
			else if (NR_option == 2)
				radioNRTrivial.Checked = true;
			else if (NR_option == 3)
				radioNRMindist.Checked = true;
			else if (NR_option == 4)
				radioNRMonotonic.Checked = true;
			else
				radioNRComplete.Checked = true;
			
			if (Norm)
				radioNormOn.Checked = true;
			else
				radioNormOff.Checked = true;
		}

		public byte NR_OPT
		{
			get {return NR_option;}
			set {NR_option = value;}
		}

		public bool NORM
		{
			get {return Norm;}
			set {Norm = value;}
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
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioNRNone = new System.Windows.Forms.RadioButton();
			this.radioNRMonotonic = new System.Windows.Forms.RadioButton();
			this.radioNRMindist = new System.Windows.Forms.RadioButton();
			this.radioNRTrivial = new System.Windows.Forms.RadioButton();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.radioNormOff = new System.Windows.Forms.RadioButton();
			this.radioNormOn = new System.Windows.Forms.RadioButton();
			this.radioNRComplete = new System.Windows.Forms.RadioButton();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioNRComplete);
			this.groupBox1.Controls.Add(this.radioNRNone);
			this.groupBox1.Controls.Add(this.radioNRMonotonic);
			this.groupBox1.Controls.Add(this.radioNRMindist);
			this.groupBox1.Controls.Add(this.radioNRTrivial);
			this.groupBox1.Location = new System.Drawing.Point(32, 40);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(304, 232);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Numerosity Reduction";
			// 
			// radioNRNone
			// 
			this.radioNRNone.Location = new System.Drawing.Point(24, 32);
			this.radioNRNone.Name = "radioNRNone";
			this.radioNRNone.Size = new System.Drawing.Size(256, 24);
			this.radioNRNone.TabIndex = 0;
			this.radioNRNone.Text = "No numerosity reduction - record everything";
			// 
			// radioNRMonotonic
			// 
			this.radioNRMonotonic.Location = new System.Drawing.Point(24, 152);
			this.radioNRMonotonic.Name = "radioNRMonotonic";
			this.radioNRMonotonic.Size = new System.Drawing.Size(248, 24);
			this.radioNRMonotonic.TabIndex = 3;
			this.radioNRMonotonic.Text = "Record only non-monotonic strings";
			// 
			// radioNRMindist
			// 
			this.radioNRMindist.Location = new System.Drawing.Point(24, 104);
			this.radioNRMindist.Name = "radioNRMindist";
			this.radioNRMindist.Size = new System.Drawing.Size(256, 40);
			this.radioNRMindist.TabIndex = 2;
			this.radioNRMindist.Text = "Record only if MINDIST betwen the current and the last recorded string is non-zer" +
				"o";
			// 
			// radioNRTrivial
			// 
			this.radioNRTrivial.Checked = true;
			this.radioNRTrivial.Location = new System.Drawing.Point(24, 64);
			this.radioNRTrivial.Name = "radioNRTrivial";
			this.radioNRTrivial.Size = new System.Drawing.Size(264, 32);
			this.radioNRTrivial.TabIndex = 1;
			this.radioNRTrivial.TabStop = true;
			this.radioNRTrivial.Text = "Record only if the string is different from the last recorded string";
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(240, 312);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 5;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(240, 344);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 6;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.radioNormOff);
			this.groupBox2.Controls.Add(this.radioNormOn);
			this.groupBox2.Location = new System.Drawing.Point(48, 296);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(152, 80);
			this.groupBox2.TabIndex = 9;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Normalization Option";
			// 
			// radioNormOff
			// 
			this.radioNormOff.Location = new System.Drawing.Point(24, 48);
			this.radioNormOff.Name = "radioNormOff";
			this.radioNormOff.Size = new System.Drawing.Size(40, 24);
			this.radioNormOff.TabIndex = 1;
			this.radioNormOff.Text = "Off";
			// 
			// radioNormOn
			// 
			this.radioNormOn.Checked = true;
			this.radioNormOn.Location = new System.Drawing.Point(24, 24);
			this.radioNormOn.Name = "radioNormOn";
			this.radioNormOn.Size = new System.Drawing.Size(40, 24);
			this.radioNormOn.TabIndex = 0;
			this.radioNormOn.TabStop = true;
			this.radioNormOn.Text = "On";
			// 
			// radioNRComplete
			// 
			this.radioNRComplete.Location = new System.Drawing.Point(24, 192);
			this.radioNRComplete.Name = "radioNRComplete";
			this.radioNRComplete.Size = new System.Drawing.Size(264, 24);
			this.radioNRComplete.TabIndex = 4;
			this.radioNRComplete.Text = "Complete - No overlapping windows";
			// 
			// Options
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(384, 401);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.groupBox1);
			this.Name = "Options";
			this.Text = "Options";
			this.Load += new System.EventHandler(this.Options_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void Options_Load(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Closing here skips the read-back, so the properties still hold the values given to the
		/// constructor.
		/// </summary>
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// Retrieve numerosity reduction option
			if (radioNRNone.Checked)
				NR_option = 1;
			else if (radioNRTrivial.Checked)
				NR_option = 2;
			else if (radioNRMindist.Checked)
				NR_option = 3;
			else if (radioNRMonotonic.Checked)
				NR_option = 4;
			else
				NR_option = 5;

			// Retrieve normalization option
			if (radioNormOn.Checked)
				Norm = true;
			else
				Norm = false;

			this.Close();
		}
	}
}
