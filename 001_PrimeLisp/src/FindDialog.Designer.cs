namespace PrimeLisp{
    partial class FindDialog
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

        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.CheckBox ignore_box;
        private System.Windows.Forms.Button start_button;
        private System.Windows.Forms.Button next_button;
        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.ignore_box = new System.Windows.Forms.CheckBox();
            this.start_button = new System.Windows.Forms.Button();
            this.next_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new System.Drawing.Point(28, 32);
            this.textBox1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(478, 24);
            this.textBox1.TabIndex = 0;
            // 
            // ignore_box
            // 
            this.ignore_box.AutoSize = true;
            this.ignore_box.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ignore_box.Location = new System.Drawing.Point(28, 82);
            this.ignore_box.Name = "ignore_box";
            this.ignore_box.Size = new System.Drawing.Size(101, 20);
            this.ignore_box.TabIndex = 1;
            this.ignore_box.Text = "Ignore case";
            this.ignore_box.UseVisualStyleBackColor = true;
            // 
            // start_button
            // 
            this.start_button.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.start_button.Location = new System.Drawing.Point(180, 82);
            this.start_button.Name = "start_button";
            this.start_button.Size = new System.Drawing.Size(94, 32);
            this.start_button.TabIndex = 2;
            this.start_button.Text = "Start";
            this.start_button.UseVisualStyleBackColor = true;
            this.start_button.Click += new System.EventHandler(this.start_button_Click);
            // 
            // next_button
            // 
            this.next_button.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.next_button.Location = new System.Drawing.Point(415, 82);
            this.next_button.Name = "next_button";
            this.next_button.Size = new System.Drawing.Size(91, 32);
            this.next_button.TabIndex = 3;
            this.next_button.Text = "Next";
            this.next_button.UseVisualStyleBackColor = true;
            this.next_button.Click += new System.EventHandler(this.next_button_Click);
            // 
            // FindDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(541, 144);
            this.Controls.Add(this.next_button);
            this.Controls.Add(this.start_button);
            this.Controls.Add(this.ignore_box);
            this.Controls.Add(this.textBox1);
            this.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "FindDialog";
            this.Text = "Find";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
