namespace PrimeLisp{
    partial class ReplaceDialog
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
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.TextBox find_text;
        private System.Windows.Forms.TextBox replace_text;
        private System.Windows.Forms.CheckBox ignore_box;
        private System.Windows.Forms.Button start_button;
        private System.Windows.Forms.Button replace_all_button;
        private System.Windows.Forms.Button replace_button;
        private System.Windows.Forms.Button next_button;
        private void InitializeComponent()
        {
            this.find_text = new System.Windows.Forms.TextBox();
            this.replace_text = new System.Windows.Forms.TextBox();
            this.ignore_box = new System.Windows.Forms.CheckBox();
            this.start_button = new System.Windows.Forms.Button();
            this.replace_all_button = new System.Windows.Forms.Button();
            this.replace_button = new System.Windows.Forms.Button();
            this.next_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // find_text
            // 
            this.find_text.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.find_text.Location = new System.Drawing.Point(28, 33);
            this.find_text.Name = "find_text";
            this.find_text.Size = new System.Drawing.Size(445, 25);
            this.find_text.TabIndex = 0;
            // 
            // replace_text
            // 
            this.replace_text.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.replace_text.Location = new System.Drawing.Point(28, 86);
            this.replace_text.Name = "replace_text";
            this.replace_text.Size = new System.Drawing.Size(445, 25);
            this.replace_text.TabIndex = 1;
            // 
            // ignore_box
            // 
            this.ignore_box.AutoSize = true;
            this.ignore_box.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ignore_box.Location = new System.Drawing.Point(28, 143);
            this.ignore_box.Name = "ignore_box";
            this.ignore_box.Size = new System.Drawing.Size(101, 20);
            this.ignore_box.TabIndex = 2;
            this.ignore_box.Text = "Ignore case";
            this.ignore_box.UseVisualStyleBackColor = true;
            // 
            // start_button
            // 
            this.start_button.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.start_button.Location = new System.Drawing.Point(155, 143);
            this.start_button.Name = "start_button";
            this.start_button.Size = new System.Drawing.Size(107, 29);
            this.start_button.TabIndex = 3;
            this.start_button.Text = "Start";
            this.start_button.UseVisualStyleBackColor = true;
            this.start_button.Click += new System.EventHandler(this.start_button_Click);
            // 
            // replace_all_button
            // 
            this.replace_all_button.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.replace_all_button.Location = new System.Drawing.Point(366, 143);
            this.replace_all_button.Name = "replace_all_button";
            this.replace_all_button.Size = new System.Drawing.Size(107, 29);
            this.replace_all_button.TabIndex = 4;
            this.replace_all_button.Text = "Replace All";
            this.replace_all_button.UseVisualStyleBackColor = true;
            this.replace_all_button.Click += new System.EventHandler(this.replace_all_button_Click);
            // 
            // replace_button
            // 
            this.replace_button.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.replace_button.Location = new System.Drawing.Point(491, 86);
            this.replace_button.Name = "replace_button";
            this.replace_button.Size = new System.Drawing.Size(107, 29);
            this.replace_button.TabIndex = 5;
            this.replace_button.Text = "Replace";
            this.replace_button.UseVisualStyleBackColor = true;
            this.replace_button.Click += new System.EventHandler(this.replace_button_Click);
            // 
            // next_button
            // 
            this.next_button.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.next_button.Location = new System.Drawing.Point(491, 33);
            this.next_button.Name = "next_button";
            this.next_button.Size = new System.Drawing.Size(107, 29);
            this.next_button.TabIndex = 6;
            this.next_button.Text = "Next";
            this.next_button.UseVisualStyleBackColor = true;
            this.next_button.Click += new System.EventHandler(this.next_button_Click);
            // 
            // ReplaceDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(631, 202);
            this.Controls.Add(this.next_button);
            this.Controls.Add(this.replace_button);
            this.Controls.Add(this.replace_all_button);
            this.Controls.Add(this.start_button);
            this.Controls.Add(this.ignore_box);
            this.Controls.Add(this.replace_text);
            this.Controls.Add(this.find_text);
            this.Name = "ReplaceDialog";
            this.ShowIcon = false;
            this.Text = "Replace";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
