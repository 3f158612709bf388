namespace PcmAnnotate
{
    partial class VascularForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button LoadButton;
        private System.Windows.Forms.Button SaveButton;
        private System.Windows.Forms.TextBox AnnotationTextBox;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.TrackBar penThicknessSlider;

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
            this.components = new System.ComponentModel.Container();
            this.LoadButton = new System.Windows.Forms.Button();
            this.SaveButton = new System.Windows.Forms.Button();
            this.AnnotationTextBox = new System.Windows.Forms.TextBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.penThicknessSlider = new System.Windows.Forms.TrackBar();
            ((System.ComponentModel.ISupportInitialize)(this.penThicknessSlider)).BeginInit();
            this.SuspendLayout();
            // 
            // LoadButton
            // 
            this.LoadButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.LoadButton.Location = new System.Drawing.Point(152, 3);
            this.LoadButton.Name = "LoadButton";
            this.LoadButton.Size = new System.Drawing.Size(106, 28);
            this.LoadButton.TabIndex = 0;
            this.LoadButton.Text = "Browse Image...";
            this.LoadButton.UseVisualStyleBackColor = true;
            this.LoadButton.Click += new System.EventHandler(this.LoadButton_Click);
            // 
            // SaveButton
            // 
            this.SaveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.SaveButton.Location = new System.Drawing.Point(152, 34);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(106, 28);
            this.SaveButton.TabIndex = 1;
            this.SaveButton.Text = "Save Image...";
            this.SaveButton.UseVisualStyleBackColor = true;
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // AnnotationTextBox
            // 
            this.AnnotationTextBox.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AnnotationTextBox.Location = new System.Drawing.Point(152, 68);
            this.AnnotationTextBox.MaxLength = 512;
            this.AnnotationTextBox.Name = "AnnotationTextBox";
            this.AnnotationTextBox.Size = new System.Drawing.Size(100, 29);
            this.AnnotationTextBox.TabIndex = 2;
            this.AnnotationTextBox.Visible = false;
            this.AnnotationTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AnnotationTextBox_KeyDown);
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 3000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 1000;
            // 
            // penThicknessSlider
            // 
            this.penThicknessSlider.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.penThicknessSlider.Location = new System.Drawing.Point(9, 3);
            this.penThicknessSlider.Margin = new System.Windows.Forms.Padding(0);
            this.penThicknessSlider.Maximum = 20;
            this.penThicknessSlider.Minimum = 1;
            this.penThicknessSlider.Name = "penThicknessSlider";
            this.penThicknessSlider.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.penThicknessSlider.Size = new System.Drawing.Size(45, 66);
            this.penThicknessSlider.TabIndex = 4;
            this.penThicknessSlider.TickFrequency = 4;
            this.toolTip.SetToolTip(this.penThicknessSlider, "Adjust pen thickness");
            this.penThicknessSlider.Value = 5;
            this.penThicknessSlider.ValueChanged += new System.EventHandler(this.PenThicknessSlider_ValueChanged);
            // 
            // VascularForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.ClientSize = new System.Drawing.Size(257, 250);
            this.Controls.Add(this.penThicknessSlider);
            this.Controls.Add(this.AnnotationTextBox);
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.LoadButton);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "VascularForm";
            this.Text = "Vascular Diagram Annotations";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.VascularForm_FormClosed);
            this.Load += new System.EventHandler(this.VascularForm_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.VascularForm_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.VascularForm_DragEnter);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseClick);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.VascularForm_MouseUp);
            this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseWheel);
            this.Resize += new System.EventHandler(this.VascularForm_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.penThicknessSlider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
