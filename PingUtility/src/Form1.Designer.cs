namespace Ping_Utility {
    partial class Form1 {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.StartStop = new System.Windows.Forms.Button();
            this.comboPorts = new System.Windows.Forms.ComboBox();
            this.groupBoxGps = new System.Windows.Forms.GroupBox();
            this.comboGps = new System.Windows.Forms.ComboBox();
            this.RadioLog = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.Repeater = new System.Windows.Forms.CheckBox();
            this.SuperEx = new System.Windows.Forms.CheckBox();
            this.NorvizoPing = new System.Windows.Forms.CheckBox();
            this.IDhex = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ID = new System.Windows.Forms.TextBox();
            this.PingButton = new System.Windows.Forms.Button();
            this.groupBoxSpectrum = new System.Windows.Forms.GroupBox();
            this.buttonSpectrum = new System.Windows.Forms.Button();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.buttonConvertLog = new System.Windows.Forms.Button();
            this.buttonSetLog = new System.Windows.Forms.Button();
            this.labelRSSI4 = new System.Windows.Forms.Label();
            this.labelRSSI3 = new System.Windows.Forms.Label();
            this.labelRSSI2 = new System.Windows.Forms.Label();
            this.labelRSSI1 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.Delay = new System.Windows.Forms.NumericUpDown();
            this.labelDev4 = new System.Windows.Forms.Label();
            this.labelDev3 = new System.Windows.Forms.Label();
            this.labelDev2 = new System.Windows.Forms.Label();
            this.labelDev1 = new System.Windows.Forms.Label();
            this.comboDev1 = new System.Windows.Forms.ComboBox();
            this.comboDev4 = new System.Windows.Forms.ComboBox();
            this.comboDev3 = new System.Windows.Forms.ComboBox();
            this.comboDev2 = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.textDev4 = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.textDev3 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textDev2 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textDev1 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.LogCount = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.textLocName = new System.Windows.Forms.TextBox();
            this.buttonStartLog = new System.Windows.Forms.Button();
            this.labeltime4 = new System.Windows.Forms.Label();
            this.labeltime3 = new System.Windows.Forms.Label();
            this.labeltime2 = new System.Windows.Forms.Label();
            this.labeltime1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBoxGps.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBoxSpectrum.SuspendLayout();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Delay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LogCount)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.StartStop);
            this.groupBox1.Controls.Add(this.comboPorts);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(287, 95);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Xtend port / Baud 115200 mk=0 api=1";
            // 
            // StartStop
            // 
            this.StartStop.Location = new System.Drawing.Point(11, 46);
            this.StartStop.Name = "StartStop";
            this.StartStop.Size = new System.Drawing.Size(260, 35);
            this.StartStop.TabIndex = 6;
            this.StartStop.Text = "Close";
            this.StartStop.UseVisualStyleBackColor = true;
            this.StartStop.Click += new System.EventHandler(this.StartStop_Click);
            // 
            // comboPorts
            // 
            this.comboPorts.FormattingEnabled = true;
            this.comboPorts.Location = new System.Drawing.Point(11, 19);
            this.comboPorts.Name = "comboPorts";
            this.comboPorts.Size = new System.Drawing.Size(260, 21);
            this.comboPorts.TabIndex = 3;
            this.comboPorts.SelectedIndexChanged += new System.EventHandler(this.comboPorts_SelectedIndexChanged);
            // 
            // groupBoxGps
            // 
            this.groupBoxGps.Controls.Add(this.comboGps);
            this.groupBoxGps.Location = new System.Drawing.Point(12, 113);
            this.groupBoxGps.Name = "groupBoxGps";
            this.groupBoxGps.Size = new System.Drawing.Size(293, 55);
            this.groupBoxGps.TabIndex = 4;
            this.groupBoxGps.TabStop = false;
            this.groupBoxGps.Text = "Gps port";
            // 
            // comboGps
            // 
            this.comboGps.FormattingEnabled = true;
            this.comboGps.Location = new System.Drawing.Point(11, 19);
            this.comboGps.Name = "comboGps";
            this.comboGps.Size = new System.Drawing.Size(260, 21);
            this.comboGps.TabIndex = 3;
            this.comboGps.SelectedIndexChanged += new System.EventHandler(this.comboGps_SelectedIndexChanged);
            // 
            // RadioLog
            // 
            this.RadioLog.Location = new System.Drawing.Point(6, 19);
            this.RadioLog.Multiline = true;
            this.RadioLog.Name = "RadioLog";
            this.RadioLog.ReadOnly = true;
            this.RadioLog.Size = new System.Drawing.Size(293, 533);
            this.RadioLog.TabIndex = 5;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.RadioLog);
            this.groupBox2.Location = new System.Drawing.Point(617, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(305, 558);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Radio log";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.Repeater);
            this.groupBox3.Controls.Add(this.SuperEx);
            this.groupBox3.Controls.Add(this.NorvizoPing);
            this.groupBox3.Controls.Add(this.IDhex);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.ID);
            this.groupBox3.Controls.Add(this.PingButton);
            this.groupBox3.Location = new System.Drawing.Point(305, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(306, 157);
            this.groupBox3.TabIndex = 5;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Ping";
            // 
            // Repeater
            // 
            this.Repeater.AutoSize = true;
            this.Repeater.Location = new System.Drawing.Point(199, 87);
            this.Repeater.Name = "Repeater";
            this.Repeater.Size = new System.Drawing.Size(97, 17);
            this.Repeater.TabIndex = 13;
            this.Repeater.Text = "9300 Repeater";
            this.Repeater.UseVisualStyleBackColor = true;
            // 
            // SuperEx
            // 
            this.SuperEx.AutoSize = true;
            this.SuperEx.Location = new System.Drawing.Point(100, 87);
            this.SuperEx.Name = "SuperEx";
            this.SuperEx.Size = new System.Drawing.Size(89, 17);
            this.SuperEx.TabIndex = 12;
            this.SuperEx.Text = "Super ext rep";
            this.SuperEx.UseVisualStyleBackColor = true;
            // 
            // NorvizoPing
            // 
            this.NorvizoPing.AutoSize = true;
            this.NorvizoPing.Location = new System.Drawing.Point(18, 87);
            this.NorvizoPing.Name = "NorvizoPing";
            this.NorvizoPing.Size = new System.Drawing.Size(57, 17);
            this.NorvizoPing.TabIndex = 11;
            this.NorvizoPing.Text = "Norvizo";
            this.NorvizoPing.UseVisualStyleBackColor = true;
            // 
            // IDhex
            // 
            this.IDhex.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IDhex.Location = new System.Drawing.Point(18, 55);
            this.IDhex.MaxLength = 4;
            this.IDhex.Name = "IDhex";
            this.IDhex.Size = new System.Drawing.Size(100, 21);
            this.IDhex.TabIndex = 9;
            this.IDhex.TextChanged += new System.EventHandler(this.IDhex_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(129, 58);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 15);
            this.label1.TabIndex = 10;
            this.label1.Text = "Hex";
            // 
            // ID
            // 
            this.ID.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ID.Location = new System.Drawing.Point(18, 20);
            this.ID.MaxLength = 3;
            this.ID.Name = "ID";
            this.ID.Size = new System.Drawing.Size(100, 21);
            this.ID.TabIndex = 8;
            this.ID.TextChanged += new System.EventHandler(this.ID_TextChanged);
            // 
            // PingButton
            // 
            this.PingButton.Location = new System.Drawing.Point(6, 113);
            this.PingButton.Name = "PingButton";
            this.PingButton.Size = new System.Drawing.Size(294, 35);
            this.PingButton.TabIndex = 7;
            this.PingButton.Text = "Ping";
            this.PingButton.UseVisualStyleBackColor = true;
            this.PingButton.Click += new System.EventHandler(this.PingButton_Click);
            // 
            // groupBoxSpectrum
            // 
            this.groupBoxSpectrum.Controls.Add(this.buttonSpectrum);
            this.groupBoxSpectrum.Location = new System.Drawing.Point(12, 375);
            this.groupBoxSpectrum.Name = "groupBoxSpectrum";
            this.groupBoxSpectrum.Size = new System.Drawing.Size(599, 195);
            this.groupBoxSpectrum.TabIndex = 6;
            this.groupBoxSpectrum.TabStop = false;
            this.groupBoxSpectrum.Text = "Spectrum Analyze";
            // 
            // buttonSpectrum
            // 
            this.buttonSpectrum.Location = new System.Drawing.Point(11, 19);
            this.buttonSpectrum.Name = "buttonSpectrum";
            this.buttonSpectrum.Size = new System.Drawing.Size(75, 23);
            this.buttonSpectrum.TabIndex = 0;
            this.buttonSpectrum.Text = "Start";
            this.buttonSpectrum.UseVisualStyleBackColor = true;
            this.buttonSpectrum.Click += new System.EventHandler(this.buttonSpectrum_Click);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.labeltime4);
            this.groupBox5.Controls.Add(this.labeltime3);
            this.groupBox5.Controls.Add(this.labeltime2);
            this.groupBox5.Controls.Add(this.labeltime1);
            this.groupBox5.Controls.Add(this.buttonConvertLog);
            this.groupBox5.Controls.Add(this.buttonSetLog);
            this.groupBox5.Controls.Add(this.labelRSSI4);
            this.groupBox5.Controls.Add(this.labelRSSI3);
            this.groupBox5.Controls.Add(this.labelRSSI2);
            this.groupBox5.Controls.Add(this.labelRSSI1);
            this.groupBox5.Controls.Add(this.label8);
            this.groupBox5.Controls.Add(this.Delay);
            this.groupBox5.Controls.Add(this.labelDev4);
            this.groupBox5.Controls.Add(this.labelDev3);
            this.groupBox5.Controls.Add(this.labelDev2);
            this.groupBox5.Controls.Add(this.labelDev1);
            this.groupBox5.Controls.Add(this.comboDev1);
            this.groupBox5.Controls.Add(this.comboDev4);
            this.groupBox5.Controls.Add(this.comboDev3);
            this.groupBox5.Controls.Add(this.comboDev2);
            this.groupBox5.Controls.Add(this.label7);
            this.groupBox5.Controls.Add(this.textDev4);
            this.groupBox5.Controls.Add(this.label6);
            this.groupBox5.Controls.Add(this.textDev3);
            this.groupBox5.Controls.Add(this.label5);
            this.groupBox5.Controls.Add(this.textDev2);
            this.groupBox5.Controls.Add(this.label4);
            this.groupBox5.Controls.Add(this.textDev1);
            this.groupBox5.Controls.Add(this.label3);
            this.groupBox5.Controls.Add(this.LogCount);
            this.groupBox5.Controls.Add(this.label2);
            this.groupBox5.Controls.Add(this.textLocName);
            this.groupBox5.Controls.Add(this.buttonStartLog);
            this.groupBox5.Location = new System.Drawing.Point(12, 174);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(599, 195);
            this.groupBox5.TabIndex = 7;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Location Logging";
            // 
            // buttonConvertLog
            // 
            this.buttonConvertLog.Location = new System.Drawing.Point(112, 155);
            this.buttonConvertLog.Name = "buttonConvertLog";
            this.buttonConvertLog.Size = new System.Drawing.Size(96, 23);
            this.buttonConvertLog.TabIndex = 29;
            this.buttonConvertLog.Text = "Convert log file";
            this.buttonConvertLog.UseVisualStyleBackColor = true;
            this.buttonConvertLog.Click += new System.EventHandler(this.buttonConvertLog_Click);
            // 
            // buttonSetLog
            // 
            this.buttonSetLog.Location = new System.Drawing.Point(22, 155);
            this.buttonSetLog.Name = "buttonSetLog";
            this.buttonSetLog.Size = new System.Drawing.Size(83, 23);
            this.buttonSetLog.TabIndex = 1;
            this.buttonSetLog.Text = "Set log file";
            this.buttonSetLog.UseVisualStyleBackColor = true;
            this.buttonSetLog.Click += new System.EventHandler(this.buttonSetLog_Click);
            // 
            // labelRSSI4
            // 
            this.labelRSSI4.AutoSize = true;
            this.labelRSSI4.Location = new System.Drawing.Point(530, 152);
            this.labelRSSI4.Name = "labelRSSI4";
            this.labelRSSI4.Size = new System.Drawing.Size(22, 13);
            this.labelRSSI4.TabIndex = 28;
            this.labelRSSI4.Text = "-40";
            // 
            // labelRSSI3
            // 
            this.labelRSSI3.AutoSize = true;
            this.labelRSSI3.Location = new System.Drawing.Point(530, 114);
            this.labelRSSI3.Name = "labelRSSI3";
            this.labelRSSI3.Size = new System.Drawing.Size(22, 13);
            this.labelRSSI3.TabIndex = 27;
            this.labelRSSI3.Text = "-40";
            // 
            // labelRSSI2
            // 
            this.labelRSSI2.AutoSize = true;
            this.labelRSSI2.Location = new System.Drawing.Point(530, 76);
            this.labelRSSI2.Name = "labelRSSI2";
            this.labelRSSI2.Size = new System.Drawing.Size(22, 13);
            this.labelRSSI2.TabIndex = 26;
            this.labelRSSI2.Text = "-40";
            // 
            // labelRSSI1
            // 
            this.labelRSSI1.AutoSize = true;
            this.labelRSSI1.Location = new System.Drawing.Point(530, 38);
            this.labelRSSI1.Name = "labelRSSI1";
            this.labelRSSI1.Size = new System.Drawing.Size(22, 13);
            this.labelRSSI1.TabIndex = 25;
            this.labelRSSI1.Text = "-40";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(19, 121);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(34, 13);
            this.label8.TabIndex = 24;
            this.label8.Text = "Delay";
            // 
            // Delay
            // 
            this.Delay.DecimalPlaces = 1;
            this.Delay.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Delay.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.Delay.Location = new System.Drawing.Point(108, 117);
            this.Delay.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.Delay.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.Delay.Name = "Delay";
            this.Delay.Size = new System.Drawing.Size(100, 23);
            this.Delay.TabIndex = 23;
            this.Delay.Value = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            // 
            // labelDev4
            // 
            this.labelDev4.AutoSize = true;
            this.labelDev4.Location = new System.Drawing.Point(499, 152);
            this.labelDev4.Name = "labelDev4";
            this.labelDev4.Size = new System.Drawing.Size(21, 13);
            this.labelDev4.TabIndex = 22;
            this.labelDev4.Text = "0%";
            // 
            // labelDev3
            // 
            this.labelDev3.AutoSize = true;
            this.labelDev3.Location = new System.Drawing.Point(499, 114);
            this.labelDev3.Name = "labelDev3";
            this.labelDev3.Size = new System.Drawing.Size(21, 13);
            this.labelDev3.TabIndex = 21;
            this.labelDev3.Text = "0%";
            // 
            // labelDev2
            // 
            this.labelDev2.AutoSize = true;
            this.labelDev2.Location = new System.Drawing.Point(499, 76);
            this.labelDev2.Name = "labelDev2";
            this.labelDev2.Size = new System.Drawing.Size(21, 13);
            this.labelDev2.TabIndex = 20;
            this.labelDev2.Text = "0%";
            // 
            // labelDev1
            // 
            this.labelDev1.AutoSize = true;
            this.labelDev1.Location = new System.Drawing.Point(499, 38);
            this.labelDev1.Name = "labelDev1";
            this.labelDev1.Size = new System.Drawing.Size(21, 13);
            this.labelDev1.TabIndex = 19;
            this.labelDev1.Text = "0%";
            // 
            // comboDev1
            // 
            this.comboDev1.FormattingEnabled = true;
            this.comboDev1.Items.AddRange(new object[] {
            "None",
            "Loopback",
            "2620",
            "Norvizo"});
            this.comboDev1.Location = new System.Drawing.Point(408, 33);
            this.comboDev1.Name = "comboDev1";
            this.comboDev1.Size = new System.Drawing.Size(85, 21);
            this.comboDev1.TabIndex = 18;
            // 
            // comboDev4
            // 
            this.comboDev4.FormattingEnabled = true;
            this.comboDev4.Items.AddRange(new object[] {
            "None",
            "Loopback",
            "2620",
            "Norvizo"});
            this.comboDev4.Location = new System.Drawing.Point(408, 149);
            this.comboDev4.Name = "comboDev4";
            this.comboDev4.Size = new System.Drawing.Size(85, 21);
            this.comboDev4.TabIndex = 17;
            // 
            // comboDev3
            // 
            this.comboDev3.FormattingEnabled = true;
            this.comboDev3.Items.AddRange(new object[] {
            "None",
            "Loopback",
            "2620",
            "Norvizo"});
            this.comboDev3.Location = new System.Drawing.Point(408, 114);
            this.comboDev3.Name = "comboDev3";
            this.comboDev3.Size = new System.Drawing.Size(85, 21);
            this.comboDev3.TabIndex = 16;
            // 
            // comboDev2
            // 
            this.comboDev2.FormattingEnabled = true;
            this.comboDev2.Items.AddRange(new object[] {
            "None",
            "Loopback",
            "2620",
            "Norvizo"});
            this.comboDev2.Location = new System.Drawing.Point(408, 71);
            this.comboDev2.Name = "comboDev2";
            this.comboDev2.Size = new System.Drawing.Size(85, 21);
            this.comboDev2.TabIndex = 15;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(225, 152);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(50, 13);
            this.label7.TabIndex = 13;
            this.label7.Text = "Device 4";
            // 
            // textDev4
            // 
            this.textDev4.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textDev4.Location = new System.Drawing.Point(293, 147);
            this.textDev4.Name = "textDev4";
            this.textDev4.Size = new System.Drawing.Size(100, 23);
            this.textDev4.TabIndex = 12;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(225, 114);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(50, 13);
            this.label6.TabIndex = 11;
            this.label6.Text = "Device 3";
            // 
            // textDev3
            // 
            this.textDev3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textDev3.Location = new System.Drawing.Point(293, 109);
            this.textDev3.Name = "textDev3";
            this.textDev3.Size = new System.Drawing.Size(100, 23);
            this.textDev3.TabIndex = 10;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(225, 76);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(50, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "Device 2";
            // 
            // textDev2
            // 
            this.textDev2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textDev2.Location = new System.Drawing.Point(293, 71);
            this.textDev2.Name = "textDev2";
            this.textDev2.Size = new System.Drawing.Size(100, 23);
            this.textDev2.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(225, 38);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(50, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Device 1";
            // 
            // textDev1
            // 
            this.textDev1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textDev1.Location = new System.Drawing.Point(293, 33);
            this.textDev1.Name = "textDev1";
            this.textDev1.Size = new System.Drawing.Size(100, 23);
            this.textDev1.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(19, 90);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(35, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Count";
            // 
            // LogCount
            // 
            this.LogCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LogCount.Location = new System.Drawing.Point(108, 86);
            this.LogCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.LogCount.Name = "LogCount";
            this.LogCount.Size = new System.Drawing.Size(100, 23);
            this.LogCount.TabIndex = 4;
            this.LogCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 60);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(77, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Location name";
            // 
            // textLocName
            // 
            this.textLocName.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textLocName.Location = new System.Drawing.Point(108, 55);
            this.textLocName.Name = "textLocName";
            this.textLocName.Size = new System.Drawing.Size(100, 23);
            this.textLocName.TabIndex = 2;
            // 
            // buttonStartLog
            // 
            this.buttonStartLog.Location = new System.Drawing.Point(19, 23);
            this.buttonStartLog.Name = "buttonStartLog";
            this.buttonStartLog.Size = new System.Drawing.Size(189, 23);
            this.buttonStartLog.TabIndex = 1;
            this.buttonStartLog.Text = "Start";
            this.buttonStartLog.UseVisualStyleBackColor = true;
            this.buttonStartLog.Click += new System.EventHandler(this.buttonStartLog_Click);
            // 
            // labeltime4
            // 
            this.labeltime4.AutoSize = true;
            this.labeltime4.Location = new System.Drawing.Point(558, 152);
            this.labeltime4.Name = "labeltime4";
            this.labeltime4.Size = new System.Drawing.Size(34, 13);
            this.labeltime4.TabIndex = 33;
            this.labeltime4.Text = "0.000";
            // 
            // labeltime3
            // 
            this.labeltime3.AutoSize = true;
            this.labeltime3.Location = new System.Drawing.Point(558, 114);
            this.labeltime3.Name = "labeltime3";
            this.labeltime3.Size = new System.Drawing.Size(34, 13);
            this.labeltime3.TabIndex = 32;
            this.labeltime3.Text = "0.000";
            // 
            // labeltime2
            // 
            this.labeltime2.AutoSize = true;
            this.labeltime2.Location = new System.Drawing.Point(558, 76);
            this.labeltime2.Name = "labeltime2";
            this.labeltime2.Size = new System.Drawing.Size(34, 13);
            this.labeltime2.TabIndex = 31;
            this.labeltime2.Text = "0.000";
            // 
            // labeltime1
            // 
            this.labeltime1.AutoSize = true;
            this.labeltime1.Location = new System.Drawing.Point(558, 38);
            this.labeltime1.Name = "labeltime1";
            this.labeltime1.Size = new System.Drawing.Size(34, 13);
            this.labeltime1.TabIndex = 30;
            this.labeltime1.Text = "0.000";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(934, 582);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBoxSpectrum);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBoxGps);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "Ping utility";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBoxGps.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBoxSpectrum.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Delay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LogCount)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox comboPorts;
        private System.Windows.Forms.GroupBox groupBoxGps;
        private System.Windows.Forms.ComboBox comboGps;
        private System.Windows.Forms.TextBox RadioLog;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button StartStop;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox NorvizoPing;
        public System.Windows.Forms.TextBox IDhex;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.TextBox ID;
        private System.Windows.Forms.Button PingButton;
        private System.Windows.Forms.CheckBox SuperEx;
        private System.Windows.Forms.CheckBox Repeater;
        private System.Windows.Forms.GroupBox groupBoxSpectrum;
        private System.Windows.Forms.Button buttonSpectrum;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.TextBox textLocName;
        private System.Windows.Forms.Button buttonStartLog;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboDev1;
        private System.Windows.Forms.ComboBox comboDev4;
        private System.Windows.Forms.ComboBox comboDev3;
        private System.Windows.Forms.ComboBox comboDev2;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox textDev4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textDev3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textDev2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textDev1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown LogCount;
        private System.Windows.Forms.Label labelDev4;
        private System.Windows.Forms.Label labelDev3;
        private System.Windows.Forms.Label labelDev2;
        private System.Windows.Forms.Label labelDev1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown Delay;
        private System.Windows.Forms.Label labelRSSI4;
        private System.Windows.Forms.Label labelRSSI3;
        private System.Windows.Forms.Label labelRSSI2;
        private System.Windows.Forms.Label labelRSSI1;
        private System.Windows.Forms.Button buttonSetLog;
        private System.Windows.Forms.Button buttonConvertLog;
        private System.Windows.Forms.Label labeltime4;
        private System.Windows.Forms.Label labeltime3;
        private System.Windows.Forms.Label labeltime2;
        private System.Windows.Forms.Label labeltime1;
    }
}
