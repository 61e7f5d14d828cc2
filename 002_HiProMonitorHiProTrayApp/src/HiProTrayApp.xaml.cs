/*
 * Runs a tray icon whose menu lists the devices a monitoring pipe server reports and lets the user
 * choose which one is enabled. The constructor picks the UI language from an INI file, builds the
 * icon and menu, and starts a PipeClient on its own thread. Device lists arrive through
 * DeviceConfigChanged on that thread and are stored in deviceList. The menu and balloon methods
 * then run on the UI thread through a synchronous Dispatcher.Invoke, so the pipe thread waits
 * until they finish. Menu clicks send enable and disable commands back through the same
 * PipeClient, and pipe errors become modal message boxes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Reflection;
using HiProMonitor.SharedUtilities;
using System.Windows.Interop;
using Application = System.Windows.Application;

namespace HiProMonitor.HiProTrayApp
{
    /// <summary>
    /// Interaction logic for HiProTrayApp.xaml
    /// </summary>
    public partial class HiProTrayApp
    {
        #region class fields/objects
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip traymenu;
        /// <summary>
        /// Stays null until the first configuration arrives; the menu code treats null as "server
        /// not started" and an empty list as "no device".
        /// </summary>
        private List<DeviceStatus> deviceList;
        private Thread client;
        private PipeClient pipeClient;
        private object deviceListLock = new object();
        /// <summary>
        /// Version of the single enabled device last announced by a balloon, used so that the same
        /// device is not announced twice in a row.
        /// </summary>
        private DeviceVersions currentEnabledDevice;

        /// <summary>
        /// The three icons are read from embedded resources once, when the instance is created, and
        /// are swapped on notifyIcon as the enabled device changes.
        /// </summary>
        private Icon noHiProIcon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("HiProMonitor.HiProTrayApp.Resources.no_hipro.ico"));
        private Icon hiPro2Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("HiProMonitor.HiProTrayApp.Resources.hipro_2.ico"));
        private Icon hiProUsbIcon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("HiProMonitor.HiProTrayApp.Resources.hipro_usb.ico"));
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public HiProTrayApp()
        {

            // Runs before InitializeComponent so that the window and every later StringResources
            // lookup on this thread use the chosen UI culture.
            SetLanguage();
            
            InitializeComponent();
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.MouseClick += notifyIcon_MouseClick;
            notifyIcon.DoubleClick += launchHiProConfigMenu_Click;
            notifyIcon.Icon = noHiProIcon;
            traymenu = new System.Windows.Forms.ContextMenuStrip();	
            notifyIcon.ContextMenuStrip = traymenu;

            pipeClient = new PipeClient();
            // Both handlers are attached before the thread starts, so the first configuration or
            // error raised by the pipe thread is not missed.
            pipeClient.DeviceConfigChanged += pipeClient_DeviceConfigChanged;
            pipeClient.ErrorOccured += pipeClient_ErrorOccured;
            client = new Thread(pipeClient.StartPipeConnetion);
            client.Start();

            // Builds the first menu; when no configuration has arrived yet, DeviceList is null and
            // the menu shows the not-started entry.
            UpdateContextMenu();
        }


         /// <summary>
        /// Set the locale culture for the language contained in the file
        /// </summary>
        private void SetLanguage()
        {
            StringBuilder retVal = new StringBuilder(100);
            // With a bare file name, the Win32 call looks for the INI file in the Windows
            // directory; if the key or file is missing, the default value is returned, which
            // selects English.
            GetPrivateProfileString("Settings", "LanguageWIN", "HIPROWIN.UK", retVal, retVal.Capacity, "HIPRO.INI");
            String lang = retVal.ToString();

            // Matching ignores case because of ToLower, so "HIPROWIN.NL" selects "nl"; any value
            // not listed also falls back to "en".
            switch (lang.ToLower())
            {
                case "hiprowin.uk":
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                    break;
                case "hiprowin.i":
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("it");
                    break;
                case "hiprowin.nl":
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl");
                    break;
                case "hiprowin.f":
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr");
                    break;
                case "hiprowin.e":
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("es");
                    break;
                case "hiprowin.d":
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("de");
                    break;
                default:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                    break;
            }
        }

        /// <summary>
        /// Use to return the DeviceList in a thread-safe way.
        /// </summary>
        public List<DeviceStatus> DeviceList
        {
            get
            {
                // Returns the same list reference, not a copy, so callers and the event handler
                // share one list. The setter takes no lock itself; pipeClient_DeviceConfigChanged
                // assigns it inside the lock.
                List<DeviceStatus> devicelistcopy;
                lock (deviceListLock)
                {
                    devicelistcopy = deviceList;                        
                }
                return devicelistcopy;
            }
            set
            {
                deviceList = value;
            }
        }

        /// <summary>
        /// Build the right ContextMenu. Show devices connected (if there's at least one). Starts HiPro configuration app.
        /// </summary>
        private void UpdateContextMenu()
        {
            // Check if the UI thread is the same as the one the current thread is running on
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                // The menu is rebuilt from scratch on every call, so items never pile up across
                // updates.
                traymenu.Items.Clear();

                if (DeviceList != null)
                {
                    if (DeviceList.Count == 0)
                    {
                        System.Windows.Forms.ToolStripMenuItem HiProMenuItem = new System.Windows.Forms.ToolStripMenuItem(HiProMonitor.HiProTrayApp.StringResources.strNoHiProAvailable, null, 
                                                                                        this.noDevicesMenu_Click);
                        traymenu.Items.Add(HiProMenuItem);
                    }
                    else
                    {
                        for (int i = 0; i < DeviceList.Count; i++)
                        {
                            System.Windows.Forms.ToolStripMenuItem itm;

                            // Only the label depends on Manufacturer: "Oto" gets the strHiPro2
                            // text and every other value gets the strHiProUsb text.
                            if (DeviceList[i].Manufacturer == "Oto")
                            {
                                itm = new System.Windows.Forms.ToolStripMenuItem(HiProMonitor.HiProTrayApp.StringResources.strHiPro2, null, menuitem_Click);
                            }
                            else
                            {
                                itm = new System.Windows.Forms.ToolStripMenuItem(HiProMonitor.HiProTrayApp.StringResources.strHiProUsb, null, menuitem_Click);
                            }

                            // The Tag carries the DeviceStatus from this snapshot, and
                            // menuitem_Click reads it back; a check mark shows which devices are
                            // enabled.
                            itm.Tag = DeviceList[i];
                            itm.Checked = DeviceList[i].DeviceEnabled;                        

                            traymenu.Items.Add(itm);
                        }
                    }
                }
                else
                {
                    System.Windows.Forms.ToolStripMenuItem HiProMenuItem = new System.Windows.Forms.ToolStripMenuItem(HiProMonitor.HiProTrayApp.StringResources.strHiProMonitorNotStarted, null,
                                                                                        this.noDevicesMenu_Click);
                    traymenu.Items.Add(HiProMenuItem);
                }

                // The launch entry is added last in every case, so it is always at the bottom of
                // the menu.
                System.Windows.Forms.ToolStripMenuItem launchHiProConfigMenuItem = new System.Windows.Forms.ToolStripMenuItem(HiProMonitor.HiProTrayApp.StringResources.strStartHiProConfiguration, null, launchHiProConfigMenu_Click);
                traymenu.Items.Add(launchHiProConfigMenuItem);                
            }
            else
            {
                //execute the method on the thread that owns the UI
                this.Dispatcher.Invoke(new UpdateUIDelegate(this.UpdateContextMenu));
            }
        }

        /// <summary>
        /// Touches traymenu and notifyIcon directly without dispatching, so it must run on the UI
        /// thread; its only caller, ShowErrorMsg, runs there.
        /// </summary>
        private void ErrorContextMenu()
        {
            traymenu.Items.Clear();
            System.Windows.Forms.ToolStripMenuItem HiProMenuItem = new System.Windows.Forms.ToolStripMenuItem(HiProMonitor.HiProTrayApp.StringResources.strPipeServerStoppedWorking, null,
                                                                                this.noDevicesMenu_Click);
            traymenu.Items.Add(HiProMenuItem);
            System.Windows.Forms.ToolStripMenuItem launchHiProConfigMenuItem = new System.Windows.Forms.ToolStripMenuItem(HiProMonitor.HiProTrayApp.StringResources.strStartHiProConfiguration, null, launchHiProConfigMenu_Click);
            traymenu.Items.Add(launchHiProConfigMenuItem);

            notifyIcon.Icon = noHiProIcon;
        }

        /// <summary>
        /// Shows the balloon tip
        /// </summary>
        private void ShowBalloonToolTip()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                // The balloon appears only when exactly one device is enabled and its version
                // differs from currentEnabledDevice. With no enabled device, the icon and
                // remembered version are reset. With two or more enabled devices, nothing changes.
                List<DeviceStatus> enabledDeviceList = new List<DeviceStatus>();

                if (DeviceList != null)
                {

                    foreach (DeviceStatus ds in DeviceList)
                    {
                        if (ds.DeviceEnabled)
                        {
                            enabledDeviceList.Add(ds);
                        }
                    }

                    if (enabledDeviceList.Count == 1 && enabledDeviceList[0].DeviceVersion != currentEnabledDevice)
                    {
                        const int showTime = 2000;

                        notifyIcon.BalloonTipTitle = HiProMonitor.HiProTrayApp.StringResources.strNewDeviceDetected;

                        string devicename = "";
                        if (enabledDeviceList[0].DeviceVersion == DeviceVersions.version2)
                        {
                            devicename = HiProMonitor.HiProTrayApp.StringResources.strHiPro2;
                            notifyIcon.Icon = hiPro2Icon;
                        }
                        else
                        {
                            devicename = HiProMonitor.HiProTrayApp.StringResources.strHiProUsb;
                            notifyIcon.Icon = hiProUsbIcon;
                        }

                        notifyIcon.BalloonTipText = string.Format(HiProMonitor.HiProTrayApp.StringResources.strNowUsingDevice, devicename);

                        // ShowBalloonTip does not block, so the loop below keeps the UI thread,
                        // and through Invoke the pipe thread, busy for at least the 2000
                        // one-millisecond sleeps.
                        notifyIcon.ShowBalloonTip(showTime);

                        currentEnabledDevice = enabledDeviceList[0].DeviceVersion;
                        for (int i = 0; i < showTime; i++)
                        {
                            Thread.Sleep(1);
                        }
                        
                        notifyIcon.Visible = false;
                        notifyIcon.Visible = true;
                    }
                    else
                    {
                        if (enabledDeviceList.Count == 0)
                        {
                            notifyIcon.Icon = noHiProIcon;
                            // Resetting to the default value means the next single enabled device
                            // is announced again.
                            currentEnabledDevice = default(DeviceVersions);
                        }
                    }
                }
            }
            else
            {
                this.Dispatcher.Invoke(new UpdateUIDelegate(this.ShowBalloonToolTip));                
            }
        }

        /// <summary>
        /// Delegate to update UI
        /// </summary>
        /// <param name="error">the error code to show on the thread that owns the UI</param>
        private delegate void ShowErrorMsgDelegate(PipeErrorCodes error);

        /// <summary>
        /// Delegate to update UI
        /// </summary>        
        private delegate void UpdateUIDelegate();

        /// <summary>
        /// Win32 INI reader used by SetLanguage; it writes at most nSize characters into
        /// lpReturnedString.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetPrivateProfileString(
           string lpAppName,
           string lpKeyName,
           string lpDefault,
           StringBuilder lpReturnedString,
           int nSize,
           string lpFileName);

        #region Event Handlers

        /// <summary>
        /// MouseClick event used to override .NET built-in handler and always show the context menu 
        /// (even on single left click)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // On a left click this calls NotifyIcon's non-public ShowContextMenu through
            // reflection, so it depends on that internal member existing. Every click then also
            // shows the strip at the cursor.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                System.Reflection.MethodInfo mi = typeof(System.Windows.Forms.NotifyIcon).GetMethod("ShowContextMenu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                mi.Invoke(notifyIcon, null);
            }

            notifyIcon.ContextMenuStrip.Show(System.Windows.Forms.Cursor.Position);		
        }

        /// <summary>
        /// noDevicesMenu_Click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void noDevicesMenu_Click(object sender, EventArgs e) { }


        /// <summary>
        /// launchHiProConfigMenu_Click event handler. starts the HiProConfiguration app.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void launchHiProConfigMenu_Click(object sender, EventArgs e)
        {            
            // Starting the program on a separate thread keeps the tray UI responsive while
            // Process.Start runs; the same handler also serves the icon's double-click.
            Thread newThread = new Thread(HiProThread);
            newThread.Start();

        }

        private static void HiProThread(object data)
        {
            Process myProcess = new Process();
            // The program is expected next to this assembly: CodeBase gives the assembly's
            // location, and its directory is combined with the executable name.
            string fileName = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            fileName = Path.GetDirectoryName(fileName);
            string myFile = Path.Combine(fileName, "HI-PRO 2 Configuration.exe");

            myProcess.StartInfo.FileName =  myFile; 
            myProcess.StartInfo.Arguments = ""; 
            myProcess.Start();
            // Dispose releases only this Process object's handle; the started program keeps
            // running.
            myProcess.Dispose();
        }

        /// <summary>
        /// menuitem_Click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuitem_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.ToolStripMenuItem clickedItem = (System.Windows.Forms.ToolStripMenuItem)sender;
            DeviceStatus ds = (DeviceStatus)(clickedItem.Tag);
            
            //if the device is already enabled do nothing
            if (ds.DeviceEnabled)
            {
                // Clicking the device that is already checked sends nothing.
                return; 
            }
            //Send a command to enable the device
            pipeClient.ChangeDeviceState(!ds.DeviceEnabled, ds.DevicePath);

            //disable all the other devices
            foreach (DeviceStatus d in DeviceList)
            {
                // Every other device gets a disable command, with 100 ms between commands. This
                // runs on the UI thread, so with three devices the menu click blocks for about 200
                // ms. ChangeDeviceState ignores send failures.
                if (d.DevicePath != ds.DevicePath)
                {
                    pipeClient.ChangeDeviceState(false, d.DevicePath);
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Called when an error occurred, show an error message.
        /// </summary>
        /// <param name="error"></param>
        private void pipeClient_ErrorOccured(PipeErrorCodes error)
        {
            // Raised on the pipe thread or the retry timer's thread; ShowErrorMsg moves the work
            // to the UI thread.
            ShowErrorMsg(error);
        }

        /// <summary>
        /// Event handler executed when a new device is connected/disconnected or when the pipeline server is stopped.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void pipeClient_DeviceConfigChanged(object sender, TypedEventArg<List<DeviceStatus>> e)
        {
            //the following operations must be performed respecting the LOCK statement, because if other asynchronous threads
            //try to access the deviceList variable while it's updated, an exception could be raised
            lock (deviceListLock)
            {
                DeviceList = e.Value;
            }

            // The menu is updated before the balloon, and both run synchronously on the UI thread,
            // so the next pipe message is read only after both finish.
            UpdateContextMenu();
            ShowBalloonToolTip();
        }

        /// <summary>
        /// Event handler for the windows closing event. Close the pipe client and the tray icon.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stop waits until the reading thread has set its stopped flag, so the window closes
            // only after the pipe is released.
            pipeClient.Stop();
            notifyIcon.Visible = false;
            // Hiding and disposing the icon removes it from the notification area when the
            // application closes.
            notifyIcon.Dispose();
        }

    
        /// <summary>
        /// Event handler for the windows loaded event. Makes the tray icon visible.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            notifyIcon.Visible = true;
        }
        #endregion

        /// <summary>
        /// Makes the tray icon visible
        /// </summary>
        public void ShowNotifyIcon()
        {
            notifyIcon.Visible = true;
        }

        /// <summary>
        /// Use to show a generic error message. Thread-safe
        /// </summary>
        /// <param name="error">the error code to show</param>
        private void ShowErrorMsg(PipeErrorCodes error)
        {
            // Access is checked through textBoxSendMsg's dispatcher, but the call is re-sent
            // through the window's dispatcher; both belong to this window's UI thread.
            if (textBoxSendMsg.Dispatcher.CheckAccess())
            {
                string message = "";

                switch (error)
                {
                    case PipeErrorCodes.NO_DEVICE_PRESENT:
                        message = HiProMonitor.HiProTrayApp.StringResources.strNoDevicePresent;
                        break;
                    case PipeErrorCodes.ONLY_ONE_CLIENT:
                        message = HiProMonitor.HiProTrayApp.StringResources.strNoMoreUsersCanLogin;
                        break;
                    case PipeErrorCodes.PIPE_SERVER_NOT_STARTED:
                        message = HiProMonitor.HiProTrayApp.StringResources.strPipeServerNotStarted;
                        break;
                    // Only this case also changes the tray: the menu is replaced by the error
                    // entry plus the launch item, and the icon returns to the no-device icon.
                    case PipeErrorCodes.PIPE_SERVER_STOPPED:
                        message = HiProMonitor.HiProTrayApp.StringResources.strPipeServerStoppedWorking;
                        ErrorContextMenu();
                        break;

                }

                // Any code not handled above leaves message empty, and the box is still shown. The
                // box is modal, so through the synchronous Invoke it also holds up the thread that
                // reported the error until it is dismissed.
                MessageBox.Show(this, message, HiProMonitor.HiProTrayApp.StringResources.strError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                //execute the method on the thread that owns the UI
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ShowErrorMsgDelegate(this.ShowErrorMsg), error);
            }
        }
    }
}
