namespace MaskShot
{
    partial class ToolBar
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolBar));
            btnCap = new System.Windows.Forms.Button();
            btnEdit = new System.Windows.Forms.Button();
            btnOption = new System.Windows.Forms.Button();
            btnClose = new System.Windows.Forms.Button();
            picMask = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)picMask).BeginInit();
            SuspendLayout();
            // 
            // btnCap
            // 
            btnCap.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            btnCap.Image = Properties.Resources.aspect_ratio_32dp_1F1F1F;
            btnCap.Location = new System.Drawing.Point(3, 2);
            btnCap.Name = "btnCap";
            btnCap.Size = new System.Drawing.Size(36, 36);
            btnCap.TabIndex = 10;
            btnCap.UseVisualStyleBackColor = true;
            // 
            // btnEdit
            // 
            btnEdit.Image = Properties.Resources.aspect_edit_32dp_1F1F1F;
            btnEdit.Location = new System.Drawing.Point(45, 2);
            btnEdit.Name = "btnEdit";
            btnEdit.Size = new System.Drawing.Size(36, 36);
            btnEdit.TabIndex = 12;
            btnEdit.UseVisualStyleBackColor = true;
            // 
            // btnOption
            // 
            btnOption.Image = Properties.Resources.settings_32dp_1F1F1F;
            btnOption.Location = new System.Drawing.Point(87, 2);
            btnOption.Name = "btnOption";
            btnOption.Size = new System.Drawing.Size(36, 36);
            btnOption.TabIndex = 14;
            btnOption.UseVisualStyleBackColor = true;
            // 
            // btnClose
            // 
            btnClose.Image = Properties.Resources.cancel_32dp_1F1F1F;
            btnClose.Location = new System.Drawing.Point(129, 2);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(36, 36);
            btnClose.TabIndex = 15;
            btnClose.UseVisualStyleBackColor = true;
            // 
            // picMask
            // 
            picMask.Image = Properties.Resources.Mask;
            picMask.Location = new System.Drawing.Point(244, 2);
            picMask.Name = "picMask";
            picMask.Size = new System.Drawing.Size(32, 32);
            picMask.TabIndex = 16;
            picMask.TabStop = false;
            // 
            // ToolBar
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(169, 41);
            ControlBox = false;
            Controls.Add(picMask);
            Controls.Add(btnClose);
            Controls.Add(btnOption);
            Controls.Add(btnEdit);
            Controls.Add(btnCap);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ToolBar";
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            Text = "MaskShot Ver1.00α";
            TopMost = true;
            ((System.ComponentModel.ISupportInitialize)picMask).EndInit();
            ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnCap;
        private System.Windows.Forms.Button btnEdit;
        private System.Windows.Forms.Button btnOption;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.PictureBox picMask;
    }
}
