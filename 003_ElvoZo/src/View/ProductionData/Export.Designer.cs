namespace ElvoZo.View.ProductionData {
    partial class Export {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.bsave = new System.Windows.Forms.Button();
            this.save = new System.Windows.Forms.SaveFileDialog();
            this.rperiods = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.rproducts = new System.Windows.Forms.RadioButton();
            this.bg = new System.ComponentModel.BackgroundWorker();
            this.label2 = new System.Windows.Forms.Label();
            this.tseparator = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tdecimal = new System.Windows.Forms.TextBox();
            this.cquotes = new System.Windows.Forms.CheckBox();
            this.cheaders = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // bsave
            // 
            this.bsave.AutoSize = true;
            this.bsave.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.bsave.Location = new System.Drawing.Point(342, 234);
            this.bsave.Name = "bsave";
            this.bsave.Size = new System.Drawing.Size(110, 35);
            this.bsave.TabIndex = 10;
            this.bsave.Text = "Exportuj";
            this.bsave.UseVisualStyleBackColor = true;
            this.bsave.Click += new System.EventHandler(this.bsave_Click);
            // 
            // save
            // 
            this.save.DefaultExt = "csv";
            this.save.Filter = "Pliki CSV (*.csv)|*.csv|Wszystkie Pliki (*.*)|*.*";
            this.save.Title = "Zapisz do...";
            // 
            // rperiods
            // 
            this.rperiods.AutoSize = true;
            this.rperiods.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.rperiods.Location = new System.Drawing.Point(22, 37);
            this.rperiods.Name = "rperiods";
            this.rperiods.Size = new System.Drawing.Size(166, 29);
            this.rperiods.TabIndex = 1;
            this.rperiods.TabStop = true;
            this.rperiods.Text = "Dane okresowe";
            this.rperiods.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 25);
            this.label1.TabIndex = 0;
            this.label1.Text = "Exportuj:";
            // 
            // rproducts
            // 
            this.rproducts.AutoSize = true;
            this.rproducts.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.rproducts.Location = new System.Drawing.Point(22, 65);
            this.rproducts.Name = "rproducts";
            this.rproducts.Size = new System.Drawing.Size(172, 29);
            this.rproducts.TabIndex = 2;
            this.rproducts.TabStop = true;
            this.rproducts.Text = "Dane produktów";
            this.rproducts.UseVisualStyleBackColor = true;
            // 
            // bg
            // 
            this.bg.WorkerReportsProgress = true;
            this.bg.WorkerSupportsCancellation = true;
            this.bg.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bg_DoWork);
            this.bg.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bg_ProgressChanged);
            this.bg.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bg_RunWorkerCompleted);
            this.bg.RunWorkerCompleted += (s, e) => this.Dispose();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.label2.Location = new System.Drawing.Point(20, 113);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(176, 25);
            this.label2.TabIndex = 0;
            this.label2.Text = "Separator Kolumn:";
            // 
            // tseparator
            // 
            this.tseparator.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.tseparator.Location = new System.Drawing.Point(222, 110);
            this.tseparator.MaxLength = 1;
            this.tseparator.Name = "tseparator";
            this.tseparator.Size = new System.Drawing.Size(20, 30);
            this.tseparator.TabIndex = 4;
            this.tseparator.Text = ";";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.label3.Location = new System.Drawing.Point(20, 149);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(199, 25);
            this.label3.TabIndex = 0;
            this.label3.Text = "Separator Dziesiętny:";
            // 
            // tdecimal
            // 
            this.tdecimal.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.tdecimal.Location = new System.Drawing.Point(222, 146);
            this.tdecimal.MaxLength = 1;
            this.tdecimal.Name = "tdecimal";
            this.tdecimal.Size = new System.Drawing.Size(20, 30);
            this.tdecimal.TabIndex = 5;
            this.tdecimal.Text = ",";
            // 
            // cquotes
            // 
            this.cquotes.AutoSize = true;
            this.cquotes.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.cquotes.Location = new System.Drawing.Point(263, 145);
            this.cquotes.Name = "cquotes";
            this.cquotes.Size = new System.Drawing.Size(128, 29);
            this.cquotes.TabIndex = 6;
            this.cquotes.Text = "Obejmij w \"";
            this.cquotes.UseVisualStyleBackColor = true;
            // 
            // cheaders
            // 
            this.cheaders.AutoSize = true;
            this.cheaders.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.cheaders.Location = new System.Drawing.Point(25, 191);
            this.cheaders.Name = "cheaders";
            this.cheaders.Size = new System.Drawing.Size(163, 29);
            this.cheaders.TabIndex = 7;
            this.cheaders.Text = "Dodaj nagłówki";
            this.cheaders.UseVisualStyleBackColor = true;
            // 
            // Export
            // 
            this.AcceptButton = this.bsave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(464, 281);
            this.Controls.Add(this.cheaders);
            this.Controls.Add(this.cquotes);
            this.Controls.Add(this.tdecimal);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tseparator);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.rproducts);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rperiods);
            this.Controls.Add(this.bsave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Export";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Exportuj do CSV...";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button bsave;
        private System.Windows.Forms.SaveFileDialog save;
        private System.Windows.Forms.RadioButton rperiods;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton rproducts;
        private System.ComponentModel.BackgroundWorker bg;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tseparator;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tdecimal;
        private System.Windows.Forms.CheckBox cquotes;
        private System.Windows.Forms.CheckBox cheaders;
    }
}
