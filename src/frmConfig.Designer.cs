namespace TalveTro
{
    partial class frmConfig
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( frmConfig ) );
            this.txtAbout = new System.Windows.Forms.TextBox();
            this.btnAutoDetect = new System.Windows.Forms.Button();
            this.gbAutoDetect = new System.Windows.Forms.GroupBox();
            this.lblLegaleze = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pbAdListening = new System.Windows.Forms.ProgressBar();
            this.btnADNext = new System.Windows.Forms.Button();
            this.btnADPrevious = new System.Windows.Forms.Button();
            this.lblADMessage = new System.Windows.Forms.Label();
            this.btnADCancel = new System.Windows.Forms.Button();
            this.cboBaudRate = new System.Windows.Forms.ComboBox();
            this.cboPort = new System.Windows.Forms.ComboBox();
            this.btnAddOK = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.lvSerialScales = new System.Windows.Forms.ListView();
            this.chComPort = new System.Windows.Forms.ColumnHeader();
            this.chBaud = new System.Windows.Forms.ColumnHeader();
            this.chkUSBProPlus = new System.Windows.Forms.CheckBox();
            this.cboUnitsRequired = new System.Windows.Forms.ComboBox();
            this.lblEventLogSource = new System.Windows.Forms.Label();
            this.lblUnitsRequired = new System.Windows.Forms.Label();
            this.lblMaximumSecondsToKeepReadings = new System.Windows.Forms.Label();
            this.lblMaximumReadingsToKeep = new System.Windows.Forms.Label();
            this.numMaximumSecondsToKeepReadings = new System.Windows.Forms.NumericUpDown();
            this.numMaximumReadingsToKeep = new System.Windows.Forms.NumericUpDown();
            this.numKeepLatestReadingForSeconds = new System.Windows.Forms.NumericUpDown();
            this.lblKeepLatestReadingForSeconds = new System.Windows.Forms.Label();
            this.txtEventLogSource = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.lblCustomerSupport = new System.Windows.Forms.Label();
            this.tmrAutoDetect = new System.Windows.Forms.Timer( this.components );
            this.chkSimulatedScales = new System.Windows.Forms.CheckBox();
            this.gbAutoDetect.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.numMaximumSecondsToKeepReadings ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.numMaximumReadingsToKeep ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.numKeepLatestReadingForSeconds ) ).BeginInit();
            this.SuspendLayout();
            // 
            // txtAbout
            // 
            this.txtAbout.BackColor = System.Drawing.SystemColors.Control;
            this.txtAbout.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtAbout.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.txtAbout.Location = new System.Drawing.Point( 0, 288 );
            this.txtAbout.Name = "txtAbout";
            this.txtAbout.Size = new System.Drawing.Size( 555, 13 );
            this.txtAbout.TabIndex = 15;
            this.txtAbout.TabStop = false;
            // 
            // btnAutoDetect
            // 
            this.btnAutoDetect.Location = new System.Drawing.Point( 448, 185 );
            this.btnAutoDetect.Name = "btnAutoDetect";
            this.btnAutoDetect.Size = new System.Drawing.Size( 92, 25 );
            this.btnAutoDetect.TabIndex = 0;
            this.btnAutoDetect.Text = "AutoDetect";
            this.btnAutoDetect.UseVisualStyleBackColor = true;
            this.btnAutoDetect.Click += new System.EventHandler( this.btnAutoDetect_Click );
            // 
            // gbAutoDetect
            // 
            this.gbAutoDetect.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.gbAutoDetect.Controls.Add( this.lblLegaleze );
            this.gbAutoDetect.Controls.Add( this.label1 );
            this.gbAutoDetect.Controls.Add( this.pbAdListening );
            this.gbAutoDetect.Controls.Add( this.btnADNext );
            this.gbAutoDetect.Controls.Add( this.btnADPrevious );
            this.gbAutoDetect.Controls.Add( this.lblADMessage );
            this.gbAutoDetect.Controls.Add( this.btnADCancel );
            this.gbAutoDetect.Location = new System.Drawing.Point( 546, 12 );
            this.gbAutoDetect.Name = "gbAutoDetect";
            this.gbAutoDetect.Size = new System.Drawing.Size( 540, 277 );
            this.gbAutoDetect.TabIndex = 21;
            this.gbAutoDetect.TabStop = false;
            this.gbAutoDetect.Text = "Auto Detection";
            this.gbAutoDetect.Visible = false;
            // 
            // lblLegaleze
            // 
            this.lblLegaleze.AutoSize = true;
            this.lblLegaleze.Location = new System.Drawing.Point( 8, 176 );
            this.lblLegaleze.Name = "lblLegaleze";
            this.lblLegaleze.Size = new System.Drawing.Size( 60, 13 );
            this.lblLegaleze.TabIndex = 23;
            this.lblLegaleze.Text = "lblLegaleze";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.label1.Location = new System.Drawing.Point( 7, 244 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 150, 26 );
            this.label1.TabIndex = 25;
            this.label1.Text = "Bravifen Customer Support\r\n1-800-555-0100";
            // 
            // pbAdListening
            // 
            this.pbAdListening.Location = new System.Drawing.Point( 10, 200 );
            this.pbAdListening.Name = "pbAdListening";
            this.pbAdListening.Size = new System.Drawing.Size( 520, 23 );
            this.pbAdListening.TabIndex = 24;
            this.pbAdListening.Visible = false;
            // 
            // btnADNext
            // 
            this.btnADNext.Location = new System.Drawing.Point( 449, 251 );
            this.btnADNext.Name = "btnADNext";
            this.btnADNext.Size = new System.Drawing.Size( 78, 19 );
            this.btnADNext.TabIndex = 28;
            this.btnADNext.Text = "Next";
            this.btnADNext.UseVisualStyleBackColor = true;
            this.btnADNext.Click += new System.EventHandler( this.btnADNext_Click );
            // 
            // btnADPrevious
            // 
            this.btnADPrevious.Location = new System.Drawing.Point( 352, 251 );
            this.btnADPrevious.Name = "btnADPrevious";
            this.btnADPrevious.Size = new System.Drawing.Size( 78, 19 );
            this.btnADPrevious.TabIndex = 27;
            this.btnADPrevious.Text = "Previous";
            this.btnADPrevious.UseVisualStyleBackColor = true;
            this.btnADPrevious.Click += new System.EventHandler( this.btnADPrevious_Click );
            // 
            // lblADMessage
            // 
            this.lblADMessage.Font = new System.Drawing.Font( "Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.lblADMessage.Location = new System.Drawing.Point( 7, 16 );
            this.lblADMessage.Name = "lblADMessage";
            this.lblADMessage.Size = new System.Drawing.Size( 529, 154 );
            this.lblADMessage.TabIndex = 22;
            this.lblADMessage.Text = "label1";
            // 
            // btnADCancel
            // 
            this.btnADCancel.Location = new System.Drawing.Point( 255, 252 );
            this.btnADCancel.Name = "btnADCancel";
            this.btnADCancel.Size = new System.Drawing.Size( 78, 19 );
            this.btnADCancel.TabIndex = 26;
            this.btnADCancel.Text = "Cancel";
            this.btnADCancel.UseVisualStyleBackColor = true;
            this.btnADCancel.Click += new System.EventHandler( this.btnADCancel_Click );
            // 
            // cboBaudRate
            // 
            this.cboBaudRate.DisplayMember = "ModelName";
            this.cboBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboBaudRate.FormattingEnabled = true;
            this.cboBaudRate.Items.AddRange( new object[] {
            "2400",
            "9600"} );
            this.cboBaudRate.Location = new System.Drawing.Point( 410, 112 );
            this.cboBaudRate.Name = "cboBaudRate";
            this.cboBaudRate.Size = new System.Drawing.Size( 87, 21 );
            this.cboBaudRate.TabIndex = 7;
            this.cboBaudRate.ValueMember = "BaudRate";
            this.cboBaudRate.Visible = false;
            this.cboBaudRate.SelectedIndexChanged += new System.EventHandler( this.cboBaudRate_SelectedIndexChanged );
            // 
            // cboPort
            // 
            this.cboPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPort.FormattingEnabled = true;
            this.cboPort.Location = new System.Drawing.Point( 349, 112 );
            this.cboPort.Name = "cboPort";
            this.cboPort.Size = new System.Drawing.Size( 55, 21 );
            this.cboPort.TabIndex = 6;
            this.cboPort.Visible = false;
            this.cboPort.SelectedIndexChanged += new System.EventHandler( this.cboPort_SelectedIndexChanged );
            // 
            // btnAddOK
            // 
            this.btnAddOK.Location = new System.Drawing.Point( 503, 112 );
            this.btnAddOK.Name = "btnAddOK";
            this.btnAddOK.Size = new System.Drawing.Size( 36, 23 );
            this.btnAddOK.TabIndex = 8;
            this.btnAddOK.Text = "OK";
            this.btnAddOK.UseVisualStyleBackColor = true;
            this.btnAddOK.Visible = false;
            this.btnAddOK.Click += new System.EventHandler( this.btnAddOK_Click );
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point( 265, 70 );
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size( 75, 23 );
            this.btnRemove.TabIndex = 5;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler( this.btnRemove_Click );
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point( 265, 41 );
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size( 75, 23 );
            this.btnAdd.TabIndex = 4;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler( this.btnAdd_Click );
            // 
            // lvSerialScales
            // 
            this.lvSerialScales.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.chComPort,
            this.chBaud} );
            this.lvSerialScales.FullRowSelect = true;
            this.lvSerialScales.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvSerialScales.HideSelection = false;
            this.lvSerialScales.Location = new System.Drawing.Point( 346, 12 );
            this.lvSerialScales.MultiSelect = false;
            this.lvSerialScales.Name = "lvSerialScales";
            this.lvSerialScales.ShowGroups = false;
            this.lvSerialScales.Size = new System.Drawing.Size( 194, 94 );
            this.lvSerialScales.TabIndex = 3;
            this.lvSerialScales.UseCompatibleStateImageBehavior = false;
            this.lvSerialScales.View = System.Windows.Forms.View.Details;
            // 
            // chComPort
            // 
            this.chComPort.Text = "Port";
            // 
            // chBaud
            // 
            this.chBaud.Text = "Baud Rate";
            this.chBaud.Width = 92;
            // 
            // chkUSBProPlus
            // 
            this.chkUSBProPlus.AutoSize = true;
            this.chkUSBProPlus.Location = new System.Drawing.Point( 402, 142 );
            this.chkUSBProPlus.Name = "chkUSBProPlus";
            this.chkUSBProPlus.Size = new System.Drawing.Size( 137, 17 );
            this.chkUSBProPlus.TabIndex = 9;
            this.chkUSBProPlus.Text = "US&B scales are present";
            this.chkUSBProPlus.UseVisualStyleBackColor = true;
            // 
            // cboUnitsRequired
            // 
            this.cboUnitsRequired.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUnitsRequired.Location = new System.Drawing.Point( 179, 194 );
            this.cboUnitsRequired.MaxDropDownItems = 3;
            this.cboUnitsRequired.Name = "cboUnitsRequired";
            this.cboUnitsRequired.Size = new System.Drawing.Size( 137, 21 );
            this.cboUnitsRequired.TabIndex = 17;
            // 
            // lblEventLogSource
            // 
            this.lblEventLogSource.AutoSize = true;
            this.lblEventLogSource.Location = new System.Drawing.Point( 96, 220 );
            this.lblEventLogSource.Name = "lblEventLogSource";
            this.lblEventLogSource.Size = new System.Drawing.Size( 72, 13 );
            this.lblEventLogSource.TabIndex = 18;
            this.lblEventLogSource.Text = "Event Source";
            // 
            // lblUnitsRequired
            // 
            this.lblUnitsRequired.AutoSize = true;
            this.lblUnitsRequired.Location = new System.Drawing.Point( 115, 197 );
            this.lblUnitsRequired.Name = "lblUnitsRequired";
            this.lblUnitsRequired.Size = new System.Drawing.Size( 53, 13 );
            this.lblUnitsRequired.TabIndex = 16;
            this.lblUnitsRequired.Text = "Use &Units";
            // 
            // lblMaximumSecondsToKeepReadings
            // 
            this.lblMaximumSecondsToKeepReadings.AutoSize = true;
            this.lblMaximumSecondsToKeepReadings.Location = new System.Drawing.Point( 19, 170 );
            this.lblMaximumSecondsToKeepReadings.Name = "lblMaximumSecondsToKeepReadings";
            this.lblMaximumSecondsToKeepReadings.Size = new System.Drawing.Size( 149, 13 );
            this.lblMaximumSecondsToKeepReadings.TabIndex = 14;
            this.lblMaximumSecondsToKeepReadings.Text = "&Keep Readings For (Seconds)";
            // 
            // lblMaximumReadingsToKeep
            // 
            this.lblMaximumReadingsToKeep.AutoSize = true;
            this.lblMaximumReadingsToKeep.Location = new System.Drawing.Point( 15, 140 );
            this.lblMaximumReadingsToKeep.Name = "lblMaximumReadingsToKeep";
            this.lblMaximumReadingsToKeep.Size = new System.Drawing.Size( 153, 13 );
            this.lblMaximumReadingsToKeep.TabIndex = 12;
            this.lblMaximumReadingsToKeep.Text = "&Maximum Number Of Readings";
            // 
            // numMaximumSecondsToKeepReadings
            // 
            this.numMaximumSecondsToKeepReadings.Increment = new decimal( new int[] {
            60,
            0,
            0,
            0} );
            this.numMaximumSecondsToKeepReadings.Location = new System.Drawing.Point( 179, 163 );
            this.numMaximumSecondsToKeepReadings.Maximum = new decimal( new int[] {
            2000000,
            0,
            0,
            0} );
            this.numMaximumSecondsToKeepReadings.Name = "numMaximumSecondsToKeepReadings";
            this.numMaximumSecondsToKeepReadings.Size = new System.Drawing.Size( 96, 20 );
            this.numMaximumSecondsToKeepReadings.TabIndex = 15;
            // 
            // numMaximumReadingsToKeep
            // 
            this.numMaximumReadingsToKeep.Location = new System.Drawing.Point( 179, 133 );
            this.numMaximumReadingsToKeep.Maximum = new decimal( new int[] {
            20000,
            0,
            0,
            0} );
            this.numMaximumReadingsToKeep.Name = "numMaximumReadingsToKeep";
            this.numMaximumReadingsToKeep.Size = new System.Drawing.Size( 96, 20 );
            this.numMaximumReadingsToKeep.TabIndex = 13;
            // 
            // numKeepLatestReadingForSeconds
            // 
            this.numKeepLatestReadingForSeconds.Location = new System.Drawing.Point( 179, 103 );
            this.numKeepLatestReadingForSeconds.Maximum = new decimal( new int[] {
            20000,
            0,
            0,
            0} );
            this.numKeepLatestReadingForSeconds.Name = "numKeepLatestReadingForSeconds";
            this.numKeepLatestReadingForSeconds.Size = new System.Drawing.Size( 96, 20 );
            this.numKeepLatestReadingForSeconds.TabIndex = 11;
            // 
            // lblKeepLatestReadingForSeconds
            // 
            this.lblKeepLatestReadingForSeconds.AutoSize = true;
            this.lblKeepLatestReadingForSeconds.Location = new System.Drawing.Point( 65, 110 );
            this.lblKeepLatestReadingForSeconds.Name = "lblKeepLatestReadingForSeconds";
            this.lblKeepLatestReadingForSeconds.Size = new System.Drawing.Size( 103, 13 );
            this.lblKeepLatestReadingForSeconds.TabIndex = 10;
            this.lblKeepLatestReadingForSeconds.Text = "&Zero After (seconds)";
            // 
            // txtEventLogSource
            // 
            this.txtEventLogSource.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtEventLogSource.Location = new System.Drawing.Point( 179, 221 );
            this.txtEventLogSource.Name = "txtEventLogSource";
            this.txtEventLogSource.ReadOnly = true;
            this.txtEventLogSource.Size = new System.Drawing.Size( 204, 13 );
            this.txtEventLogSource.TabIndex = 19;
            this.txtEventLogSource.Text = "txtEventLogSource";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point( 374, 264 );
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size( 70, 25 );
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler( this.btnCancel_Click );
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point( 469, 264 );
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size( 70, 25 );
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "Apply";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler( this.btnOK_Click );
            // 
            // lblCustomerSupport
            // 
            this.lblCustomerSupport.AutoSize = true;
            this.lblCustomerSupport.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.lblCustomerSupport.Location = new System.Drawing.Point( 9, 248 );
            this.lblCustomerSupport.Name = "lblCustomerSupport";
            this.lblCustomerSupport.Size = new System.Drawing.Size( 150, 26 );
            this.lblCustomerSupport.TabIndex = 20;
            this.lblCustomerSupport.Text = "Bravifen Customer Support\r\n1-800-555-0100";
            // 
            // tmrAutoDetect
            // 
            this.tmrAutoDetect.Tick += new System.EventHandler( this.tmrAutoDetect_Tick );
            // 
            // chkSimulatedScales
            // 
            this.chkSimulatedScales.AutoSize = true;
            this.chkSimulatedScales.Location = new System.Drawing.Point( 402, 163 );
            this.chkSimulatedScales.Name = "chkSimulatedScales";
            this.chkSimulatedScales.Size = new System.Drawing.Size( 124, 17 );
            this.chkSimulatedScales.TabIndex = 22;
            this.chkSimulatedScales.Text = "Use Simulated Scale";
            this.chkSimulatedScales.UseVisualStyleBackColor = true;
            this.chkSimulatedScales.CheckedChanged += new System.EventHandler( this.chkSimulatedScales_CheckedChanged );
            // 
            // frmConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 555, 301 );
            this.Controls.Add( this.gbAutoDetect );
            this.Controls.Add( this.lblCustomerSupport );
            this.Controls.Add( this.txtEventLogSource );
            this.Controls.Add( this.btnCancel );
            this.Controls.Add( this.btnOK );
            this.Controls.Add( this.cboBaudRate );
            this.Controls.Add( this.cboPort );
            this.Controls.Add( this.btnAddOK );
            this.Controls.Add( this.btnRemove );
            this.Controls.Add( this.btnAdd );
            this.Controls.Add( this.lvSerialScales );
            this.Controls.Add( this.chkUSBProPlus );
            this.Controls.Add( this.cboUnitsRequired );
            this.Controls.Add( this.lblEventLogSource );
            this.Controls.Add( this.lblUnitsRequired );
            this.Controls.Add( this.lblMaximumSecondsToKeepReadings );
            this.Controls.Add( this.lblMaximumReadingsToKeep );
            this.Controls.Add( this.numMaximumSecondsToKeepReadings );
            this.Controls.Add( this.numMaximumReadingsToKeep );
            this.Controls.Add( this.numKeepLatestReadingForSeconds );
            this.Controls.Add( this.lblKeepLatestReadingForSeconds );
            this.Controls.Add( this.btnAutoDetect );
            this.Controls.Add( this.txtAbout );
            this.Controls.Add( this.chkSimulatedScales );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
            this.Name = "frmConfig";
            this.Text = "Configure Health o meter scales";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.frmConfig_FormClosing );
            this.gbAutoDetect.ResumeLayout( false );
            this.gbAutoDetect.PerformLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.numMaximumSecondsToKeepReadings ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.numMaximumReadingsToKeep ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.numKeepLatestReadingForSeconds ) ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtAbout;
        private System.Windows.Forms.Button btnAutoDetect;
        private System.Windows.Forms.GroupBox gbAutoDetect;
        private System.Windows.Forms.Label lblADMessage;
        private System.Windows.Forms.Button btnADCancel;
        private System.Windows.Forms.ComboBox cboBaudRate;
        private System.Windows.Forms.ComboBox cboPort;
        private System.Windows.Forms.Button btnAddOK;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.ListView lvSerialScales;
        private System.Windows.Forms.ColumnHeader chComPort;
        private System.Windows.Forms.ColumnHeader chBaud;
        private System.Windows.Forms.CheckBox chkUSBProPlus;
        private System.Windows.Forms.ComboBox cboUnitsRequired;
        private System.Windows.Forms.Label lblEventLogSource;
        private System.Windows.Forms.Label lblUnitsRequired;
        private System.Windows.Forms.Label lblMaximumSecondsToKeepReadings;
        private System.Windows.Forms.Label lblMaximumReadingsToKeep;
        private System.Windows.Forms.NumericUpDown numMaximumSecondsToKeepReadings;
        private System.Windows.Forms.NumericUpDown numMaximumReadingsToKeep;
        private System.Windows.Forms.NumericUpDown numKeepLatestReadingForSeconds;
        private System.Windows.Forms.Label lblKeepLatestReadingForSeconds;
        private System.Windows.Forms.Button btnADNext;
        private System.Windows.Forms.Button btnADPrevious;
        private System.Windows.Forms.TextBox txtEventLogSource;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.ProgressBar pbAdListening;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblCustomerSupport;
        private System.Windows.Forms.Label lblLegaleze;
        private System.Windows.Forms.Timer tmrAutoDetect;
        private System.Windows.Forms.CheckBox chkSimulatedScales;
    }
}
