namespace TorvoFen
{
    partial class Form1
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblZorgTraject = new System.Windows.Forms.Label();
            this.txtZorgTraject = new System.Windows.Forms.TextBox();
            this.lblPatient = new System.Windows.Forms.Label();
            this.txtPatient = new System.Windows.Forms.TextBox();
            this.lblZorgSubTraject = new System.Windows.Forms.Label();
            this.txtZorgSubTraject = new System.Windows.Forms.TextBox();
            this.lblRequestNummer = new System.Windows.Forms.Label();
            this.txtRequestNummer = new System.Windows.Forms.TextBox();
            this.lblPeilDatum = new System.Windows.Forms.Label();
            this.dtpPeilDatum = new System.Windows.Forms.DateTimePicker();
            this.lblContractGroep = new System.Windows.Forms.Label();
            this.txtContractGroep = new System.Windows.Forms.TextBox();
            this.chkAcceptatieOmgeving = new System.Windows.Forms.CheckBox();
            this.chkGeenZA = new System.Windows.Forms.CheckBox();
            this.btnZorgSubTrajectenAanmaken = new System.Windows.Forms.Button();
            this.btnAlleZorgSubTrajecten = new System.Windows.Forms.Button();
            this.btnGeenZA = new System.Windows.Forms.Button();
            this.btnZKVBepalen = new System.Windows.Forms.Button();
            this.btnGrouperRequest = new System.Windows.Forms.Button();
            this.btnAanbiedenGrouper = new System.Windows.Forms.Button();
            this.btnVerwerkGrouperantwoord = new System.Windows.Forms.Button();
            this.btnBerekenenOHW = new System.Windows.Forms.Button();
            this.btnControleerStartDatum = new System.Windows.Forms.Button();
            this.btnTestaanlevering = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblZorgTraject
            // 
            this.lblZorgTraject.AutoSize = true;
            this.lblZorgTraject.Location = new System.Drawing.Point(12, 15);
            this.lblZorgTraject.Name = "lblZorgTraject";
            this.lblZorgTraject.Text = "Zorgtraject";
            // 
            // txtZorgTraject
            // 
            this.txtZorgTraject.Location = new System.Drawing.Point(160, 12);
            this.txtZorgTraject.Name = "txtZorgTraject";
            this.txtZorgTraject.Size = new System.Drawing.Size(140, 20);
            this.txtZorgTraject.TabIndex = 0;
            // 
            // lblPatient
            // 
            this.lblPatient.AutoSize = true;
            this.lblPatient.Location = new System.Drawing.Point(12, 43);
            this.lblPatient.Name = "lblPatient";
            this.lblPatient.Text = "Patient";
            // 
            // txtPatient
            // 
            this.txtPatient.Location = new System.Drawing.Point(160, 40);
            this.txtPatient.Name = "txtPatient";
            this.txtPatient.Size = new System.Drawing.Size(140, 20);
            this.txtPatient.TabIndex = 1;
            // 
            // lblZorgSubTraject
            // 
            this.lblZorgSubTraject.AutoSize = true;
            this.lblZorgSubTraject.Location = new System.Drawing.Point(12, 71);
            this.lblZorgSubTraject.Name = "lblZorgSubTraject";
            this.lblZorgSubTraject.Text = "Zorgsubtraject";
            // 
            // txtZorgSubTraject
            // 
            this.txtZorgSubTraject.Location = new System.Drawing.Point(160, 68);
            this.txtZorgSubTraject.Name = "txtZorgSubTraject";
            this.txtZorgSubTraject.Size = new System.Drawing.Size(140, 20);
            this.txtZorgSubTraject.TabIndex = 2;
            // 
            // lblRequestNummer
            // 
            this.lblRequestNummer.AutoSize = true;
            this.lblRequestNummer.Location = new System.Drawing.Point(12, 99);
            this.lblRequestNummer.Name = "lblRequestNummer";
            this.lblRequestNummer.Text = "Requestnummer";
            // 
            // txtRequestNummer
            // 
            this.txtRequestNummer.Location = new System.Drawing.Point(160, 96);
            this.txtRequestNummer.Name = "txtRequestNummer";
            this.txtRequestNummer.Size = new System.Drawing.Size(140, 20);
            this.txtRequestNummer.TabIndex = 3;
            // 
            // lblPeilDatum
            // 
            this.lblPeilDatum.AutoSize = true;
            this.lblPeilDatum.Location = new System.Drawing.Point(12, 127);
            this.lblPeilDatum.Name = "lblPeilDatum";
            this.lblPeilDatum.Text = "Peildatum";
            // 
            // dtpPeilDatum
            // 
            this.dtpPeilDatum.Location = new System.Drawing.Point(160, 124);
            this.dtpPeilDatum.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpPeilDatum.Name = "dtpPeilDatum";
            this.dtpPeilDatum.Size = new System.Drawing.Size(140, 20);
            this.dtpPeilDatum.TabIndex = 4;
            // 
            // lblContractGroep
            // 
            this.lblContractGroep.AutoSize = true;
            this.lblContractGroep.Location = new System.Drawing.Point(12, 155);
            this.lblContractGroep.Name = "lblContractGroep";
            this.lblContractGroep.Text = "Standaard contractgroep";
            // 
            // txtContractGroep
            // 
            this.txtContractGroep.Location = new System.Drawing.Point(160, 152);
            this.txtContractGroep.Name = "txtContractGroep";
            this.txtContractGroep.Size = new System.Drawing.Size(140, 20);
            this.txtContractGroep.TabIndex = 5;
            // 
            // chkAcceptatieOmgeving
            // 
            this.chkAcceptatieOmgeving.AutoSize = true;
            this.chkAcceptatieOmgeving.Location = new System.Drawing.Point(12, 180);
            this.chkAcceptatieOmgeving.Name = "chkAcceptatieOmgeving";
            this.chkAcceptatieOmgeving.Text = "Acceptatieomgeving";
            this.chkAcceptatieOmgeving.TabIndex = 6;
            // 
            // chkGeenZA
            // 
            this.chkGeenZA.AutoSize = true;
            this.chkGeenZA.Location = new System.Drawing.Point(162, 180);
            this.chkGeenZA.Name = "chkGeenZA";
            this.chkGeenZA.Text = "Geen ZA";
            this.chkGeenZA.TabIndex = 7;
            // 
            // btnZorgSubTrajectenAanmaken
            // 
            this.btnZorgSubTrajectenAanmaken.Location = new System.Drawing.Point(320, 12);
            this.btnZorgSubTrajectenAanmaken.Name = "btnZorgSubTrajectenAanmaken";
            this.btnZorgSubTrajectenAanmaken.Size = new System.Drawing.Size(190, 28);
            this.btnZorgSubTrajectenAanmaken.TabIndex = 8;
            this.btnZorgSubTrajectenAanmaken.Text = "Zorgsubtrajecten aanmaken";
            this.btnZorgSubTrajectenAanmaken.Click += new System.EventHandler(this.btnZorgSubTrajectenAanmaken_Click);
            // 
            // btnAlleZorgSubTrajecten
            // 
            this.btnAlleZorgSubTrajecten.Location = new System.Drawing.Point(520, 12);
            this.btnAlleZorgSubTrajecten.Name = "btnAlleZorgSubTrajecten";
            this.btnAlleZorgSubTrajecten.Size = new System.Drawing.Size(190, 28);
            this.btnAlleZorgSubTrajecten.TabIndex = 9;
            this.btnAlleZorgSubTrajecten.Text = "Alle zorgsubtrajecten aanmaken";
            this.btnAlleZorgSubTrajecten.Click += new System.EventHandler(this.btnAlleZorgSubTrajecten_Click);
            // 
            // btnGeenZA
            // 
            this.btnGeenZA.Location = new System.Drawing.Point(320, 46);
            this.btnGeenZA.Name = "btnGeenZA";
            this.btnGeenZA.Size = new System.Drawing.Size(190, 28);
            this.btnGeenZA.TabIndex = 10;
            this.btnGeenZA.Text = "Geen ZA vastleggen";
            this.btnGeenZA.Click += new System.EventHandler(this.btnGeenZA_Click);
            // 
            // btnZKVBepalen
            // 
            this.btnZKVBepalen.Location = new System.Drawing.Point(520, 46);
            this.btnZKVBepalen.Name = "btnZKVBepalen";
            this.btnZKVBepalen.Size = new System.Drawing.Size(190, 28);
            this.btnZKVBepalen.TabIndex = 11;
            this.btnZKVBepalen.Text = "ZKV bepalen";
            this.btnZKVBepalen.Click += new System.EventHandler(this.btnZKVBepalen_Click);
            // 
            // btnGrouperRequest
            // 
            this.btnGrouperRequest.Location = new System.Drawing.Point(320, 80);
            this.btnGrouperRequest.Name = "btnGrouperRequest";
            this.btnGrouperRequest.Size = new System.Drawing.Size(190, 28);
            this.btnGrouperRequest.TabIndex = 12;
            this.btnGrouperRequest.Text = "Grouperrequest maken";
            this.btnGrouperRequest.Click += new System.EventHandler(this.btnGrouperRequest_Click);
            // 
            // btnAanbiedenGrouper
            // 
            this.btnAanbiedenGrouper.Location = new System.Drawing.Point(520, 80);
            this.btnAanbiedenGrouper.Name = "btnAanbiedenGrouper";
            this.btnAanbiedenGrouper.Size = new System.Drawing.Size(190, 28);
            this.btnAanbiedenGrouper.TabIndex = 13;
            this.btnAanbiedenGrouper.Text = "Aanbieden grouper";
            this.btnAanbiedenGrouper.Click += new System.EventHandler(this.btnAanbiedenGrouper_Click);
            // 
            // btnVerwerkGrouperantwoord
            // 
            this.btnVerwerkGrouperantwoord.Location = new System.Drawing.Point(320, 114);
            this.btnVerwerkGrouperantwoord.Name = "btnVerwerkGrouperantwoord";
            this.btnVerwerkGrouperantwoord.Size = new System.Drawing.Size(190, 28);
            this.btnVerwerkGrouperantwoord.TabIndex = 14;
            this.btnVerwerkGrouperantwoord.Text = "Verwerk grouperantwoord";
            this.btnVerwerkGrouperantwoord.Click += new System.EventHandler(this.btnVerwerkGrouperantwoord_Click);
            // 
            // btnBerekenenOHW
            // 
            this.btnBerekenenOHW.Location = new System.Drawing.Point(520, 114);
            this.btnBerekenenOHW.Name = "btnBerekenenOHW";
            this.btnBerekenenOHW.Size = new System.Drawing.Size(190, 28);
            this.btnBerekenenOHW.TabIndex = 15;
            this.btnBerekenenOHW.Text = "Berekenen OHW";
            this.btnBerekenenOHW.Click += new System.EventHandler(this.btnBerekenenOHW_Click);
            // 
            // btnControleerStartDatum
            // 
            this.btnControleerStartDatum.Location = new System.Drawing.Point(320, 148);
            this.btnControleerStartDatum.Name = "btnControleerStartDatum";
            this.btnControleerStartDatum.Size = new System.Drawing.Size(190, 28);
            this.btnControleerStartDatum.TabIndex = 16;
            this.btnControleerStartDatum.Text = "Controleer startdatums";
            this.btnControleerStartDatum.Click += new System.EventHandler(this.btnControleerStartDatum_Click);
            // 
            // btnTestaanlevering
            // 
            this.btnTestaanlevering.Location = new System.Drawing.Point(520, 148);
            this.btnTestaanlevering.Name = "btnTestaanlevering";
            this.btnTestaanlevering.Size = new System.Drawing.Size(190, 28);
            this.btnTestaanlevering.TabIndex = 17;
            this.btnTestaanlevering.Text = "Testaanlevering";
            this.btnTestaanlevering.Click += new System.EventHandler(this.btnTestaanlevering_Click);
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(724, 220);
            this.Controls.Add(this.lblZorgTraject);
            this.Controls.Add(this.txtZorgTraject);
            this.Controls.Add(this.lblPatient);
            this.Controls.Add(this.txtPatient);
            this.Controls.Add(this.lblZorgSubTraject);
            this.Controls.Add(this.txtZorgSubTraject);
            this.Controls.Add(this.lblRequestNummer);
            this.Controls.Add(this.txtRequestNummer);
            this.Controls.Add(this.lblPeilDatum);
            this.Controls.Add(this.dtpPeilDatum);
            this.Controls.Add(this.lblContractGroep);
            this.Controls.Add(this.txtContractGroep);
            this.Controls.Add(this.chkAcceptatieOmgeving);
            this.Controls.Add(this.chkGeenZA);
            this.Controls.Add(this.btnZorgSubTrajectenAanmaken);
            this.Controls.Add(this.btnAlleZorgSubTrajecten);
            this.Controls.Add(this.btnGeenZA);
            this.Controls.Add(this.btnZKVBepalen);
            this.Controls.Add(this.btnGrouperRequest);
            this.Controls.Add(this.btnAanbiedenGrouper);
            this.Controls.Add(this.btnVerwerkGrouperantwoord);
            this.Controls.Add(this.btnBerekenenOHW);
            this.Controls.Add(this.btnControleerStartDatum);
            this.Controls.Add(this.btnTestaanlevering);
            this.Name = "Form1";
            this.Text = "TorvoFen";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblZorgTraject;
        private System.Windows.Forms.TextBox txtZorgTraject;
        private System.Windows.Forms.Label lblPatient;
        private System.Windows.Forms.TextBox txtPatient;
        private System.Windows.Forms.Label lblZorgSubTraject;
        private System.Windows.Forms.TextBox txtZorgSubTraject;
        private System.Windows.Forms.Label lblRequestNummer;
        private System.Windows.Forms.TextBox txtRequestNummer;
        private System.Windows.Forms.Label lblPeilDatum;
        private System.Windows.Forms.DateTimePicker dtpPeilDatum;
        private System.Windows.Forms.Label lblContractGroep;
        private System.Windows.Forms.TextBox txtContractGroep;
        private System.Windows.Forms.CheckBox chkAcceptatieOmgeving;
        private System.Windows.Forms.CheckBox chkGeenZA;
        private System.Windows.Forms.Button btnZorgSubTrajectenAanmaken;
        private System.Windows.Forms.Button btnAlleZorgSubTrajecten;
        private System.Windows.Forms.Button btnGeenZA;
        private System.Windows.Forms.Button btnZKVBepalen;
        private System.Windows.Forms.Button btnGrouperRequest;
        private System.Windows.Forms.Button btnAanbiedenGrouper;
        private System.Windows.Forms.Button btnVerwerkGrouperantwoord;
        private System.Windows.Forms.Button btnBerekenenOHW;
        private System.Windows.Forms.Button btnControleerStartDatum;
        private System.Windows.Forms.Button btnTestaanlevering;
    }
}
