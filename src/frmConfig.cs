/*
 * Runs a scale configuration window. Callers load settings into the controls through the write
 * properties and the ScaleList setter, and get everything back through the SaveConfig event,
 * including an XML list built from the controls. The user can edit a list of serial-port scales
 * and set USB and simulated flags. An auto-detection wizard, shown in an overlaid group box, opens
 * candidate scales on every serial port, waits on a timer while the user weighs something, keeps
 * those whose current reading has no error, and writes them into the list. FormClosing raises
 * SaveConfig with default arguments only when Save has not already raised it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO.Ports;

namespace TalveTro
{
    internal partial class frmConfig : Form
    {
        public frmConfig()
        {
            InitializeComponent();
            // The label sits inside the wizard group box, so this text is seen only during
            // auto-detection.
            lblLegaleze.Text = "Health o meter® is a registered trademark of Northwind Products, Inc. used under license.";
            ShowVersion();
            // The group box is hidden and placed at the right edge at design time; moving it to
            // the top-left lets it cover the configuration controls when the wizard shows it.
            gbAutoDetect.Location = new System.Drawing.Point(12, 12);

            // The units box is filled with enum names so that unitsRequired can turn the selection
            // back into a ScaleUnits with Enum.TryParse and set it with ToString.
            cboUnitsRequired.Items.Clear();
            foreach (ScaleUnits Units in Enum.GetValues(typeof(ScaleUnits)))
            {
                cboUnitsRequired.Items.Add(Units.ToString());
            }

            LoadScaleModels();
        }

        #region Events

        public event SaveConfigHandler SaveConfig;

        #endregion

        #region Fields

        /// <summary>
        /// Sets the length of each listening step and the progress bar maximum. With 30, a step
        /// that starts at 10:00:00 stops accepting ticks at 10:00:30.
        /// </summary>
        private const Int32 AutoDetectWaitSeconds = 30;
        /// <summary>
        /// Set once SaveConfig has been raised, so FormClosing does not raise it a second time.
        /// </summary>
        private bool _CompleteEventRaised = false;

        /// <summary>
        /// Scales that answered without error during detection. The ListenFor9600 step starts a
        /// fresh list, while ListenFor2400 adds to it.
        /// </summary>
        private List<IScale> lstScalesAutoDetected = new List<IScale>();

        private DateTime startAutoDetectTime = System.DateTime.Now;
        /// <summary>
        /// Starts at MaxValue until a listening step sets a real deadline.
        /// </summary>
        private DateTime stopAutoDetectTime = DateTime.MaxValue;

        /// <summary>
        /// Steps run in numeric order, and Next and Previous move by adding or subtracting one. The
        /// values are ConnectScales 0, ListenFor9600 1, CheckFor9600 2, ListenFor2400 3,
        /// CheckFor2400 4 and Complete 5.
        /// </summary>
        internal enum AutoDetectSteps :int
        {
            /// <summary>
            /// An enum member may refer to a member declared after it, so FirstStep is an alias
            /// equal to 0.
            /// </summary>
            FirstStep = ConnectScales,
            ConnectScales = 0,
            ListenFor9600,
            CheckFor9600,
            ListenFor2400,
            CheckFor2400,
            Complete
        }
        private AutoDetectSteps CurrentAutoDetectStep = AutoDetectSteps.FirstStep;

        /// <summary>
        /// Scales opened for the current listening step. They are subscribed, checked and disposed
        /// by the check step, or disposed by Complete if detection is cancelled.
        /// </summary>
        private List<IScale> lstScalesToCheck;
        #endregion
        #region Constructor and Cleanup
        /// <summary>
        /// Handles any close that did not go through Save, such as the window's close box or
        /// Cancel. Subscribers receive argument-less SaveConfigHandlerArgs instead of the edited
        /// values.
        /// </summary>
        private void frmConfig_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!this._CompleteEventRaised)
            {
                this._CompleteEventRaised = true; // direct ref as we're in the same class and we're about to exit anyways.
                if (this.SaveConfig!= null)
                {
                    SaveConfig(this, new SaveConfigHandlerArgs());
                }
            }
        }
        #endregion
        #region Private methods
      
        private void ShowVersion()
        {
            // The version comes from the assembly that defines IxvoVexScale, not from this form's
            // own assembly.
            txtAbout.Text = $"Version: {System.Reflection.Assembly.GetAssembly(typeof(IxvoVexScale)).GetName().Version}";
        }

        /// <summary>
        /// cboBaudRate holds ScaleModel objects rather than plain rates. Its DisplayMember shows
        /// ModelName, and Clear removes the two plain strings added at design time.
        /// </summary>
        private void LoadScaleModels()
        {
            cboBaudRate.Items.Clear();
            LoadModel("2400", "2400");
            LoadModel("9600", "9600");

            LoadModel("<STX>", "2400");
            LoadModel("<Esc>", "9600");
            LoadModel("349KLX", "2400");
            LoadModel("1100KL", "9600");
            LoadModel("1600KL", "9600");
            LoadModel("2000KL", "9600");
            LoadModel("2101KL", "9600"); //9600ED
            LoadModel("2400KL", "9600");
            LoadModel("2450KL", "9600");
            LoadModel("2500KL", "9600");
            LoadModel("2595KL", "2400");
            LoadModel("2600Kl", "9600");
            LoadModel("2610KL", "9600");
            LoadModel("2650KL", "9600");
            LoadModel("2700KL", "9600");
            LoadModel("2842KL", "2400");
            LoadModel("498KL",  "9600");
            LoadModel("499KL",  "9600");
            LoadModel("500KL (New)", "9600");
            LoadModel("500KL (Old)", "2400");
            LoadModel("522KL", "2400"); //522 KLX - 522 K = 2400, 522 L= 9600
            LoadModel("524KL", "2400");
            LoadModel("553KL", "2400");
            LoadModel("597KL", "9600");
            LoadModel("599KL", "9600");
            LoadModel("752KL", "9600");
            LoadModel("753KL", "9600");
            LoadModel("844KL", "2400");
        }

        /// <summary>
        /// Each entry pairs a display name with the baud rate string that AddSerialScale copies
        /// into the list.
        /// </summary>
        private void LoadModel(string ModelName, string BaudRate)
        {
            cboBaudRate.Items.Add(new ScaleModel(ModelName, BaudRate));
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// While the add controls are visible, Cancel closes only those controls and leaves the
        /// form open.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (btnAddOK.Visible)
            {
                ShowSerialEditControls(false);
            }
            else
            {
                CloseUp();
            }
        }

        /// <summary>
        /// The event arguments read every property at this moment, including a freshly built
        /// ScaleXML. The flag is set only if a subscriber exists; with none, FormClosing also finds
        /// no subscriber, so nothing is raised.
        /// </summary>
        internal void Save()
        {
            if (SaveConfig != null)
            {
                SaveConfig(this, new SaveConfigHandlerArgs(maximumReadingsToKeep, maximumSecondsToKeepReadings, keepLatestReadingForSeconds, unitsRequired, ScaleXML));
                _CompleteEventRaised = true; // the above raise obtains the xml and file name so doesnt need to come back to use again.
            }
            CloseUp();
        }

        private void CloseUp()
        {
            Close();
        }

        /// <summary>
        /// Builds a new document on each read. The USB element comes first, then the simulated
        /// element, then one element per list row. With USB checked and a row COM3/9600 the result
        /// is &lt;ScaleList&gt;&lt;Scale Type="ScaleUSBProPlus"/&gt;&lt;Scale
        /// Type="ScaleSerialPort" Com="COM3" Baud="9600"/&gt;&lt;/ScaleList&gt;.
        /// </summary>
        public XmlDocument ScaleXML
        {
            get 
            {
                XmlDocument ScaleXmlDoc = this.ScaleXmlDocument();
                XmlNode root = ScaleXmlDoc.DocumentElement;
                if (chkUSBProPlus.Checked)
                {
                    root.AppendChild(ScaleElement(ScaleXmlDoc, "ScaleUSBProPlus"));
                }
                // Only Checked is tested, so a checked box still adds ScaleSimulated even when
                // allowSimulatedScale has hidden it.
                if (chkSimulatedScales.Checked)
                {
                    root.AppendChild(ScaleElement(ScaleXmlDoc, "ScaleSimulated"));
                }
                foreach (ListViewItem lvi in lvSerialScales.Items)
                {
                    root.AppendChild(ScaleElement(ScaleXmlDoc, "ScaleSerialPort", lvi.SubItems[(int)ListViewColumns.ComPort].Text, lvi.SubItems[(int)ListViewColumns.BaudRate].Text));
                }
                return ScaleXmlDoc;
            }
        }

        private XmlDocument ScaleXmlDocument()
        {
            XmlDocument ScaleXmlDoc = new XmlDocument();
            XmlNode root = ScaleXmlDoc.CreateElement("ScaleList");
            ScaleXmlDoc.AppendChild(root);
            return ScaleXmlDoc;
        }
            
        /// <summary>
        /// Com and Baud attributes are written only when their values are non-empty, so USB and
        /// simulated elements carry only Type.
        /// </summary>
        private XmlElement ScaleElement(XmlDocument domScale, string ScaleType, string ComPort = null, string BaudRate=null)
        {
            XmlElement ScaleRoot = domScale.CreateElement("Scale");
            XmlAttribute Attrib = domScale.CreateAttribute("Type");
            Attrib.Value = ScaleType;
            ScaleRoot.Attributes.SetNamedItem(Attrib);

            if (!String.IsNullOrEmpty(ComPort))
            {
                Attrib = domScale.CreateAttribute("Com");
                Attrib.Value = ComPort;
                ScaleRoot.Attributes.SetNamedItem(Attrib);
            }

            if (!String.IsNullOrEmpty(BaudRate))
            {
                Attrib = domScale.CreateAttribute("Baud");
                Attrib.Value = BaudRate;
                ScaleRoot.Attributes.SetNamedItem(Attrib);
            }

            return ScaleRoot;
        }

        /// <summary>
        /// This property can only be set. It resets the list and both check boxes, then rebuilds
        /// them from the given scales. Several USB or simulated entries set the same box, and any
        /// IScale of another type is ignored. Unlike AddSerialScale, repeated ports are not merged
        /// here.
        /// </summary>
        public List<IScale> ScaleList
        {
            set
            {
                lvSerialScales.Items.Clear();
                chkUSBProPlus.Checked = false;
                chkSimulatedScales.Checked = false;
                foreach (IScale item in value)
                {
                    if (item is ScaleUSBProPlus)
                    {
                        chkUSBProPlus.Checked = true;
                    }
                    else
                    if (item is ScaleSimulated)
                    {
                        chkSimulatedScales.Checked = true;
                    }
                    else
                    {
                        ScaleSerialPort ssp = item as ScaleSerialPort;
                        if (ssp != null)
                        {
                            string[] NewItemValues = new string[2];
                            NewItemValues[(int)ListViewColumns.ComPort] = ssp.ComPort;
                            // The list stores a baud rate rather than the protocol, so the
                            // protocol of each serial scale is converted through
                            // ScaleInput.BaudRateFromProtocol.
                            NewItemValues[(int)ListViewColumns.BaudRate] = ScaleInput.BaudRateFromProtocol(ssp.ProtocolType()).ToString();
                            ListViewItem lvi = new ListViewItem(NewItemValues);
                            lvSerialScales.Items.Add(lvi);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The decimal control value is cast to int, which drops any fraction. The setter clamps
        /// through SetNumberValue.
        /// </summary>
        public int maximumSecondsToKeepReadings { get { return (int)numMaximumSecondsToKeepReadings.Value;}
            set { SetNumberValue(numMaximumSecondsToKeepReadings, value); }
        }
        public int keepLatestReadingForSeconds { get { return (int)numKeepLatestReadingForSeconds.Value; }
            set { SetNumberValue(numKeepLatestReadingForSeconds, value); }
        }
        public int maximumReadingsToKeep { get { return (int)numMaximumReadingsToKeep.Value; }
            set { SetNumberValue(numMaximumReadingsToKeep, value); }
        }

        /// <summary>
        /// Returns ScaleSupplied when nothing is selected. Because the items are enum names, the
        /// case-insensitive TryParse normally succeeds.
        /// </summary>
        public ScaleUnits unitsRequired
        {
            get { ScaleUnits Units = ScaleUnits.ScaleSupplied;
                if (cboUnitsRequired.SelectedIndex >= 0)
                {
                    Enum.TryParse(cboUnitsRequired.Text, true, out Units);
                }
                return Units;
            }
            set { cboUnitsRequired.SelectedItem = value.ToString();  }
        }
        /// <summary>
        /// Reading trims surrounding whitespace, and writing stores the value unchanged in a
        /// read-only box.
        /// </summary>
        public string eventLogSource { get { return txtEventLogSource.Text.Trim();} set { txtEventLogSource.Text = value; }}

        /// <summary>
        /// Clamps instead of letting NumericUpDown reject an out-of-range value.
        /// numMaximumReadingsToKeep has Maximum 20000 and the default Minimum of 0, so 25000
        /// becomes 20000 and -5 becomes 0.
        /// </summary>
        private void SetNumberValue(NumericUpDown numUpDn, int value)
        {
            if (value < numUpDn.Minimum)
            {
                numUpDn.Value = numUpDn.Minimum;
            }else if (value > numUpDn.Maximum)
            {
                numUpDn.Value = numUpDn.Maximum;
            }
            else
            {
                numUpDn.Value = value;                
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            ShowSerialEditControls(true);
        }

        /// <summary>
        /// If the chosen port is already listed, only its baud rate changes, so each port appears
        /// at most once through this path. Otherwise a new row is added and selected. The
        /// SelectedItem cast relies on CheckAddOKEnabled having required a selection before OK
        /// could be clicked.
        /// </summary>
        private void AddSerialScale()
        {
            ScaleModel BaudRate = cboBaudRate.SelectedItem as ScaleModel;
            string ComPort = cboPort.Text;
            bool FoundExisting = false;
            // look for existing entry
            foreach (ListViewItem lvi in lvSerialScales.Items)
            {
                if (lvi.SubItems[(int)ListViewColumns.ComPort].Text == ComPort)
                {
                    lvi.SubItems[(int)ListViewColumns.BaudRate].Text = BaudRate.BaudRate;
                    FoundExisting = true;
                    break;
                }
            }
            // add if not found existing
            if (!FoundExisting)
            {
                string[] NewItemValues = new string[2];
                NewItemValues[(int)ListViewColumns.ComPort]= ComPort;
                NewItemValues[(int)ListViewColumns.BaudRate] = BaudRate.BaudRate;
                ListViewItem lvi = new ListViewItem(NewItemValues);
                lvi.Selected = true;
                lvSerialScales.Items.Add(lvi);
            }
            lvSerialScales.Focus();
            ShowSerialEditControls(false);
        }

        /// <summary>
        /// Showing the controls reloads the port list each time, which clears the port selection
        /// and disables OK until a port is picked again. AcceptButton and CancelButton are moved so
        /// Enter confirms the add and Esc closes the add controls. Hiding them makes Enter trigger
        /// Apply again and leaves Esc unassigned.
        /// </summary>
        private void ShowSerialEditControls(bool showCtrls)
        {
            if (showCtrls)
            {
                LoadAvailableSerialPorts();
            }
            cboBaudRate.Visible = showCtrls;
            cboPort.Visible = showCtrls;
            btnAddOK.Visible = showCtrls;
            if (showCtrls)
            {
                AcceptButton = btnAddOK;
                CancelButton = btnCancel;

                cboPort.Refresh();
                if (cboPort.CanFocus)
                {
                    cboPort.Focus();
                }
                CheckAddOKEnabled();
            }
            else
            {
                AcceptButton = btnOK;
                CancelButton = null;
            }
        }

        /// <summary>
        /// OK is enabled only when both a port and a model are selected.
        /// </summary>
        private void CheckAddOKEnabled()
        {
            btnAddOK.Enabled = ((cboPort.SelectedIndex != -1) && (cboBaudRate.SelectedIndex != -1));
        }

        private void cboPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckAddOKEnabled();
        }

        private void cboBaudRate_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckAddOKEnabled();
        }

        private void btnAddOK_Click(object sender, EventArgs e)
        {
            AddSerialScale();
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            RemoveSerialScale();
        }

        /// <summary>
        /// MultiSelect is off, so at most one row is selected; with no selection nothing happens.
        /// </summary>
        private void RemoveSerialScale()
        {
            if (lvSerialScales.SelectedItems.Count > 0)
            {
                lvSerialScales.Items.Remove(lvSerialScales.SelectedItems[0]);
            }
        }

        private void LoadAvailableSerialPorts()
        {
            string[] ports = GetPortNames();
            cboPort.Items.Clear();
            foreach (string s in ports)
            {
                cboPort.Items.Add(s);
            }
        }

        /// <summary>
        /// Starts the wizard at the connection prompt. The 9600 listening step begins only after
        /// the user presses Next.
        /// </summary>
        internal void AutoDetect()
        {
            AutoDetect(AutoDetectSteps.FirstStep);
        }

        private void AutoDetectIScale(IScale newScale)
        {
            if (newScale != null)
            {
                // Subscribes before listening starts; each subscription is removed by
                // AutoDetectIScaleCleanUp.
                newScale.StatusChanged+= new StatusChangedHandler(AutoDetectScale_StatusChanged);
            }
        }

        private void AutoDetectIScaleCleanUp(IScale newScale)
        {
            if (newScale != null)
            {
                // Removing a new delegate works because delegates with the same target and method
                // compare equal.
                newScale.StatusChanged -= new StatusChangedHandler(AutoDetectScale_StatusChanged);
            }
        }

        private void AutoDetectScale_StatusChanged(object sender, ScaleStatusArgs e)
        {
        }

        /// <summary>
        /// Runs every wizard step. It updates the group box and navigation buttons, stops the timer
        /// and hides the progress bar, then records the step before running it. Check steps call
        /// back in with CurrentAutoDetectStep + 1, so after CheckFor9600 (2) finds nothing,
        /// ListenFor2400 (3) runs. After CheckFor2400 (4) the next step is Complete (5).
        /// </summary>
        internal void AutoDetect(AutoDetectSteps doStep)
        {
            // Values from 0 up to 4 show the group box; Complete hides it.
            gbAutoDetect.Visible = doStep < AutoDetectSteps.Complete && doStep >= AutoDetectSteps.FirstStep;
            btnADNext.Enabled = doStep < AutoDetectSteps.Complete;
            btnADPrevious.Enabled = doStep > AutoDetectSteps.FirstStep;
            tmrAutoDetect.Enabled = false;
            pbAdListening.Visible = false;
            this.CurrentAutoDetectStep = doStep;
            switch (doStep)
            {
                case AutoDetectSteps.FirstStep:
                    lblADMessage.Text = "\nPlease connect all your scales and wait for any USB drivers to install and configure.\n\n" +
                            "In the next step you will be need to weigh something using the scales.\n\n" +
                            "Please press Next when you r scales are connected and turned on.";
                    lblADMessage.Refresh();
                    // Set here because every detection run passes through this step before any
                    // listening step uses the bar.
                    this.pbAdListening.Maximum = AutoDetectWaitSeconds;

                    ShowSerialEditControls(false);

                    // Esc now cancels detection instead of acting on the add controls.
                    this.CancelButton = btnADCancel;
                    break;
                case AutoDetectSteps.ListenFor9600:
                    lblADMessage.Text = $"\nPlease weigh something using your connected scales.\n\nListening for {AutoDetectWaitSeconds} seconds";
                    lblADMessage.Refresh();
                    lstScalesAutoDetected = new List<IScale>();
                    lstScalesToCheck = new List<IScale>();
                    // Only the 9600 step tries the USB scale. The 2400 step rebuilds its list from
                    // serial ports alone.
                    ScaleUSBProPlus spp = new ScaleUSBProPlus();
                    lstScalesToCheck.Add(spp);
                    AddSerialPortsAndAutoDetect(this.lstScalesToCheck, ScaleProtocolEsc.DEFAULT_BAUD_RATE);
                    break;
                case AutoDetectSteps.ListenFor2400:
                    lblADMessage.Text = $"\nNo Scales found so far, trying to detect a different type.\n\nPlease weigh something using your connected scales.\n\nListening for {AutoDetectWaitSeconds} seconds";
                    lblADMessage.Refresh();
                    lstScalesToCheck = new List<IScale>();
                    AddSerialPortsAndAutoDetect(this.lstScalesToCheck, ScaleProtocolStx.DEFAULT_BAUD_RATE);
                    break;
                case AutoDetectSteps.CheckFor9600:
                case AutoDetectSteps.CheckFor2400:
                    // The scales checked here replace the list shown on the form only when at
                    // least one answered. Otherwise detection moves to the next listen step or to
                    // Complete.
                    lstScalesAutoDetected = CheckSerialPortsAutoDetect(lstScalesToCheck, lstScalesAutoDetected);
                    if (lstScalesAutoDetected.Count > 0)
                    {
                        this.ScaleList = lstScalesAutoDetected;
                        this.AutoDetect(AutoDetectSteps.Complete);
                    }
                    else
                    {
                        this.AutoDetect(CurrentAutoDetectStep + 1);
                    }
                    break;
                // After a normal check, lstScalesToCheck has already been cleared. This loop
                // mainly disposes scales left open when the user cancels during a listening step.
                case AutoDetectSteps.Complete:
                    this.CancelButton = null;
                    if (lstScalesToCheck != null)
                    {
                        foreach (IScale Item in lstScalesToCheck)
                        {
                            this.AutoDetectIScaleCleanUp(Item);
                            Item.Dispose();
                        }
                        lstScalesToCheck.Clear();
                    }
                    break;
            }
        }

        /// <summary>
        /// The navigation buttons stay disabled until the timer moves the step on, so only Cancel
        /// can interrupt listening. If anything throws before the end, the timer is never started
        /// and the step does not advance by itself.
        /// </summary>
        private void AddSerialPortsAndAutoDetect(List<IScale> lstScalesToCheck, int BaudRate)
        {
            try
            {
                btnADNext.Enabled = false;
                btnADPrevious.Enabled = false;
                foreach (IScale scale in lstScalesToCheck)
                {
                    this.AutoDetectIScale(scale);
                }


                string[] Ports = this.GetPortNames();
                foreach (string Port in Ports)
                {
                    ScaleSerialPort SerialScale = new ScaleSerialPort(Port, BaudRate);
                    this.AutoDetectIScale(SerialScale);
                    lstScalesToCheck.Add(SerialScale);
                }
                // The deadline is now plus AutoDetectWaitSeconds; tmrAutoDetect_Tick compares
                // against it.
                pbAdListening.Value = 0;
                pbAdListening.Visible = true;
                startAutoDetectTime = DateTime.Now;
                stopAutoDetectTime = startAutoDetectTime.AddSeconds(AutoDetectWaitSeconds);
                tmrAutoDetect.Enabled = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unsubscribes, reads and disposes every candidate. A candidate counts as found when its
        /// reading is non-null with NoError. The found list passed in is changed in place and
        /// returned. If an exception stops the loop, the candidate list is not cleared, and
        /// Complete's cleanup still visits it.
        /// </summary>
        private List<IScale> CheckSerialPortsAutoDetect(List<IScale> lstScalesToCheck, List<IScale> lstScalesFound)
        {
            try
            {
                foreach (IScale scale in lstScalesToCheck)
                {
                    this.AutoDetectIScaleCleanUp(scale);
                    ScaleReading Reading = scale.CurrentReading();
                    if (Reading != null && Reading.Error == ScaleErrors.NoError)
                    {
                        lstScalesFound.Add(scale);
                    }
                    scale.Dispose();
                }
                lstScalesToCheck.Clear();
            }
            catch (Exception)
            {
            }
            return lstScalesFound;
        }

        private string[] GetPortNames()
        {
            return SerialPort.GetPortNames();
        }

        #endregion

        private void btnAutoDetect_Click(object sender, EventArgs e)
        {
            AutoDetect();
        }

        private void btnADCancel_Click(object sender, EventArgs e)
        {
            AutoDetect(AutoDetectSteps.Complete);
        }

        private void btnADPrevious_Click(object sender, EventArgs e)
        {
            // Previous is enabled only above FirstStep, so this never goes below ConnectScales.
            AutoDetect(CurrentAutoDetectStep-1);
        }

        private void btnADNext_Click(object sender, EventArgs e)
        {
            AutoDetect(CurrentAutoDetectStep + 1);
        }

        /// <summary>
        /// The timer turns itself off on each tick and turns back on only while time remains, so
        /// ticks never overlap. The bar shows whole elapsed seconds; 12.7 seconds in, it reads 12.
        /// After the deadline the step moves on, for example from ListenFor9600 to CheckFor9600.
        /// </summary>
        private void tmrAutoDetect_Tick(object sender, EventArgs e)
        {
            this.tmrAutoDetect.Enabled = false;
            if (CurrentAutoDetectStep != AutoDetectSteps.Complete)
            {
                if (stopAutoDetectTime > DateTime.Now)
                {
                    pbAdListening.Value = (int)(DateTime.Now.Subtract(startAutoDetectTime)).TotalSeconds;
                    pbAdListening.Refresh();
                    tmrAutoDetect.Enabled = true;
                }
                else
                {
                    AutoDetect(CurrentAutoDetectStep + 1);
                }
            }
        }

        /// <summary>
        /// Shows the simulated option in bold while it is checked, building a new Font from the
        /// current one each time.
        /// </summary>
        private void chkSimulatedScales_CheckedChanged(object sender, EventArgs e)
        {
            System.Drawing.FontStyle Style = (chkSimulatedScales.Checked ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);
            System.Drawing.Font newFont = new System.Drawing.Font(chkSimulatedScales.Font, Style);
            chkSimulatedScales.Font = newFont;
        }
        
        #region Properties
        /// <summary>
        /// Controls only whether the box is visible, not whether it is checked.
        /// </summary>
        public bool allowSimulatedScale { get { return chkSimulatedScales.Visible; }
            set { chkSimulatedScales.Visible = value; }
        }
        #endregion

        /// <summary>
        /// Indexes into each row's sub-items. The order must match the column order chComPort,
        /// chBaud set in InitializeComponent.
        /// </summary>
        private enum ListViewColumns
        {
            ComPort,
            BaudRate
        }
        /// <summary>
        /// An immutable pair whose property names match cboBaudRate's DisplayMember and
        /// ValueMember.
        /// </summary>
        internal class ScaleModel
        {
            private string _ModelName;
            private string _BaudRate;
            public ScaleModel(string ModelName, string BaudRate)
            {
                _ModelName = ModelName;
                _BaudRate = BaudRate;
            }
            public string ModelName
            {
                get { return _ModelName; }
            }
            public string BaudRate
            {
                get { return _BaudRate; }
            }
        }
    }
}
