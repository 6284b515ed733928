/*
 * Shows a caption label above a progress bar in a small Windows Forms user control, laid out by
 * InitializeComponent and filled in by the three-argument constructor.
 */
namespace Cryptography
{
    sealed class ProgressControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label lblCaption;
        private System.Windows.Forms.ProgressBar prg;
        private System.ComponentModel.IContainer components = null;

        #region Construct

        internal ProgressControl()
        {
            InitializeComponent();
        }

        internal ProgressControl(string caption, int value, int maximum) : this()
        {
            // Value is clamped into 0..maximum, e.g. 120 of 100 shows 100 and -5 shows 0; Minimum
            // and Maximum are set before Value so the bar accepts it.
            if (value > maximum) { value = maximum; }
            if (value < 0) { value = 0; }
            lblCaption.Text = caption;
            prg.Minimum = 0;
            prg.Maximum = maximum;
            prg.Value = value;
        }

        #endregion

        #region Designer Code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblCaption = new System.Windows.Forms.Label();
            prg = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            //
            // lblCaption
            //
            lblCaption.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            lblCaption.Location = new System.Drawing.Point(9, 10);
            lblCaption.Name = "lblCaption";
            lblCaption.Size = new System.Drawing.Size(179, 34);
            lblCaption.TabIndex = 0;
            lblCaption.Text = "Label";
            lblCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // prg
            //
            prg.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            prg.Location = new System.Drawing.Point(9, 45);
            prg.Name = "prg";
            prg.Size = new System.Drawing.Size(179, 20);
            prg.TabIndex = 1;
            //
            // ProgressControl
            //
            this.Controls.Add(prg);
            this.Controls.Add(lblCaption);
            this.Name = "ProgressControl";
            this.Size = new System.Drawing.Size(201, 78);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
