/*
 * A Windows Forms program that runs from the system tray and syncs a shop's local data with a
 * remote API and Azure blob storage. Start, called from Form1_Load, allows only one running
 * instance, then reads an .ini file and an encrypted registry license, which fill the static
 * paths, shop id and connection strings. Each sync pass runs RunProcessX on a new thread, both at
 * startup and on every timer tick. A pass refreshes the access token, uploads repair-order files
 * and invoices, downloads products and unit conversions into the local .mdb, uploads a zipped
 * database dump once a night and checks for product and program updates. Only one pass runs at a
 * time, guarded by syncLock and processSyncing, and the pass reaches form controls only through
 * MainForm.Invoke.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Configuration;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Net;
using System.Xml.Serialization;

using RestSharp;
using Newtonsoft.Json;
using blowfish;
using System.Threading;

using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage;
using System.Timers;
using Microsoft.Win32;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Policy;
using System.IO.Compression;
using System.Reflection;

namespace welviZo
{
    /// <summary>
    /// Holds both the tray window (instance members) and the whole sync engine (static members).
    /// The static state lasts for the process, so only the form referenced by MainForm drives it.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// ReadLicense joins these three in order to form the Blowfish key. That key decrypts the
        /// process code and the registry license value, so changing any part changes which registry
        /// key is found.
        /// </summary>
        public const string BlowfishKey1 = "YOUR_KEY_PART_1";
        public const string BlowfishKey2 = "YOUR_KEY_PART_2";
        public const string BlowfishKey3 = "YOUR_KEY_PART_3";


        /// <summary>
        /// Backing store for TIMERINTERVAL. It is static, so the last value set outlives the form
        /// instance, and it is only ever copied into the read-only textbox.
        /// </summary>
        private static string _timerinterval = "";
        private static string _nextdatabasesync = "";
        /// <summary>
        /// Holds "notset" until the SHOPID setter assigns the id read from the license.
        /// </summary>
        private string _shopid = "notset";
        /// <summary>
        /// Set from the hidden Full Product Download checkbox and read by DownloadProducts.
        /// RunProcessX unchecks the box after every pass, and that resets this flag to false
        /// through the CheckedChanged handler.
        /// </summary>
        private static bool _runfullproductsync = false;

        /// <summary>
        /// Owns components that need disposing, such as the tray icon and its context menu, which
        /// are created with this container in InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region "InitializeComponent"

        
        /// <summary>
        /// Releases the container's components, notifyIcon among them, only when disposing is true.
        /// The base class then releases the form's own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the menus, tray icon and status controls and wires each event to a handler in
        /// this class. Every handler named here must exist with the matching delegate signature.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCopyScreenLog = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuClearScreenLog = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuViewLog = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuDeleteLog = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuTray = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuTrayOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTraySyncNow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuTrayExit = new System.Windows.Forms.ToolStripMenuItem();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.cmdRunBackground = new System.Windows.Forms.Button();
            this.chkBackground = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lblNodeID = new System.Windows.Forms.Label();
            this.cmdInstallUpdate = new System.Windows.Forms.Button();
            this.checkBoxFullSync = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxDataSyncInterval = new System.Windows.Forms.TextBox();
            this.textBoxNextDatabaseUpsync = new System.Windows.Forms.TextBox();
            this.labelRunMode = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.menuStrip1.SuspendLayout();
            this.contextMenuTray.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(844, 24);
            this.menuStrip1.TabIndex = 4;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuExit});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Size = new System.Drawing.Size(93, 22);
            this.mnuExit.Text = "Exit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuCopyScreenLog,
            this.mnuClearScreenLog});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
            this.editToolStripMenuItem.Text = "Edit";
            // 
            // mnuCopyScreenLog
            // 
            this.mnuCopyScreenLog.Name = "mnuCopyScreenLog";
            this.mnuCopyScreenLog.Size = new System.Drawing.Size(232, 22);
            this.mnuCopyScreenLog.Text = "Copy Screen Log to Clipboard";
            this.mnuCopyScreenLog.Click += new System.EventHandler(this.mnuCopyScreenLog_Click);
            // 
            // mnuClearScreenLog
            // 
            this.mnuClearScreenLog.Name = "mnuClearScreenLog";
            this.mnuClearScreenLog.Size = new System.Drawing.Size(232, 22);
            this.mnuClearScreenLog.Text = "Clear Screen Log";
            this.mnuClearScreenLog.Click += new System.EventHandler(this.mnuClearScreenLog_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuViewLog,
            this.mnuDeleteLog,
            this.toolStripSeparator1,
            this.mnuOptions});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.toolsToolStripMenuItem.Text = "Tools";
            // 
            // mnuViewLog
            // 
            this.mnuViewLog.Name = "mnuViewLog";
            this.mnuViewLog.Size = new System.Drawing.Size(151, 22);
            this.mnuViewLog.Text = "View Log File";
            this.mnuViewLog.Click += new System.EventHandler(this.mnuViewLog_Click);
            // 
            // mnuDeleteLog
            // 
            this.mnuDeleteLog.Name = "mnuDeleteLog";
            this.mnuDeleteLog.Size = new System.Drawing.Size(151, 22);
            this.mnuDeleteLog.Text = "Delete Log File";
            this.mnuDeleteLog.Click += new System.EventHandler(this.mnuDeleteLog_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(148, 6);
            // 
            // mnuOptions
            // 
            this.mnuOptions.Name = "mnuOptions";
            this.mnuOptions.Size = new System.Drawing.Size(151, 22);
            this.mnuOptions.Text = "Options...";
            this.mnuOptions.Click += new System.EventHandler(this.mnuOptions_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAbout});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // mnuAbout
            // 
            this.mnuAbout.Name = "mnuAbout";
            this.mnuAbout.Size = new System.Drawing.Size(107, 22);
            this.mnuAbout.Text = "About";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.contextMenuTray;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "Background Processor Pro";
            this.notifyIcon.Visible = true;
            this.notifyIcon.BalloonTipClicked += new System.EventHandler(this.notifyIcon_BalloonTipClicked);
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            // 
            // contextMenuTray
            // 
            this.contextMenuTray.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuTrayOpen,
            this.mnuTraySyncNow,
            this.toolStripSeparator2,
            this.mnuTrayExit});
            this.contextMenuTray.Name = "contextMenuStrip1";
            this.contextMenuTray.Size = new System.Drawing.Size(128, 76);
            // 
            // mnuTrayOpen
            // 
            this.mnuTrayOpen.Name = "mnuTrayOpen";
            this.mnuTrayOpen.Size = new System.Drawing.Size(127, 22);
            this.mnuTrayOpen.Text = "Open";
            this.mnuTrayOpen.Click += new System.EventHandler(this.mnuTrayOpen_Click);
            // 
            // mnuTraySyncNow
            // 
            this.mnuTraySyncNow.Name = "mnuTraySyncNow";
            this.mnuTraySyncNow.Size = new System.Drawing.Size(127, 22);
            this.mnuTraySyncNow.Text = "Sync Now";
            this.mnuTraySyncNow.Click += new System.EventHandler(this.mnuTraySyncNow_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(124, 6);
            // 
            // mnuTrayExit
            // 
            this.mnuTrayExit.Name = "mnuTrayExit";
            this.mnuTrayExit.Size = new System.Drawing.Size(127, 22);
            this.mnuTrayExit.Text = "Exit";
            this.mnuTrayExit.Click += new System.EventHandler(this.mnuTrayExit_Click);
            // 
            // txtStatus
            // 
            this.txtStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtStatus.Location = new System.Drawing.Point(22, 117);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtStatus.Size = new System.Drawing.Size(630, 306);
            this.txtStatus.TabIndex = 6;
            // 
            // cmdRunBackground
            // 
            this.cmdRunBackground.Location = new System.Drawing.Point(697, 322);
            this.cmdRunBackground.Name = "cmdRunBackground";
            this.cmdRunBackground.Size = new System.Drawing.Size(93, 30);
            this.cmdRunBackground.TabIndex = 14;
            this.cmdRunBackground.Text = "Sync Now";
            this.cmdRunBackground.UseVisualStyleBackColor = true;
            this.cmdRunBackground.Click += new System.EventHandler(this.cmdRunBackground_Click);
            // 
            // chkBackground
            // 
            this.chkBackground.AutoSize = true;
            this.chkBackground.Checked = true;
            this.chkBackground.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkBackground.Location = new System.Drawing.Point(24, 62);
            this.chkBackground.Name = "chkBackground";
            this.chkBackground.Size = new System.Drawing.Size(173, 17);
            this.chkBackground.TabIndex = 15;
            this.chkBackground.Text = "Enable background processing";
            this.chkBackground.UseVisualStyleBackColor = true;
            this.chkBackground.Visible = false;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(658, 64);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(49, 13);
            this.label3.TabIndex = 16;
            this.label3.Text = "Shop ID:";
            // 
            // lblNodeID
            // 
            this.lblNodeID.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblNodeID.AutoSize = true;
            this.lblNodeID.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNodeID.Location = new System.Drawing.Point(713, 59);
            this.lblNodeID.Name = "lblNodeID";
            this.lblNodeID.Size = new System.Drawing.Size(109, 20);
            this.lblNodeID.TabIndex = 17;
            this.lblNodeID.Text = "9999999999";
            // 
            // cmdInstallUpdate
            // 
            this.cmdInstallUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdInstallUpdate.Location = new System.Drawing.Point(697, 381);
            this.cmdInstallUpdate.Name = "cmdInstallUpdate";
            this.cmdInstallUpdate.Size = new System.Drawing.Size(93, 30);
            this.cmdInstallUpdate.TabIndex = 18;
            this.cmdInstallUpdate.Text = "Install Update";
            this.cmdInstallUpdate.UseVisualStyleBackColor = true;
            this.cmdInstallUpdate.Visible = false;
            this.cmdInstallUpdate.Click += new System.EventHandler(this.cmdInstallUpdate_Click);
            // 
            // checkBoxFullSync
            // 
            this.checkBoxFullSync.AutoSize = true;
            this.checkBoxFullSync.Location = new System.Drawing.Point(675, 282);
            this.checkBoxFullSync.Name = "checkBoxFullSync";
            this.checkBoxFullSync.Size = new System.Drawing.Size(133, 17);
            this.checkBoxFullSync.TabIndex = 19;
            this.checkBoxFullSync.Text = "Full Product Download";
            this.checkBoxFullSync.UseVisualStyleBackColor = true;
            this.checkBoxFullSync.Visible = false;
            this.checkBoxFullSync.CheckedChanged += new System.EventHandler(this.checkBoxFullSync_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(672, 120);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(123, 13);
            this.label1.TabIndex = 20;
            this.label1.Text = "Data Sync Interval (min):";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(672, 192);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(120, 13);
            this.label2.TabIndex = 21;
            this.label2.Text = "Next Database Upsync:";
            // 
            // textBoxDataSyncInterval
            // 
            this.textBoxDataSyncInterval.Location = new System.Drawing.Point(675, 136);
            this.textBoxDataSyncInterval.Name = "textBoxDataSyncInterval";
            this.textBoxDataSyncInterval.ReadOnly = true;
            this.textBoxDataSyncInterval.Size = new System.Drawing.Size(100, 20);
            this.textBoxDataSyncInterval.TabIndex = 22;
            // 
            // textBoxNextDatabaseUpsync
            // 
            this.textBoxNextDatabaseUpsync.Location = new System.Drawing.Point(675, 208);
            this.textBoxNextDatabaseUpsync.Name = "textBoxNextDatabaseUpsync";
            this.textBoxNextDatabaseUpsync.ReadOnly = true;
            this.textBoxNextDatabaseUpsync.Size = new System.Drawing.Size(147, 20);
            this.textBoxNextDatabaseUpsync.TabIndex = 23;
            // 
            // labelRunMode
            // 
            this.labelRunMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelRunMode.AutoSize = true;
            this.labelRunMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelRunMode.Location = new System.Drawing.Point(713, 35);
            this.labelRunMode.Name = "labelRunMode";
            this.labelRunMode.Size = new System.Drawing.Size(53, 20);
            this.labelRunMode.TabIndex = 27;
            this.labelRunMode.Text = "mode";
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(647, 40);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(60, 13);
            this.label4.TabIndex = 26;
            this.label4.Text = "Run Mode:";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(844, 450);
            this.Controls.Add(this.labelRunMode);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textBoxNextDatabaseUpsync);
            this.Controls.Add(this.textBoxDataSyncInterval);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBoxFullSync);
            this.Controls.Add(this.cmdInstallUpdate);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lblNodeID);
            this.Controls.Add(this.cmdRunBackground);
            this.Controls.Add(this.chkBackground);
            this.Controls.Add(this.txtStatus);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.contextMenuTray.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuExit;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuCopyScreenLog;
        private System.Windows.Forms.ToolStripMenuItem mnuClearScreenLog;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuViewLog;
        private System.Windows.Forms.ToolStripMenuItem mnuDeleteLog;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem mnuOptions;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuAbout;
        /// <summary>
        /// Public. CloseMainWindow hides and disposes it so no tray icon stays behind after exit.
        /// </summary>
        public NotifyIcon notifyIcon;
        private ContextMenuStrip contextMenuTray;
        private ToolStripMenuItem mnuTrayOpen;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem mnuTrayExit;
        /// <summary>
        /// Multi-line status area. The Edit menu copies it to the clipboard or clears it; the log
        /// file is separate.
        /// </summary>
        public TextBox txtStatus;
        public Button cmdRunBackground;
        /// <summary>
        /// Hidden at design time and kept checked. Form1_Load checks it again, so it never turns
        /// background processing off.
        /// </summary>
        public CheckBox chkBackground;
        private Label label3;
        /// <summary>
        /// Shows the shop id; it is written only through the SHOPID setter.
        /// </summary>
        private Label lblNodeID;
        private ToolStripMenuItem mnuTraySyncNow;
        /// <summary>
        /// Hidden at design time.
        /// </summary>
        public Button cmdInstallUpdate;
        /// <summary>
        /// Hidden. Start checks it when the runfullsync command-line flag is set, and each sync
        /// pass unchecks it at the end.
        /// </summary>
        private CheckBox checkBoxFullSync;
        private Label label1;
        private Label label2;
        /// <summary>
        /// Read-only; filled by the TIMERINTERVAL setter with the interval in minutes.
        /// </summary>
        private TextBox textBoxDataSyncInterval;
        /// <summary>
        /// Read-only; filled by the NEXTDATABASESYNC setter with the next nightly upload time.
        /// </summary>
        private TextBox textBoxNextDatabaseUpsync;
        /// <summary>
        /// Start sets this to "Production" or "Test" according to the mode setting.
        /// </summary>
        private Label labelRunMode;
        private Label label4;

        #endregion "InitializeComponent"

        /// <summary>
        /// Only builds the controls. The sync engine starts later, when Form1_Load calls Start.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
      
        }
        /// <summary>
        /// Write-only. It stores the id and copies it into lblNodeID, so it touches a control and
        /// must run on the UI thread; this is why RunProcessX assigns it through Invoke.
        /// </summary>
        public string SHOPID
        {

            set {
                _shopid = value;
                lblNodeID.Text = _shopid;
            }
        }


        /// <summary>
        /// Static flag that asks for a full product download on the next pass. The checkbox handler
        /// writes it and DownloadProducts reads it.
        /// </summary>
        public static bool RUNFULLPRODUCTSYNC
        {

            get {
                return _runfullproductsync;
            }
            set
            {
                _runfullproductsync = value;
            }
        }
        /// <summary>
        /// Write-only. It takes the interval in minutes as text; Start passes timerinterval /
        /// 60000, so 1,800,000 ms shows as "30".
        /// </summary>
        public string TIMERINTERVAL
        {

            set
            {
                _timerinterval = value;
                this.textBoxDataSyncInterval.Text = _timerinterval;
            }
        }

        /// <summary>
        /// Write-only. It takes the formatted time from GetNextDatabaseSync; it touches a textbox,
        /// so callers on other threads go through Invoke.
        /// </summary>
        public string NEXTDATABASESYNC
        {

            set
            {
                _nextdatabasesync = value;
                this.textBoxNextDatabaseUpsync.Text = _nextdatabasesync;
            }
        }

        /// <summary>
        /// Runs once when the form loads: it sets the title, greys the close box and starts the
        /// engine. Start returns false only when another instance is already running, and the
        /// application then exits.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            this.Text = "Background Processor Pro";
            this.chkBackground.Checked = true;  // Always enabled now.
            this.mnuTraySyncNow.Visible = true;
            #region "Disable Close Button"
            // The close box is greyed again in Shown, Resize and ShowMainWindow, so it stays
            // greyed whenever the window comes back. Closing goes through the Exit menus and
            // UserClosingWindow instead.
            DisableCloseButton(this);
            #endregion "Disable Close Button"

            // Start returns true after any other failure as well; those failures are logged and
            // the program stays idle in the tray.
            if (!Start())
                Application.Exit();
        }

        /// <summary>
        /// Thin wrapper over NotifyIcon.ShowBalloonTip. Any exception goes to clsDisplay.Unhandled
        /// instead of propagating to the caller.
        /// </summary>
        public void ShowBalloon(int Timeout, String Title, String Msg, ToolTipIcon aIcon)
        {
            try
            {
                notifyIcon.ShowBalloonTip(Timeout, Title, Msg, aIcon);
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "ShowBalloon");
            }
        }

        /// <summary>
        /// Only records the close in the log. The shutdown flags were already cleared by EndApp
        /// during FormClosing.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            LogAdd("Program main form closed");
        }

        /// <summary>
        /// Every close path passes through here, so EndApp clears the run flags before the form
        /// goes away.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            EndApp();
        }

        /// <summary>
        /// DoubleClick, MouseDoubleClick, the balloon click and the tray Open item all restore the
        /// window through ShowMainWindow.
        /// </summary>
        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            ShowMainWindow();
        }

        /// <summary>
        /// Brings the window back from the tray. WindowState is set to Normal because Form1_Resize
        /// hides the form whenever it is minimized, and Focus then moves input to it.
        /// </summary>
        private void ShowMainWindow()
        {
            try
            {
                DisableCloseButton(this);
                Show();
                WindowState = FormWindowState.Normal;
                Focus();
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "ShowMainWindow");
            }
        }

        /// <summary>
        /// Hides the form as soon as it first appears, so the program starts in the tray. DoEvents
        /// lets the hide take effect before the close box is greyed again.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            try
            {
                this.Hide();
                Application.DoEvents();
                DisableCloseButton(this);
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "frmMain_Shown");
            }
        }

        /// <summary>
        /// Minimizing sends the window to the tray instead of the taskbar; the tray icon is then
        /// the way back.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            try
            {
                if (FormWindowState.Minimized == this.WindowState)
                {
                    Hide();
                }
                DisableCloseButton(this);
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "frmMain_Resize");
            }
        }

        /// <summary>
        /// Static so it can run without a form reference. Clearing runApp ends the
        /// wait-for-internet loop in Start. It neither stops ProcessTimer nor waits for a sync
        /// thread that is already running.
        /// </summary>
        public static void EndApp()  // MUST be public static
        {
            try
            {
                clsDisplay.Note("Shutting down Background Processor");
                runApp = false;
                BackgroundProcessEnabled = false;
                LogAdd("BackgroundProcessor exited");
                clsDisplay.Note("Background Processor terminating normally");
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "EndApp");
            }
        }

        private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            ShowMainWindow();
        }

        private void notifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ShowMainWindow();
        }

        private void mnuTrayOpen_Click(object sender, EventArgs e)
        {
            ShowMainWindow();
        }
        /// <summary>
        /// Same path as the Sync Now button. It starts a pass on a new thread, and that thread
        /// returns at once if a pass is already running.
        /// </summary>
        private void mnuTraySyncNow_Click(object sender, EventArgs e)
        {
            RunProcess();
        }

        /// <summary>
        /// Goes through the confirmation and wait path rather than closing directly.
        /// </summary>
        private void mnuTrayExit_Click(object sender, EventArgs e)
        {
            UserClosingWindow();
        }

        /// <summary>
        /// Asks for confirmation, then waits for any running pass to finish before closing. The
        /// wait loop pumps messages with DoEvents because the worker thread calls MainForm.Invoke;
        /// a UI thread blocked outright would stall the worker, and processSyncing would never
        /// clear.
        /// </summary>
        public void UserClosingWindow()
        {
            DialogResult ans;
            ans = MessageBox.Show("Background Processor should remain running at all times (except when performing a software update).  Are you sure you want to exit?", "Exit?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

            if (ans != DialogResult.Yes)
                return;

            // Polls every 500 ms; RunProcessX clears processSyncing at the end of its pass.
            while (processSyncing)
            {
                System.Threading.Thread.Sleep(500);
                Application.DoEvents();

            }

            CloseMainWindow();
        }

        /// <summary>
        /// Public so other code can close the form. The tray icon is hidden and disposed before
        /// Close, and Close then raises FormClosing, which runs EndApp.
        /// </summary>
        public void CloseMainWindow()  // MUST be public
        {
            try
            {
                BackgroundProcessEnabled = false;
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
                Close();
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "CloseMainWindow");
            }
        }

        /// <summary>
        /// Sync Now button; it behaves the same as the tray Sync Now item.
        /// </summary>
        private void cmdRunBackground_Click(object sender, EventArgs e)
        {
            RunProcess();

        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            UserClosingWindow();
        }

        /// <summary>
        /// Clears the clipboard, then copies the status text. If txtStatus is empty,
        /// Clipboard.SetText throws, and the error goes to clsDisplay.Unhandled.
        /// </summary>
        private void mnuCopyScreenLog_Click(object sender, EventArgs e)
        {
            try
            {
                Clipboard.Clear();
                Clipboard.SetText(this.txtStatus.Text);
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "mnuCopyScreenLog_Click");
            }
        }

        /// <summary>
        /// Clears only the on-screen text; the log file on disk is untouched.
        /// </summary>
        private void mnuClearScreenLog_Click(object sender, EventArgs e)
        {
            try
            {
                this.txtStatus.Text = "";
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "mnuClearScreenLog_Click");
            }
        }

        /// <summary>
        /// Shows the About box modally. The finally block closes and disposes it even if ShowDialog
        /// throws.
        /// </summary>
        private void mnuAbout_Click(object sender, EventArgs e)
        {
            var About = new frmAbout();
            try
            {
                About.ShowDialog();
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "mnuAbout_Click");
            }
            finally
            {
                About.Close();
                About.Dispose();
                About = null;
            }
        }

        /// <summary>
        /// Opens the current log file, LogFullName as set by InitLog, through clsObjects.ShellToEXE
        /// with Notepad.exe. A missing file is reported and nothing is launched.
        /// </summary>
        private void mnuViewLog_Click(object sender, EventArgs e)
        {
            string Logfile = LogFullName;

            try
            {
                if (!File.Exists(Logfile))
                {
                    clsDisplay.Error("Missing file - " + Logfile);
                    return;
                }

                clsDisplay.Note("User accessed " + this.Text + " Log File");
                clsObjects.ShellToEXE("Notepad.exe", Logfile, ProcessWindowStyle.Maximized, false, 0);
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "mnuViewLog_Click");
            }
        }

        /// <summary>
        /// Deletes the log file after a Yes/No prompt. The next LogText call creates the file
        /// again, because File.AppendText creates a missing file.
        /// </summary>
        private void mnuDeleteLog_Click(object sender, EventArgs e)
        {
            string Logfile = LogFullName;

            try
            {
                if (!File.Exists(Logfile))
                {
                    clsDisplay.Error("Missing file - " + Logfile);
                    return;
                }

                DialogResult ans;
                ans = MessageBox.Show("Are you sure you want to delete the log file?", "Delete Log File", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                if (ans != DialogResult.Yes)
                    return;

                File.Delete(Logfile);
                clsDisplay.Note("User deleted the prior log file");
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "mnuDeleteLog_Click");
            }
        }

        private void cmdInstallUpdate_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Copies the hidden checkbox state into the static flag that DownloadProducts reads. The
        /// uncheck at the end of each pass clears the flag the same way.
        /// </summary>
        private void checkBoxFullSync_CheckedChanged(object sender, EventArgs e)
        {
            RUNFULLPRODUCTSYNC = checkBoxFullSync.Checked;
        }

        /// <summary>
        /// Shows the configuration form modally.
        /// </summary>
        private void mnuOptions_Click(object sender, EventArgs e)
        {
            frmConfig formConfig= new frmConfig();
            DialogResult result = formConfig.ShowDialog();

        }

        #region "Process Engine"
        
        /// <summary>
        /// Folder of the running assembly, with a trailing separator. Start sets it, and
        /// CheckMMEInstalled looks for the .ini there when directorypath is not configured.
        /// </summary>
        public static string AppPath { get; set; }
        /// <summary>
        /// The folder that holds the .ini, set by CheckMMEInstalled. RunProcessX does nothing while
        /// it is null. It is the base folder for security.txt, process.txt, the import subfolder
        /// and downloaded update files.
        /// </summary>
        public static string LocalProgramPath { get; set; }
        /// <summary>
        /// Path of the local .mdb, taken from the DATABASEFILE line of the .ini.
        /// mdbConnectionString and the names of the XML dump files are derived from it.
        /// </summary>
        public static string LocaldBPath { get; set; }
        /// <summary>
        /// Full path of the .ini file found by CheckMMEInstalled. The GetLocal* helpers and
        /// GetCCCImportPath read it line by line.
        /// </summary>
        public static string LocalINIPath { get; set; }
        /// <summary>
        /// Encrypted code taken from the PROCESS line of the .ini. ReadLicense decrypts it to find
        /// the registry key that holds the license.
        /// </summary>
        public static string LocalProcessCode { get; set; }
        /// <summary>
        /// license.txt in the .ini folder. GetShopInfo goes on only when the first line of this
        /// file is non-empty.
        /// </summary>
        public static string LocalLicensePath{ get; set; }
        /// <summary>
        /// The running form. Start and RunProcessX write to its controls through this field, so it
        /// must be assigned before Start runs.
        /// </summary>
        public static Form1 MainForm = null;
        /// <summary>
        /// SQL Server connection string chosen by mode in Start; GetShopInfo uses it.
        /// </summary>
        public static string myConnectionString = "";
        /// <summary>
        /// Base address for every REST call, taken from "apiurl" or "apiurltest" according to the
        /// mode setting.
        /// </summary>
        public static string AzureBaseURL { get; set; }
        public static List<string> ClientPOHeaderID { get; set; }

        /// <summary>
        /// Lower-cased "mode" setting. Any value other than "prod" selects the test URL and the
        /// test connection string.
        /// </summary>
        public static string runMode = "prod";


        /// <summary>
        /// Each of these is read once from app settings when the type is first used. The blob
        /// methods parse the one they need on every call.
        /// </summary>
        public static readonly string StorageConnectionString = ConfigurationManager.AppSettings.Get("storageconnection");
        public static readonly string StorageConnectionStringCCCfiles = ConfigurationManager.AppSettings.Get("storagecccfiles");
        public static readonly string StorageConnectionStringProgramUpdates = ConfigurationManager.AppSettings.Get("storageprogramupdates");
        public static readonly string StorageConnectionStringDatabaseUpload = ConfigurationManager.AppSettings.Get("storagedatabaseupload");

        /// <summary>
        /// Shared by every blob method, and each method overwrites all three before using them.
        /// This sharing relies on those methods running one after another on the sync thread.
        /// </summary>
        private static Microsoft.WindowsAzure.Storage.CloudStorageAccount account;
        private static Microsoft.WindowsAzure.Storage.Blob.CloudBlobClient client;
        private static Microsoft.WindowsAzure.Storage.Blob.CloudBlobContainer container;

        /// <summary>
        /// Set before a restart so that Start skips the single-instance check. Start clears it
        /// again right after that check.
        /// </summary>
        public static bool rerunstartup
        {
            get;
            set;
        } = false;

        /// <summary>
        /// Filled by ReadLicense from the license text. While it is empty, RunProcessX skips all
        /// the network and file work of a pass.
        /// </summary>
        public static string LocalShopID {
            get; set; } = String.Empty;


        public static string LocalDistributorID {
            get; set; } = String.Empty;

        /// <summary>
        /// Filled from the PHONE entry of the license text.
        /// </summary>
        public static string LocalPhone
        {
            get; set; } = String.Empty;
        /// <summary>
        /// Jet OLE DB connection string for the local .mdb. Start builds it only after InitData
        /// succeeds, so it stays empty until then.
        /// </summary>
        public static string mdbConnectionString = "";

        /// <summary>
        /// Created by Start and keyed by ReadLicense. GetToken and GetNewToken create their own
        /// instances for the token encoding.
        /// </summary>
        public static blowfish.Blowfish bf = null;

        /// <summary>
        /// Kept in a static field so the named mutex stays open for the life of the process.
        /// </summary>
        public static Mutex ProgramMutex;
        /// <summary>
        /// Seeded by Start; it draws the half-hour slot for the nightly database upload.
        /// </summary>
        public static Random rnd;

        // Logging variables
        public static bool LogToConsole = true;
        public static bool LogToOSEvent = false;
        public static bool LogMemAvailable = true;
        public static string LogFilename = "Log.txt";
        public static string LogFolder = "";
        public static string LogFullName = "";
        /// <summary>
        /// With the default of 300000 KB, PurgeLogFile's limit works out to 307,200,000 bytes.
        /// </summary>
        public static long MaxLogFileSizeKB = 300000;  // Maximum log file size in kilobytes. 0 or -1 indicate no maximum (default).
        /// <summary>
        /// Four-character counter that IDGenerator advances on each GetUniqueID call; it is seeded
        /// with random digits on first use.
        /// </summary>
        public static string GenCounter = "";

        /// <summary>
        /// Created once by SetupProcessTimer. Its Elapsed event runs on a thread-pool thread and
        /// starts a sync pass.
        /// </summary>
        public static System.Timers.Timer ProcessTimer = null;
        public static bool BackgroundProcessEnabled = false;
        /// <summary>
        /// Start replaces this with the timerintervalminutes setting. RunProcessX also divides it
        /// by 60000 to show the time of the next sync.
        /// </summary>
        public static int timerinterval = 60000;  // 1 minute

        /// <summary>
        /// True while a pass runs. RunProcessX sets it under syncLock and clears it at the end of
        /// the pass, and UserClosingWindow polls it.
        /// </summary>
        public static bool processSyncing = false;
        /// <summary>
        /// Makes the check and the set of processSyncing one step, so two threads cannot both start
        /// a pass.
        /// </summary>
        private static readonly object syncLock = new object();
        /// <summary>
        /// Name of the system-wide mutex used for the single-instance check.
        /// </summary>
        public static string ProgramMutexName = "welviZo";
        public static bool Reprocess = true;
        /// <summary>
        /// Set by InitData on success. UpdateClientLicenseStatus writes nothing until it is true.
        /// </summary>
        public static bool Initialized = false;
        /// <summary>
        /// EndApp clears it; that ends the wait-for-internet loop in Start.
        /// </summary>
        public static bool runApp = true;
        public static List<ProductUpSync> ProductsDownloadedOK = null;
        /// <summary>
        /// Rebuilt on each DownloadProductConversions call, with one entry per inserted row.
        /// MarkConversionsDownloaded sends this list to the API.
        /// </summary>
        public static List<BreakoutSync> ConversionsDownloadedOK = null;
        /// <summary>
        /// Starts true, so IsFullDownload asks for a full download only inside the after-hours
        /// window. DownloadProducts sets it to true again after every call.
        /// </summary>
        public static bool HasRunFullProductSync // Indicates if the first full product downloaded has ran both for startup and backgroud processing.
        {
            get;
            set;
        } = true;
        /// <summary>
        /// True once a product download has run inside the current after-hours window.
        /// GetAfterHours clears it outside the window, so a full download happens once per window.
        /// </summary>
        public static bool AfterHrsSyncOK
        {
            get;
            set;
        } = false;

        /// <summary>
        /// Set after the nightly database upload and cleared by RunProcessX once the hour reaches
        /// 7. The upload therefore happens at most once per night.
        /// </summary>
        public static bool DatabaseSyncOK
        {
            get;
            set;
        } = false;

        /// <summary>
        /// Half-hour slot of the nightly upload: slot n starts at hour n/2, plus 30 minutes when n
        /// is odd, so 3 is 1:30 AM. It starts at 6 (3:00 AM); Start and each upload redraw it from
        /// 0 to 11.
        /// </summary>
        public static int DatabaseSyncIndex
        {
            get;
            set;
        } = 6;

        /// <summary>
        /// Bearer token sent on API calls. GetToken sets it from security.txt, and it is empty when
        /// the stored token has expired.
        /// </summary>
        public static string securitytoken
        {
            get;
            set;
        } = string.Empty;
        #endregion "Process Engine"

        #region "Process Logic"

        /// <summary>
        /// Gets the window's current system menu with GetSystemMenu, then passes that menu, the
        /// item id and the flag to EnableMenuItem. It needs a created window handle, so it is first
        /// called from Form1_Load.
        /// </summary>
        public static void DisableCloseButton(Form f)
        {
            Form1.EnableMenuItem(Form1.GetSystemMenu(f.Handle, false), 0xF060, 0x00000001);
        }

        #region "DLL imports, GetSystemMenu, EnableMenuItem"
        /// <summary>
        /// Win32 imports. Passing false for bRevert returns the window's current system menu
        /// instead of resetting it.
        /// </summary>
        [DllImport("user32")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32")]
        public static extern bool EnableMenuItem(IntPtr hMenu, uint itemId, uint uEnable);

        #endregion "DLL imports, GetSystemMenu, EnableMenuItem"

        /// <summary>
        /// Returns true when OpenExisting fails, meaning no mutex of this name could be opened, and
        /// then creates the mutex. When OpenExisting succeeds it returns false, and ProgramMutex
        /// keeps the other instance's mutex open for this process.
        /// </summary>
        public static bool IsSingleInstance(String MutexName)
        {
            bool bReturn = false;

            try
            {
                ProgramMutex = Mutex.OpenExisting(MutexName);
            }
            catch
            {
                bReturn = true;
            }

            // ProgramMutex is null only when OpenExisting failed. The new mutex is created
            // unowned; its existence alone marks the running instance.
            if (ProgramMutex == null)
            {
                ProgramMutex = new Mutex(false, MutexName);
                GC.KeepAlive(ProgramMutex);
            }
            return bReturn;
        }

        /// <summary>
        /// Startup sequence, run on the UI thread from Form1_Load: instance check, logging setup,
        /// Blowfish instance, wait for internet, mode settings, InitData, then the timer and a
        /// first pass. When InitData fails, the timer is never started and the program sits idle.
        /// Exceptions are logged, and the method still returns true.
        /// </summary>
        public static bool Start()
        {
            runApp = true;

            try
            {
                if (!IsSingleInstance(ProgramMutexName) && !rerunstartup)
                {
                    LogError(ProgramMutexName + " is already running.");
                    return false;
                }
                // If the program fails to make initial links it will restart
                // but needs to skip checking for the instance of the program.
                rerunstartup = false;

                AppPath = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + Path.DirectorySeparatorChar;


                // Logging setup
                LogFolder = Path.Combine(AppPath, "Logs") + Path.DirectorySeparatorChar;
                // Must run before any LogAdd or LogError call, because LogText ignores an empty
                // LogFullName.
                InitLog();
                // The log size is checked once per start against MaxLogFileSizeKB.
                PurgeLogFile();
                LogAdd("Start------------");
                clsDisplay.Note("Starting  program...");

                // Blowfish encryption setup
                bf = new blowfish.Blowfish();
                LogAdd("Created blowfish instance");
                clsDisplay.Note("blowfish created... ");



                clsDisplay.Note("Checking internet connection.");

                // Blocks startup until the internet check URL can be opened, retrying every 5 ms.
                // DoEvents keeps the window responsive and lets EndApp clear runApp to leave the
                // loop.
                while (!CheckForInternet() & runApp)
                {
                    Thread.Sleep(5);
                    Application.DoEvents();
                }

                if (runApp)
                {
                    // If the "mode" setting is missing, AppSettings.Get returns null and ToLower
                    // throws; the catch below logs it.
                    runMode = System.Configuration.ConfigurationManager.AppSettings.Get("mode").ToLower();
                    if (runMode == "prod")
                    {
                        AzureBaseURL = ConfigurationManager.AppSettings.Get("apiurl");
                        myConnectionString = ConfigurationManager.AppSettings.Get("dbconnection");
                        MainForm.labelRunMode.Text = "Production";
                    }
                    else
                    {
                        AzureBaseURL = ConfigurationManager.AppSettings.Get("apiurltest");

                        myConnectionString = ConfigurationManager.AppSettings.Get("dbconnectiontest");
                        MainForm.labelRunMode.Text = "Test";
                    }

                    // InitData fills LocalProgramPath, LocaldBPath and LocalShopID, and everything
                    // below depends on those values.
                    if (InitData(myConnectionString))
                    {
                        // Built here, after GetLocalDBPath has set LocaldBPath.
                        mdbConnectionString = "Provider = Microsoft.Jet.OLEDB.4.0; Data Source = " + LocaldBPath + "; User Id = ; Password=;";

                        int tmpTimerInterval;
                        // A missing or non-numeric setting fails TryParse and falls back to 30
                        // minutes; "45" gives 45 × 60000 = 2,700,000 ms.
                        bool parsed = Int32.TryParse(ConfigurationManager.AppSettings.Get("timerintervalminutes"), out tmpTimerInterval);

                        if (parsed)
                            timerinterval = tmpTimerInterval * 60000; // minutes to milliseconds: 20 * 60000 = 20 minutes
                        else
                            timerinterval = 1800000;  //  Default setting of 30 minutes

                        clsDisplay.Note("Timer interval set to " + timerinterval / 60000 + " minutes ");
                        MainForm.TIMERINTERVAL = (timerinterval / 60000).ToString();
                        // Setup must come before Enable, because EnableProcessTimer does nothing
                        // while ProcessTimer is null.
                        SetupProcessTimer();
                        EnableProcessTimer();
                        clsDisplay.Note("ProcessTimer set and running ");
                        clsDisplay.Note("Process executing....");
                        // Checking the hidden box raises CheckedChanged, which sets
                        // RUNFULLPRODUCTSYNC for the first pass.
                        if(clsObjects.CommandLine.GetBool("runfullsync"))
                        {
                            MainForm.checkBoxFullSync.Checked = true;
                        }
                        // Seeded with the current millisecond, 0 to 999.
                        rnd = new Random(DateTime.Now.Millisecond);
                        // Next(0, 12) returns 0 to 11, so the first slot falls between 12:00 AM
                        // and 5:30 AM.
                        DatabaseSyncIndex = rnd.Next(0, 12);
                        clsDisplay.Note("Next Database UpSync at: " + GetNextDatabaseSync());
                        MainForm.NEXTDATABASESYNC = GetNextDatabaseSync();
                        // The first pass starts at once on its own thread; the timer starts the
                        // later ones.
                        RunProcess(); 
                    }
                    else
                    {
                        clsDisplay.Note("InitData failed.");
                        LogError("InitData failed.");
                    }
                }
                

            }
            catch (Exception ex)
            {
                // Shows the outer message together with the message of the innermost exception.
                Exception baseEx = ex.GetBaseException();
                clsDisplay.Note(string.Format("Error: {0}, Message: {1}", ex.Message, baseEx.Message));
                LogError(ex.Message);
            }
            finally
            {
                
            }
            return true;
        }

        /// <summary>
        /// Creates the timer once and attaches ProcessTimerEvent. Later calls only change Interval,
        /// so the handler is never attached twice.
        /// </summary>
        public static void SetupProcessTimer()
        {
            try
            {
                if (ProcessTimer == null)
                {
                    ProcessTimer = new System.Timers.Timer();
                    ProcessTimer.Elapsed += new ElapsedEventHandler(ProcessTimerEvent);
                }
                ProcessTimer.Interval = timerinterval;
            }
            catch (Exception ex)
            {
                LogError("SetupProcessTimer\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Starts the timer. RunProcessX calls this at the end of each pass, so the next tick is
        /// counted from when the pass finished.
        /// </summary>
        public static void EnableProcessTimer()
        {
            try
            {
                if (ProcessTimer == null)
                    return;
                ProcessTimer.Start();
                BackgroundProcessEnabled = true;
            }
            catch (Exception ex)
            {
                LogError("EnableProcessTimer\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Stops the timer for the length of a pass, so ticks do not stack up while it runs.
        /// </summary>
        public static void DisableProcessTimer()
        {
            try
            {
                if (ProcessTimer == null)
                    return;
                ProcessTimer.Stop();
            }
            catch (Exception ex)
            {
                LogError("DisableProcessTimer\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; RunProcess hands the work to a new thread at once.
        /// </summary>
        public static void ProcessTimerEvent(Object source, ElapsedEventArgs e)
        {
            clsDisplay.Note("Process executing...");
            RunProcess();
        }

        /// <summary>
        /// Counts a successful open of the internetcheckurl address as being online. The stream is
        /// closed without being read. Any exception, including one from a missing setting, returns
        /// false.
        /// </summary>
        public static bool CheckForInternet()
        {
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead(ConfigurationManager.AppSettings.Get("internetcheckurl")))
                    return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Always returns true, so the first check in InitData never fails.
        /// </summary>
        static bool CheckConnect()
        {
            return true;
        }

        #region "GetLocalInfo"

        /// <summary>
        /// Finds the .ini file. It uses the directorypath setting when present and AppPath
        /// otherwise, adding a trailing separator in either case. The file must sit directly in
        /// that folder; on success it sets LocalINIPath, LocalProgramPath and LocalLicensePath.
        /// </summary>
        public static bool CheckMMEInstalled()
        {
            try
            {
                string appPath = "";
                string dir_path = ConfigurationManager.AppSettings.Get("directorypath");
                if (String.IsNullOrEmpty(dir_path))
                    appPath = AppPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? AppPath : AppPath + Path.DirectorySeparatorChar;
                else
                    appPath =  dir_path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir_path : dir_path + Path.DirectorySeparatorChar;

                // First attempt to read from the program folder
                if (File.Exists(appPath + @"Materials Manager.ini"))
                {
                    LocalINIPath = appPath + @"Materials Manager.ini";
                    LocalProgramPath = appPath;
                    LocalLicensePath = appPath + @"license.txt";

                    clsDisplay.Note("CheckMMEInstalled - .ini file path found");
                    return true;
                }
                else
                {
                    clsDisplay.Note("CheckMMEInstalled - .ini file path failed = " + LocalINIPath);
                    LogError("CheckMMEInstalled - .ini file path failed = " + LocalINIPath);
                }
            }
            catch (Exception ex)
            {
                clsDisplay.Note("CheckMMEInstalled - failed");
                LogError("CheckMMEInstalled - failed\r\n" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns key itself, not the match, when rootKey\key has a direct child named subkey, and
        /// an empty string otherwise. A missing or unreadable key ends in an exception that is only
        /// shown, and the method then returns an empty string.
        /// </summary>
        private static string SearchKey(RegistryKey rootKey, string key, string subkey)
        {
            string _value = string.Empty;
            try
            {
                foreach (string strName in rootKey.OpenSubKey(key).GetSubKeyNames())
                {
                    if (strName == subkey)
                    {
                        _value = key;
                        return _value;
                    }
                }
            }
            catch (Exception ex)
            {
                clsDisplay.Note(ex.Message);
            }
            return _value;
        }


        /// <summary>
        /// Checks the license. The process code is decrypted, its first three characters are
        /// dropped, and the rest is encrypted again to give a registry key name. That key is looked
        /// for under HKLM, then under a fixed HKCU path. Its value "D" decrypts to "@@"-separated
        /// NAME:value entries, which fill LocalShopID and LocalPhone and give an expiry date. The
        /// method returns true only when both flags get set.
        /// </summary>
        private static bool ReadLicense()
        {
            bool gotShopID = false;
            bool gotExp = false;

            try
            {
                bf.SetBlowfishKey(BlowfishKey1 + BlowfishKey2 + BlowfishKey3);
				string encodedtempkey = bf.DecryptBlowfish(LocalProcessCode);
                // An empty decryption result ends the check with false.
                if (encodedtempkey.Length == 0)
                    return false;

                // The decrypted process code contains 3 decoy lead characters.
                encodedtempkey = encodedtempkey.Remove(0, 3);

                RegistryKey _RegistryKey = Registry.LocalMachine;
                string EncodedID2Upper = bf.EncryptBlowfish(encodedtempkey);
                RegistryKey foundKey = null;

                string subkeyname = String.Empty;

                // Stops at the first HKLM top-level key that has the encoded name as a direct
                // child. subkeyname then holds the name of that top-level key.
                foreach (string keyname in _RegistryKey.GetSubKeyNames())
                {
                    subkeyname = SearchKey(_RegistryKey, keyname, EncodedID2Upper);
                    if (subkeyname != string.Empty)
                    {
                        // we found our key
                        break;
                    }
                }

                // Opens the found key read-only. A null result leads to the HKCU search below.
                foundKey = Registry.LocalMachine.OpenSubKey(subkeyname + "\\" + EncodedID2Upper);
                

                if (foundKey == null)
                {
                    _RegistryKey = Registry.CurrentUser;
                    EncodedID2Upper = bf.EncryptBlowfish(encodedtempkey);
                    foundKey = null;

                    subkeyname = String.Empty;

                    foreach (string keyname in _RegistryKey.GetSubKeyNames())
                    {
                        // Searches one fixed HKCU path on each turn of this loop, instead of each
                        // top-level key.
                        subkeyname = SearchKey(_RegistryKey, "Software\\Classes\\VirtualStore\\MACHINE\\SOFTWARE\\WOW6432Node", EncodedID2Upper);
                        if (subkeyname != string.Empty)
                        {
                            // we found our key
                            break;
                        }
                    }
                    foundKey = Registry.CurrentUser.OpenSubKey(subkeyname + "\\" + EncodedID2Upper);
                }
                if (foundKey == null)
                {
                  clsDisplay.Note("ReadLicense RegKey - failed");
                  LogError("ReadLicense RegKey - failed");
                }
                else
                  clsDisplay.Note("ReadLicense RegKey - detected");


                // The "D" value holds the encrypted license text.
                string EncodedID3 = (string)foundKey.GetValue(@"D");

				string decodedLicense = bf.DecryptBlowfish(EncodedID3);
                if (decodedLicense.Length == 0)
                    return false;

                // The text is upper-cased before matching, so entry names match in any case and
                // LocalShopID comes out in upper case.
                string key2license = decodedLicense.ToUpper();
                if(key2license.Contains("SHOPID"))
                {
                    // Get all the data 
                    string[] keyinfo = key2license.Split(new string[] { "@@" }, StringSplitOptions.None);
                    foreach(string kvp in keyinfo)
                    {
                        if(kvp.Contains("SHOPID"))
                        {
                            // Takes only the text between the first and second colon. An entry
                            // with no colon throws, and the catch returns false.
                            string shopid = kvp.Split(':')[1];
                            if (shopid.Length > 0)
                            {
                                LocalShopID = shopid.Trim();
                                gotShopID = true;
                            }
                        }

                        if (kvp.Contains("PHONE"))
                        {
                            string phone = kvp.Split(':')[1];
                            if (phone.Length > 0)
                            {
                                LocalPhone = phone.Trim();
                                gotShopID = true;
                            }
                        }

                        if (kvp.Contains("KEY"))
                        {
                            string keys = kvp.Split(':')[1];
                            if (keys.Length > 0)
                            {
                                // The KEY value is split on '-', and its second part is a whole
                                // number read by DateTime.FromOADate as a count of days. A
                                // non-numeric part throws, and the check fails.
                                string exp = keys.Split('-')[1];
                                int expDbl = int.Parse(exp);
                                DateTime expiration = DateTime.FromOADate(expDbl);

                                // Compared with the local clock; an expiry at or before the
                                // current time leaves gotExp false.
                                if(expiration > DateTime.Now)
                                {
                                    gotExp = true;
                                }
                            }
                        }
                        
                    }
                    if (gotShopID && gotExp)
                    {
                        clsDisplay.Note("MMPro License confirmed");
                        return true;
                    }
                    else
                    {
                        clsDisplay.Note("MMPro License NOT confirmed");
                        LogError("MMPro License NOT confirmmed");
                    }
                }    
                else
                {
                    clsDisplay.Note("MMPro License does not contain a SHOPID, maybe a DEMO version!");
                    LogError("MMPro License does not contain a SHOPID, maybe a DEMO version! Check license...");
                    return false;
                }

            }
            catch (Exception ex)
            {
                LogError("ReadLicense ERROR" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Scans the .ini for the first line whose upper-cased text contains DATABASEFILE and whose
        /// value names an existing file; "DatabaseFile=C:\Data\shop.mdb" gives C:\Data\shop.mdb.
        /// Lines that name missing files are skipped, and the method returns false if no line fits.
        /// </summary>
        static bool GetLocalDBPath()
        {
            LocaldBPath = "";

            using (StreamReader r = new StreamReader(LocalINIPath))
            {

                // Peek returns -1 at the end of the file, which ends the loop.
                while (r.Peek() > 0)
                {
                    string s = r.ReadLine();
                    if (s.ToUpperInvariant().Contains("DATABASEFILE"))
                    {
                        // The tag is everything up to and including the first '='; removing it
                        // leaves the value. A matching line with no '=' gives an empty tag, and
                        // String.Replace throws on an empty search string.
                        string filenameTag = s.Substring(0, s.IndexOf("=") + 1);
                        string filename = s.Replace(filenameTag, "");
                        if (File.Exists(filename))
                        {
                            LocaldBPath = filename;
                          clsDisplay.Note("GetLocalDBPath - local database path found");

                            return true;
                        }

                    }
                }
            }

            clsDisplay.Note("GetLocalDBPath - failed");
            LogError("GetLocalDBPath - failed  " + LocaldBPath);
            return false;
        }

        /// <summary>
        /// Returns the value of the first line that contains PROCESS in any case, or an empty
        /// string when there is none.
        /// </summary>
        static String GetLocalProcessCode()
        {

            string res = "";
            using (StreamReader r = new StreamReader(LocalINIPath))
            {
                while (r.Peek() > 0)
                {
                    string s = r.ReadLine();
                    if (s.ToUpperInvariant().Contains("PROCESS"))
                    {
                        string processTag = s.Substring(0, s.IndexOf("=") + 1);
                        res = s.Replace(processTag, "");
                      clsDisplay.Note("GetLocalProcessCode - process code found");

                        return res;
                    }
                }
            }

            clsDisplay.Note("GetLocalProcessCode - failed");
            LogError("GetLocalProcessCode - failed");
            return res;
        }

        /// <summary>
        /// Writes the flags into every row of Up18Version, because the UPDATE has no WHERE clause;
        /// the booleans go in as True/False text. It does nothing until InitData has set
        /// Initialized.
        /// </summary>
        static void UpdateClientLicenseStatus(bool licenseOK, bool useautoorder, bool cccenabled, int facilityid)
        {
            if (Initialized)
            {
                try
                {
                    var u18license = String.Concat(@"UPDATE Up18Version Set [LicenseValidated] = ", licenseOK.ToString(),
                        ",  [UseAutoOrder] = ", useautoorder.ToString(), ", [CCCEnabled] = ", cccenabled.ToString(), ", [FacilityID] = ", facilityid);
                    using (OleDbConnection connection = new OleDbConnection(mdbConnectionString))
                    {
                        connection.Open();
                        using (OleDbCommand command = new OleDbCommand(u18license, connection))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    clsDisplay.Note("Error in ReadLicense\r\n" + ex.Message);
                    LogError("Error in ReadLicense\r\n" + ex.Message);
                }
            }
        }



        #endregion

        /// <summary>
        /// Returns the text between the first and second '=' on the first line containing
        /// ROFilePath (case-sensitive), or an empty string; "ROFilePath=D:\Import" gives D:\Import.
        /// </summary>
        private static string GetCCCImportPath()
        {
            using (StreamReader r = new StreamReader(LocalINIPath))
            {
                string invoiceimportpath;
                while (!r.EndOfStream)
                {
                    string line = r.ReadLine();
                    if (line.Contains("ROFilePath")) // Name=Value
                    {
                        invoiceimportpath = line.Split('=')[1];
                        return invoiceimportpath;
                    }
                }
            }
            return "";
        }


        /// <summary>
        /// Writes the details of LocalShopID from the SQL Server shops table into shop.txt, one
        /// NAME:value line per column. It runs only when a shop id is known and license.txt has a
        /// non-empty first line. shop.txt is opened, and so emptied, before the query runs. A null
        /// column makes GetString throw, and the method then returns false.
        /// </summary>
        private static bool GetShopInfo()
        {
            bool bReturn = true;

            if (LocalShopID.Length > 0)
            {
                try
                {
                    string sFile = LocalLicensePath;
                    string licensevalue = "";


                    if (File.Exists(sFile))
                    {
                        using (StreamReader r = new StreamReader(sFile))
                        {
                            licensevalue = r.ReadLine();
                        }
                        if (!(licensevalue == ""))
                        {
                            using (StreamWriter w = new StreamWriter(LocalProgramPath + "\\shop.txt"))
                            {
                                using (SqlConnection connection = new SqlConnection(myConnectionString))
                                {
                                    connection.Open();
                                    var statement = @"Select * From [dbo].[shops] Where shopid = @shopid";
                                    using (SqlCommand command = new SqlCommand(statement, connection))
                                    {
                                        command.CommandType = CommandType.Text;
                                        command.Parameters.AddWithValue("@shopid", LocalShopID);
                                        using (SqlDataReader reader = command.ExecuteReader())
                                        {
                                            while (reader.Read())
                                            {
                                                w.WriteLine("DISTRIBUTORID:" + LocalDistributorID);
                                                w.WriteLine("SHOPID:" + LocalShopID);
                                                w.WriteLine("COMPANYNAME:" + reader.GetString(reader.GetOrdinal("shopname")));
                                                w.WriteLine("STREETADDRESS:" + reader.GetString(reader.GetOrdinal("streetaddress")));
                                                w.WriteLine("CITY:" + reader.GetString(reader.GetOrdinal("city")));
                                                w.WriteLine("STATE:" + reader.GetString(reader.GetOrdinal("statecode")));
                                                w.WriteLine("ZIP:" + reader.GetString(reader.GetOrdinal("postalcode")));
                                                w.WriteLine("PHONE:" + reader.GetString(reader.GetOrdinal("phonenumber")));
                                                w.WriteLine("CONTACTNAME:" + reader.GetString(reader.GetOrdinal("contactname")));
                                                w.WriteLine("EMAIL:" + reader.GetString(reader.GetOrdinal("email")));

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    clsDisplay.Note("Error in GetShopInfo\r\n" + ex.Message);
                    LogError("Error in GetShopInfo\r\n" + ex.Message);
                    bReturn = false;
                }

            }
            return bReturn;
        }

        /// <summary>
        /// Runs the startup checks in an order where each depends on the one before. The .ini must
        /// be found before its DATABASEFILE and PROCESS lines can be read, and ReadLicense needs
        /// the process code. It stops at the first failure and leaves Initialized false.
        /// </summary>
        public static bool InitData(String connectionString)
        {
            Initialized = false;

            if (!CheckConnect())
                return false;
            if (!CheckMMEInstalled())
                return false;
            if (!GetLocalDBPath())
                return false;


            LocalProcessCode = GetLocalProcessCode();
            if (!ReadLicense())
                return false;


            // Touches a label, so it must run on the UI thread; InitData is called only from
            // Start, which runs from Form1_Load.
            MainForm.SHOPID = LocalShopID;

            clsDisplay.Note("InitData Passed! Begin Processing tables...");
            Initialized = true;
            return true;

            }

        /// <summary>
        /// Turns DatabaseSyncIndex into a half-hour time tomorrow. DateTime.Parse of a bare time
        /// gives today's date, and AddDays(1) moves it a day on, so index 5 gives 2:30 AM tomorrow.
        /// An index outside 0 to 12 leaves the current time. The result is formatted on a 12-hour
        /// clock with AM/PM.
        /// </summary>
        private static string GetNextDatabaseSync()
        {
            string sReturn = "";
            DateTime NextSync = DateTime.Now;
            switch (DatabaseSyncIndex)
            {
                case 0:
                    NextSync = DateTime.Parse("12:00AM").AddDays(1);
                    break;

                case 1:
                    NextSync = DateTime.Parse("12:30AM").AddDays(1);
                    break;

                case 2:
                    NextSync = DateTime.Parse("1:00AM").AddDays(1);
                    break;

                case 3:
                    NextSync = DateTime.Parse("1:30AM").AddDays(1);
                    break;

                case 4:
                    NextSync = DateTime.Parse("2:00AM").AddDays(1);
                    break;

                case 5:
                    NextSync = DateTime.Parse("2:30AM").AddDays(1);
                    break;

                case 6:
                    NextSync = DateTime.Parse("3:00AM").AddDays(1);
                    break;

                case 7:
                    NextSync = DateTime.Parse("3:30AM").AddDays(1);
                    break;

                case 8:
                    NextSync = DateTime.Parse("4:00AM").AddDays(1);
                    break;

                case 9:
                    NextSync = DateTime.Parse("4:30AM").AddDays(1);
                    break;

                case 10:
                    NextSync = DateTime.Parse("5:00AM").AddDays(1);
                    break;

                case 11:
                    NextSync = DateTime.Parse("5:30AM").AddDays(1);
                    break;

                case 12:
                    NextSync = DateTime.Parse("6:00AM").AddDays(1);
                    break;
            }

            sReturn = NextSync.ToString("yyyy-MM-dd hh:mm:ss tt");

            return sReturn;
        }
        /// <summary>
        /// Requests a token with the password grant and, on success, writes it to security.txt
        /// together with its expiry. The expiry is now plus expires_in seconds, so 3600 gives one
        /// hour ahead, and both values are encoded with EncodeStr64. A failure is only shown on
        /// screen, and GetToken then reads whatever file remains.
        /// </summary>
        private static void GetNewToken()
        {
            try
            {
                RestClient client = new RestClient();
                client.BaseUrl = new Uri(AzureBaseURL);
                RestRequest request = new RestRequest("/connect/token", Method.POST);
                request.AddHeader("content-type", "application/x-www-form-urlencoded");
                request.AddHeader("Accept", "application/json");
                string body = "comm=tst_desktop&grant_type=password&client_id=YOUR_CLIENT_ID&scope=mmeapi4&client_secret=YOUR_CLIENT_SECRET&username=YOUR_USERNAME&password=YOUR_PASSWORD&clientrefid=12345";
                request.AddParameter("application/x-www-form-urlencoded", body, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    APITokenResultMsg newTokenResult = JsonConvert.DeserializeObject<APITokenResultMsg>(response.Content);
                    if (newTokenResult.access_token != string.Empty)
                    {
                        blowfish.Blowfish bf = new blowfish.Blowfish();
                        string encodedToken = bf.EncodeStr64(newTokenResult.access_token);
                        string encodedTokenExpiration = bf.EncodeStr64(DateTime.Now.AddSeconds(newTokenResult.expires_in).ToString());

                        // Overwrites security.txt. GetToken expects the token line first and the
                        // expiry line second, each with its tag.
                        using (StreamWriter w = new StreamWriter(Path.Combine(LocalProgramPath, "security.txt")))
                        {
                            w.WriteLine("<accesstoken>" + encodedToken);
                            w.WriteLine("<expirationdate>" + encodedTokenExpiration);
                        }
                        clsDisplay.Note("Security Token recieved.");
                    }
                    else
                    {
                        clsDisplay.Note("Security Token not recieved.");
                    }
                }
            }
            catch (Exception ex)
            {
                clsDisplay.Note("Getting security token from Azure failed: " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads security.txt, strips the tags, decodes both lines and keeps the token only while
        /// its expiry is later than now. It returns true only in that case. A missing or malformed
        /// file is shown on screen and leaves securitytoken unchanged.
        /// </summary>
        private static bool GetToken()
        {
            bool bReturn = false;
            string accessToken = string.Empty;
            string expTime = string.Empty;

            blowfish.Blowfish bf = new blowfish.Blowfish();

            try
            {
                using (StreamReader r = new StreamReader(Path.Combine(LocalProgramPath, "security.txt")))
                {
                    accessToken = r.ReadLine();
                    expTime = r.ReadLine();

                }
                string at = accessToken.Replace("<accesstoken>", "");
                string et = expTime.Replace("<expirationdate>", "");

                string decodedToken = bf.DecodeStr64(at);
                string decodedExpiration = bf.DecodeStr64(et);
                // The expiry was written with DateTime.ToString in the current culture and is
                // parsed back the same way.
                if(DateTime.Now < DateTime.Parse(decodedExpiration))
                {
                    securitytoken = decodedToken;
                    return true;
                }
                else
                {
                    securitytoken = string.Empty;
                }    
            }
            catch (Exception ex)
            {
                clsDisplay.Note("Reading security token from file failed: " + ex.ToString());
            }

            return bReturn;
        }


        /// <summary>
        /// Starts each pass on a new thread, which is a foreground thread by default, so the
        /// calling UI or timer thread returns at once.
        /// </summary>
        public static void RunProcess()
        {

            Thread myThread = new Thread(RunProcessX);
            myThread.Start();
            }

        /// <summary>
        /// One full sync pass, whose order matters. The license is read again to refresh
        /// LocalShopID, and a token is ensured before any API call. The repair-order import runs
        /// before the steps that upload its output. Conversions are downloaded before they are
        /// marked, and the nightly upload and update checks come last. Form controls are reached
        /// only through MainForm.Invoke, since this runs off the UI thread.
        /// </summary>
        public static void RunProcessX()
        {
            // Does nothing until CheckMMEInstalled has set LocalProgramPath, so a call before a
            // successful start is ignored.
            if (LocalProgramPath != null)
            {
                // One sync at a time: Sync Now or the timer while a sync runs starts no second one.
                lock (syncLock)
                {
                    if (processSyncing)
                        return;
                    processSyncing = true;
                }
                // The timer is stopped for the whole pass and started again at the end.
                DisableProcessTimer();
                // Sync the non UI thread with the UI thread
                MainForm.Invoke((MethodInvoker)delegate
                {
                    clsDisplay.Note("Sync Process Starting...");
                    clsDisplay.Hourglass(true);
                });

                Reprocess = true;

                ReadLicense(); // Sets LocalShopID
                MainForm.Invoke((MethodInvoker)delegate { MainForm.SHOPID = LocalShopID; });

                // With no shop id, all network and file work is skipped, but the timer is still
                // restarted below.
                if(LocalShopID.Length > 0)
                {
                    // A missing or expired stored token leads to one fresh request, then a second
                    // read to load it into securitytoken.
                    if (!GetToken())
                    {
                        GetNewToken();
                        GetToken();
                    }
                    // querytables is given the shop id, the program folder with a trailing
                    // separator and the .mdb file name, and it is disposed after getTables.
                    using (querytables qtbls = new querytables())
                    {
                        qtbls.m_shopid = LocalShopID;
                        qtbls.m_exepath = LocalProgramPath + Path.DirectorySeparatorChar;
                        qtbls.m_mdbname = Path.GetFileName(LocaldBPath);
                        qtbls.getTables(true);
                    }
                    CheckForDBFiles();
                    // CheckForAndImportROFile moves the import file into the program's import
                    // subfolder and writes rolist.csv there. The send steps that follow upload
                    // those files, so they must run after it.
                    CheckForAndImportROFile();
                    CheckForAndSendROFile();


                    CheckForAndSendCSV();
                    UploadInvoices();
                    DownloadProducts();
                    DownloadProductConversions();
                    MarkConversionsDownloaded();

                    // At 01:45, hour 1 and minute 45 give 2 × 1 + 1 = 3, which matches slot 3
                    // (1:30 AM); at exactly 01:30 the minute is not over 30, so the value is 2.
                    // The upload happens only when a pass lands in the slot's half hour.
                    int hour = DateTime.Now.Hour;
                    int minute = DateTime.Now.Minute;
                    int minsOverHalfHour = 0;

                    if (minute > 30)
                        minsOverHalfHour = 1;

                    if (hour <= 6)  // Database upsync window is between 0000 - 0600
                    {
                        // DatabaseSyncOK limits this to one upload per night; it is cleared by the
                        // first pass at 7:00 or later.
                        if (!DatabaseSyncOK)
                        {
                            if ((2 * hour + minsOverHalfHour) == DatabaseSyncIndex)
                            {
                                // Db2XML writes the .xml dump that Upsyncdb zips and uploads, so
                                // it must run first.
                                Db2XML();
                                Upsyncdb();
                                // set the next time to upload db file.
                                DatabaseSyncIndex = rnd.Next(0, 12);
                                MainForm.Invoke((MethodInvoker)delegate
                                {
                                    clsDisplay.Note("Next Database UpSync at: " + GetNextDatabaseSync());
                                    MainForm.NEXTDATABASESYNC = GetNextDatabaseSync();
                                });

                                DatabaseSyncOK = true;
                            
                            }
                        }
                    }
                    else
                        DatabaseSyncOK = false;

                    clsDisplay.Note("Checking for program updates...");
                    // Each update check returns true only when it downloaded an update or found
                    // one already downloaded.
                    if (!CheckForProgramUpdates())
                        clsDisplay.Note("No program updates detected.");

                    clsDisplay.Note("Checking for product updates...");
                    if (!CheckForProductUpdates())
                        clsDisplay.Note("No product updates detected.");

                    clsDisplay.Note("Sync Process Finished");
                }
                MainForm.Invoke((MethodInvoker)delegate
                {
                    // Unchecking the box also clears RUNFULLPRODUCTSYNC through CheckedChanged, so
                    // a requested full download lasts for one pass.
                    MainForm.checkBoxFullSync.Checked = false;
                    clsDisplay.Hourglass(false);
                });

                // timerinterval / 60000 gives whole minutes, so 1,800,000 ms gives 30. The time
                // shown is approximate, because the timer restarts a moment later.
                DateTime nextsync = DateTime.Now.AddMinutes(timerinterval / 60000);
                string nextsyncD = nextsync.ToString("yyyy-MM-dd hh:mm:ss");
                clsDisplay.Note("Next Sync at: " + nextsyncD);
                EnableProcessTimer();
                // Cleared after the timer restarts. A tick that arrives in between still sees true
                // and returns without starting a pass.
                processSyncing = false;
                // process.txt is overwritten after every pass, including passes with no shop id.
                using (StreamWriter w = new StreamWriter(Path.Combine(LocalProgramPath, "process.txt")))
                {
                    w.WriteLine(0); // keep_running
                }
            }
        }

        #region CCC Cold Import
        /// <summary>
        /// Posts the whole XML file as the request body, with the bearer token. The outcome is only
        /// shown on screen, so the caller goes on to move the file whether or not the upload
        /// worked.
        /// </summary>
        private static void UploadXMLToAzure(string xmlpath)
        {
            try
            {
                RestClient client = new RestClient();
                client.BaseUrl = new Uri(AzureBaseURL);

                RestRequest request = new RestRequest("/mmeapi4/upsync_rolist/", Method.POST);
                request.AddParameter("Authorization", "Bearer " + securitytoken, ParameterType.HttpHeader);
                string rodatastring = System.IO.File.ReadAllText(xmlpath);

                request.AddParameter("application/xml", rodatastring, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    APIResultMsg apiResult = JsonConvert.DeserializeObject<APIResultMsg>(response.Content);
                    if (apiResult.issuccessful)
                    {
                        clsDisplay.Note("Upsync xml file to Azure successful: " + apiResult.message);
                    }
                    else
                    {
                        clsDisplay.Note("Upsync xml to Azure failed: " + apiResult.messagedetails);
                    }
                }
            }
            catch (Exception ex)
            {
                clsDisplay.Note("Upsync xml to Azure failed: " + ex.ToString());
            }
        }

        /// <summary>
        /// Uploads &lt;shopid&gt;.xmldb from the program folder when it exists. The file is left in
        /// place, so it is uploaded again on every pass while it is there.
        /// </summary>
        private static void CheckForDBFiles()
        {
            clsDisplay.Note("Checking for xmldb db file...");

            string strFilepath = GetCCCImportPath();
            string strFilename = ConfigurationManager.AppSettings.Get("cccimportfilename");
            try
            {
                string strFullFile = Path.Combine(LocalProgramPath, LocalShopID + ".xmldb");
                if (!File.Exists(strFullFile))
                {
                    clsDisplay.Note("Send xmldb file finished");
                    return;
                }
                else
                {
                    clsDisplay.Note("Ready to send xmldb file...");

                    // Sent under its own file name, so it replaces the blob from the previous
                    // pass.
                    UploadCCC2Blob(strFullFile);
                    clsDisplay.Note("Sent xmldb file");

                }
            }
            catch (Exception ex)
            {
                clsDisplay.Note("Send xmldb file to Azure failed: " + ex.ToString());
            }

            clsDisplay.Note("Send xmldb file to Azure finished...");

        }

        /// <summary>
        /// Takes the import file that CheckForAndImportROFile moved into the import subfolder,
        /// renames it to &lt;shopid&gt;_roextract.xmlro (replacing any earlier one) and uploads it.
        /// The renamed file stays in the folder after the upload.
        /// </summary>
        private static void CheckForAndSendROFile()
        {
            clsDisplay.Note("Check For And Send Invoice xmlro file");
            try
            {

                string strFilepath = GetCCCImportPath();
                string strFilename = ConfigurationManager.AppSettings.Get("cccimportfilename");
                string xmlDIR = Path.Combine(LocalProgramPath, "CCC");
                string strFullFile = Path.Combine(xmlDIR, strFilename);

                if (!File.Exists(strFullFile))
                {
                    clsDisplay.Note("Invoice xmlro file not found");
                    return;
                }
                else
                {
                    if (!xmlDIR.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        xmlDIR += Path.DirectorySeparatorChar;


                    clsDisplay.Note("Ready to send invoice xmlro file...");

                    string newFile = Path.Combine(xmlDIR, LocalShopID + "_roextract.xmlro");

                    // Move the file before upload to avoid race condition.
                    if (File.Exists(newFile))
                    {
                        // File.Move throws if the target exists, so the old file is deleted first.
                        File.Delete(newFile);
                        File.Move(strFullFile, newFile);
                    }
                    else
                    {

                        clsDisplay.Note("moving xml file file to: " + newFile);
                        File.Move(strFullFile, newFile);
                    }

                    UploadCCC2Blob(newFile);
                    clsDisplay.Note("Invoice xmlro file sent succesfully");

                }
            }
            catch (Exception ex)
            {
                clsDisplay.Note("Sending invoice xmlro file failed: " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Looks for the configured import file in the folder named by ROFilePath in the .ini. When
        /// it is found, it is posted to the API, moved into the import subfolder (replacing a file
        /// of the same name), and rolist.csv is built from it. At most one file is handled per
        /// pass, so fileProcessed is 0 or 1.
        /// </summary>
        private static void CheckForAndImportROFile()
        {
            clsDisplay.Note("Check For And Import CCC Invoice File");

            int fileProcessed = 0;

            try  
            {

                string strFilepath = GetCCCImportPath();
                string strFilename = ConfigurationManager.AppSettings.Get("cccimportfilename");
                string xmlDIR = Path.Combine(LocalProgramPath, "CCC");

                if (!xmlDIR.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    xmlDIR += Path.DirectorySeparatorChar;

                // With no ROFilePath line the path is empty, becomes just the separator, and the
                // file is looked for at the root of the current drive.
                if (!strFilepath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    strFilepath += Path.DirectorySeparatorChar;

                string pathString = Path.Combine(strFilepath, strFilename);
                string xmlString = Path.Combine(xmlDIR, strFilename);

                clsDisplay.Note("...looking for " + pathString);

                if (File.Exists(pathString))
                {

                    clsDisplay.Note("Upsyncing imported CCC invoice to Azure...");
                    // The upload runs before the move, so the posted file is read from the import
                    // folder.
                    UploadXMLToAzure(pathString);
                    clsDisplay.Note("...found/moving to " + xmlString);
                    if (File.Exists(xmlString))
                        File.Delete(xmlString);
                    // File.Move throws if the target exists, hence the delete just above.
                    File.Move(pathString, xmlString);

                    fileProcessed = 1;
                }
                else
                    clsDisplay.Note("Imported CCC invoice file not found");




                if (fileProcessed == 1)
                    clsDisplay.Note(fileProcessed.ToString() + " file fetched");
                else
                    clsDisplay.Note(fileProcessed.ToString() + " files fetched");

                // Updated to call import routine after each file downloaded, not at the end. This should avoid situations where a new file appears while 
                // processing the first one.
                if (fileProcessed > 0)
                {
                    ParseROList();
                }



            }
            catch (Exception ex)
            {
                clsDisplay.Note("Importing CCC invoice ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Uploads each file in the import subfolder whose name contains ".csv" after the first
        /// character and whose full path contains LocalShopID. A file is deleted only after
        /// UploadCCC2Blob reports success, so a failed upload is tried again on the next pass. A
        /// missing folder makes GetFiles throw, and the error is shown.
        /// </summary>
        private static void CheckForAndSendCSV()
        {

            try
            {
                clsDisplay.Note("Checking for invoice csv file...");

                string sourcePath = Path.Combine(LocalProgramPath, "CCC");


                List<string> directoryKeys = new List<string>();

                var fileEntries = Directory.GetFiles(sourcePath);

                foreach (string file in fileEntries)
                {
                    string fileName = Path.GetFileName(file);

                    // Returns -1 when ".csv" is absent and 0 when the name starts with it; both
                    // fail the test. "rolist.csv" gives 6.
                    int isCsv = fileName.LastIndexOf(".csv");

                    if (isCsv > 0)
                        if (file.Contains(LocalShopID))
                        {
                            clsDisplay.Note("Sending invoice: " + fileName);
                            // UploadCCC2Blob returns false on any error, which keeps the local
                            // file.
                            if(UploadCCC2Blob(file))
                                File.Delete(file);

                        }    
                }
                clsDisplay.Note("Checking for invoice csv file finished");
            }
            catch (Exception ex)
            {
                clsDisplay.Note("Checking for invoice csv file ERROR: " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Deserialises the import file in the import subfolder and writes rolist.csv beside it.
        /// The first line is shopid|shopname|accountnumber, followed by one pipe-separated line per
        /// repair order, numbered from 1. The CSV is opened for writing before the XML is read, so
        /// a parse failure leaves it empty or partial.
        /// </summary>
        private static void ParseROList()
        {

            string strFilepath = GetCCCImportPath();
            string strFilename = ConfigurationManager.AppSettings.Get("cccimportfilename");
            string xmlDIR = Path.Combine(LocalProgramPath, "CCC");

            string finalFullString = Path.Combine(xmlDIR, strFilename);
            string csvFull = Path.Combine(xmlDIR, "rolist.csv");
            clsDisplay.Note("preparing to next convert/create: " + csvFull);

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Supplier));
                rolist m_rolist = new rolist();
                using (StreamWriter w = new StreamWriter(csvFull))
                {
                    using (StreamReader r = new StreamReader(finalFullString))
                    {
                        Supplier model = (Supplier)serializer.Deserialize(r);
                        m_rolist.shopid = (int)model.DataInterface.ROData.ShopInfo.ShopID;
                        m_rolist.shopname = model.DataInterface.ROData.ShopInfo.ShopName;
                        string accountnumber = model.DataInterface.ROData.ShopInfo.ShopAccountNumber;
                        m_rolist.accountnumber = accountnumber.ToString();
                        w.WriteLine(string.Format("{0}|{1}|{2}", m_rolist.shopid, m_rolist.shopname, m_rolist.accountnumber));


                        List<SupplierDataInterfaceRODataRepairOrdersRO> ros = model.DataInterface.ROData.RepairOrders.RO.ToList();
  
                        int recNum = 1;
                        foreach (SupplierDataInterfaceRODataRepairOrdersRO repairOrder in ros)
                        {
                            ro roItem = new ro();

                            roItem.ronumber = repairOrder.RONumber.ToString();
                            roItem.insurancecompanynamefield = repairOrder.InsuranceCompanyName;
                            roItem.jobnumber = repairOrder.JobNumber;
                            roItem.salestaxtotalfield = repairOrder.SalesTaxTotal;
                            roItem.grosstotalfield = repairOrder.GrossTotal;
                            roItem.vehiclevin = repairOrder.VehicleInfo.VIN;
                            roItem.vehicleyear = repairOrder.VehicleInfo.Year;
                            roItem.vehiclemake = repairOrder.VehicleInfo.Make;
                            roItem.vehiclemodel = repairOrder.VehicleInfo.Model;
                            roItem.bodystyle = repairOrder.VehicleInfo.BodyStyle;
                            roItem.mileage = repairOrder.VehicleInfo.MileageIn.ToString();
                            roItem.colorinterior = repairOrder.VehicleInfo.InteriorColor;
                            roItem.colorexterior = repairOrder.VehicleInfo.ExteriorColor;
                            roItem.trimcode = repairOrder.VehicleInfo.TrimCode.ToString();
                            roItem.trimpkg = repairOrder.VehicleInfo.TrimPackage.ToString();
                            roItem.estimator = repairOrder.Estimator.EstimatorName;

                            // Hours are summed by labor description, ignoring case: two "Body"
                            // lines of 2.5 and 1.0 give bodyHours 3.5, and a "Refinish" line of 4
                            // gives paintHours 4. Other descriptions are left out.
                            double bodyHours = 0;
                            double paintHours = 0;

                            if (repairOrder.LaborTypes != null && repairOrder.LaborTypes.Length > 0)
                            {
                                for (int i = 0; i < repairOrder.LaborTypes.Length; i++)
                                {
                                    if (repairOrder.LaborTypes[i].Description.ToLower() == "body")
                                    {
                                        bodyHours += double.Parse(repairOrder.LaborTypes[i].Hours.ToString());
                                    }

                                    if (repairOrder.LaborTypes[i].Description.ToLower() == "refinish")
                                    {
                                        paintHours += double.Parse(repairOrder.LaborTypes[i].Hours.ToString());
                                    }
                                }
                            }

                            // m_rolist collects the parsed items as the file is written.
                            m_rolist.ros.Add(roItem);
                            // Each record is written in three parts of 7, 5 and 7 fields, 19 in
                            // all; only the last part ends the line.
                            w.Write(string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|", recNum, roItem.ronumber, roItem.insurancecompanynamefield, roItem.jobnumber, roItem.salestaxtotalfield, roItem.grosstotalfield, roItem.vehiclevin));
                            w.Write(string.Format("{0}|{1}|{2}|{3}|{4}|", roItem.vehicleyear, roItem.vehiclemake, roItem.vehiclemodel, roItem.bodystyle, roItem.mileage));
                            w.WriteLine(string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", roItem.colorinterior, roItem.colorexterior, roItem.trimcode, roItem.trimpkg, roItem.estimator, bodyHours, paintHours));
                            recNum++;


                        }
                    }

                }
            }
            catch (Exception ex)
            {
                clsDisplay.Note("Creating invoice csv file ERROR: " + ex.ToString());
            }
            clsDisplay.Note("Invoice csv file created");
        }
        #endregion CCC Cold Import

        #region "Authentication and Services"

        /// <summary>
        /// Appends a timestamped line to CLS_Monitor_Activity.txt in the current working directory.
        /// Once the file is over 200,000 bytes it rotates: .2 is deleted, .1 becomes .2 and the
        /// live file becomes .1. With maxArchives at 2, the loop runs only for i = 1.
        /// </summary>
        public static void LogThis(string msg, bool display = true)
        {
            if (display)
                System.Console.WriteLine(msg);

            string filename = "CLS_Monitor_Activity.txt";
            int maxSize = 200000;
            int maxArchives = 2;

            FileInfo fi = new FileInfo(filename);

            if (fi.Exists && fi.Length > maxSize)
            {
                if (File.Exists(filename + "." + maxArchives))
                {
                    File.Delete(filename + "." + maxArchives);
                }

                for (int i = maxArchives - 1; i > 0; i--)
                {
                    if (File.Exists(filename + "." + i))
                    {
                        File.Move(filename + "." + i, filename + "." + (i + 1));
                    }
                }

                File.Move(filename, filename + ".1");
            }

            string pathFileName = Path.Combine(LocalProgramPath, filename);

            using (StreamWriter log = new StreamWriter(filename, true))
            {
                log.WriteLine(DateTime.Now.ToString() + ":" + msg);
                log.Flush();
            }
        }


       
     
        /// <summary>
        /// Zips the XML dump written by Db2XML and uploads it to the "zipfiles" container. The dump
        /// is copied into a "zip" folder beside the .mdb and that folder is zipped. Earlier blobs
        /// for this shop are deleted and the new zip is uploaded. The local zip file and folder are
        /// then removed. Any failure is only shown on screen and can leave the folder or zip file
        /// behind.
        /// </summary>
        private static void Upsyncdb()
        {
            try
            {
                clsDisplay.Note("Preparing to upload db xml file to Azure");
                // The same file name Db2XML wrote, with .mdb replaced by .xml.
                string dbxml = LocaldBPath.Replace(".mdb", ".xml");

                if (File.Exists(dbxml))
                {
                    DirectoryInfo di = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(LocaldBPath), "zip"));

                    string xmlFilename = "mmp_" + LocalShopID + "_" + System.DateTime.UtcNow.ToString("yMMdd")  +  ".xml";
                    string zipFilename = "mmp_" + LocalShopID + "_" + System.DateTime.UtcNow.ToString("yMMdd") + ".zip";

                    // The overwrite flag replaces a copy left in the folder by an earlier failed
                    // run.
                    System.IO.File.Copy(dbxml, Path.Combine(di.FullName, xmlFilename), true);

                    string zipPath = Path.Combine(Path.GetDirectoryName(LocaldBPath), zipFilename);
                    ZipFile.CreateFromDirectory(di.FullName, zipPath);

                    clsDisplay.Note("Created zip file: " + zipFilename);

                    // Replaces the shared account, client and container fields with ones for the
                    // database-upload storage account.
                    account = Microsoft.WindowsAzure.Storage.CloudStorageAccount.Parse(StorageConnectionStringDatabaseUpload);
                    client = account.CreateCloudBlobClient();
                    container = client.GetContainerReference("zipfiles");

                    // Remove earlier uploads of this shop before sending the new one.
                    IEnumerable<IListBlobItem> existingBlobs = container.ListBlobs(null, false);
                    foreach (IListBlobItem item in existingBlobs)
                    {
                        string existingName = Path.GetFileName(item.Uri.LocalPath);
                        // Matches on name, so "mmp_42_" matches that shop's files but not those
                        // named "mmp_420_".
                        if (existingName.Contains("mmp_" + LocalShopID + "_"))
                        {
                            CloudBlob oldBlob = container.GetBlobReference(existingName);
                            oldBlob.Delete();
                        }
                    }

                    // Uploaded only after the older blobs of this shop are gone, so one dump per
                    // shop stays in the container.
                    CloudBlockBlob zipBlob = container.GetBlockBlobReference(zipFilename);
                    using (var fileStream = File.OpenRead(zipPath))
                    {
                        zipBlob.UploadFromStream(fileStream);
                    }

                    // The zip file and its folder are removed only after a successful upload.
                    File.Delete(zipPath);
                    Directory.Delete(di.FullName, true);
                    clsDisplay.Note("Zip file uploaded succesfully");
                }
                else
                    clsDisplay.Note("db xml file cannot be found");

            }
            catch (Exception ex)
            {
                clsDisplay.Note("Upload db xml to Azure failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads every table of the .mdb into one DataSet and writes its schema and its data as two
        /// XML files beside the .mdb. The schema query returns user tables only, and names starting
        /// with "~" are skipped.
        /// </summary>
        private static void Db2XML()
        {
            DataSet ds = new DataSet();

            using (OleDbConnection connection = new OleDbConnection(mdbConnectionString))
            {
                connection.Open();

                DataTable tabledescription = connection.GetOleDbSchemaTable(
                    OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

                foreach (DataRow row in tabledescription.Rows)
                {
                    string tablename = row["Table_Name"].ToString();

                    if (!tablename.StartsWith("~", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The name shown on screen drops its first four characters.
                        clsDisplay.Note("Data Sync - " + tablename.Remove(0, 4));
                        FillTable(ds, connection, tablename);
                    }
                }
            }
            // Both files are overwritten on each run; Upsyncdb reads the data file.
            ds.WriteXmlSchema(LocaldBPath.Replace(".mdb", ".schema.xml"));
            ds.WriteXml(LocaldBPath.Replace(".mdb", ".xml"));
        }

        /// <summary>
        /// Adds an empty DataTable named after the source table and fills it with every row. The
        /// name is bracketed, so table names with spaces work.
        /// </summary>
        private static void FillTable(DataSet dataSet, OleDbConnection conn, string tableName)
        {
            DataTable table = dataSet.Tables.Add(tableName);

            using (OleDbCommand command = new OleDbCommand("SELECT * from [" + tableName + "]", conn))
            {
                OleDbDataAdapter adapter = new OleDbDataAdapter(command);
                adapter.Fill(table);
            }
        }

        /// <summary>
        /// Tells whether the clock is inside the after-hours window. The window starts at the
        /// afterhourslocaltime setting, read as today's time, and ends two hours later, both ends
        /// exclusive. "1:00am" gives true from just after 1:00 to just before 3:00, but only until
        /// AfterHrsSyncOK is set. Outside the window the flag is cleared for the next night.
        /// </summary>
        static bool GetAfterHours()
        {
            bool doit = false;

            string afterHrsTime = ConfigurationManager.AppSettings.Get("afterhourslocaltime").ToLower();

            DateTime atime = DateTime.Parse(afterHrsTime);
            DateTime atime2 = atime.AddHours(2);
            DateTime clienttime = DateTime.Now;

            if (clienttime > atime && clienttime < atime2)
            {
                if (!AfterHrsSyncOK)
                    doit = true;
            }
            else
                AfterHrsSyncOK = false;

            return doit;


        }

        /// <summary>
        /// The non-short-circuit | calls GetAfterHours on every call, so its flag reset outside the
        /// window always happens.
        /// </summary>
        static bool IsFullDownload()
        {
            bool full = false;

            // RUN FIRST TIME SYNC or will do a full sync (with lookup) once per day, presumably during off hours in the morning
            if (!HasRunFullProductSync | GetAfterHours())
            {
                full = true;
            }

            return full;
        }


        /// <summary>
        /// Sends each local repair-order header with NeedSync = 1, together with its detail lines,
        /// to the upsync_invoices endpoint one at a time. On an API success it sets DateUploaded
        /// and clears NeedSync, so the header is not sent again; a failed call keeps the flag for
        /// the next pass. Any exception stops the remaining headers and returns false.
        /// </summary>
        private static bool UploadInvoices()
        {
            bool bReturn = true;

            string query = "";
            string queryu = "";
            string localid = "";
            int billid = 0;
            string roid = "";
            DateTime rodate = DateTime.Now;
            byte status = 0;
            string caryear = "";
            string carmodel = "";
            string carmake = "";
            string dateUploaded = "";
            string datePrinted = "";
            string dateUpdated = "";
            string rocomment = "";
            string insurancename = "";
            string vin = "";
            string bodystyle = "";
            string trim = "";
            string trimPackage = "";
            decimal bodyhrs;
            decimal refinishhrs;
       
            int detailid = 0;
            int linenum = 0;
            string productid = "";
            string prodname = "";
            string location = "";
            string tech = "";
            float qty = 0;
            decimal prodcost = 0;
            decimal prodlist = 0;
            bool billable = false;
            int azureprodid;
            bool isactive = true;

            List<invoiceitemmodel> iitems = null;

            try
            {

                using (OleDbConnection connection = new OleDbConnection(mdbConnectionString))
                {
                    connection.Open();

                    query = "Select * From Up18ROHeader WHERE NeedSync = 1";
                    using (OleDbCommand command = new OleDbCommand(query, connection))
                    {
                        using (OleDbDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                        {
                            localid = reader.GetString(reader.GetOrdinal("ROHeaderID"));
                            billid = reader.GetInt32(reader.GetOrdinal("BillID"));
                            roid = reader.GetString(reader.GetOrdinal("ROID"));
                            rodate = reader.GetDateTime(reader.GetOrdinal("RODate"));
                            status = reader.GetByte(reader.GetOrdinal("Status"));
                            caryear = reader.IsDBNull(reader.GetOrdinal("CarYear")) ? "" : reader.GetString(reader.GetOrdinal("CarYear"));
                            carmodel = reader.IsDBNull(reader.GetOrdinal("CarModel")) ? "" : reader.GetString(reader.GetOrdinal("CarModel"));
                            carmake = reader.IsDBNull(reader.GetOrdinal("CarMake")) ? "" : reader.GetString(reader.GetOrdinal("CarMake"));
                            if (reader.IsDBNull(reader.GetOrdinal("DateUploaded"))) dateUploaded = ""; else dateUploaded = reader.GetDateTime(reader.GetOrdinal("DateUploaded")).ToString();
                            if (reader.IsDBNull(reader.GetOrdinal("DatePrinted"))) datePrinted = ""; else datePrinted = reader.GetDateTime(reader.GetOrdinal("DatePrinted")).ToString();
                            if (reader.IsDBNull(reader.GetOrdinal("DateUpdated"))) dateUpdated = ""; else dateUpdated = reader.GetDateTime(reader.GetOrdinal("DateUpdated")).ToString();
                            rocomment = reader.IsDBNull(reader.GetOrdinal("ROComment")) ? "" : reader.GetString(reader.GetOrdinal("ROComment"));
                            insurancename = reader.IsDBNull(reader.GetOrdinal("InsuranceName")) ? "" : reader.GetString(reader.GetOrdinal("InsuranceName"));
                            vin = reader.IsDBNull(reader.GetOrdinal("VIN")) ? "" : reader.GetString(reader.GetOrdinal("VIN"));
                            bodystyle = reader.IsDBNull(reader.GetOrdinal("BodyStyle")) ? "" : reader.GetString(reader.GetOrdinal("BodyStyle"));
                            trim = reader.IsDBNull(reader.GetOrdinal("TrimCode")) ? "" : reader.GetString(reader.GetOrdinal("TrimCode"));
                            trimPackage = reader.IsDBNull(reader.GetOrdinal("TrimPackage")) ? "" : reader.GetString(reader.GetOrdinal("TrimPackage"));
                            // BodyHrs and RefinishHrs are stored as text. TryParse leaves 0 for
                            // unreadable text, so "2.5" gives 2.5 and "n/a" gives 0.
                            decimal val=0;
                            if (reader.IsDBNull(reader.GetOrdinal("BodyHrs"))) bodyhrs = 0; else
                            {
                                decimal.TryParse(reader.GetString(reader.GetOrdinal("BodyHrs")), out val);
                                bodyhrs = val;
                            }    
                             
                            val = 0;
                            if (reader.IsDBNull(reader.GetOrdinal("RefinishHrs"))) refinishhrs = 0; else
                            {
                                decimal.TryParse(reader.GetString(reader.GetOrdinal("RefinishHrs")), out val);
                                refinishhrs = val;
                            }    

                            // IsActive is read as a byte: 1 means active and any other value
                            // inactive.
                            isactive = reader.GetByte(reader.GetOrdinal("IsActive")) == 1;
                            // An empty header id skips the header entirely; it is not uploaded and
                            // keeps its NeedSync flag.
                            if (localid != "")
                            {
                                iitems = new List<invoiceitemmodel>();

                                // The LEFT JOIN adds AzureProductID, the id the API uses for the
                                // product. The OLE DB provider binds the @roheaderid value by
                                // position.
                                query = "Select Up18RODetail.*, Up18Product.AzureProductID From Up18RODetail LEFT JOIN Up18Product ON Up18RODetail.ProductID = Up18Product.ProductID " +
                                        " WHERE ROHeaderID = @roheaderid";
                                using (OleDbCommand command2 = new OleDbCommand(query, connection))
                                {
                                    command2.Parameters.AddWithValue("@roheaderid", localid);
                                    using (OleDbDataReader reader2 = command2.ExecuteReader())
                                    while (reader2.Read())
                                    {
                                        detailid = reader2.GetInt32(reader2.GetOrdinal("RODetailID"));
                                        linenum = reader2.GetInt32(reader2.GetOrdinal("LineNumber"));
                                        productid = reader2.GetString(reader2.GetOrdinal("ProductID"));
                                        prodname = reader2.GetString(reader2.GetOrdinal("ProductName"));
                                        location = reader2.GetString(reader2.GetOrdinal("UseLocationID"));
                                        tech = reader2.GetString(reader2.GetOrdinal("TechID"));
                                        qty = reader2.GetFloat(reader2.GetOrdinal("Qty"));
                                        prodcost = reader2.GetDecimal(reader2.GetOrdinal("ProductCost"));
                                        prodlist = reader2.GetDecimal(reader2.GetOrdinal("ProductList"));
                                        billable = reader2.GetBoolean(reader2.GetOrdinal("Billable"));
                                        azureprodid = reader2.GetInt32(reader2.GetOrdinal("AzureProductID"));

                                        // The int cast truncates the quantity toward zero, so 2.7
                                        // becomes 2.
                                        iitems.Add(new invoiceitemmodel()
                                        {
                                            linenumber = linenum,
                                            productid = azureprodid,
                                            uselocationid = location,
                                            techid = tech,
                                            qty = (int)qty,
                                            isbillable = billable
                                        });
                                    }
                                }
                            }
                            else
                                continue; // No details, not need to upload the header alone.

                            // The API takes an array, so each header is sent as a one-element
                            // array. datecreated is the time of the upload, not a stored value.
                            invoicemodel[] imodel = new invoicemodel[]
                            {
                                new invoicemodel()
                                {
                                    // int.Parse throws for a non-numeric LocalShopID, which ends
                                    // the whole upload in the catch.
                                    roheaderid = localid,
                                    shopid = int.Parse(LocalShopID),
                                    billid = billid,
                                    roid = roid,
                                    rodate = rodate,
                                    invcstatus = status,
                                    caryear = caryear,
                                    carmodel = carmodel,
                                    carmake = carmake,
                                    rocomment = rocomment,
                                    insurancename = insurancename,
                                    vin = vin,
                                    bodystyle = bodystyle,
                                    trimcode = trim,
                                    trimpackage = trimPackage,
                                    bodyhrs = bodyhrs,
                                    refinishhrs = refinishhrs,
                                    datecreated = DateTime.Now.ToString(),
                                    dateprinted = datePrinted,
                                    dateupdated = dateUpdated,
                                    isactive = isactive,
                                    items = iitems
                            }
                        };

                            // Convert to JSON
                            string jdata = JsonConvert.SerializeObject(imodel);
                            RestClient client = new RestClient();
                            client.BaseUrl = new Uri(AzureBaseURL);

                            RestRequest request = new RestRequest("/mmeapi4/upsync_invoices/", Method.POST);
                            request.AddParameter("Authorization", "Bearer " + securitytoken, ParameterType.HttpHeader);
                            request.AddHeader("Accept", "application/json");
                            request.AddJsonBody(jdata);

                            IRestResponse response = client.Execute(request);
                            if (response.IsSuccessful)
                            {
                                APIResultMsg resultMsg = JsonConvert.DeserializeObject<APIResultMsg>(response.Content);
                                if (resultMsg.issuccessful)
                                {
                                    // Clears the flag for this header only. The parameters are
                                    // bound in the order they are added, date first and then id,
                                    // matching their order in the SQL.
                                    queryu = String.Concat(@"UPDATE Up18ROHeader Set [DateUploaded] = @dateuploaded", " , [NeedSync] = 0 ",
                                    @"Where [ROHeaderID] = @roheaderid");
                                    using (OleDbCommand command3 = new OleDbCommand(queryu, connection))
                                    {
                                        command3.Parameters.Add("@dateuploaded", OleDbType.Date).Value = DateTime.Now;
                                        command3.Parameters.AddWithValue("@roheaderid", localid);
                                        using (OleDbDataReader reader3 = command3.ExecuteReader())
                                        if (reader3.RecordsAffected > 0)
                                        {
                                            clsDisplay.Note("Uploading Invoice successful");

                                        }
                                    }

                                }
                                else
                                {
                                    clsDisplay.Note("Uploading Invoice failed");
                                }
                            }
                            // Waits one second between headers, spacing out the API calls.
                            Thread.Sleep(1000);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                clsDisplay.Note("Uploading Invoice Failed");
                LogError("Upload Invoices Failed " + ex.Message);
                bReturn = false;
            }
            return bReturn;
        }
        /// <summary>
        /// Fetches the shop's products and upserts each into Up18ProductDownload by AzureProductID:
        /// an existing row is updated, otherwise a row is inserted. Each product opens its own
        /// connection. Afterwards, even on failure, HasRunFullProductSync is set; inside the
        /// after-hours window AfterHrsSyncOK is also set, so the full download is not repeated that
        /// night.
        /// </summary>
        private static bool DownloadProducts()
        {
            bool bReturn = true;

            string query = "";
            bool exists = false;

            Products[] productList = null;
            int numRecordsUpdated = 0;
            int numRecords = 0;
            
            try
            {
                RestClient client = new RestClient();
                client.BaseUrl = new Uri(AzureBaseURL);
                RestRequest request = new RestRequest();

                // A full download, with "/true" added to the path, happens inside the after-hours
                // window, before the first full sync, or when the hidden checkbox was ticked.
                if (IsFullDownload() || RUNFULLPRODUCTSYNC)
                {
                    request.Resource = "/mmeapi4/sync_products/" + LocalShopID + "/true";

                    clsDisplay.Note("Preparing full download of Products...");
                }
                else
                    request.Resource = "/mmeapi4/sync_products/" + LocalShopID;


                request.AddParameter("Authorization", "Bearer " + securitytoken, ParameterType.HttpHeader);
                IRestResponse response = client.Execute(request);
                // A failed response leaves productList null; the method shows a note and still
                // returns true.
                if (response.IsSuccessful)
                {
                    productList = JsonConvert.DeserializeObject<Products[]>(response.Content);
                    clsDisplay.Note("Downloading Products...");
                }
                else
                {
                    clsDisplay.Note("Downloading Products failed.");
                }

                if (productList != null)
                {
                    foreach (Products p in productList)
                    {
                        int prodid = p.productid;
                        int shopid = p.shopid;
                        string productcode = p.productcode;
                        string productname = p.productname;
                        string barcode1 = p.barcode1;
                        string barcode2 = p.barcode2;
                        string uom = p.uom;
                        decimal vendorcost = p.vencost;
                        decimal vendorprice = p.venprice;
                        decimal shopcost = p.shopcost;
                        decimal shopprice = p.shopprice;

                        bool billable = p.isbillable;
                        bool isactive = p.isactive;
                        bool included = p.isincluded;
                        bool isusagepart = p.isusagepart;
                        bool isorderpart = p.isorderpart;
                        bool iseditable = p.iseditable;
                        bool istemprecord = p.istemprecord;
                        decimal reorderpoint = p.reorderpoint;
                        decimal reordermax = p.reordermax;
                        decimal pkgcount = p.pkgcount;

                        int vendorid = p.vendorid;
                        string vendorname = p.vendorname;
                        decimal qtypoconv = p.qtypoconv;
                        string category = p.category;
                        string manufacturer = p.manufacturer;
                        string vendoruom = p.vendoruom;

                        // Process the data
                        using (OleDbConnection connection = new OleDbConnection(mdbConnectionString))
                        {
                            connection.Open();

                            // prodid is an int, so putting it into the SQL text adds only digits
                            // and an optional minus sign.
                            query = "Select * From Up18ProductDownload Where AzureProductID = " + prodid;
                            using (OleDbCommand command = new OleDbCommand(query, connection))
                            {
                                using (OleDbDataReader reader = command.ExecuteReader())
                                    exists = reader.HasRows;
                            }
                            if (!exists)
                            {
                                query = "INSERT INTO Up18ProductDownload " +
                                    "([ProductID],[ProductName],[Barcode],[VendorID],[VendorUOM],[VendorUSize],[MinQty],[Manufacturer],[Cost],[List],[ClassID],[Billable],[Status]," +
                                    "[POStatusID],[Selected],[ToPrint],[Included],[DateImported],[DateUpdated],[ProductComment],[RptQtyUsed],[RptPercentUsed],[Barcode2]," +
                                    "[SuggestBarcode],[ProductRowOwner],[CostOwner],[ListPriceOwner],[Category],[CountQOHasVendor],[AzureProductID],[ShopUOM])" +
                                    "VALUES " +
                                    "(@productid,@productname,@barcode,@vendorid,@vendoruom,@vendorusize,@minqty,@manufacturer,@cost,@list,@classid,@billable,@status," +
                                    "@postatusid,@selected,@toprint,@included,@dateimported,@dateupdated,@productcomment,@rptqtyused,@rptpercentused,@barcode2," +
                                    "@suggestbarcode,@productrowowner,@costowner,@listpriceowner,@category,@countqohasvendor,@azureproductid, @shopuom);";
                            }
                            else
                            {
                                query = "UPDATE Up18ProductDownload SET " +
                                    " [ProductID] = @productid,[ProductName] = @productname,[Barcode] = @barcode,[VendorID] = @vendorid,[VendorUOM] = @vendoruom" +
                                    ",[VendorUSize] = @vendorusize,[MinQty] = @minqty,[Manufacturer] = @manufacturer,[Cost] = @cost,[List] = @list,[ClassID] = @classid" +
                                    ",[Billable] = @billable,[Status] = @status,[POStatusID] = @postatusid,[Selected] = @selected,[ToPrint] = @toprint,[Included] = @included" +
                                    ",[DateImported] = @dateimported,[DateUpdated] = @dateupdated,[ProductComment] = @productcomment,[RptQtyUsed] = @rptqtyused" +
                                    ",[RptPercentUsed] = @rptpercentused,[Barcode2] = @barcode2,[SuggestBarcode] = @suggestbarcode" +
                                    ",[ProductRowOwner] = @productrowowner,[CostOwner] = @costowner,[ListPriceOwner] = @listpriceowner,[Category] = @category" +
                                    ",[CountQOHasVendor] = @countqohasvendor,[AzureProductID] = @azureproductid,[ShopUOM] = @shopuom" +
                                    " Where AzureProductID = " + prodid + ";";
                            }
                            // The OLE DB provider binds parameters by position, not by name. The
                            // Add calls must therefore follow the order of the placeholders in
                            // both the INSERT and the UPDATE text; this is why @qtymin fills the
                            // @minqty slot.
                            using (OleDbCommand command = new OleDbCommand(query, connection))
                            {
                                command.CommandType = CommandType.Text;
                                command.Parameters.Add("@productid", OleDbType.VarChar, 25).Value = productcode;
                                command.Parameters.Add("@productname", OleDbType.VarChar, 50).Value = productname;
                                // A product with no barcode gets productcode-vendoruom, so "AB12"
                                // and "CS" give "AB12-CS".
                                command.Parameters.Add("@barcode", OleDbType.VarChar, 50).Value = barcode1 == null ? productcode + "-" + vendoruom : barcode1;
                                command.Parameters.Add("@vendorid", OleDbType.Integer).Value = vendorid;
                                command.Parameters.Add("@vendoruom", OleDbType.VarChar, 15).Value = vendoruom;
                                command.Parameters.Add("@vendorusize", OleDbType.Integer).Value = qtypoconv;
                                command.Parameters.Add("@qtymin", OleDbType.Integer).Value = reorderpoint;
                                command.Parameters.Add("@manufacturer", OleDbType.VarChar, 50).Value = manufacturer == null ? "" : manufacturer;
                                command.Parameters.Add("@cost", OleDbType.Currency).Value = vendorcost;
                                command.Parameters.Add("@list", OleDbType.Currency).Value = vendorprice;
                                command.Parameters.Add("@classid", OleDbType.Integer).Value = 0;
                                command.Parameters.Add("@billable", OleDbType.TinyInt).Value = billable;
                                command.Parameters.Add("@status", OleDbType.TinyInt).Value = 0;
                                command.Parameters.Add("@postatusid", OleDbType.TinyInt).Value = 0;
                                command.Parameters.Add("@selected", OleDbType.TinyInt).Value = 0;
                                command.Parameters.Add("@toprint", OleDbType.TinyInt).Value = 0;
                                command.Parameters.Add("@included", OleDbType.TinyInt).Value = included;
                                command.Parameters.Add("@dateimported", OleDbType.Date).Value = DateTime.Now;
                                command.Parameters.Add("@dateupdated", OleDbType.Date).Value = DateTime.Now;
                                command.Parameters.Add("@productcomment", OleDbType.VarChar, 150).Value = "";
                                command.Parameters.Add("@rptqtyused", OleDbType.TinyInt).Value = 0;
                                command.Parameters.Add("@rptpercentused", OleDbType.TinyInt).Value = 0;
                                command.Parameters.Add("@barcode2", OleDbType.VarChar, 50).Value = barcode2 == null ? "" : barcode2;
                                command.Parameters.Add("@suggestbarcode", OleDbType.VarChar, 25).Value = "";
                                // Rows downloaded here always get ownership value 1 for the row,
                                // the cost and the list price.
                                command.Parameters.Add("@productrowowner", OleDbType.TinyInt).Value = 1;
                                command.Parameters.Add("@costowner", OleDbType.TinyInt).Value = 1;
                                command.Parameters.Add("@listpriceowner", OleDbType.TinyInt).Value = 1;
                                command.Parameters.Add("@category", OleDbType.VarChar, 50).Value = category == null ? "" : category;
                                command.Parameters.Add("@countqohasvendor", OleDbType.TinyInt).Value = 0;
                                command.Parameters.Add("@azureproductid", OleDbType.Integer).Value = prodid;
                                command.Parameters.Add("@shopuom", OleDbType.VarChar, 50).Value = uom;

                                // ExecuteNonQuery returns the rows affected, so the total counts
                                // inserted and updated rows alike.
                                numRecordsUpdated += command.ExecuteNonQuery();
                                numRecords++;
                            }
                        }
                    }
                    clsDisplay.Note("Downloading Products success. " + numRecordsUpdated + " products updated.");
    


                    bReturn = true;
                }
            }
            catch (Exception ex)
            {
                clsDisplay.Note("Download or Processing Products Failed");
                LogError("Download or Processing Products Failed " + ex.Message);
                bReturn = false;
            }
            
            HasRunFullProductSync = true;

            if (GetAfterHours())
                AfterHrsSyncOK = true;

            return bReturn;
        }

        /// <summary>
        /// Fetches all unit-of-measure conversions for the shop and inserts each into Up18Breakout
        /// with IsLocal set to 0, recording every inserted id in ConversionsDownloadedOK. There is
        /// no existence check. An insert that throws stops the loop, and the list then holds only
        /// the rows inserted before it.
        /// </summary>
        static bool DownloadProductConversions()
        {
            bool bReturn = true;
            string query = "";

            ProductBreakout[] breakoutList = null;
            int numRecordsUpdated = 0;

            // Reset before the request, so a failed download leaves an empty list for
            // MarkConversionsDownloaded.
            ConversionsDownloadedOK = new List<BreakoutSync>();

            try
            {
                RestClient client = new RestClient();
                client.BaseUrl = new Uri(AzureBaseURL);
                RestRequest request = new RestRequest();
                request.Resource = "/mmeapi4/sync_breakouts/" + LocalShopID + "/true";

                request.AddParameter("Authorization", "Bearer " + securitytoken, ParameterType.HttpHeader);
                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    breakoutList = JsonConvert.DeserializeObject<ProductBreakout[]>(response.Content);
                    clsDisplay.Note("Downloading Product UoM Conversions...");
                }
                else
                {
                    clsDisplay.Note("Downloading Product UoM Conversions failed.");
                }

                if (breakoutList != null)
                {
                    foreach (ProductBreakout p in breakoutList)
                    {
                        int breakoutid = p.breakoutid;
                        int shopid = p.shopid;
                        string productcode = p.productcode;
                        string vendorcode = p.vendorcode;
                        int vendorid = p.vendorid;
                        string uom = p.uom;
                        string vendoruom = p.vendoruom;
                        int unitsize = p.unitsize;

                        // Process the data
                        using (OleDbConnection connection = new OleDbConnection(mdbConnectionString))
                        {
                            connection.Open();

                            query = "INSERT INTO Up18Breakout " +
                                "([BreakoutID],[ProductID],[VendorID],[VendorUOM],[UOM],[Qty],[DateUpdated], [IsLocal])" +
                                "VALUES " +
                                "(@breakoutid,@productid,@vendorid,@vendoruom,@uom,@qty,@dateupdated,@islocal);";

                            using (OleDbCommand command = new OleDbCommand(query, connection))
                            {
                                command.CommandType = CommandType.Text;
                                command.Parameters.Add("@breakoutid", OleDbType.Integer).Value = breakoutid;
                                command.Parameters.Add("@productid", OleDbType.VarChar, 25).Value = productcode;
                                command.Parameters.Add("@vendorid", OleDbType.VarChar, 25).Value = vendorcode;
                                command.Parameters.Add("@vendoruom", OleDbType.VarChar, 15).Value = vendoruom;
                                command.Parameters.Add("@uom", OleDbType.VarChar, 25).Value = uom;
                                command.Parameters.Add("@qty", OleDbType.Integer).Value = unitsize;
                                command.Parameters.Add("@dateupdated", OleDbType.Date).Value = DateTime.Now;
                                command.Parameters.Add("@islocal", OleDbType.Integer).Value = 0;

                                numRecordsUpdated += command.ExecuteNonQuery();
                                ConversionsDownloadedOK.Add(new BreakoutSync()
                                {
                                    breakoutid = breakoutid,
                                    shopid = int.Parse(LocalShopID)
                                });
                            }
                        }
                    }
                    clsDisplay.Note("Downloading Product UoM Conversions success. " + numRecordsUpdated + " products updated.");

                    bReturn = true;
                }
            }
            catch (Exception ex)
            {
                clsDisplay.Note("Download or Processing Product UoM Conversions Failed");
                LogError("Download or Processing Products Failed " + ex.Message);
                bReturn = false;
            }

            return bReturn;
        }

        /// <summary>
        /// Posts ConversionsDownloadedOK as JSON to the upsync_breakouts endpoint, telling the API
        /// which conversions were stored; an empty list is sent as []. A failure response is still
        /// parsed for its message, and a body that is not JSON throws, which returns false.
        /// </summary>
        static bool MarkConversionsDownloaded()
        {
            bool bReturn = true;
            
            try
            {
                // Serialises whatever the last DownloadProductConversions call collected, so the
                // two methods must run in that order.
                string jdata = JsonConvert.SerializeObject(ConversionsDownloadedOK);
                RestClient client = new RestClient();
                client.BaseUrl = new Uri(AzureBaseURL);
                RestRequest request = new RestRequest();
                request.Resource = "/mmeapi4/upsync_breakouts";
                request.Method = Method.POST;
                request.AddParameter("application/json", jdata, ParameterType.RequestBody);
                request.AddParameter("Authorization", "Bearer " + securitytoken, ParameterType.HttpHeader);
                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    APIResultMsg resultMsg = JsonConvert.DeserializeObject<APIResultMsg>(response.Content);
                    clsDisplay.Note("Marked Product UoM Conversions Downloaded success. " + resultMsg.message);
                }
                else
                {
                    APIResultMsg resultMsg = JsonConvert.DeserializeObject<APIResultMsg>(response.Content);
                    clsDisplay.Note("Marked Product UoM Conversions Downloaded failed. " + resultMsg.message);
                }
            }
            catch (Exception ex)
            {
                clsDisplay.Note("Marked Product UoM Conversions Downloaded failed. " + ex.Message);
                LogError("Marked Product UoM Conversions Downloaded failed. " + ex.Message);
                bReturn = false;
            }

            return bReturn;
        }

        /// <summary>
        /// Wraps text in double quotes without escaping quotes inside it, so ab gives "ab".
        /// </summary>
        private static string Quote(string str)
        {
            return "\"" + str + "\"";
        }

        /// <summary>
        /// Wraps text in single quotes without escaping, so ab gives 'ab'.
        /// </summary>
        private static string SingleQuote(string str)
        {
            return "\'" + str + "\'";
        }

        /// <summary>
        /// Converts any value to long through its trimmed text. Null, DBNull and unreadable text
        /// all give 0, so " 42 " gives 42 and "4.5" gives 0. The non-short-circuit &amp; runs both
        /// comparisons, and neither touches a member of the value.
        /// </summary>
        public static long ObjectToInt64(object objValue)
        {
            long lngReturn = 0;

            try
            {
                if (objValue != null & objValue != DBNull.Value)
                {
                    lngReturn = Int64.Parse(objValue.ToString().Trim());
                }
            }
            catch
            {

            }
            return lngReturn;
        }

        #region Blob Stuff

        /// <summary>
        /// Uploads the file as a blob named after the file in the private "newfiles" container,
        /// creating the container if it is missing and replacing a blob of the same name. Returns
        /// false on any error, after showing the message.
        /// </summary>
        private static bool UploadCCC2Blob(string filePath)
        {

            try
            {
                String containerName = "newfiles";

                // Create or overwrite the blob with contents from a local file.
                account = Microsoft.WindowsAzure.Storage.CloudStorageAccount.Parse(StorageConnectionStringCCCfiles);
                client = account.CreateCloudBlobClient();
                container = client.GetContainerReference(containerName);
                // BlobContainerPublicAccessType.Off keeps the new container private.
                container.CreateIfNotExists(BlobContainerPublicAccessType.Off);
                CloudBlockBlob blob = container.GetBlockBlobReference(Path.GetFileName(filePath));

                using (var fileStream = System.IO.File.OpenRead(filePath))
                {
                    blob.UploadFromStream(fileStream);
                }
            }
            catch (Exception ex)
            {
                clsDisplay.Note(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks in the "productupdates" container under the shop's folder. It downloads the first
        /// blob whose digits form a larger number than the digits of the local NewProducts file.
        /// The local number comes from the last such file in the program folder, or in Backups if
        /// none is there. With no local file at all, the first blob is downloaded; the method
        /// returns true after one download.
        /// </summary>
        private static bool CheckForProductUpdates()
        {

            string blobname = "";
            string localfilename = "";
            string containerName = "";
            bool isNewer =false;
            var foldername = LocalShopID;

            try
            {
                account = Microsoft.WindowsAzure.Storage.CloudStorageAccount.Parse(StorageConnectionStringProgramUpdates);
                client = account.CreateCloudBlobClient();
                containerName = "productupdates";
                container = client.GetContainerReference(containerName);
                if (container.Exists())
                {

                    CloudBlobDirectory blobDir = container.GetDirectoryReference(foldername);
                    List<IListBlobItem> blobs = blobDir.ListBlobs().ToList();
                    if (blobs != null)
                    {
                        for (int i = 0; i < blobs.Count; i++)
                        {
                            string uri = blobs[i].Uri.LocalPath;
                            blobname = Path.GetFileName(uri);
                            // Only the digits are kept, so "NewProducts17.dat" gives 17. The
                            // numbers are compared as long values, so their lengths may differ.
                            string blobDT = string.Join("", blobname.ToCharArray().Where(Char.IsDigit));

                            string[] filePaths = Directory.GetFiles(LocalProgramPath);
                            for (int x = 0; x < filePaths.Length; x++)
                            {
                                string localfile = Path.GetFileName(filePaths[x]);
                                if (localfile.Contains("NewProducts"))
                                    localfilename = string.Join("", localfile.ToCharArray().Where(Char.IsDigit));
                            }
                            if(localfilename != "")
                            {
                                if (long.TryParse(blobDT, out long blobNumber) && long.TryParse(localfilename, out long localNumber))
                                {
                                    if (blobNumber > localNumber)
                                    {
                                        isNewer = true;
                                    }
                                }
                            }
                            else //Check in previous backup folder
                            {
                                // A missing Backups folder makes GetFiles throw, and the error is
                                // shown in the catch.
                                filePaths = Directory.GetFiles(Path.Combine(LocalProgramPath, "Backups"));
                                for (int x = 0; x < filePaths.Length; x++)
                                {
                                    string localfile = Path.GetFileName(filePaths[x]);
                                    if (localfile.Contains("NewProducts"))
                                        localfilename = string.Join("", localfile.ToCharArray().Where(Char.IsDigit));
                                }
                                if (localfilename != "")
                                {
                                    if (long.TryParse(blobDT, out long blobNumber) && long.TryParse(localfilename, out long localNumber))
                                    {
                                        if (blobNumber > localNumber)
                                        {
                                            isNewer = true;
                                        }
                                    }
                                }
                            }

                            // No local backup exists, just download the latest product update file.
                            if (isNewer || localfilename == "") 
                            {
                                clsDisplay.Note("Detected a product update...");
                                CloudBlockBlob blob = container.GetBlockBlobReference(foldername + "/" + blobname);
                                string filepath = Path.Combine(LocalProgramPath, blobname);
                                // Saved under the blob's own name in the program folder.
                                using (var file = File.OpenWrite(filepath))
                                {
                                    clsDisplay.Note("Downloading product update " + blobname);
                                    blob.DownloadToStream(file);
                                    clsDisplay.Note("Downloading product update completed.");

                                }
                                return true;
                            }
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                clsDisplay.Note(ex.Message);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Compares each blob in the "programupdates" container's mmp folder, with ".zip" removed
        /// from its name, to the InstalledLevel value in version.ini. A greater name is downloaded
        /// once into the mmupdates folder under Downloads and sets UpdateRequired=1; a name that is
        /// not greater sets the flag to 0. Returns true on the first update found.
        /// </summary>
        private static bool CheckForProgramUpdates()
        {

            string blobname = "";
            string blobfilename = "";
            string localfilename = "";
            string containerName = "";
            string fileToCheck = "mmp";

            try
            {
                account = Microsoft.WindowsAzure.Storage.CloudStorageAccount.Parse(StorageConnectionStringProgramUpdates);
                client = account.CreateCloudBlobClient();
                containerName = "programupdates";
                container = client.GetContainerReference(containerName);
                if (container.Exists())
                {

                    CloudBlobDirectory blobDir = container.GetDirectoryReference(fileToCheck);
                    List<IListBlobItem> blobs = blobDir.ListBlobs().ToList();
                    if (blobs != null)
                    {
                        for (int i = 0; i < blobs.Count; i++)
                        {
                            string uri = blobs[i].Uri.LocalPath;

                            blobfilename = Path.GetFileName(uri);
                            blobname = blobfilename.Replace(".zip", "");

                            // Ini file stores the current version.
                            string verFile = Path.Combine(LocalProgramPath, "version.ini");
                            if (File.Exists(verFile))
                            {
                                using (StreamReader r = new StreamReader(verFile))
                                {
                                    // Takes the first line containing "Level=" and strips
                                    // "InstalledLevel=", so "InstalledLevel=105" gives 105.
                                    // Without version.ini, every blob name is greater than the
                                    // empty string.
                                    while (r.Peek() > 0)
                                    {
                                        string lineString = r.ReadLine();
                                        if (lineString.Contains("Level="))
                                        {
                                            string fromFileString = lineString.Replace("InstalledLevel=", "").Trim();
                                            localfilename = fromFileString;
                                            break;
                                        }
                                    }
                                }
                            }

                            // String.Compare orders text, not numbers, so "99" sorts after "100";
                            // levels must have a fixed width to compare in version order.
                            if (String.Compare(blobname, localfilename) > 0)
                            {
                                clsDisplay.Note("Detected a program update...");
                                // KnownFolders.GetPath(KnownFolder.Downloads) gives the base
                                // folder. An update file already there is not downloaded again,
                                // but the method still returns true.
                                string filepath = Path.Combine(KnownFolders.GetPath(KnownFolder.Downloads), "mmupdates", blobfilename);
                                if (!File.Exists(filepath))
                                {
                                    Directory.CreateDirectory(Path.GetDirectoryName(filepath));
                                    using (var file = File.OpenWrite(filepath))
                                    {
                                        clsDisplay.Note("Downloading program update. Version: " + blobname);
                                        CloudBlockBlob blob = container.GetBlockBlobReference(fileToCheck + "/" + blobfilename);
                                        blob.DownloadToStream(file);

                                        UpdateVersionINI(true);
                                        clsDisplay.Note("Downloading program update completed.");
                                    }
                                }
                                else
                                    clsDisplay.Note("Program update already downloaded");

                                return true;
                            }
                            else
                            {
                                // Keep from accidentally updating when blob time is smaller because I changed 
                                // format for letting the system know an update is needed.
                                UpdateVersionINI();
                            }
                        }

                    }


                }
            }
            catch (Exception ex)
            {
                clsDisplay.Note(ex.Message);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Rewrites the fourth line of version.ini as UpdateRequired=1 or 0, only when the file
        /// contains "UpdateRequired=" somewhere. The line is found by position, so the flag must be
        /// on the fourth line, and String.Replace changes every copy of that line's text. The
        /// reader is closed before the writer opens, because the writer empties the file.
        /// </summary>
        private static void UpdateVersionINI(bool update = false)
        {
            string verFile = Path.Combine(LocalProgramPath, "version.ini");
            string verString = "";
            string newVerString = "";
            if (File.Exists(verFile))
            {
                using (StreamReader r = new StreamReader(verFile))
                {
                   verString = r.ReadToEnd();
                }

                if(verString.Contains("UpdateRequired="))
                {
                    using (StreamWriter w = new StreamWriter(verFile))
                    {
                        string[] vers = verString.Split('\n');
                        string updateLine = vers[3].Split('\r')[0];
                        if (update)
                            newVerString = verString.Replace(updateLine, "UpdateRequired=1");
                        else
                            newVerString = verString.Replace(updateLine, "UpdateRequired=0");
                        w.Write(newVerString);
                        clsDisplay.Note("Version.ini updated.");
                    }
                }
            }
        }



        #endregion Blob Stuff


        /// <summary>
        /// Loads the reader into a DataTable and serialises it with Json.NET as an array of row
        /// objects. It then removes every [ and ], including any inside values, leaving
        /// comma-separated row objects.
        /// </summary>
        private static string SqlDataToJson( OleDbDataReader dataReader)
        {
            DataTable dataTable = new DataTable();
            dataTable.Load(dataReader);

            string JSONString = string.Empty;
            JSONString = JsonConvert.SerializeObject(dataTable);
            JSONString = JSONString.Replace("[", "").Replace("]", "");
            return JSONString;
        }

        /// <summary>
        /// Wraps table data in a JSON object: shopid goes in unquoted, so it must be numeric text,
        /// and dateupdated is DateTime.Now in the current culture. Shop 42, table T and input {...}
        /// give {"shopid":42,"dateupdated":"...","tablename":"T","shopdata":{...}}.
        /// </summary>
        private static string FinalizeJson(string input, string tablename)
        {

            string sHeader = "{\"shopid\":"+ LocalShopID+",";
            DateTime thisDate = DateTime.Now;
            string bDate = "\"dateupdated\":\"" + thisDate + "\",";

            string sTableName = "\"tablename\":\"" + tablename + "\",";
            string sShopData = "\"shopdata\":" + input;

            string data = sHeader + bDate + sTableName + sShopData;
            data += "}";
            return data;
        }


        // Unique ID stuff
        private static string GetUniqueID()
        {
            // Builds a 20-character id from the machine name, the last three digits of the year,
            // and month, day and hour as one NumericToChar60 character each. Two-digit minute and
            // second follow, then the last four counter characters. The last 20 characters are
            // kept and upper-cased, so a long machine name is cut from the front.
            string gId = "";
            string uId = "";
            string LocalPCPref = System.Environment.MachineName.Trim();

            if (LocalPCPref.Length == 0)
                LocalPCPref = "PC";

            DateTime rightNow = DateTime.Now;
            string yearNow = rightNow.Year.ToString();

            // yearNow has four digits, so this keeps the last three.
            gId = gId + (yearNow.Substring((yearNow.Length - 3), 3));

            gId = gId + (NumericToChar60(rightNow.Month));
            gId = gId + (NumericToChar60(rightNow.Day));
            gId = gId + (NumericToChar60(rightNow.Hour));

            gId = gId + (rightNow.Minute.ToString("00"));
            gId = gId + (rightNow.Second.ToString("00"));

            // Seeded once from a random int formatted with at least four digits; its last four
            // digits become the counter.
            if (GenCounter.Length == 0)
            {
                Random rnd = new Random();
                int randomNumber = rnd.Next();
                string value = String.Format("{0:0000}", randomNumber);

                GenCounter = (value.Substring((value.Length - 4), 4));
            }

            // Advances the counter so that ids made within the same second differ.
            GenCounter = IDGenerator(GenCounter);
            uId = LocalPCPref + gId + (GenCounter.Substring((GenCounter.Length - 4), 4));

            uId = uId.Substring((uId.Length - 20), 20).ToUpper();

            return uId;
        }

        /// <summary>
        /// Replaces the character at the 1-based position index; an index of 0, or one past the
        /// length, throws.
        /// </summary>
        public static string Mid(string input, int index, char newChar)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            char[] chars = input.ToCharArray();
            chars[index - 1] = newChar;
            return new string(chars);
        }

        /// <summary>
        /// 1-based substring: Mid("ABCD", 2, 2) gives "BC".
        /// </summary>
        public static string Mid(string s, int start, int length) 
        {
            return s.Substring(start - 1, length);
        }
        /// <summary>
        /// Advances an id as a counter over 0 to 9 and then A to Z. A last character other than Z
        /// moves up by one, with 9 jumping to A, so 12A9 becomes 12AA and 12AB becomes 12AC. A
        /// trailing Z becomes 0 and carries to the left, so 1AZ becomes 1B0 and 1ZZ becomes 200.
        /// </summary>
        private static string IDGenerator(string previousID)
        {
            int gLength = 0;
            string g = "";
            int i = 0;

            gLength = previousID.Length;
            previousID = previousID.ToUpper();

            if (previousID.Substring((previousID.Length - 1), 1) != "Z")
            {
                if (previousID.Substring((previousID.Length - 1), 1) == "9")
                {
                    g = (previousID.Substring(0, (gLength - 1)) + "A");
                }
                else
                {
                    // Adds one to the character code, so A becomes B and the digits 0 to 8 become
                    // 1 to 9.
                    char nextChar = (Convert.ToChar((Convert.ToByte(char.Parse(previousID.Substring(((previousID.Length - 1)), 1)))) + 1));
                    string prefix = (previousID.Substring(0, (gLength - 1)));
                    g = prefix + nextChar.ToString();
                }

                return g;

            }
            else
            {
                g = previousID;

                i = gLength;
                while (i > 0)
                {
                    if (Mid(g, i, 1) == "Z")
                    {
                        g = Mid(g, i, '0');

                        if (Mid(g, (i - 1), 1) != "Z")
                        {
                            if (Mid(g, i - 1, 1) == "9")
                            {
                                g = Mid(g, i - 1, 'A');
                            }
                            else
                            {
                                string previousChar = Mid(g, i - 1, 1);
                                char nextChar = (Convert.ToChar((Convert.ToByte(char.Parse(previousChar))) + 1));
                                g = Mid(g, i - 1, nextChar);
                            }
                        }
                    }

                    i = i - 1;

                }
                return g;
            }
        }


        /// <summary>
        /// For values 0 to 61, returns the character at position numValue + 1 of the 62-character
        /// table; 12 gives the fourteenth character, D. Values above 62 come back as decimal text.
        /// The test against 60 is false for this table.
        /// </summary>
        private static string NumericToChar60(int numValue)
        {
            //if char60 is less than 60 char it wont work in objects with two levels of branching
            if (("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ~!@$^&()_+-=[]{}|\\:;<>/.,%".Length) < 60)
            {
                return numValue.ToString();
            }
            else
            {
                if (("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ~!@$^&()_+-=[]{}|\\:;<>/.,%".Length) < numValue)
                {
                    return numValue.ToString();
                }
                else
                    return ("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ~!@$^&()_+-=[]{}|\\:;<>/.,%".Substring((numValue + 1), 1));
            }
        }

        #endregion "Authentication and Services"

        #endregion "Process Logic"

        #region "Logging"

        // File based logging
        public static void InitLog()
        {
            // LogFolder must already end with a separator, as Start ensures, because the two parts
            // are joined by plain concatenation.
            LogFullName = LogFolder + LogFilename;
            // A failure to create the folder is ignored here; LogText then drops its messages
            // after the retries.
            MakeFolder(LogFolder);
        }

        /// <summary>
        /// Every log helper ends in LogText with LogFullName, so none of them writes anything until
        /// InitLog has set that name.
        /// </summary>
        public static void LogAdd(String strMsg)
        {
            LogTextWithDate(strMsg);
        }

        public static void LogText(String Msg)
        {
            LogText(Msg, LogFullName);
        }

        /// <summary>
        /// Adds "ERROR: " before LogTextWithDate adds the timestamp, giving "&lt;time&gt; - ERROR:
        /// InitData failed." for that message.
        /// </summary>
        public static void LogError(String strMsg)
        {
            LogTextWithDate("ERROR: " + strMsg);
        }


        public static void LogTextWithDate(String Msg)
        {
            LogText(DateTime.Now.ToString() + " - " + Msg, LogFullName);
        }

        /// <summary>
        /// Appends one line, opening and closing the file each time. On failure it waits one second
        /// and tries again, adding " (retry)" to the message once, for at most three attempts.
        /// After that the message is dropped without error. An empty file name returns at once.
        /// </summary>
        public static void LogText(String Msg, String FileName)
        {
            Byte Tries = 0;
            if (String.IsNullOrEmpty(FileName))
                return;

            while (true)
            {
                try
                {
                    // Open the log file for append and write the log
                    StreamWriter SW;
                    SW = System.IO.File.AppendText(FileName);
                    SW.WriteLine(Msg);


                    SW.Close();
                    SW = null;


                }
                catch
                {
                    Tries++;
                    if (Tries <= 2)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (!Msg.Contains("(retry)"))
                        {
                            Msg = Msg + " (retry)";
                        }
                        continue;
                    }
                }
                break;
            }


        }

        /// <summary>
        /// Returns the size in bytes, or -1 when the file is missing. A file larger than
        /// Int32.MaxValue bytes makes Convert.ToInt32 throw OverflowException.
        /// </summary>
        public static int GetFileLength(String FileName)
        {
            // returns -1 if the file doesnt exist

            if (!(System.IO.File.Exists(FileName)))
            {
                return -1;
            }
            else
            {
                // return the length of the file in bytes
                return Convert.ToInt32((new System.IO.FileInfo(FileName)).Length);
            }
        }



        /// <summary>
        /// Treats an empty name or a missing file as already deleted and returns true. It returns
        /// false, with msg set, when the file still exists after Delete or an exception occurs.
        /// </summary>
        public static bool DeleteFile(String FileName, out string msg)
        {
            msg = "";
            try
            {
                if (String.IsNullOrEmpty(FileName))
                    return true;

                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                    if (File.Exists(FileName))
                    {
                        msg = "Unable to delete file";
                        return false;
                    }
                    else
                        return true;
                }
                else
                    return true;
            }

            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }

        }


        /// <summary>
        /// Compares the current log size with MaxLogFileSizeKB × 1024 bytes; 300000 KB gives
        /// 307,200,000. A zero or negative maximum turns the check off, and a missing log gives -1
        /// and so false. When the limit is reached, it logs a note and returns true.
        /// </summary>
        public static bool PurgeLogFile()
        {
            bool bReturn = false;

            long bytes = MaxLogFileSizeKB * 1024; // (bytes in a kilobyte) *MaxLogFileSizeKB

            try
            {
                // Check the size of the logfile in bytes.
                if (bytes < 1) // No maximum for the size - default.
                    return false;
                else
                {
                    if (GetFileLength(LogFullName) < bytes)
                        return false;
                    else
                    {
                        string fnPurged = LogFolder + Path.GetFileNameWithoutExtension(LogFullName) + " (purged)" + Path.GetExtension(LogFullName);
                        LogAdd("Log file was purged");
                        bReturn = true;
                    }
                }

            }
            catch
            {
            }
            return bReturn;
        }

        /// <summary>
        /// Overload that discards the error message.
        /// </summary>
        public static bool MakeFolder(String FolderName)
        {
            string msg;
            return MakeFolder(FolderName, out msg);
        }

        /// <summary>
        /// Returns true when the folder exists or was created; CreateDirectory also creates any
        /// missing parent folders. Returns false with msg set on error.
        /// </summary>
        public static bool MakeFolder(String FolderName, out string msg)
        {

            msg = "";

            try
            {

                if (!Directory.Exists(FolderName))
                {
                    Directory.CreateDirectory(FolderName);
                    return true;
                }
                else
                    return true;

            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }



        #endregion "Logging"

    }
}
