/*
 * A dialog that takes a subscription activation key, sends it to the subscription server on a
 * background worker, and reports the outcome. The constructor picks the UI culture, builds the
 * controls and then applies localized texts. Clicking Activate locks the input and starts the
 * worker, which reads proxy settings from the registry and calls the subscription manager, turning
 * any exception into an ActivationResult. The completion handler maps the returned codes to a
 * message and unlocks the input. A context menu opens the store or the website, or shows a
 * hardware request code that can be copied to the clipboard.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DVDVideoSoft.AppFxApi;
using DVDVideoSoft.Controls;
using DVDVideoSoft.SubscriptionMgr2;
using DVDVideoSoft.Utils;
using NativeInterop;
using DVS_Resources = DVDVideoSoft.Resources.CommonData;
using Manager_Defs = DVDVideoSoft.AppFxApi.Defs;

namespace PremiumMembershipOffer
{
    public partial class Main : Form
    {
        /// <summary>
        /// One worker serves every activation, and ActivateButtonClick returns early while it is
        /// busy, so at most one server call runs at a time.
        /// </summary>
        private BackgroundWorker workerThread;
        private string LocaleDir;
        /// <summary>
        /// Created lazily by GetSSManager, then used both from the worker thread and from CopyClick
        /// on the UI thread.
        /// </summary>
        private SubscriptionMgr ssManager;
        /// <summary>
        /// Set once per process by the static constructor and shared by all instances, both in
        /// activation data and in the request code.
        /// </summary>
        private static string StrMachineId;
        private IContainer components;
        private PremiumSubscription premiumSubscription;
        private Label activationKeyLabel;
        private TextBox activationKeyTextBox;
        private Button activateButton;
        private Label separatorLabel;
        private PremiumSubscription premiumSubscriptionPanel;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem buyNowMenuItem;
        private ToolStripMenuItem goToSiteMenuItem;
        private ToolStripSeparator menuSeparator;
        private ToolStripMenuItem requestCodeMenuItem;

        /// <summary>
        /// Takes the serial number of the disk that holds the system folder and stores it as a
        /// decimal string.
        /// </summary>
        static Main()
        {
            //get hardware id
            ulong ulHardwareId = SysUtils.GetDiskSerialNumber(Environment.GetFolderPath(Environment.SpecialFolder.System));
            StrMachineId = ulHardwareId.ToString();
        }

        public Main()
        {
            // Must come before InitializeComponent so that the controls created there inherit the
            // dialog font.
            PrepareForm(this);

            workerThread = new BackgroundWorker();
            workerThread.WorkerReportsProgress = false;
            workerThread.WorkerSupportsCancellation = false;
            workerThread.DoWork += new DoWorkEventHandler(OnWorkerThreadDoWork);
            workerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWorkerCompleted);

            string[] args = Environment.GetCommandLineArgs();
            string sCultureName = null;
            // A culture name passed as the first argument wins over the registry, with a fixed
            // substring removed from it first.
            if (args.Length > 1)
            {
                sCultureName = args[1].Replace(NativeHelper.DecryptString(0), "");
            }
            else
            {
                // Without arguments, the culture saved under the manager's registry key is used,
                // or a default when that value is absent.
                sCultureName = Regedit.ReadString(false, Programs.GetRegKey(Programs.ID.Manager), Manager_Defs.PN.CurrentCulture.ToString(),
                                  NativeHelper.DecryptString(16));
            }

            // Unsupported names leave the thread cultures unchanged, and a failing CultureInfo
            // constructor is swallowed, so the form still opens in the default culture.
            if (LocaleUtils.IsSupportedCulture(sCultureName))
            {
                try
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(sCultureName);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(sCultureName);
                }
                catch
                {
                }
            }

            // LocaleDir has no earlier assignment, so this branch always runs and sets it to the
            // AppData path.
            if (string.IsNullOrEmpty(LocaleDir))
            {
                LocaleDir = FileUtils.GetDvsPath(FileUtils.DvsFolderType.AppData);
            }

            InitializeComponent();
            // Must follow InitializeComponent because it writes to the controls created there,
            // replacing their designer texts.
            SetLanguage();
        }

        /// <summary>
        /// Gives the form the system's dialog font before its controls are created, so that every
        /// control without a font of its own inherits it.
        /// </summary>
        private static void PrepareForm(Form form)
        {
            form.Font = SystemFonts.DialogFont;
        }

        /// <summary>
        /// The first caller creates and opens the manager, and every later call returns that same
        /// instance.
        /// </summary>
        protected SubscriptionMgr GetSSManager()
        {
            if (ssManager == null)
            {
                ssManager = new SubscriptionMgr();
                ssManager.open();
            }
            return ssManager;
        }

        private void SetLanguage()
        {
            activateButton.Text = DVS_Resources.Activate;
            activationKeyLabel.Text = DVS_Resources.EnterActivationKey;
            buyNowMenuItem.Text = DVS_Resources.BuyNow;
            goToSiteMenuItem.Text = String.Format(DVS_Resources.GoTo,
                DvsUrls.CompanyWwwRoot.Replace(NativeHelper.DecryptString(30), ""));
            requestCodeMenuItem.Text = DVS_Resources.ShowSubscriptionRequestCode;
        }

        private void ActivationKeyTextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            // Characters with a code above 'A' are upper-cased, so 'b' becomes 'B'. Backspace and
            // digits fall below 'A' and pass unchanged. Only typed keys go through here, not
            // pasted text.
            if (e.KeyChar > 'A')
            {
                e.KeyChar = e.KeyChar.ToString().ToUpper()[0];
            }
        }

        private void ActivationKeyTextBoxTextChanged(object sender, EventArgs e)
        {
            // Whitespace-only text also enables the button, even though Trim later turns it into
            // an empty key.
            activateButton.Enabled = !String.IsNullOrEmpty(activationKeyTextBox.Text);
        }

        private void ActivateButtonClick(object sender, EventArgs e)
        {
            if (workerThread.IsBusy)
            {
                return;
            }

            // Both controls stay disabled until OnWorkerCompleted re-enables them, whatever the
            // outcome.
            activateButton.Enabled = false;
            activationKeyTextBox.Enabled = false;

            string sActivationKey = activationKeyTextBox.Text.Trim();
            string sComputerName = NativeHelper.DecryptString(42);
            string sBrowserIdentifier = NativeHelper.DecryptString(50);
            ActivationData data = new ActivationData(sActivationKey, StrMachineId, "",
                sComputerName,
                sBrowserIdentifier, "", "");

            workerThread.RunWorkerAsync(data);
        }

        private void OnWorkerThreadDoWork(object sender, DoWorkEventArgs e)
        {
            // Returning without a Result makes OnWorkerCompleted skip all messages and only
            // re-enable the input.
            if (e.Argument == null)
            {
                return;
            }

            if (!(e.Argument is ActivationData))
            {
                return;
            }

            ActivationData data = (ActivationData)e.Argument;
            try
            {
                // The proxy mode is stored as an integer, with 1 used when the value is missing.
                NetUtils.ProxyConfiguration proxyConfiguration = (NetUtils.ProxyConfiguration)Regedit.ReadInt(false,
                    Programs.GetRegKey(Programs.ID.Manager), Manager_Defs.CommonPN.UseProxy.ToString(), 1);
                string subscription = Path.Combine(FileUtils.GetDvsPath(FileUtils.DvsFolderType.AppData),
                                                   SubscriptionHelper.NewSubscriptionFileName);

                // With NoProxy, all four settings are empty strings. Otherwise they come from the
                // system-proxy or manual-proxy values, and a missing value yields the null
                // default.
                string userName = proxyConfiguration != NetUtils.ProxyConfiguration.NoProxy ? Regedit.ReadString(false,
                                           Programs.GetRegKey(Programs.ID.Manager), proxyConfiguration == NetUtils.ProxyConfiguration.SystemProxy ?
                                            Manager_Defs.PN.SystemProxyUserName.ToString() : Manager_Defs.PN.ProxyUserName.ToString(),
                                           null) : "";
                string password = proxyConfiguration != NetUtils.ProxyConfiguration.NoProxy ? Regedit.ReadString(false,
                                            Programs.GetRegKey(Programs.ID.Manager), proxyConfiguration == NetUtils.ProxyConfiguration.SystemProxy ?
                                             Manager_Defs.PN.SystemProxyPassword.ToString() : Manager_Defs.PN.ProxyPassword.ToString(),
                                            null) : "";
                string address = proxyConfiguration != NetUtils.ProxyConfiguration.NoProxy ? Regedit.ReadString(false,
                                           Programs.GetRegKey(Programs.ID.Manager), proxyConfiguration == NetUtils.ProxyConfiguration.SystemProxy ?
                                            Manager_Defs.PN.SystemProxyAddress.ToString() : Manager_Defs.PN.ProxyAddress.ToString(),
                                           null) : "";
                string portStr = proxyConfiguration != NetUtils.ProxyConfiguration.NoProxy ? Regedit.ReadString(false,
                                        Programs.GetRegKey(Programs.ID.Manager), proxyConfiguration == NetUtils.ProxyConfiguration.SystemProxy ?
                                         Manager_Defs.PN.SystemProxyPort.ToString() : Manager_Defs.PN.ProxyPort.ToString(),
                                        null) : "";
                // An empty port keeps 80. Text that fails to parse leaves iPort at 0, because
                // TryParse writes 0 on failure; "abc", for example, gives 0.
                int iPort = 80;
                if (!String.IsNullOrEmpty(portStr))
                {
                    Int32.TryParse(portStr, out iPort);
                }
                // The subscription file path in AppData is handed to the manager together with the
                // key, hardware id and proxy settings.
                e.Result = GetSSManager().activateSubscriptionOnServer(
                    SubscriptionHelper.ActivationAddress, data.sActivationKey,
                    "", data.sHardwareId, data.sProductId, "", subscription,
                    address, iPort, userName, password);
            }
            catch (SubscriptionMgrException ex)
            {
                // The manager's own error codes are kept separately, as the system and extended
                // codes.
                ActivationResult result = new ActivationResult();
                result.ErrorCode = ex.SystemError;
                result.ExtendedErrorCode = ex.CustomError;
                e.Result = result;
            }
            catch (Exception)
            {
                // Any other failure reports 100001 in both codes, and that code is then used for
                // the message lookup.
                ActivationResult result = new ActivationResult();
                result.ErrorCode = 100001;
                result.ExtendedErrorCode = 100001;
                e.Result = result;
            }
        }

        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null or other result skips every message.
            if (e.Result is ActivationResult)
            {
                ActivationResult result = (ActivationResult)e.Result;
                int iErrorCode;
                // The system error takes precedence. The extended code is used only when the
                // system error is 0, so ErrorCode 0 with ExtendedErrorCode 5 looks up 5.
                if (result.ErrorCode == 0)
                {
                    iErrorCode = result.ExtendedErrorCode;
                }
                else
                {
                    iErrorCode = result.ErrorCode;
                }

                string resultString = SubscriptionHelper.GetRegistrationResultString(iErrorCode);
                // Success requires code 0 and server state 1. It then flags RecentlyActivated = 1
                // in the registry, ignoring write failures, and closes the form.
                if (iErrorCode == 0 && result.WebServerActivationState == 1)
                {
                    MessageBox.Show(this, resultString, DVS_Resources.RegistrationIsComplete, MessageBoxButtons.OK);
                    try
                    {
                        Regedit.WriteValue(false, Programs.DVS_REG_KEY, Manager_Defs.PN.RecentlyActivated.ToString(), 1);
                    }
                    catch (Exception)
                    {
                    }
                    Close();
                }
                else if (iErrorCode == 0 && result.WebServerActivationState == 0)
                {
                    // Code 0 with state 0 is a refusal. A HidLimit refusal deletes the new
                    // subscription file, ignoring errors, and shows the limit message, while any
                    // other refusal reports a wrong key.
                    if ((SubscriptionMgrDefs.SActivationInfo)result.WebServerActivationInfo == SubscriptionMgrDefs.SActivationInfo.HidLimit)
                    {
                        resultString = DVS_Resources.RegLimitExceeded;
                        try
                        {
                            string sPath = Path.Combine(FileUtils.GetDvsPath(FileUtils.DvsFolderType.AppData),
                                SubscriptionHelper.NewSubscriptionFileName);
                            File.Delete(sPath);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        resultString = DVS_Resources.WrongActivationKey;
                    }
                    MessageBox.Show(this,
                                    resultString, DVS_Resources.PremiumMembership, MessageBoxButtons.OK);
                }
                else
                {
                    // A nonzero code shows the text looked up for that code.
                    MessageBox.Show(this,
                                    resultString, DVS_Resources.PremiumMembership, MessageBoxButtons.OK);
                }
            }

            // Runs on every path, including after Close on success.
            activateButton.Enabled = true;
            activationKeyTextBox.Enabled = true;
        }

        private void BuyNowMenuItemClick(object sender, EventArgs e)
        {
            NetUtils.OpenStoreUrl();
        }

        private void WebSiteLinkClick(object sender, EventArgs e)
        {
            // The redirect URL template is filled in with the current culture name.
            NetUtils.OpenUrl(LocaleUtils.FormatDvsStringWithCultureName(DvsUrls.CompanyRedirectUrlTemplate, false, 1));
        }

        private void CopyClick(object sender, EventArgs e)
        {
            // Prefixes the machine id with a fixed string, packs it through the subscription
            // manager and wraps the result between two fixed strings, forming the code both shown
            // and copied.
            string message = String.Concat(NativeHelper.DecryptString(58), GetSSManager().packupHardwareId(
                String.Concat(NativeHelper.DecryptString(64), StrMachineId)), NativeHelper.DecryptString(70));

            if (MessageBox.Show(this,
                DVS_Resources.SubscriptionRequestCode + NativeHelper.DecryptString(76)
                + message + NativeHelper.DecryptString(84)
                + DVS_Resources.CopyItToClipboard,
                DVS_Resources.OrderPremiumSub,
                MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Copies only when the user answers Yes. Passing true keeps the text on the
                // clipboard after the application exits.
                DataObject data = new DataObject(DataFormats.Text, message);
                Clipboard.SetDataObject(data, true);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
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
        /// Builds the layout in designer style. SetLanguage later replaces the texts of the label,
        /// the button and the three menu items, while the window and panel titles keep the values
        /// set here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Main));
            activationKeyLabel = new System.Windows.Forms.Label();
            activationKeyTextBox = new System.Windows.Forms.TextBox();
            activateButton = new System.Windows.Forms.Button();
            separatorLabel = new System.Windows.Forms.Label();
            premiumSubscriptionPanel = new DVDVideoSoft.Controls.PremiumSubscription();
            contextMenu = new System.Windows.Forms.ContextMenuStrip(components);
            buyNowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            goToSiteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            menuSeparator = new System.Windows.Forms.ToolStripSeparator();
            requestCodeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            contextMenu.SuspendLayout();
            SuspendLayout();
            // 
            // activationKeyLabel
            // 
            activationKeyLabel.AutoSize = true;
            activationKeyLabel.BackColor = System.Drawing.Color.Transparent;
            activationKeyLabel.Font = new System.Drawing.Font(NativeHelper.DecryptString(92), 9F, System.Drawing.FontStyle.Regular,
                                                      System.Drawing.GraphicsUnit.Point,
                                                      ((byte)(204)));
            activationKeyLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            activationKeyLabel.Location = new System.Drawing.Point(17, 285);
            activationKeyLabel.Name = NativeHelper.DecryptString(108);
            activationKeyLabel.Size = new System.Drawing.Size(144, 14);
            activationKeyLabel.TabIndex = 33;
            activationKeyLabel.Text = NativeHelper.DecryptString(154);
            // 
            // activationKeyTextBox
            // 
            activationKeyTextBox.Location = new System.Drawing.Point(19, 307);
            activationKeyTextBox.Name = NativeHelper.DecryptString(208);
            activationKeyTextBox.Size = new System.Drawing.Size(401, 20);
            activationKeyTextBox.TabIndex = 36;
            activationKeyTextBox.TextChanged += new System.EventHandler(ActivationKeyTextBoxTextChanged);
            activationKeyTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(ActivationKeyTextBoxKeyPress);
            // 
            // activateButton
            // 
            activateButton.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            activateButton.Enabled = false;
            activateButton.Font = new System.Drawing.Font(NativeHelper.DecryptString(244), 8.25F, System.Drawing.FontStyle.Regular,
                                                       System.Drawing.GraphicsUnit.Point,
                                                       ((byte)(204)));
            activateButton.Location = new System.Drawing.Point(429, 305);
            activateButton.Name = NativeHelper.DecryptString(260);
            activateButton.Size = new System.Drawing.Size(92, 23);
            activateButton.TabIndex = 37;
            activateButton.Text = NativeHelper.DecryptString(286);
            activateButton.UseVisualStyleBackColor = true;
            activateButton.Click += new System.EventHandler(ActivateButtonClick);
            // 
            // separatorLabel
            // 
            separatorLabel.BackColor = System.Drawing.Color.LightGray;
            separatorLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            separatorLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            separatorLabel.Location = new System.Drawing.Point(0, 271);
            separatorLabel.Name = NativeHelper.DecryptString(306);
            separatorLabel.Size = new System.Drawing.Size(540, 1);
            separatorLabel.TabIndex = 70;
            // 
            // premiumSubscriptionPanel
            // 
            premiumSubscriptionPanel.BackColor = System.Drawing.Color.White;
            premiumSubscriptionPanel.GlobalLocation = new System.Drawing.Point(0, 0);
            premiumSubscriptionPanel.Location = new System.Drawing.Point(0, 0);
            premiumSubscriptionPanel.Name = NativeHelper.DecryptString(338);
            premiumSubscriptionPanel.ShowBackground = false;
            premiumSubscriptionPanel.Size = new System.Drawing.Size(540, 270);
            premiumSubscriptionPanel.TabIndex = 71;
            premiumSubscriptionPanel.TitleText = NativeHelper.DecryptString(382);
            // 
            // contextMenu
            // 
            contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                buyNowMenuItem,
                goToSiteMenuItem,
                menuSeparator,
                requestCodeMenuItem
            });
            contextMenu.Name = NativeHelper.DecryptString(430);
            contextMenu.Size = new System.Drawing.Size(249, 98);
            // 
            // buyNowMenuItem
            // 
            buyNowMenuItem.Name = NativeHelper.DecryptString(448);
            buyNowMenuItem.Size = new System.Drawing.Size(248, 22);
            buyNowMenuItem.Text = NativeHelper.DecryptString(498);
            buyNowMenuItem.Click += new System.EventHandler(BuyNowMenuItemClick);
            // 
            // goToSiteMenuItem
            // 
            goToSiteMenuItem.Name = NativeHelper.DecryptString(516);
            goToSiteMenuItem.Size = new System.Drawing.Size(248, 22);
            goToSiteMenuItem.Text = NativeHelper.DecryptString(594);
            goToSiteMenuItem.Click += new System.EventHandler(WebSiteLinkClick);
            // 
            // menuSeparator
            // 
            menuSeparator.Name = NativeHelper.DecryptString(616);
            menuSeparator.Size = new System.Drawing.Size(245, 6);
            // 
            // requestCodeMenuItem
            // 
            requestCodeMenuItem.Name = NativeHelper.DecryptString(656);
            requestCodeMenuItem.Size = new System.Drawing.Size(248, 22);
            requestCodeMenuItem.Text = NativeHelper.DecryptString(748);
            requestCodeMenuItem.Click += new System.EventHandler(CopyClick);
            // 
            // Main
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(541, 347);
            this.ContextMenuStrip = contextMenu;
            this.Controls.Add(premiumSubscriptionPanel);
            this.Controls.Add(separatorLabel);
            this.Controls.Add(activateButton);
            this.Controls.Add(activationKeyTextBox);
            this.Controls.Add(activationKeyLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = (System.Drawing.Icon)(resources.GetObject(NativeHelper.DecryptString(812)));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = NativeHelper.DecryptString(836);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = NativeHelper.DecryptString(848);
            contextMenu.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
