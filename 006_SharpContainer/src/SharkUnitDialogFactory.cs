/*
 * Lets a COM host open unit editors, label editors and unit-to-unit transfers built on managed
 * forms, and passes the requests those forms raise back to the host through public events. Each
 * dialog entry point parses the port and opens a connection through CGateCommunicatorFactory. It
 * then fetches a network from a cache keyed by network address, takes this factory's handlers off
 * that network and adds them again, and either shows a LabelsMain editor or builds an FrmBaseUnit
 * that it lists in UnitForms and returns as a window handle. Most other public methods act on the
 * first listed form. TransferUnit loads and then saves a unit on worker threads while the calling
 * thread polls shared flags and raises progress events, and CloseDialog clears the forms, captions
 * and cached networks together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CBusLogicModel;
using CBusLogicModel.CBusObjects;
using CBusLogicModel.CBusObjects.BaseObjects;
using CBusLogicModel.Units;
using CBusLogicModel.Units.EDLT;
using MelmeDex;
using GlobalCommon;
using LabelEditor;
using SharpLogger;
using eDLT;

namespace SharpContainer
{
    /// <summary>
    /// This interface defines the methods exposed to Delphi.
    /// </summary>
    [Guid("12892CF4-39CE-4AA0-B190-0FDC3A015BF7")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(ISharkUnitDialogFactory))]
    public class SharkUnitDialogFactory : MarshalByRefObject
    {

        /// <summary>
        /// -16 is the Win32 GWL_STYLE index and 0x40000000 the WS_CHILD style bit, the kind of
        /// values taken by the GetWindowLong and SetWindowLong imports declared below.
        /// </summary>
        public const int Gwlstyle = -16;
        public const int WsChild = 0x40000000;

        /// <summary>
        /// Static, so it is shared by every factory instance in the AppDomain.
        /// frmKeyUnit_unitLoadReady adds a form's Text when the form loads, DialogFormClosed
        /// removes a form's UnitCaption when it closes, and CloseDialog clears the whole list.
        /// </summary>
        private static readonly List<String> OpenedUnitCaptions = new List<string>();

        /// <summary>
        /// Filled by CreateUnitDialog and CreateUnitsDialogWithDefault and emptied only by
        /// CloseDialog. A closed form stays listed until then. Both FindForm overloads and
        /// frmKeyUnit_unitLoadReady treat index 0 as the current form, so the order of additions
        /// matters.
        /// </summary>
        public readonly List<FrmBaseUnit> UnitForms = new List<FrmBaseUnit>();
        /// <summary>
        /// Cache filled by GetNetwork, holding at most one network per distinct network address
        /// string. CloseDialog unhooks and disposes every entry and then empties the list.
        /// </summary>
        private readonly List<CBusNetwork> loadedCBusNetworks = new List<CBusNetwork>();
        /// <summary>
        /// Written by the save worker thread just before it starts saving DLT labels, and read by
        /// TransferUnit's polling loop to pick the progress message.
        /// </summary>
        private bool isSavingUnit;
        /// <summary>
        /// Re-entry guard for DialogFormClosed. It is set on entry and cleared on exit, so a second
        /// call made while the first is still running returns at once.
        /// </summary>
        private bool lockDialogClose;

        /// <summary>
        /// Set by CreateUnitDialog on every call, before any argument check, and read later by
        /// frmKeyUnit_unitLoadReady as the parent window for the loaded form. It stays IntPtr.Zero
        /// until CreateUnitDialog has been called once.
        /// </summary>
        private IntPtr DelphiHandle = IntPtr.Zero;
        /// <summary>
        /// The unit that TransferUnit's two worker threads load and then save. Each TransferUnit
        /// call replaces it.
        /// </summary>
        private CBusBaseUnit unitForTransfer;
        /// <summary>
        /// Each of these two flags is reset by TransferUnit, set to true only at the end of its
        /// worker thread, and polled by TransferUnit's wait loops.
        /// </summary>
        private bool unitLoadCompleted;
        private bool unitSaveCompleted;


        /// <summary>
        /// Installs exception handlers for the whole process. SetUnhandledExceptionMode throws
        /// InvalidOperationException once the application has created windows. In that case the two
        /// subscriptions that follow it in the same try are skipped as well, so no handlers are
        /// added.
        /// </summary>
        public SharkUnitDialogFactory()
        {
            try
            {
                // CatchException sends exceptions thrown on the UI thread to
                // Application.ThreadException, so they reach ApplicationOnThreadException instead
                // of the default error dialog.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                Application.ThreadException += ApplicationOnThreadException;
                // Application.ThreadException does not see exceptions thrown on non-UI threads.
                // This subscription covers those threads, which include the transfer worker
                // threads.
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            }
            catch (InvalidOperationException)
            {
                //if another control in the parent app already called this, don't follow suit.
                //well this is only to stop nunit test from failing.
            }
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Both global handlers reduce the exception to its message and stack trace and pass
            // them to the same HandleException.
            HandleException(((Exception)e.ExceptionObject).Message, ((Exception)e.ExceptionObject).StackTrace);
        }

        private void ApplicationOnThreadException(object sender, ThreadExceptionEventArgs threadExceptionEventArgs)
        {
            HandleException(threadExceptionEventArgs.Exception.Message, threadExceptionEventArgs.Exception.StackTrace);
        }

        /// <summary>
        /// Logs the failure as fatal and then passes the combined text to the host through
        /// ExceptionNotification. If the logging or the host's handler throws, a message box gives
        /// the reason, and Application.Exit runs in the finally block. The application therefore
        /// exits even if showing that box fails.
        /// </summary>
        private void HandleException(string message, string stacktrace)
        {
            try
            {
                SharpLogger.Log.Fatal(string.Format("=== C# Exception Report ===\nMessage:\n{0}\nStackTrace:\n{1}", message, stacktrace));
                // Trigger the Delphi to pass this message to the log...
                if (ExceptionNotification != null)
                {
                    // Message and stack trace are joined with a newline. The host gets one string,
                    // unlike the labelled layout written to the log above.
                    ExceptionNotification(string.Format("{0}\n{1}", message, stacktrace));
                }
            }
            catch (Exception e)
            {
                try
                {
                    // Called with the same caption as the MessageBox.Show that follows it. This
                    // pairing is repeated before most message boxes in this class.
                    WinUtil.FindAndMoveMsgBox("Fatal Error");
                    MessageBox.Show(string.Format("Fatal Error. Could not write the error to the event log. Reason: {0}", e.Message), "Fatal Error",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Uses the caption lookup. If no form's Text matches, the first listed form is raised
        /// instead. The method returns true when no form is open at all, and false only when
        /// raising or refreshing throws.
        /// </summary>
        public bool BringToFront(string unitID)
        {
            try
            {
                var unitForm = FindForm(unitID);
                if (unitForm != null)
                {
                    unitForm.BringToFront();
                    unitForm.Refresh();
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The unitID argument is not used. The first listed form is the one cleaned up and
        /// disposed, and every form, caption and cached network is cleared with it. Nothing is
        /// cleared when UnitForms is empty. CreateUnitDialog also subscribes this method to the
        /// form's closeDialog event, so a form can ask for this teardown itself.
        /// </summary>
        public void CloseDialog(string unitID)
        {
            try
            {
                var unitForm = FindForm();
                if (unitForm != null)
                {
                    // CleanUpResources runs while the form and its network are still live. The
                    // form itself is disposed last, after the networks it was built on.
                    unitForm.CleanUpResources();
                    UnitForms.Clear();
                    OpenedUnitCaptions.Clear();
                    // The networks are disposed, and no longer refreshed, before the list is cleared.
                    // The next GetNetwork call will then build a new network instead of returning a disposed one.
                    foreach (var cbNetwork in loadedCBusNetworks)
                    {
                        NetworkRefreshEvent -= cbNetwork.RefreshData;
                        cbNetwork.Dispose();
                    }
                    loadedCBusNetworks.Clear();
                    unitForm.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                WinUtil.FindAndMoveMsgBox("Fatal Error");
                MessageBox.Show(e.Message, "Fatal Error");
            }
        }

        /// <summary>
        /// Has no side effects and returns true on every call.
        /// </summary>
        public bool DoNothing()
        {
            return true;
        }

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("Kernel32")]
        public static extern int LoadLibrary(String lpLibFileName);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// This function is be used by the Delphi code to find the delphi toolkit app based on the Caption.  We may need to force
        /// the caption into the delphi toolkit to validate this against other running toolkit instances that we don't want to link to
        /// </summary>
        /// <returns></returns>
        public static IntPtr FindToolkit()
        {
            // With a null class name, FindWindow matches any top-level window whose title equals
            // this text exactly, and it returns IntPtr.Zero when no window matches.
            return FindWindow(null, "C-Bus Toolkit Version 1.12.4");
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        /// <summary>
        /// Makes a unit form a child of a host window. CreateUnitsDialogWithDefault and
        /// frmKeyUnit_unitLoadReady call it before returning or reporting the form's handle.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);


        /// <summary>
        /// The host subscribes to these events. Each private handler below checks its event for
        /// null first, so an event with no subscriber is skipped and any out values keep the
        /// defaults the handler assigned.
        /// </summary>
        public event SharkPitEventHandlerReturnTwoString ScanBarcodeEvent;

        public event SharkPitEventHandlerStringReturnString AddSharpApplicationEvent;

        public event SharkPitEventHandlerTwoStringReturnString AddSharpGroupEvent;

        public event SharkPitEventHandlerThreeStringReturnString AddSharpLevelEvent;

        public event SharkPitEventHandlerFiveString DynamicLabels;

        public event SharkPitEventHandlerFiveString DynamicLabelsHidden;

        public event SharkPitEventHandlerFourString DynamicLabelsWithoutText;

        public event SharkPitEventHandlerString EditSharpApplicationEvent;

        public event SharkPitEventHandlerTwoString EditSharpGroupEvent;

        public event SharkPitEventHandlerThreeString EditSharpLevelEvent;

        public event SharkPitEventHandler FormClosedEvent;

        public event SharkPitEventHandlerBool FormSaveUnitEvent;

        public event SharkPitEventHandlerIntPtr FormUnitLoadedReady;

        /// <summary>
        /// Not a request to the host. Each dialog entry point except TransferUnit adds the
        /// network's RefreshData here, UpdateDatabase raises it, and CloseDialog and
        /// RemoveNetworkHandlers take the handlers off.
        /// </summary>
        public event SharkPitEventHandler NetworkRefreshEvent;

        public event SharkPitEventHandlerString ShowHelp;

        public event SharkPitEventHandlerString BringToFrontEvent;

        /// <summary>
        /// Raised by HandleException for unhandled exceptions and by
        /// frmKeyUnit_ExceptionNotification for reports coming from a unit form.
        /// </summary>
        public event SharkPitEventHandlerString ExceptionNotification;

        /// <summary>
        /// TransferUnit raises this during both polling loops with a percent string and a message,
        /// and raises CloseTransferProgress once at the end.
        /// </summary>
        public event SharkPitEventHandlerTwoString ShowTransferProgress;

        public event SharkPitEventHandler CloseTransferProgress;
        public event SharkPitEventHandlerString SetDefaultLanguage;
        public event SharkPitEventHandlerReturnOneString AddLanguage;

        /// <summary>
        /// Shows the label editor for a whole network as a modal dialog. The call blocks until the
        /// editor closes. Every path returns IntPtr.Zero, and hwnd is not used. A null projectName
        /// throws; a port that does not parse shows a box and returns without touching the network
        /// cache.
        /// </summary>
        public IntPtr CreateLabelDialog(string projectName, string networkAddress, string connectionAddress, string portNumber, IntPtr hwnd)
        {
            if (projectName == null) throw new ArgumentNullException("projectName");

            Log.Debug(string.Format("SharpContainer is starting from {0}", Assembly.GetExecutingAssembly().Location));
            Log.Debug(string.Format("Toolkit is running from {0}", Process.GetCurrentProcess().MainModule.FileName));

            int iPortNum;
            // int.TryParse rejects null, empty or non-numeric text, for example "abc", so a bad
            // port never reaches GetConnection.
            if (int.TryParse(portNumber, out iPortNum))
            {
                // Its result is not stored. In every entry point of this class it runs before
                // GetNetwork.
                CGateCommunicatorFactory.GetConnection(connectionAddress, iPortNum, true);
            }
            else
            {
                WinUtil.FindAndMoveMsgBox("Fatal Error");
                MessageBox.Show("Cannot create C-Gate connection, Bad port number", "Fatal Error");
                return IntPtr.Zero;
            }

            Cursor.Current = Cursors.WaitCursor;

            var newcbNetwork = GetNetwork(projectName, networkAddress);
            // A cached network may hold these handlers from an earlier dialog: they are taken off
            // first, so that each is subscribed once.
            RemoveNetworkHandlers(newcbNetwork, true, false);
            // With the refresh handler added, UpdateDatabase reloads this network. The add and
            // edit requests for units are not added here, and RemoveNetworkHandlers is told not to
            // remove them, so any left by an earlier unit dialog stay attached.
            NetworkRefreshEvent += newcbNetwork.RefreshData;
            newcbNetwork.SetDefaultLanguage += FrmKeyUnitSetDefaultLanguageRequest;
            newcbNetwork.AddLanguage += FrmKeyUnitAddLanguageRequest;
            newcbNetwork.dynamicLabelDialogRequest += FrmKeyUnitDynamiclabelDialogRequest;
            newcbNetwork.dynamicLabelDialogHiddenRequest += FrmKeyUnitDynamiclabelHiddenDialogRequest;
            newcbNetwork.dynamicLabelDialogWithoutTextRequest += FrmKeyUnitDynamiclabelDialogWithoutTextRequest;
            newcbNetwork.showHelp += FrmKeyUnitShowHelpRequest;


            var labelEditor = new LabelsMain(newcbNetwork, true);
    
            // ShowDialog does not dispose the form when it closes, so the editor is disposed
            // explicitly once the modal loop returns.
            labelEditor.ShowDialog();
            labelEditor.Dispose();

            Cursor.Current = Cursors.Default;

            return IntPtr.Zero;
        }

        /// <summary>
        /// Opens the label editor at one application and group through ShowWindow instead of
        /// ShowDialog, with the same setup as the network-wide overload. Convert.ToInt32 gives 0
        /// for a null string and throws FormatException for non-numeric text. This method has no
        /// try/catch, so that exception goes to the caller.
        /// </summary>
        public IntPtr CreateLabelDialog(string projectName, string networkAddress, string appAddress, string groupAddress, string connectionAddress, string portNumber, IntPtr hwnd)
        {
            if (projectName == null) throw new ArgumentNullException("projectName");

            Log.Debug(string.Format("SharpContainer is starting from {0}", Assembly.GetExecutingAssembly().Location));
            Log.Debug(string.Format("Toolkit is running from {0}", Process.GetCurrentProcess().MainModule.FileName));

            int iPortNum;
            if (int.TryParse(portNumber, out iPortNum))
            {
                CGateCommunicatorFactory.GetConnection(connectionAddress, iPortNum, true);
            }
            else
            {
                WinUtil.FindAndMoveMsgBox("Fatal Error");
                MessageBox.Show("Cannot create C-Gate connection, Bad port number", "Fatal Error");
                return IntPtr.Zero;
            }

            Cursor.Current = Cursors.WaitCursor;

            var newcbNetwork = GetNetwork(projectName, networkAddress);
            RemoveNetworkHandlers(newcbNetwork, true, false);
            NetworkRefreshEvent += newcbNetwork.RefreshData;
            newcbNetwork.SetDefaultLanguage += FrmKeyUnitSetDefaultLanguageRequest;
            newcbNetwork.AddLanguage += FrmKeyUnitAddLanguageRequest;
            newcbNetwork.dynamicLabelDialogRequest += FrmKeyUnitDynamiclabelDialogRequest;
            newcbNetwork.dynamicLabelDialogHiddenRequest += FrmKeyUnitDynamiclabelHiddenDialogRequest;
            newcbNetwork.dynamicLabelDialogWithoutTextRequest += FrmKeyUnitDynamiclabelDialogWithoutTextRequest;
            newcbNetwork.showHelp += FrmKeyUnitShowHelpRequest;
            

            var labelEditor = new LabelsMain(newcbNetwork, true);
            // Only the sixth argument differs from the level overload below: this call passes -1
            // where that one passes the parsed level.
            labelEditor.ShowWindow(null, Convert.ToInt32(appAddress), Convert.ToInt32(groupAddress), 1, false, -1, false);
            // The editor is closed and disposed as soon as ShowWindow returns.
            labelEditor.Close();
            labelEditor.Dispose();

            Cursor.Current = Cursors.Default;

            return IntPtr.Zero;
        }

        /// <summary>
        /// Same as the application-and-group overload, except that the level address is parsed and
        /// passed to ShowWindow as its sixth argument.
        /// </summary>
        public IntPtr CreateLabelDialog(string projectName, string networkAddress, string appAddress, string groupAddress, string levelAddr, string connectionAddress, string portNumber, IntPtr hwnd)
        {
            if (projectName == null) throw new ArgumentNullException("projectName");

            Log.Debug(string.Format("SharpContainer is starting from {0}", Assembly.GetExecutingAssembly().Location));
            Log.Debug(string.Format("Toolkit is running from {0}", Process.GetCurrentProcess().MainModule.FileName));
            int iPortNum;
            if (int.TryParse(portNumber, out iPortNum))
            {
                CGateCommunicatorFactory.GetConnection(connectionAddress, iPortNum, true);
            }
            else
            {
                WinUtil.FindAndMoveMsgBox("Fatal Error");
                MessageBox.Show("Cannot create C-Gate connection, Bad port number", "Fatal Error");
                return IntPtr.Zero;
            }

            Cursor.Current = Cursors.WaitCursor;

            var newcbNetwork = GetNetwork(projectName, networkAddress);
            RemoveNetworkHandlers(newcbNetwork, true, false);
            NetworkRefreshEvent += newcbNetwork.RefreshData;
            newcbNetwork.SetDefaultLanguage += FrmKeyUnitSetDefaultLanguageRequest;
            newcbNetwork.AddLanguage += FrmKeyUnitAddLanguageRequest;
            newcbNetwork.dynamicLabelDialogRequest += FrmKeyUnitDynamiclabelDialogRequest;
            newcbNetwork.dynamicLabelDialogHiddenRequest += FrmKeyUnitDynamiclabelHiddenDialogRequest;
            newcbNetwork.dynamicLabelDialogWithoutTextRequest += FrmKeyUnitDynamiclabelDialogWithoutTextRequest;
            newcbNetwork.showHelp += FrmKeyUnitShowHelpRequest;

            var labelEditor = new LabelsMain(newcbNetwork, true);
            labelEditor.ShowWindow(null, Convert.ToInt32(appAddress), Convert.ToInt32(groupAddress), 1, false, Convert.ToInt32(levelAddr), false);
            labelEditor.Close();
            labelEditor.Dispose();

            Cursor.Current = Cursors.Default;

            return IntPtr.Zero;
        }

        /// <summary>
        /// Builds a unit form for one unit address and starts loading it. Showing, reparenting and
        /// the remaining event wiring wait until the form raises unitLoadReady (see
        /// frmKeyUnit_unitLoadReady). The returned handle belongs to a form that may not be visible
        /// yet. Reading Handle creates the window handle if it does not exist.
        /// </summary>
        public IntPtr CreateUnitDialog(string projectName, string networkAddress, string unitAddress, bool databaseUnit, string connectionAddress, string portNumber, string unitCaption, bool bReadonlyMode, IntPtr hwnd)
        {        
            // Stored before the null check, so even a call that throws here replaces the parent
            // used by later loads.
            DelphiHandle = hwnd;
            
            if (projectName == null) throw new ArgumentNullException("projectName");
                 
            try
            {
                Log.Debug(string.Format("SharpContainer is starting from {0}", Assembly.GetExecutingAssembly().Location));
                Log.Debug(string.Format("Toolkit is running from {0}", Process.GetCurrentProcess().MainModule.FileName));
                int iPortNum;
                if (int.TryParse(portNumber, out iPortNum))
                {
                    CGateCommunicatorFactory.GetConnection(connectionAddress, iPortNum, true);
                }
                else
                {
                    WinUtil.FindAndMoveMsgBox("Fatal Error");
                    MessageBox.Show("Cannot create C-Gate connection, Bad port number", "Fatal Error");
                    return IntPtr.Zero;
                }

                Cursor.Current = Cursors.WaitCursor;

                var newcbNetwork = GetNetwork(projectName, networkAddress);
                // Both the refresh handler and the unit request handlers are taken off first,
                // because all of them are added again below.
                RemoveNetworkHandlers(newcbNetwork, true, true);
                NetworkRefreshEvent += newcbNetwork.RefreshData;
                newcbNetwork.addApplicationEvent += FrmKeyUnitAddApplicationDialogRequest;
                newcbNetwork.editApplicationEvent += FrmKeyUnitEditApplicationDialogRequest;
                newcbNetwork.addGroupEvent += FrmKeyUnitAddGroupDialogRequest;
                newcbNetwork.editGroupEvent += FrmKeyUnitEditGroupDialogRequest;
                newcbNetwork.addLevelEvent += FrmKeyUnitAddLevelDialogRequest;
                newcbNetwork.editLevelEvent += FrmKeyUnitEditLevelDialogRequest;
                newcbNetwork.SetDefaultLanguage += FrmKeyUnitSetDefaultLanguageRequest;
                newcbNetwork.AddLanguage += FrmKeyUnitAddLanguageRequest;
                newcbNetwork.dynamicLabelDialogRequest += FrmKeyUnitDynamiclabelDialogRequest;
                newcbNetwork.dynamicLabelDialogHiddenRequest += FrmKeyUnitDynamiclabelHiddenDialogRequest;
                newcbNetwork.dynamicLabelDialogWithoutTextRequest += FrmKeyUnitDynamiclabelDialogWithoutTextRequest;      
                newcbNetwork.showHelp += FrmKeyUnitShowHelpRequest;

                // The empty string and the false eighth argument are passed as they stand;
                // CreateUnitsDialogWithDefault passes true in that position.
                var frmKeyUnit = new FrmBaseUnit(newcbNetwork, projectName, unitAddress, String.Empty, databaseUnit, unitCaption, bReadonlyMode, false, hwnd);
                frmKeyUnit.unitLoadReady += frmKeyUnit_unitLoadReady;
                // The form can ask for teardown through this event, which runs CloseDialog with
                // the form's unit id.
                frmKeyUnit.closeDialog += CloseDialog;
                // frmKeyUnit_unitLoadReady reads UnitForms[0], so the form is listed before
                // LoadUnit starts, in case the load completes during the call.
                UnitForms.Add(frmKeyUnit);
                frmKeyUnit.LoadUnit(true, databaseUnit);
                return frmKeyUnit.Handle;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                WinUtil.FindAndMoveMsgBox("Fatal Error");
                MessageBox.Show(string.Format("Error Displaying Unit Dialog{0}{1}", Environment.NewLine, e.Message), "Fatal Error");

                //The dialog was definitely created, but we still need to call it in order to get it to realise the dialog crashed...
                DialogFormClosed(null, null);
                // On failure the form added above stays in UnitForms until CloseDialog. The host
                // has already been told through FormClosedEvent that the dialog closed.
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Builds a form for a list of unit addresses and wires all of its events at once, without
        /// waiting for unitLoadReady, which is never subscribed here. It does not check projectName
        /// for null and does not update DelphiHandle. The form is not read-only here, and no
        /// closeDialog subscription is made.
        /// </summary>
        public IntPtr CreateUnitsDialogWithDefault(string projectName, string networkAddress, string unitAddressList, bool databaseUnit, string connectionAddress, string portNumber, string unitCaption,IntPtr hwnd)
        {                      
            try
            {
                Log.Debug(string.Format("SharpContainer is starting from {0}", Assembly.GetExecutingAssembly().Location));
                Log.Debug(string.Format("Toolkit is running from {0}", Process.GetCurrentProcess().MainModule.FileName));
                int iPortNum;
                if (int.TryParse(portNumber, out iPortNum))
                {
                    CGateCommunicatorFactory.GetConnection(connectionAddress, iPortNum, true);
                }
                else
                {
                    WinUtil.FindAndMoveMsgBox("Fatal Error");
                    MessageBox.Show("Cannot create C-Gate connection, Bad port number", "Fatal Error");
                    return IntPtr.Zero;
                }

                Cursor.Current = Cursors.WaitCursor;

                var newcbNetwork = GetNetwork(projectName, networkAddress);
                RemoveNetworkHandlers(newcbNetwork, true, true);
                NetworkRefreshEvent += newcbNetwork.RefreshData;
                newcbNetwork.addApplicationEvent += FrmKeyUnitAddApplicationDialogRequest;
                newcbNetwork.editApplicationEvent += FrmKeyUnitEditApplicationDialogRequest;
                newcbNetwork.addGroupEvent += FrmKeyUnitAddGroupDialogRequest;
                newcbNetwork.editGroupEvent += FrmKeyUnitEditGroupDialogRequest;
                newcbNetwork.addLevelEvent += FrmKeyUnitAddLevelDialogRequest;
                newcbNetwork.editLevelEvent += FrmKeyUnitEditLevelDialogRequest;
                newcbNetwork.SetDefaultLanguage += FrmKeyUnitSetDefaultLanguageRequest;
                newcbNetwork.AddLanguage += FrmKeyUnitAddLanguageRequest;
                newcbNetwork.dynamicLabelDialogRequest += FrmKeyUnitDynamiclabelDialogRequest;
                newcbNetwork.dynamicLabelDialogHiddenRequest += FrmKeyUnitDynamiclabelHiddenDialogRequest;
                newcbNetwork.dynamicLabelDialogWithoutTextRequest += FrmKeyUnitDynamiclabelDialogWithoutTextRequest;   
                newcbNetwork.showHelp += FrmKeyUnitShowHelpRequest;

                var frmKeyUnit = new FrmBaseUnit(newcbNetwork, projectName, unitAddressList, String.Empty, databaseUnit, unitCaption, false, true, hwnd);

                // The load runs only in global programming mode. Otherwise the form is shown and
                // returned without LoadUnit being called from here.
                if (frmKeyUnit.GlobalProgrammingMode) { frmKeyUnit.LoadUnit(true, databaseUnit); }
                // The non-short-circuit | evaluates both properties, with the same result as ||. A
                // form that is disposing or disposed is returned as IntPtr.Zero without being
                // listed, and without DialogFormClosed being called.
                if (frmKeyUnit.Disposing | frmKeyUnit.IsDisposed) { return IntPtr.Zero; }//the form is getting abandoned, disposed, or already disposed.

                frmKeyUnit.FormClosed += DialogFormClosed;
                frmKeyUnit.saveUnitDialogRequest += FrmKeyUnitSaveUnitDialogRequest;
                frmKeyUnit.scanBarCodeDialogRequest += FrmKeyUnitScanBarCodeDialogRequest;
                frmKeyUnit.BringToFrontRequest += frmKeyUnit_BringToFrontRequest;
                frmKeyUnit.ExceptionNotification += frmKeyUnit_ExceptionNotification;
                
                // Reparent the window into the Delphi process
                if (hwnd != IntPtr.Zero)
                {
                    // Skipped for a zero handle, so the form stays a top-level window.
                    SetParent(frmKeyUnit.Handle, hwnd);
                }

                UnitForms.Add(frmKeyUnit);

                Cursor.Current = Cursors.Default;
                // Drawing resumes only after reparenting and listing, the same order
                // frmKeyUnit_unitLoadReady uses after Show.
                frmKeyUnit.ResumeDrawing();                
                return frmKeyUnit.Handle;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                WinUtil.FindAndMoveMsgBox("Fatal Error");
                MessageBox.Show(string.Format("Error Displaying Unit Dialog{0}{1}", Environment.NewLine, e.Message), "Fatal Error");

                // The form was not listed before the failure point, so only the host notification
                // happens. The null sender means no caption is removed.
                DialogFormClosed(null, null);

                return IntPtr.Zero;
            }
        }


        /// <summary>
        /// Because the caption lookup falls back to the first form, an unmatched unitID still
        /// returns the first form's handle. IntPtr.Zero comes back only when no form is listed.
        /// </summary>
        public IntPtr ReturnWindowHandle(string unitID)
        {
            var unitForm = FindForm(unitID);
            if (unitForm != null)
            {
                return unitForm.Handle;
            }
            return IntPtr.Zero;
        }

        public void SaveUnit(string unitID, bool database, bool physical, bool saveUnit)
        {
            // unitID is not used. The first listed form is saved, with the last two flags passed
            // as false.
            var unitForm = FindForm();
            if (unitForm != null)
                unitForm.SaveUnit(database, physical, saveUnit, false, false);
        }

        /// <summary>
        /// When it is running in the ComPort Programming mode, this function is going to be called after C# unit form indecates that 
        /// the current window should be closed.
        /// </summary>
        public void SaveUnitForGlobalProgramming(string formText,String unitAddress)
        {
            // formText is not used. The first listed form saves for the given unit address.
            var unitForm = FindForm();
            if (unitForm != null)
                unitForm.SaveUnitForGlobalProgramming(unitAddress);
        }

        public bool ShowUnitDialog(string unitID)
        {
            // Has no side effects and returns false for every unitID.
            return false;
        }

        /// <summary>
        /// formText is not used. The first listed form is placed inside a temporary container and
        /// shown modally, owned by the window whose handle is given. ShowDialog takes an
        /// IWin32Window, which DelphiWindow therefore implements.
        /// </summary>
        public void ShowUnitDialogByFormText(string formText, IntPtr windowHandle)
        {
            var unitForm = FindForm();
            if (unitForm != null)
            {
                var delphiMainWindow = new DelphiWindow();
                delphiMainWindow.Handle = windowHandle;
                var dummyForm = new DummyForm();
                dummyForm.Text = unitForm.Text;
                // The container is 20 pixels taller than the unit form and the same width, so a
                // 600x400 form gets a 600x420 container.
                dummyForm.Size = new Size(unitForm.Size.Width, unitForm.Size.Height + 20);
                dummyForm.Controls.Add(unitForm);
                unitForm.Visible = true;
                // Blocks until the container is closed. Only then is the unit form taken out, so
                // disposing the container does not dispose it.
                dummyForm.ShowDialog(delphiMainWindow);
                // The unit form stays registered until CloseDialog; only the container is released.
                dummyForm.Controls.Remove(unitForm);
                dummyForm.Dispose();
            }
        }

        /// <summary>
        /// Copies a unit by loading it on one worker thread and then saving it on another, while
        /// this thread polls the completion flags and pumps messages. It returns only after both
        /// phases, or after a failed load, and raises CloseTransferProgress on both paths. Unlike
        /// the dialog entry points, it opens no connection and adds no refresh handler.
        /// </summary>
        public void TransferUnit(String projectName, String networkAddress, String unitAddress, bool databaseUnit, string connectionAddress, string portNumber)
        {
            // Progress is shown as two phases that share one bar. Load progress is scaled by
            // currentPart, then save progress is scaled by nextPart and offset by startValue.
            // Example for a database unit: load at 100 shows 15, save at 50 shows 50*0.85+15 = 57.
            // For a non-database unit, load at 100 shows 85 and save at 100 shows 100.
            var startValue = databaseUnit ? 15 : 85; //start from 15% for initial labels, 85% for initial DLTs
            var currentPart = databaseUnit ? .15F : .85F;  //currently 15% for initial labels, 85% for initial DLTs
            var nextPart = databaseUnit ? .85F : .15F; //next 85% for saving labels, 15% for saving DLTs (for further saving)
            var lastVal = 0;

            // Both flags are reset before the threads start, so the loops below cannot see a true
            // left over from an earlier transfer.
            unitLoadCompleted = false;
            unitSaveCompleted = false;
            var newcbNetwork = GetNetwork(projectName, networkAddress);
            #region setup
            // Refresh is false because this method never subscribes the refresh handler. Any
            // refresh handler an earlier dialog added to the cached network stays attached.
            RemoveNetworkHandlers(newcbNetwork, false, true);
            newcbNetwork.addApplicationEvent += FrmKeyUnitAddApplicationDialogRequest;
            newcbNetwork.editApplicationEvent += FrmKeyUnitEditApplicationDialogRequest;
            newcbNetwork.addGroupEvent += FrmKeyUnitAddGroupDialogRequest;
            newcbNetwork.editGroupEvent += FrmKeyUnitEditGroupDialogRequest;
            newcbNetwork.addLevelEvent += FrmKeyUnitAddLevelDialogRequest;
            newcbNetwork.editLevelEvent += FrmKeyUnitEditLevelDialogRequest;
            newcbNetwork.SetDefaultLanguage += FrmKeyUnitSetDefaultLanguageRequest;
            newcbNetwork.AddLanguage += FrmKeyUnitAddLanguageRequest;
            newcbNetwork.dynamicLabelDialogRequest += FrmKeyUnitDynamiclabelDialogRequest;
            newcbNetwork.dynamicLabelDialogHiddenRequest += FrmKeyUnitDynamiclabelHiddenDialogRequest;
            newcbNetwork.dynamicLabelDialogWithoutTextRequest += FrmKeyUnitDynamiclabelDialogWithoutTextRequest;  
            newcbNetwork.showHelp += FrmKeyUnitShowHelpRequest;
            // The unit is built on the cached network, so the request handlers above apply to
            // anything it raises during load and save.
            unitForTransfer = new EDLTUnit(projectName, networkAddress, unitAddress, string.Empty, databaseUnit, newcbNetwork, null);
            
            var loadThread = new Thread(LoadUnitThreadForTransfer) { Name = "Load Unit Thread for Transfer" };
            loadThread.Start();

            // LoadUnitThreadForTransfer sets the flag after its try/catch, so the loop ends
            // whether the load succeeds, fails or throws. That includes the time a user takes to
            // dismiss its error box.
            while (!unitLoadCompleted)
            {

                Thread.Sleep(100);
                // lastVal only ever goes up, so the bar never steps back. The cast truncates: a
                // load progress of 47 on a database unit gives 47*0.15 = 7.05, shown as 7.
                if (lastVal < (int)(unitForTransfer.LoadSaveProgress.Progress * currentPart))
                {
                    lastVal = (int)(unitForTransfer.LoadSaveProgress.Progress * currentPart);
                }
                ShowTransferProgress(lastVal.ToString(CultureInfo.InvariantCulture), string.Empty);
                // DoEvents processes pending window messages on this thread during the wait, so
                // the host's windows keep repainting. Calls into this factory that arrive as
                // messages can also run before the transfer returns.
                Application.DoEvents();
            }
            #endregion

            #region save
            // Read after the load thread has finished. A failed load skips the save phase and goes
            // straight to CloseTransferProgress.
            if (unitForTransfer.LoadSucceeded)
            {
                // Cleared before the save thread starts, so the message stays empty until that
                // thread reaches the DLT label step.
                isSavingUnit = false;
                var saveThread = new Thread(SaveUnitThreadForTransfer) { Name = "Save Unit Thread for Transfer" };
                saveThread.Start();
                // The shared progress is set back to zero so the save phase is scaled from 0
                // rather than from the load's final value. With lastVal at 15 for a database unit,
                // a save progress of 0 gives 0*0.85+15 = 15, so the bar holds until the save
                // moves.
                unitForTransfer.LoadSaveProgress.Progress = 0;
                while (!unitSaveCompleted)
                {
                    // This loop polls once a second, while the load loop polls every 100 ms.
                    Thread.Sleep(1000);
                    if (lastVal < (int)(unitForTransfer.LoadSaveProgress.Progress * nextPart) + startValue)
                    {
                        lastVal = (int)(unitForTransfer.LoadSaveProgress.Progress * nextPart) + startValue;
                    }
                    var message = isSavingUnit ? "Saving DLT Labels" : string.Empty;
                    ShowTransferProgress(lastVal.ToString(CultureInfo.InvariantCulture), message);
                    Application.DoEvents();
                }

            }
            #endregion
            CloseTransferProgress();
        }

        /// <summary>
        /// Does nothing unless some network's RefreshData is subscribed. The event is raised
        /// synchronously, so each subscribed network refreshes in turn on this thread between the
        /// two cursor changes.
        /// </summary>
        public void UpdateDatabase()
        {
            if (NetworkRefreshEvent != null)
            {
                foreach (var unitForm in UnitForms)
                {
                    unitForm.Cursor = Cursors.WaitCursor;
                }

                NetworkRefreshEvent();

                foreach (var unitForm in UnitForms)
                {
                    unitForm.Cursor = Cursors.Default;
                }

            }
        }

        /// <summary>
        /// This is aready on the main thread
        /// </summary>
        private void DialogFormClosed(object sender, FormClosedEventArgs e)
        {
            // The form can fire two closed events when the Dialog Crashes... don't redo this if we are already here..
            if (lockDialogClose) return;
            lockDialogClose = true;

            // The host is told first. Error paths pass a null sender, so for them this
            // notification is the only effect.
            FireFormClosedEvent();
            if (sender != null && sender is FrmBaseUnit)
            {
                var unitForm = sender as FrmBaseUnit;
                // Captions are added from the form's Text in frmKeyUnit_unitLoadReady but removed
                // here by UnitCaption, so a caption is removed only when those two strings are
                // equal. Remove takes off one occurrence. The form itself stays in UnitForms.
                if (OpenedUnitCaptions.Contains(unitForm.UnitCaption)) OpenedUnitCaptions.Remove(unitForm.UnitCaption);
            }

            lockDialogClose = false;
        }

        /// <summary>
        /// Returns the first listed form, or null when none is listed. SaveUnit,
        /// SaveUnitForGlobalProgramming, ShowUnitDialogByFormText and CloseDialog all act on this
        /// form.
        /// </summary>
        private FrmBaseUnit FindForm()
        {
            FrmBaseUnit unitForm = null;
            if (UnitForms.Count > 0)
            {
                unitForm = UnitForms[0];
            }
            return unitForm;
        }

        private FrmBaseUnit FindForm(String unitID)
        {
            // Matches on the form's Text, its window caption. When nothing matches, the first form
            // is returned instead: with forms titled "A" and "B", the id "C" returns "A". Null
            // comes back only when the list is empty.
            var foundForm = UnitForms.FirstOrDefault(unitForm => unitForm.Text == unitID);
            if (foundForm == null && UnitForms.Count > 0)
            {
                foundForm = UnitForms[0];
            }
            return foundForm;
        }

        private void FireFormClosedEvent()
        {
            if (FormClosedEvent != null)
            {
                try
                {
                    FormClosedEvent();
                }
                catch (Exception ex)
                {
                    Log.LogException(ex);
                }
            }
        }

        #region Events

        /// <summary>
        /// Both outputs start empty, so the form gets two empty strings when no host handler is
        /// attached or when the handler throws before writing them.
        /// </summary>
        private void FrmKeyUnitScanBarCodeDialogRequest(out string barcode, out string serial)
        {
            barcode = String.Empty;
            serial = String.Empty;
            if (ScanBarcodeEvent != null)
            {
                try
                {
                    ScanBarcodeEvent(out barcode, out serial);
                }
                catch (Exception ex)
                {
                    Log.LogException(ex);
                    WinUtil.FindAndMoveMsgBox("Error opening Barcode Scanner");
                    MessageBox.Show("There was a problem opening the Barcode Scan Dialog, plase try again", "Error opening Barcode Scanner", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void FrmKeyUnitAddApplicationDialogRequest(string app, out string newApp)
        {
            // Stays null when no host handler is attached or when the handler throws before
            // assigning it. The group and level handlers below follow the same rule.
            newApp = null;
            if (AddSharpApplicationEvent != null)
            {
                try
                {
                    AddSharpApplicationEvent(app, out newApp);
                }
                 catch (Exception e)
                {
                    Log.LogException(e);
                    WinUtil.FindAndMoveMsgBox("Fatal Error");
                    MessageBox.Show(string.Format("Error Triggering Add Application Event{0}{1}", Environment.NewLine, e.Message), "Fatal Error");
                }
            }
        }

        private void FrmKeyUnitAddGroupDialogRequest(string application, string group, out string newGroup)
        {
            newGroup = null;
            if (AddSharpGroupEvent != null)
            {
                try
                {
                    AddSharpGroupEvent(application, group, out newGroup);
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    WinUtil.FindAndMoveMsgBox("Fatal Error");
                    MessageBox.Show("Error Triggering Add Group Event \n" + e.Message, "Fatal Error");
                }
            }
        }

        private void FrmKeyUnitAddLevelDialogRequest(string application, string group, string level, out string newLevel)
        {
            newLevel = null;

            if (AddSharpLevelEvent != null)
            {
                try
                {
                    AddSharpLevelEvent(application, group, level, out newLevel);
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    WinUtil.FindAndMoveMsgBox("Fatal Error");
                    MessageBox.Show("Error Triggering Add Level Event \n" + e.Message, "Fatal Error");
                }
            }
        }

        private void FrmKeyUnitDynamiclabelDialogRequest(string application, string group, string level, string flavourID, string LanguageID)
        {
            // An exception from the host's handler is logged and reported in a box, so the network
            // that raised the request sees a normal return.
            if (DynamicLabels != null)
            {
                try
                {
                    try
                    { DynamicLabels(application, group, level, flavourID, LanguageID); }
                    catch (StackOverflowException ex)
                    {
                        Log.LogException(ex);
                        MessageBox.Show("statck overflow exception", "Error opening label editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    MessageBox.Show("There was a problem opening the Label Editor, plase try again", "Error opening label editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void FrmKeyUnitDynamiclabelHiddenDialogRequest(string application, string group, string level, string flavourID, string LanguageID)
        {
            if (DynamicLabelsHidden != null)
            {
                try
                {
                    try
                    { DynamicLabelsHidden(application, group, level, flavourID, LanguageID); }
                    catch (StackOverflowException ex)
                    {
                        Log.LogException(ex);
                        MessageBox.Show("statck overflow exception", "Error opening hidden label editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    MessageBox.Show("There was a problem opening the hidden Label Editor, plase try again", "Error opening label editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        private void FrmKeyUnitDynamiclabelDialogWithoutTextRequest(string application, string group, string flavourID, string LanguageID)
        {
            if (DynamicLabelsWithoutText != null)
            {
                try
                {
                    // Same as the label request above, but without a level.
                    DynamicLabelsWithoutText(application, group, flavourID, LanguageID);
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    MessageBox.Show("There was a problem opening the Label Editor, plase try again", "Error opening label editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void FrmKeyUnitEditApplicationDialogRequest(string application)
        {
            if (EditSharpApplicationEvent != null)
            {
                try
                {
                    EditSharpApplicationEvent(application);
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    MessageBox.Show("Error Triggering Edit Application Event \n" + e.Message);
                }
            }
        }

        private void FrmKeyUnitEditGroupDialogRequest(string application, string group)
        {
            if (EditSharpGroupEvent != null)
            {
                try
                {
                    EditSharpGroupEvent(application, group);
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    MessageBox.Show("Error Triggering Edit Group Event \n" + e.Message);
                }
            }
        }

        private void FrmKeyUnitEditLevelDialogRequest(string application, string group, string level)
        {
            if (EditSharpLevelEvent != null)
            {
                try
                {
                    EditSharpLevelEvent(application, group, level);
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    MessageBox.Show("There was a problem opening the Level Editor, plase try again", "Error opening level editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void FrmKeyUnitSaveUnitDialogRequest(bool saveUnitMessage)
        {
            if (FormSaveUnitEvent != null)
            {
                try
                {
                    // The form's flag is passed to the host unchanged.
                    FormSaveUnitEvent(saveUnitMessage);
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    MessageBox.Show(string.Format("Error Triggering Form Saved Event{0}{1}", Environment.NewLine, e.Message));
                }
            }
        }

        /// <summary>
        /// Runs when a form created by CreateUnitDialog finishes loading. Everything here depends
        /// on a host subscriber to FormUnitLoadedReady: without one, the form is never shown,
        /// reparented or wired. The handle argument is only passed on to the host. The form acted
        /// on is always UnitForms[0].
        /// </summary>
        private void frmKeyUnit_unitLoadReady(IntPtr unitFormHandle)
        {
            if (FormUnitLoadedReady != null)
            {
                try
                {
                    var unitForm = UnitForms[0];

                    if (unitForm.Disposing | unitForm.IsDisposed)
                    {
                        try
                        {
                            // A form that went away during the load still gets its progress form
                            // closed. Any exception from that is ignored, because only the host
                            // report below still matters.
                            unitForm.CloseProgressForm(false);
                        }
                        catch { }
                        // The host receives -100 in place of the form's handle in this case.
                        unitFormHandle = (IntPtr)(-100);
                    }
                    else
                    {
                        // Recorded by Text here; DialogFormClosed removes by UnitCaption.
                        OpenedUnitCaptions.Add(unitForm.Text);
                        // DelphiHandle holds the hwnd of the most recent CreateUnitDialog call, so
                        // every loaded form is reparented into that window.
                        SetParent(unitForm.Handle, DelphiHandle);
                        // These subscriptions are made only after a successful load, so a form
                        // that fails to load never raises save, barcode or close requests to this
                        // factory.
                        unitForm.FormClosed += DialogFormClosed;
                        unitForm.saveUnitDialogRequest += FrmKeyUnitSaveUnitDialogRequest;
                        unitForm.scanBarCodeDialogRequest += FrmKeyUnitScanBarCodeDialogRequest;
                        unitForm.BringToFrontRequest += frmKeyUnit_BringToFrontRequest;
                        unitForm.ExceptionNotification += frmKeyUnit_ExceptionNotification;

                        // Shown before the progress form is closed and drawing resumes. The host
                        // is told last, once the form is visible.
                        unitForm.Show();
                        unitForm.CloseProgressForm(false);
                        Cursor.Current = Cursors.Default;

                        unitForm.ResumeDrawing();
                    }
                    // Reached on both branches, so the host hears of every load that completes
                    // while it is subscribed.
                    FormUnitLoadedReady(unitFormHandle);
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                }
            }
        }
        

        private void FrmKeyUnitShowHelpRequest(string helpID)
        {
            if (ShowHelp != null)
            {
                try
                {
                    // The help id from the network is passed through unchanged.
                    ShowHelp(helpID);
                }
                catch (Exception ex)
                {
                    Log.LogException(ex);
                    MessageBox.Show("Error Triggering Show Help Event \n" + ex.Message);
                }
            }
        }

        private void frmKeyUnit_BringToFrontRequest(string oid)
        {
            if (BringToFrontEvent != null)
            {
                try
                {
                    // The id given by the form is passed to the host. Raising the form here does
                    // not go through this factory's BringToFront.
                    BringToFrontEvent(oid);
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    MessageBox.Show("Error Bringing Form To Front \n" + e.Message);
                }
            }
        }

        /// <summary>
        /// Public, unlike the other handlers. It passes a unit form's report text to the host
        /// through the same event HandleException uses.
        /// </summary>
        public void frmKeyUnit_ExceptionNotification(string stacktrace)
        {
            if (ExceptionNotification != null)
            {
                try
                {
                    ExceptionNotification(stacktrace);
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    MessageBox.Show("Failed to trigger an exception report from SharpContainer!\n" + e.Message);
                }
            }
        }

        private void FrmKeyUnitSetDefaultLanguageRequest(string languageId)
        {
            if (SetDefaultLanguage != null)
            {
                try
                {
                    // The language id from the network is passed to the host unchanged.
                    SetDefaultLanguage(languageId);
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    MessageBox.Show("Error Triggering Set Default Language Event " + e.Message);
                }
            }
        }

        private void FrmKeyUnitAddLanguageRequest(out string result)
        {
            // Stays null when no host handler is attached or when the handler throws before
            // assigning it.
            result = null;
            if (AddLanguage != null)
            {
                try
                {
                    AddLanguage(out result);
                }
                 catch (Exception e)
                {
                    Log.LogException(e);
                    WinUtil.FindAndMoveMsgBox("Fatal Error");
                    MessageBox.Show("Error Triggering Add Language Event \n" + e.Message, "Fatal Error");
                }
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// One network is cached per network address, and the project name of a cached network is
        /// not compared. A dialog call that reuses a cached network first takes off the handlers
        /// it adds (RemoveNetworkHandlers), so the network raises each host event once.
        /// </summary>
        private CBusNetwork GetNetwork(string strProject, string strNetworkAddress, bool bIncludeImages = true)
        {
            // Linear search that returns the first network whose address string equals the
            // argument. The comparison is ordinal, so "254" and " 254" are different keys.
            // bIncludeImages matters only when a new network is built; a cached network keeps the
            // setting it was created with.
            foreach (var cbNetwork in loadedCBusNetworks)
                if (cbNetwork.NetworkAddress == strNetworkAddress) return cbNetwork;

            var newcbNetwork = new CBusNetwork(strProject, strNetworkAddress, bIncludeImages);
            loadedCBusNetworks.Add(newcbNetwork);
            return newcbNetwork;
        }

        /// <summary>
        /// Takes this factory's handlers off a network: the refresh handler when asked, the label,
        /// language and help requests, and the add/edit requests of the unit dialogs when asked.
        /// </summary>
        private void RemoveNetworkHandlers(CBusNetwork cbNetwork, bool refresh, bool unitRequests)
        {
            if (refresh)
                NetworkRefreshEvent -= cbNetwork.RefreshData;
            cbNetwork.SetDefaultLanguage -= FrmKeyUnitSetDefaultLanguageRequest;
            cbNetwork.AddLanguage -= FrmKeyUnitAddLanguageRequest;
            cbNetwork.dynamicLabelDialogRequest -= FrmKeyUnitDynamiclabelDialogRequest;
            cbNetwork.dynamicLabelDialogHiddenRequest -= FrmKeyUnitDynamiclabelHiddenDialogRequest;
            cbNetwork.dynamicLabelDialogWithoutTextRequest -= FrmKeyUnitDynamiclabelDialogWithoutTextRequest;
            cbNetwork.showHelp -= FrmKeyUnitShowHelpRequest;
            // Label dialogs pass false, so the add and edit requests of unit dialogs stay as they
            // were.
            if (!unitRequests) return;
            cbNetwork.addApplicationEvent -= FrmKeyUnitAddApplicationDialogRequest;
            cbNetwork.editApplicationEvent -= FrmKeyUnitEditApplicationDialogRequest;
            cbNetwork.addGroupEvent -= FrmKeyUnitAddGroupDialogRequest;
            cbNetwork.editGroupEvent -= FrmKeyUnitEditGroupDialogRequest;
            cbNetwork.addLevelEvent -= FrmKeyUnitAddLevelDialogRequest;
            cbNetwork.editLevelEvent -= FrmKeyUnitEditLevelDialogRequest;
        }

        /// <summary>
        /// Runs on a worker thread. Its error boxes are shown on that thread and block it until
        /// dismissed, while TransferUnit keeps polling. The completion flag is set after the
        /// try/catch, so it is set on success, on a failed load and on an exception.
        /// </summary>
        private void LoadUnitThreadForTransfer()
        {
            try
            {
                unitForTransfer.LoadUnit();

                if (!unitForTransfer.LoadSucceeded)
                {
                    WinUtil.FindAndMoveMsgBox("Load from Unit Failed");
                    MessageBox.Show("An error happened when loading from the source unit, please check the communication then try again.", "Load from Unit Failed",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                WinUtil.FindAndMoveMsgBox("Load from Unit Failed");
                MessageBox.Show("An error happened when loading from the source unit, please check the communication then try again.", "Load from Unit Failed",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            unitLoadCompleted = true;
        }

        /// <summary>
        /// Runs on a worker thread after a successful load. For an eDLT unit it first compares the
        /// unit's firmware version with the built-in one and may warn; the warning does not stop
        /// the save. It then saves the unit and, for database units, the DLT labels and the default
        /// language.
        /// </summary>
        private void SaveUnitThreadForTransfer()
        {
            try
            {

                //check for critical firmware update
                var edltUnit = unitForTransfer as EDLTUnit;
                if (edltUnit != null)
                {
                    var firmwareVersion = edltUnit.GetParameterFromCGate("FirmwareVersion", true);
                    // Split on '.' gives "2.1.0" three parts, which parse to 2, 1 and 0. "2.1" has
                    // no third part, so sub stays 99 and the comparison below is skipped.
                    var ver = firmwareVersion.Split('.');

                    // Each part starts at 99 so the check below can tell it was never read. A part
                    // that fails to parse is set back to 99, so "1.x.2" skips the check below.
                    int major = 99, minor = 99, sub = 99;

                    // int.TryParse writes 0 when it fails, which is why each failing part has to
                    // be set back to 99 explicitly.
                    if (ver.Count() > 0 && !int.TryParse(ver[0], out major)) { major = 99; }
                    if (ver.Count() > 1 && !int.TryParse(ver[1], out minor)) { minor = 99; }
                    if (ver.Count() > 2 && !int.TryParse(ver[2], out sub)) { sub = 99; }

                    //check to see if there are major issues with this fw build
                    if (major != 99 && minor != 99 && sub != 99) //have to have a valid fw version to do this check...
                    {
                        var buildinVer = ALRELORFwUpdate.BuildInFwVer;

                        // With built-in "2.3.0" and unit 2.2.9, the major parts are equal and 3 >
                        // 2, so the warning is shown.
                        if (NewerBuildInFw(buildinVer, major, minor, sub))
                        {
                            //update available
                            WinUtil.FindAndMoveMsgBox("Critical Update Available");
                            MessageBox.Show(
                                "The eDLT unit you are accessing (Unit Address: " + edltUnit.AddressAsInt +
                                ") is using outdated firmware(version " + major + "." + minor + "." + sub + ")." +
                                Environment.NewLine + Environment.NewLine + "It is highly recommended you update this unit using the Toolkit build-in firmware(Version" +
                                buildinVer + ")." + Environment.NewLine + Environment.NewLine + "The firmware updater is accessed through 'tools' menu in the C-Bus Toolkit menu bar.",
                                "Critical Update Available", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                }

                // The flags are passed as they stand. A false result shows the failure box and
                // skips the label step.
                if (!unitForTransfer.SaveUnit(true, true, false))
                {
                    WinUtil.FindAndMoveMsgBox("Save to Unit Failed");
                    MessageBox.Show("An error happened when saving to the destination unit, please check the communication then try again.", "Save to Unit Failed",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else //if the save is okay and it is a eDLT unit, save labels
                    if (unitForTransfer.DatabaseUnit)
                    {
                        // Pauses half a second between the unit save and the DLT label save.
                        // Setting isSavingUnit switches the progress message that TransferUnit
                        // shows.
                        Thread.Sleep(500);
                        isSavingUnit = true;
                        unitForTransfer.SaveDlt(true);
                        // Runs only after SaveDlt returns without throwing.
                        unitForTransfer.Network.SendSetDefaultLanguageCommand();
                    }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                WinUtil.FindAndMoveMsgBox("Save to Unit Failed");
                MessageBox.Show("An error happened when saving to the destination unit, please check the communication then try again.", "Save to Unit Failed",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Set after the try/catch and after any message box is dismissed, so TransferUnit's
            // save loop always ends once this method returns.
            unitSaveCompleted = true;
        }

        /// <summary>
        /// Compares two dotted versions part by part, most significant first. Built-in "2.2.9"
        /// against unit 2.2.9 is false, and "3.0.0" against 2.9.9 is true. buildinVer needs numeric
        /// parts, and a third one whenever the first two match; otherwise Convert or indexing
        /// throws into the caller's catch, which reports a failed save.
        /// </summary>
        private bool NewerBuildInFw(string buildinVer, int major, int minor, int sub)
        {
            var Build = buildinVer.Split('.');
            if (Convert.ToInt16(Build[0]) > major) return true;
            if (Convert.ToInt16(Build[0]) == major && Convert.ToInt16(Build[1]) > minor) return true;
            if (Convert.ToInt16(Build[0]) == major && Convert.ToInt16(Build[1]) == minor && Convert.ToInt16(Build[2]) > sub) return true;

            return false;
        }

        public void TriggerCSharpException()
        {
            // Throws on every call, so the exception goes back to whichever caller invoked this
            // method.
            throw new TestException();
        }

        public class TestException : Exception
        {
            /// <summary>
            /// Adds no message of its own, so the base Exception supplies its default message.
            /// </summary>
            public TestException() : base() { }
        }
        #endregion

    }
}
