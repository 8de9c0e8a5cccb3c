using System.Diagnostics.CodeAnalysis;

namespace Telbetec.PostponeEuroTransition
{
    partial class MainDialogue
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            if (disposing) {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.communicationPortComboBox = new System.Windows.Forms.ComboBox();
            this.portLabel = new System.Windows.Forms.Label();
            this.postponeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // communicationPortComboBox
            // 
            this.communicationPortComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.communicationPortComboBox.FormattingEnabled = true;
            this.communicationPortComboBox.Location = new System.Drawing.Point(12, 25);
            this.communicationPortComboBox.Name = "communicationPortComboBox";
            this.communicationPortComboBox.Size = new System.Drawing.Size(121, 21);
            this.communicationPortComboBox.TabIndex = 1;
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.Location = new System.Drawing.Point(12, 9);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(100, 13);
            this.portLabel.TabIndex = 0;
            this.portLabel.Text = "Communication port";
            // 
            // postponeButton
            // 
            this.postponeButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.postponeButton.Location = new System.Drawing.Point(139, 23);
            this.postponeButton.Name = "postponeButton";
            this.postponeButton.Size = new System.Drawing.Size(137, 23);
            this.postponeButton.TabIndex = 2;
            this.postponeButton.Text = "Postpone";
            this.postponeButton.UseVisualStyleBackColor = true;
            this.postponeButton.Click += new System.EventHandler(this.PostponeButton_Click);
            // 
            // MainDialogue
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(288, 58);
            this.Controls.Add(this.postponeButton);
            this.Controls.Add(this.portLabel);
            this.Controls.Add(this.communicationPortComboBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainDialogue";
            this.Text = "Postpone Euro";
            this.Load += new System.EventHandler(this.MainDialogue_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox communicationPortComboBox;
        private System.Windows.Forms.Label portLabel;
        private System.Windows.Forms.Button postponeButton;
    }
}
