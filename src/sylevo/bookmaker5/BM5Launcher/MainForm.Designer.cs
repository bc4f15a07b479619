namespace sylevo.bookmaker5.BM5Launcher
{
    partial class MainForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.statusLabel = new System.Windows.Forms.Label();
            this.settingsTabControl = new System.Windows.Forms.TabControl();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.jumpListMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkTimer = new System.Windows.Forms.Timer(this.components);
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.appsPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.appSettingsLabel = new System.Windows.Forms.Label();
            this.appGrid = new System.Windows.Forms.TableLayoutPanel();
            this.serverSettingsTabPage = new System.Windows.Forms.TabPage();
            this.serverServerTextBox = new System.Windows.Forms.TextBox();
            this.serverServerLabel = new System.Windows.Forms.Label();
            this.serverHostLabel = new System.Windows.Forms.Label();
            this.serverHostTextBox = new System.Windows.Forms.TextBox();
            this.selectServerRadioButton = new System.Windows.Forms.RadioButton();
            this.serverComboBox = new System.Windows.Forms.ComboBox();
            this.EnterServerRadioButton = new System.Windows.Forms.RadioButton();
            this.miscSettingsTabPage = new System.Windows.Forms.TabPage();
            this.rememberLogonNameSettingsCheckBox = new System.Windows.Forms.CheckBox();
            this.autoLogonSettingCheckBox = new System.Windows.Forms.CheckBox();
            this.languageComboBox = new System.Windows.Forms.ComboBox();
            this.languageLabel = new System.Windows.Forms.Label();
            this.autostartCheckBox = new System.Windows.Forms.CheckBox();
            this.logonPanel = new System.Windows.Forms.Panel();
            this.rememberLogonNameCheckBox = new System.Windows.Forms.CheckBox();
            this.autoLogonCheckBox = new System.Windows.Forms.CheckBox();
            this.logonSettingsPanel = new System.Windows.Forms.Panel();
            this.logonSettingsLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.userNameLabel = new System.Windows.Forms.Label();
            this.userNameTextBox = new System.Windows.Forms.TextBox();
            this.settingsTabControl.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.jumpListMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.appsPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.serverSettingsTabPage.SuspendLayout();
            this.miscSettingsTabPage.SuspendLayout();
            this.logonPanel.SuspendLayout();
            this.logonSettingsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.BackColor = System.Drawing.Color.White;
            this.progressBar.Location = new System.Drawing.Point(16, 336);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(259, 16);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 1;
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(13, 297);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(262, 31);
            this.statusLabel.TabIndex = 2;
            this.statusLabel.Text = "STARTING...";
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // settingsTabControl
            // 
            this.settingsTabControl.Controls.Add(this.serverSettingsTabPage);
            this.settingsTabControl.Controls.Add(this.miscSettingsTabPage);
            this.settingsTabControl.Location = new System.Drawing.Point(12, 12);
            this.settingsTabControl.Name = "settingsTabControl";
            this.settingsTabControl.SelectedIndex = 0;
            this.settingsTabControl.Size = new System.Drawing.Size(267, 282);
            this.settingsTabControl.TabIndex = 4;
            this.settingsTabControl.Visible = false;
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.okButton);
            this.buttonPanel.Controls.Add(this.cancelButton);
            this.buttonPanel.Location = new System.Drawing.Point(16, 331);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(259, 26);
            this.buttonPanel.TabIndex = 5;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(89, 0);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(82, 26);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(177, 0);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(82, 26);
            this.cancelButton.TabIndex = 0;
            this.cancelButton.Text = "CLOSE";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.jumpListMenuStrip;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "bookmaker5";
            this.notifyIcon.Visible = true;
            // 
            // jumpListMenuStrip
            // 
            this.jumpListMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.settingsToolStripMenuItem});
            this.jumpListMenuStrip.Name = "jumpListMenuStrip";
            this.jumpListMenuStrip.Size = new System.Drawing.Size(117, 26);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.settingsToolStripMenuItem.Text = "Settings";
            // 
            // checkTimer
            // 
            this.checkTimer.Interval = 10000;
            this.checkTimer.Tick += new System.EventHandler(this.checkTimer_Tick);
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Image = global::sylevo.bookmaker5.BM5Launcher.Properties.Resources.bm6_256;
            this.logoPictureBox.Location = new System.Drawing.Point(16, 35);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(259, 255);
            this.logoPictureBox.TabIndex = 0;
            this.logoPictureBox.TabStop = false;
            // 
            // appsPanel
            // 
            this.appsPanel.BackColor = System.Drawing.Color.White;
            this.appsPanel.BackgroundImage = global::sylevo.bookmaker5.BM5Launcher.Properties.Resources.bm6_256_alpha;
            this.appsPanel.Controls.Add(this.panel1);
            this.appsPanel.Controls.Add(this.appGrid);
            this.appsPanel.Location = new System.Drawing.Point(16, 35);
            this.appsPanel.Name = "appsPanel";
            this.appsPanel.Size = new System.Drawing.Size(259, 255);
            this.appsPanel.TabIndex = 8;
            this.appsPanel.Visible = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.Controls.Add(this.appSettingsLabel);
            this.panel1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panel1.Location = new System.Drawing.Point(136, 220);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(124, 32);
            this.panel1.TabIndex = 1;
            // 
            // appSettingsLabel
            // 
            this.appSettingsLabel.Dock = System.Windows.Forms.DockStyle.Right;
            this.appSettingsLabel.Image = global::sylevo.bookmaker5.BM5Launcher.Properties.Resources.cog_3x;
            this.appSettingsLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.appSettingsLabel.Location = new System.Drawing.Point(92, 0);
            this.appSettingsLabel.Name = "appSettingsLabel";
            this.appSettingsLabel.Size = new System.Drawing.Size(32, 32);
            this.appSettingsLabel.TabIndex = 0;
            this.appSettingsLabel.Click += new System.EventHandler(this.appSettingsLabel_Click);
            // 
            // appGrid
            // 
            this.appGrid.BackColor = System.Drawing.Color.Transparent;
            this.appGrid.ColumnCount = 3;
            this.appGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.appGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.appGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.appGrid.Location = new System.Drawing.Point(0, 0);
            this.appGrid.Name = "appGrid";
            this.appGrid.Padding = new System.Windows.Forms.Padding(44, 77, 0, 0);
            this.appGrid.RowCount = 3;
            this.appGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.appGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.appGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.appGrid.Size = new System.Drawing.Size(259, 231);
            this.appGrid.TabIndex = 3;
            // 
            // serverSettingsTabPage
            // 
            this.serverSettingsTabPage.BackColor = System.Drawing.Color.White;
            this.serverSettingsTabPage.BackgroundImage = global::sylevo.bookmaker5.BM5Launcher.Properties.Resources.bm6_256_alpha;
            this.serverSettingsTabPage.Controls.Add(this.serverServerTextBox);
            this.serverSettingsTabPage.Controls.Add(this.serverServerLabel);
            this.serverSettingsTabPage.Controls.Add(this.serverHostLabel);
            this.serverSettingsTabPage.Controls.Add(this.serverHostTextBox);
            this.serverSettingsTabPage.Controls.Add(this.selectServerRadioButton);
            this.serverSettingsTabPage.Controls.Add(this.serverComboBox);
            this.serverSettingsTabPage.Controls.Add(this.EnterServerRadioButton);
            this.serverSettingsTabPage.Location = new System.Drawing.Point(4, 23);
            this.serverSettingsTabPage.Name = "serverSettingsTabPage";
            this.serverSettingsTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.serverSettingsTabPage.Size = new System.Drawing.Size(259, 255);
            this.serverSettingsTabPage.TabIndex = 0;
            this.serverSettingsTabPage.Text = "SERVER";
            // 
            // serverServerTextBox
            // 
            this.serverServerTextBox.Location = new System.Drawing.Point(24, 164);
            this.serverServerTextBox.Name = "serverServerTextBox";
            this.serverServerTextBox.Size = new System.Drawing.Size(229, 20);
            this.serverServerTextBox.TabIndex = 5;
            // 
            // serverServerLabel
            // 
            this.serverServerLabel.AutoSize = true;
            this.serverServerLabel.BackColor = System.Drawing.Color.Transparent;
            this.serverServerLabel.Location = new System.Drawing.Point(21, 147);
            this.serverServerLabel.Name = "serverServerLabel";
            this.serverServerLabel.Size = new System.Drawing.Size(51, 14);
            this.serverServerLabel.TabIndex = 7;
            this.serverServerLabel.Text = "SERVER:";
            // 
            // serverHostLabel
            // 
            this.serverHostLabel.AutoSize = true;
            this.serverHostLabel.BackColor = System.Drawing.Color.Transparent;
            this.serverHostLabel.Location = new System.Drawing.Point(21, 107);
            this.serverHostLabel.Name = "serverHostLabel";
            this.serverHostLabel.Size = new System.Drawing.Size(37, 14);
            this.serverHostLabel.TabIndex = 6;
            this.serverHostLabel.Text = "HOST:";
            // 
            // serverHostTextBox
            // 
            this.serverHostTextBox.Location = new System.Drawing.Point(24, 124);
            this.serverHostTextBox.Name = "serverHostTextBox";
            this.serverHostTextBox.Size = new System.Drawing.Size(229, 20);
            this.serverHostTextBox.TabIndex = 4;
            // 
            // selectServerRadioButton
            // 
            this.selectServerRadioButton.AutoSize = true;
            this.selectServerRadioButton.BackColor = System.Drawing.Color.Transparent;
            this.selectServerRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.selectServerRadioButton.Location = new System.Drawing.Point(6, 11);
            this.selectServerRadioButton.Name = "selectServerRadioButton";
            this.selectServerRadioButton.Size = new System.Drawing.Size(93, 18);
            this.selectServerRadioButton.TabIndex = 1;
            this.selectServerRadioButton.TabStop = true;
            this.selectServerRadioButton.Text = "Select Server:";
            this.selectServerRadioButton.UseVisualStyleBackColor = false;
            this.selectServerRadioButton.CheckedChanged += new System.EventHandler(this.selectServerRadioButton_CheckedChanged);
            // 
            // serverComboBox
            // 
            this.serverComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.serverComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.serverComboBox.FormattingEnabled = true;
            this.serverComboBox.Location = new System.Drawing.Point(24, 35);
            this.serverComboBox.Name = "serverComboBox";
            this.serverComboBox.Size = new System.Drawing.Size(229, 22);
            this.serverComboBox.TabIndex = 0;
            // 
            // EnterServerRadioButton
            // 
            this.EnterServerRadioButton.AutoSize = true;
            this.EnterServerRadioButton.BackColor = System.Drawing.Color.Transparent;
            this.EnterServerRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.EnterServerRadioButton.Location = new System.Drawing.Point(6, 86);
            this.EnterServerRadioButton.Name = "EnterServerRadioButton";
            this.EnterServerRadioButton.Size = new System.Drawing.Size(113, 18);
            this.EnterServerRadioButton.TabIndex = 2;
            this.EnterServerRadioButton.TabStop = true;
            this.EnterServerRadioButton.Text = "Enter new Server:";
            this.EnterServerRadioButton.UseVisualStyleBackColor = false;
            this.EnterServerRadioButton.CheckedChanged += new System.EventHandler(this.selectServerRadioButton_CheckedChanged);
            // 
            // miscSettingsTabPage
            // 
            this.miscSettingsTabPage.BackColor = System.Drawing.Color.White;
            this.miscSettingsTabPage.BackgroundImage = global::sylevo.bookmaker5.BM5Launcher.Properties.Resources.bm6_256_alpha;
            this.miscSettingsTabPage.Controls.Add(this.rememberLogonNameSettingsCheckBox);
            this.miscSettingsTabPage.Controls.Add(this.autoLogonSettingCheckBox);
            this.miscSettingsTabPage.Controls.Add(this.languageComboBox);
            this.miscSettingsTabPage.Controls.Add(this.languageLabel);
            this.miscSettingsTabPage.Controls.Add(this.autostartCheckBox);
            this.miscSettingsTabPage.Location = new System.Drawing.Point(4, 23);
            this.miscSettingsTabPage.Name = "miscSettingsTabPage";
            this.miscSettingsTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.miscSettingsTabPage.Size = new System.Drawing.Size(259, 255);
            this.miscSettingsTabPage.TabIndex = 1;
            this.miscSettingsTabPage.Text = "MISC.";
            // 
            // rememberLogonNameSettingsCheckBox
            // 
            this.rememberLogonNameSettingsCheckBox.AutoSize = true;
            this.rememberLogonNameSettingsCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.rememberLogonNameSettingsCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rememberLogonNameSettingsCheckBox.Location = new System.Drawing.Point(9, 101);
            this.rememberLogonNameSettingsCheckBox.Name = "rememberLogonNameSettingsCheckBox";
            this.rememberLogonNameSettingsCheckBox.Size = new System.Drawing.Size(138, 18);
            this.rememberLogonNameSettingsCheckBox.TabIndex = 16;
            this.rememberLogonNameSettingsCheckBox.Text = "Remember Logon-Name";
            this.rememberLogonNameSettingsCheckBox.UseVisualStyleBackColor = false;
            // 
            // autoLogonSettingCheckBox
            // 
            this.autoLogonSettingCheckBox.AutoSize = true;
            this.autoLogonSettingCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.autoLogonSettingCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.autoLogonSettingCheckBox.Location = new System.Drawing.Point(9, 126);
            this.autoLogonSettingCheckBox.Name = "autoLogonSettingCheckBox";
            this.autoLogonSettingCheckBox.Size = new System.Drawing.Size(177, 18);
            this.autoLogonSettingCheckBox.TabIndex = 15;
            this.autoLogonSettingCheckBox.Text = "Auto-Logon (not recommended)";
            this.autoLogonSettingCheckBox.UseVisualStyleBackColor = false;
            this.autoLogonSettingCheckBox.CheckedChanged += new System.EventHandler(this.autoLogonSettingCheckBox_CheckedChanged);
            // 
            // languageComboBox
            // 
            this.languageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.languageComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.languageComboBox.FormattingEnabled = true;
            this.languageComboBox.Location = new System.Drawing.Point(24, 35);
            this.languageComboBox.Name = "languageComboBox";
            this.languageComboBox.Size = new System.Drawing.Size(229, 22);
            this.languageComboBox.TabIndex = 12;
            // 
            // languageLabel
            // 
            this.languageLabel.AutoSize = true;
            this.languageLabel.BackColor = System.Drawing.Color.Transparent;
            this.languageLabel.Location = new System.Drawing.Point(6, 11);
            this.languageLabel.Name = "languageLabel";
            this.languageLabel.Size = new System.Drawing.Size(68, 14);
            this.languageLabel.TabIndex = 11;
            this.languageLabel.Text = "LANGUAGE:";
            // 
            // autostartCheckBox
            // 
            this.autostartCheckBox.AutoSize = true;
            this.autostartCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.autostartCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.autostartCheckBox.Location = new System.Drawing.Point(9, 77);
            this.autostartCheckBox.Name = "autostartCheckBox";
            this.autostartCheckBox.Size = new System.Drawing.Size(139, 18);
            this.autostartCheckBox.TabIndex = 0;
            this.autostartCheckBox.Text = "Start on System-Startup";
            this.autostartCheckBox.UseVisualStyleBackColor = false;
            // 
            // logonPanel
            // 
            this.logonPanel.BackColor = System.Drawing.Color.White;
            this.logonPanel.BackgroundImage = global::sylevo.bookmaker5.BM5Launcher.Properties.Resources.bm6_256_alpha;
            this.logonPanel.Controls.Add(this.rememberLogonNameCheckBox);
            this.logonPanel.Controls.Add(this.autoLogonCheckBox);
            this.logonPanel.Controls.Add(this.logonSettingsPanel);
            this.logonPanel.Controls.Add(this.passwordTextBox);
            this.logonPanel.Controls.Add(this.passwordLabel);
            this.logonPanel.Controls.Add(this.userNameLabel);
            this.logonPanel.Controls.Add(this.userNameTextBox);
            this.logonPanel.Location = new System.Drawing.Point(16, 35);
            this.logonPanel.Name = "logonPanel";
            this.logonPanel.Size = new System.Drawing.Size(259, 255);
            this.logonPanel.TabIndex = 7;
            this.logonPanel.Visible = false;
            // 
            // rememberLogonNameCheckBox
            // 
            this.rememberLogonNameCheckBox.AutoSize = true;
            this.rememberLogonNameCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.rememberLogonNameCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rememberLogonNameCheckBox.Location = new System.Drawing.Point(14, 150);
            this.rememberLogonNameCheckBox.Name = "rememberLogonNameCheckBox";
            this.rememberLogonNameCheckBox.Size = new System.Drawing.Size(138, 18);
            this.rememberLogonNameCheckBox.TabIndex = 14;
            this.rememberLogonNameCheckBox.Text = "Remember Logon-Name";
            this.rememberLogonNameCheckBox.UseVisualStyleBackColor = false;
            // 
            // autoLogonCheckBox
            // 
            this.autoLogonCheckBox.AutoSize = true;
            this.autoLogonCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.autoLogonCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.autoLogonCheckBox.Location = new System.Drawing.Point(14, 174);
            this.autoLogonCheckBox.Name = "autoLogonCheckBox";
            this.autoLogonCheckBox.Size = new System.Drawing.Size(177, 18);
            this.autoLogonCheckBox.TabIndex = 13;
            this.autoLogonCheckBox.Text = "Auto-Logon (not recommended)";
            this.autoLogonCheckBox.UseVisualStyleBackColor = false;
            this.autoLogonCheckBox.CheckedChanged += new System.EventHandler(this.autoLogonCheckBox_CheckedChanged);
            // 
            // logonSettingsPanel
            // 
            this.logonSettingsPanel.BackColor = System.Drawing.Color.Transparent;
            this.logonSettingsPanel.Controls.Add(this.logonSettingsLabel);
            this.logonSettingsPanel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.logonSettingsPanel.Location = new System.Drawing.Point(136, 220);
            this.logonSettingsPanel.Name = "logonSettingsPanel";
            this.logonSettingsPanel.Size = new System.Drawing.Size(124, 32);
            this.logonSettingsPanel.TabIndex = 12;
            // 
            // logonSettingsLabel
            // 
            this.logonSettingsLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.logonSettingsLabel.Dock = System.Windows.Forms.DockStyle.Right;
            this.logonSettingsLabel.Image = global::sylevo.bookmaker5.BM5Launcher.Properties.Resources.cog_3x;
            this.logonSettingsLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.logonSettingsLabel.Location = new System.Drawing.Point(92, 0);
            this.logonSettingsLabel.Name = "logonSettingsLabel";
            this.logonSettingsLabel.Size = new System.Drawing.Size(32, 32);
            this.logonSettingsLabel.TabIndex = 0;
            this.logonSettingsLabel.Click += new System.EventHandler(this.logonSettingsLabel_Click);
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(14, 124);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.PasswordChar = '*';
            this.passwordTextBox.Size = new System.Drawing.Size(229, 20);
            this.passwordTextBox.TabIndex = 9;
            this.passwordTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.passwordTextBox_KeyDown);
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.BackColor = System.Drawing.Color.Transparent;
            this.passwordLabel.Location = new System.Drawing.Point(5, 101);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(69, 14);
            this.passwordLabel.TabIndex = 11;
            this.passwordLabel.Text = "PASSWORD:";
            // 
            // userNameLabel
            // 
            this.userNameLabel.AutoSize = true;
            this.userNameLabel.BackColor = System.Drawing.Color.Transparent;
            this.userNameLabel.Location = new System.Drawing.Point(5, 43);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new System.Drawing.Size(66, 14);
            this.userNameLabel.TabIndex = 10;
            this.userNameLabel.Text = "USERNAME:";
            // 
            // userNameTextBox
            // 
            this.userNameTextBox.Location = new System.Drawing.Point(14, 63);
            this.userNameTextBox.Name = "userNameTextBox";
            this.userNameTextBox.Size = new System.Drawing.Size(229, 20);
            this.userNameTextBox.TabIndex = 8;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(288, 363);
            this.Controls.Add(this.buttonPanel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.logonPanel);
            this.Controls.Add(this.logoPictureBox);
            this.Controls.Add(this.settingsTabControl);
            this.Controls.Add(this.appsPanel);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "bookmaker6";
            this.settingsTabControl.ResumeLayout(false);
            this.buttonPanel.ResumeLayout(false);
            this.jumpListMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.appsPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.serverSettingsTabPage.ResumeLayout(false);
            this.serverSettingsTabPage.PerformLayout();
            this.miscSettingsTabPage.ResumeLayout(false);
            this.miscSettingsTabPage.PerformLayout();
            this.logonPanel.ResumeLayout(false);
            this.logonPanel.PerformLayout();
            this.logonSettingsPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label serverHostLabel;
        private System.Windows.Forms.TextBox serverServerTextBox;
        private System.Windows.Forms.TextBox serverHostTextBox;
        private System.Windows.Forms.RadioButton EnterServerRadioButton;
        private System.Windows.Forms.RadioButton selectServerRadioButton;
        private System.Windows.Forms.ComboBox serverComboBox;
        private System.Windows.Forms.TabControl settingsTabControl;
        private System.Windows.Forms.TabPage serverSettingsTabPage;
        private System.Windows.Forms.TabPage miscSettingsTabPage;
        private System.Windows.Forms.Label serverServerLabel;
        private System.Windows.Forms.Panel buttonPanel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label languageLabel;
        private System.Windows.Forms.CheckBox autostartCheckBox;
        private System.Windows.Forms.Panel logonPanel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label userNameLabel;
        private System.Windows.Forms.TextBox userNameTextBox;
        private System.Windows.Forms.ComboBox languageComboBox;
        private System.Windows.Forms.Panel appsPanel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label appSettingsLabel;
        private System.Windows.Forms.Panel logonSettingsPanel;
        private System.Windows.Forms.Label logonSettingsLabel;
        private System.Windows.Forms.TableLayoutPanel appGrid;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip jumpListMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.Timer checkTimer;
        private System.Windows.Forms.CheckBox rememberLogonNameCheckBox;
        private System.Windows.Forms.CheckBox autoLogonCheckBox;
        private System.Windows.Forms.CheckBox rememberLogonNameSettingsCheckBox;
        private System.Windows.Forms.CheckBox autoLogonSettingCheckBox;
    }
}
