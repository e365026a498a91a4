/*
 * Hosts a DevExpress PDF viewer that shows a decrypted PDF and enforces the limits of its
 * PayloadModel on printing, saving and copying. ViewPDF is the entry point. It wires the viewer
 * events and takes the starting print count as the larger of the local and server counts. It then
 * opens the document and blocks in ShowDialog until the window closes, after which it closes the
 * document and may delete the file's folder. The print handler checks the printer and the
 * remaining allowance on every page; after the last page it re-encrypts the file and logs the job,
 * and any failure kills the process.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using iTextSharp.text.pdf;
using DevExpress.Pdf;
using PdfRectangle = DevExpress.Pdf.PdfRectangle;
using DevExpress.Xpf.PdfViewer;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Timers;
using System.Security.Principal;
using PDFDRM;
using BrideZo_DRM_Viewer.Properties;
using System.Windows.Interop;
using System.Management;
using System.Collections.Generic;
using AutoUpdaterDotNET;
using System.Windows.Controls;
using System.Printing;
using System.Linq;

namespace BrideZo_DRM_Viewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null means a plain PDF with no rules, so the quota, save and deauthorize logic is
        /// skipped; after the last printed page it is replaced by PDFViewer.payload.
        /// </summary>
        PayloadModel payload;
        string PDFFile;
        /// <summary>
        /// Encrypted file the document came from; ProtectPDF rewrites it with the updated payload
        /// after each completed print job.
        /// </summary>
        string PDFeFile;
        bool PrintStarted;
        bool IsPrinting;
        bool PrintEnding;
        /// <summary>
        /// Password from the prompt, kept so IsPrintingAllowed can reopen the file with iTextSharp.
        /// </summary>
        SecureString DocumentPassword;
        System.Timers.Timer UpdateChecker;
        /// <summary>
        /// Seeded in ViewPDF, raised by the copies of each completed job, and compared with
        /// MaxPrintsAllowed in the print handler and in DocumentLoaded.
        /// </summary>
        int TotalTimesPrinted = 0;
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint SetWindowDisplayAffinity(IntPtr hwnd, uint dwAffinity);

        public MainWindow()
        {
            InitializeComponent();
            DevExpress.Xpf.Core.ThemeManager.SetThemeName(PDFViewer, "Office2019Black");
            PDFViewer.DocumentClosing += PDFViewer_DocumentClosing;
            PDFViewer.PopupMenuShowing += PDFViewer_PopupMenuShowing;
            PDFViewer.PrintPage += PDFViewer_PrintPage;
            this.Closing += MainWindow_Closing;
           
            
            // AutoReset is false, so the check runs once, 5000 ms after construction, on a
            // thread-pool thread; the handler goes through the Dispatcher for any UI work.
            UpdateChecker = new System.Timers.Timer();
            UpdateChecker.AutoReset = false;
            UpdateChecker.Interval = 5000;
            UpdateChecker.Elapsed += UpdateChecker_Elapsed;
            UpdateChecker.Start();
            this.Loaded += Window_Loaded;
        }

        /// <summary>
        /// The window handle exists only once the window is loaded, so affinity value 1 and the
        /// process watcher are set here. Any exception is swallowed and the window stays open
        /// without them.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var helper = new WindowInteropHelper(this);
                var handle = helper.Handle;
                SetWindowDisplayAffinity(handle, 1);
                SetupLaunchDetection();

            }catch(Exception ex)
            {
               
            }
        }

        /// <summary>
        /// Subscribes to WMI process-start events for the whole machine; each event triggers a scan
        /// in ProcessProcesses. If Start throws, the exception reaches Window_Loaded's catch and
        /// detection stays off.
        /// </summary>
        void SetupLaunchDetection()
        {
            ManagementEventWatcher w = null;

            try
            {
                WqlEventQuery q = new WqlEventQuery();
                q.EventClassName = "Win32_ProcessStartTrace";
                w = new ManagementEventWatcher(q);

                w.EventArrived += new EventArrivedEventHandler(W_EventArrived);



                w.Start();
            }
            finally
            {
               
            }
           
        }

        private void W_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // The handler runs on a WMI thread; the scan moves to the thread pool so the callback
            // returns at once.
            Task.Run(() => ProcessProcesses());
        }
        /// <summary>
        /// Checks the listed names on every process start, whatever process raised the event. Close
        /// is marshalled to the UI thread, and with both tools running it is invoked twice.
        /// </summary>
        void ProcessProcesses()
        {
            var blacklisted = new List<string> { "SnippingTool", "ScreenSketch" };

            blacklisted.ForEach(p =>
            {
                var processes = Process.GetProcessesByName(p);
                if (processes != null && processes.Length > 0)
                {
                    this.Dispatcher.Invoke(() => this.Close());
                }
            });
        }
        /// <summary>
        /// Searches local and shared queues on the servers named after the user's domain and the
        /// machine. A queue matches by case-insensitive name, or when its description contains
        /// printerName. That match counts as a PDF printer when its description contains "pdf".
        /// Example: "Office" matching a queue described "Office PDF Writer" returns true.
        /// </summary>
        bool IsPDFPrinter(string printerName)
        {
            var printServerQueueTypes = new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Shared };
            var hostNames = new List<string> { @"\\" + Environment.UserDomainName, @"\\" + Environment.MachineName };

            foreach (var hostName in hostNames)
            {
                var printServer = new PrintServer(hostName, PrintSystemDesiredAccess.EnumerateServer);
                var printQueues = printServer.GetPrintQueues();

                foreach (var printQueue in printQueues)
                {
                    if (string.Compare(printQueue.Name, printerName, true) == 0 | printQueue.Description.ToLower().Contains(printerName.ToLower()))
                    {
                        if (printQueue.Description.ToLower().Contains("pdf"))
                            return true;
                    }
                        
                }
            }

            return false;
        }
        /// <summary>
        /// Raised per printed page. Printer checks run first, then quota checks, and only on the
        /// last page the writes. Throwing is the only way this handler stops a job, and the catch
        /// then ends the process.
        /// </summary>
        private void PDFViewer_PrintPage(DependencyObject d, PdfPrintPageEventArgs e)
        {
            try
            {
                var BlacklistedPrinters = new List<string> { "Microsoft XPS Document Writer" };
                // Either the PrintToFile flag or a non-empty output file name counts as printing
                // to a file.
                if (e.PageSettings.PrinterSettings.PrintToFile || !string.IsNullOrEmpty(e.PageSettings.PrinterSettings.PrintFileName))
                {
                    throw new Exception("Printing to file is not allowed");
                }
                // Cheap name test first: any printer name containing "pdf" or "onenote", in any
                // case, is refused before the print-server lookup.
                if (e.PageSettings.PrinterSettings.PrinterName.ToLower().Contains("pdf") | e.PageSettings.PrinterSettings.PrinterName.ToLower().Contains("onenote"))
                {
                    throw new Exception("Printing to PDF is not allowed");
                }
                if (IsPDFPrinter(e.PageSettings.PrinterSettings.PrinterName))
                {
                    throw new Exception("Printing to PDF is not allowed");
                }
                // Exact case-insensitive match; an exception thrown inside the ForEach lambda
                // reaches the catch below.
                BlacklistedPrinters.ForEach(ip =>
                {
                    if (string.Compare(e.PageSettings.PrinterSettings.PrinterName.ToLower(), ip, true) == 0)
                    {
                        throw new Exception("Printing to PDF is not allowed");
                    }
                });

                // Each copy counts as one print against the limit, however many pages the document
                // has.
                var copies = e.PageSettings.PrinterSettings.Copies;

                // Only payload documents have a quota, and one without ExtendedProp is refused
                // outright. Example: MaxPrintsAllowed 5, TotalTimesPrinted 3 and 3 copies gives 6
                // > 5, so the job is refused.
                if(payload != null)
                {
                    if (payload.ExtendedProp == null)
                    {
                        throw new Exception("Printing is not allowed");
                    }
                    if (TotalTimesPrinted > payload.ExtendedProp?.MaxPrintsAllowed)
                    {
                        throw new Exception("You have exceeded the number of prints allowed for this document");
                    }
                    if ((TotalTimesPrinted + copies) > payload.ExtendedProp?.MaxPrintsAllowed)
                    {
                        throw new Exception("You have exceeded the number of prints allowed for this document");
                    }
                }
               
                
                // HasMorePages is false only on the last page, so the count is written once per
                // job. A 10-page job with 2 copies adds 2, not 20.
                if (payload != null && !e.HasMorePages)
                {
                    //before this last page we update the print status in the database, we are sure the print was succesful
                    //now we can update our local payload and save to db
                    payload = PDFViewer.payload;
                    payload.ExtendedProp.PrintCount += copies;
                    PayLoadController pl = new PayLoadController();
                    PrintValidationController pu = new PrintValidationController();

                    //first we protect and save, becaus may fail if destination is not writable
                    pl.ProtectPDF(this.PDFFile, payload, PDFeFile);

                    // A failed server log throws into the catch and kills the process, so
                    // TotalTimesPrinted is not raised even though the file was already rewritten.
                    if (!pu.LogPrintJob(copies, payload.Identifier))
                    {
                        throw new Exception("Failed to update document print status and count.");

                    }
                    TotalTimesPrinted += copies;

                    // Reaching the limit exactly, as in 5 of 5, disables both the toolbar button
                    // and the viewer's own print command.
                    if (TotalTimesPrinted >= payload.ExtendedProp?.MaxPrintsAllowed)
                    {
                        //no more printing
                        btnPrint.IsEnabled = false;
                        PDFViewer.CanPrint  = false;
                    }

                   
                }
                
               

            }
            catch (Exception ex)
            {
                // This path covers the deliberate refusals too. Kill ends the process without
                // running window closing handlers, so no save prompt appears.
                MessageBox.Show(ex.Message + ".\r\n\r\nThe application will now terminate to prevent unauthorized printing", "PDFe Reader", MessageBoxButton.OK, MessageBoxImage.Error);

                //kill myself
                var currProcess = Process.GetCurrentProcess();
                currProcess.Kill();

            }

        }

        private void PDFViewer_PopupMenuShowing(DependencyObject d, PopupMenuShowingEventArgs e)
        {
            // Cancels every context menu the viewer would show.
            e.Cancel = true;
        }

        /// <summary>
        /// Runs once on a timer thread. When AutoUpdater starts without throwing, the method
        /// returns. Only an exception from it leads to Utility.isUpdateAvailable, which yields a
        /// flag and a build number for the prompt.
        /// </summary>
        async void UpdateChecker_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The build number gets ".0.0" appended before it is parsed as a Version.
                AutoUpdater.InstalledVersion = new Version(Utility.GetBuildNumber() + ".0.0");
                AutoUpdater.Start("https://download.bridezo.example/readerversion.xml");
                return;
            }
            catch (Exception ex)
            {

            }

            var util = new Utility();
            var result = await util.isUpdateAvailable();
            
            if (result.Item1)
            {
                // The prompt must run on the UI thread; a failure to launch the configured
                // UpdateLink is ignored.
                this.Dispatcher.Invoke(() =>
                {
                    var dlgResult = System.Windows.Forms.MessageBox.Show(string.Format("A new version of the PDF Reader (Build #{0}) is now available. Download now?", result.Item2), "BrideZo", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                    if (dlgResult == System.Windows.Forms.DialogResult.Yes)
                    {
                        try {
                            System.Diagnostics.Process.Start(Properties.Settings.Default.UpdateLink);
                        }
                        catch (Exception)
                        {

                        }
                    }
                });
            }
        }


        /// <summary>
        /// Copies the secure string to unmanaged memory to read it. The finally block zeroes and
        /// frees that memory even if reading throws, but the returned string stays in managed
        /// memory.
        /// </summary>
        string SecureStringToString(SecureString value)
        {
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }
        /// <summary>
        /// Prompts only when a document is open and modified; closing is never cancelled here,
        /// whatever the answer.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (PDFViewer.Document == null)
                return;

            if (PDFViewer.Document.IsDocumentModified)
            {
                //PROMPT FIRST, this has prob to slash crash is called from elsewhere
                var result = System.Windows.Forms.MessageBox.Show("Would you like to save your changes?", "BrideZo", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    // With a payload that allows Save As, this opens the encrypted Save As dialog
                    // rather than saving in place.
                    this.btnSave_ItemClick(null, null);

                }
            }
        }
        /// <summary>
        /// Answers the viewer's own closing prompt with Cancel and marks the event handled, so the
        /// viewer does not ask the user itself. Deauthorize is disabled because no document
        /// remains.
        /// </summary>
        void PDFViewer_DocumentClosing(DependencyObject d, DocumentClosingEventArgs e)
        {
            e.SaveDialogResult = MessageBoxResult.Cancel;
            e.Handled = true;
            btnDeauthorize.IsEnabled = false;
        }

        /// <summary>
        /// Reopens the file with the remembered password, or an empty one, as ASCII bytes. Printing
        /// needs both the PDF's own permission and PdfeCanPrint.
        /// </summary>
        bool IsPrintingAllowed(string PDFFile, bool PdfeCanPrint)
        {
            var pass = "";
            if (DocumentPassword != null)
            {
               pass = SecureStringToString(DocumentPassword);
            }
            var passBytes = Encoding.ASCII.GetBytes(pass);

            using (PdfReader pdfReader = new PdfReader(PDFFile, passBytes))
            {
                long permissions = pdfReader.Permissions;
                // Zero permissions are treated as unrestricted, so PdfeCanPrint alone decides.
                if (permissions != 0)
                {
                    bool isPrintingAllowed = PdfEncryptor.IsPrintingAllowed(pdfReader.Permissions);
                    return (isPrintingAllowed & PdfeCanPrint);
                }
             
               return PdfeCanPrint;
            }

        }

        

        /// <summary>
        /// Must be called on the UI thread and blocks until the window closes. Each call adds the
        /// viewer handlers again.
        /// </summary>
        public void ViewPDF(string Title, string PDFFile, bool DeleteAfterView, PayloadModel model, string PDFeFile)
        {
            try
            {
                // Password
                PDFViewer.GetDocumentPassword += new GetDocumentPasswordEventHandler(PDFViewer_GetDocumentPassword);

                PDFViewer.DocumentLoaded += PDFViewer_DocumentLoaded;
                PDFViewer.KeyDown += PDFViewer_KeyDown;
                PDFViewer.KeyUp += PDFViewer_KeyUp;
                //Stop ctrl+A selection detection
                PDFViewer.PreviewKeyUp += PDFViewer_KeyUp;
                PDFViewer.PreviewKeyDown += PDFViewer_KeyDown;
                PDFViewer.CursorMode = CursorModeType.HandTool;

                // Show raises Loaded, so affinity and the process watcher are set before the
                // document opens. ShowDialog below needs the window hidden first, hence the Hide.
                this.Show();
                this.PDFeFile = PDFeFile;
                if (model != null)
                {
                    btnPrint.IsEnabled = false;
                    btnSave.IsEnabled = false;
                    
                    
                    // Taking the larger of the local and server counts means neither source can
                    // lower it. Example: local 2, server 3 and MaxPrintsAllowed 3 gives 3, so
                    // Print stays disabled. A failed server call or a null ExtendedProp also
                    // leaves it disabled.
                    if (model.AllowPrinting)
                    {
                        //0 here if first time reading the file, track locally
                        try
                        {
                            var svc = new PrintValidationController();
                            var localCount = model.ExtendedProp.PrintCount;
                            var serverCount = svc.GetTotalPrintsOnDocument(model.Identifier);
                            TotalTimesPrinted = Math.Max(serverCount, localCount);
                            if (TotalTimesPrinted < model.ExtendedProp.MaxPrintsAllowed)
                            {
                                btnPrint.IsEnabled = true;
                            }
                        }
                        catch(Exception ex)
                        {
                            btnPrint.IsEnabled = false;
                        }
                        
                    }
                }
                System.Windows.Forms.Application.DoEvents();
                
                payload = model;
                PDFViewer.payload = model;
                //we need to track locally as payload.ExtendedProp.PrintCount wont be set by the srver when using preprint files
                PDFViewer.PDFFile = PDFFile;
                PDFViewer.PDFeFile = PDFeFile;
                this.PDFFile = PDFFile;
                //used in the save as dialog

                PDFViewer.CanPrint = btnPrint.IsEnabled;
                PDFViewer.OpenDocument(PDFFile);
                // The button's state from the payload rules, or its existing state for a plain
                // PDF, is narrowed by the file's own permissions, and the viewer's CanPrint
                // follows it.
                btnPrint.IsEnabled = IsPrintingAllowed(PDFFile, btnPrint.IsEnabled);
                PDFViewer.CanPrint = btnPrint.IsEnabled;
               
                this.Title = "BrideZo Reader - " + Title;
                App.Loader.Close();
                if (model != null)
                {
                    // Deauthorize is offered only for device-locked payloads.
                    if (model.ExtendedProp != null && model.ExtendedProp.IsDeviceLocked)
                    {
                        btnDeauthorize.IsEnabled = true;
                    }
                    else
                    {
                        btnDeauthorize.IsEnabled = false;
                    }

                }

                this.Hide();
                this.ShowDialog();

                try
                {
                    //release the file here so we can delete it
                    PDFViewer.CloseDocumentCommand.Execute(null);
                    // Deletes only when the parent folder's name parses as a GUID, so files in any
                    // other folder stay. That folder is then removed recursively, and errors are
                    // ignored.
                    if (DeleteAfterView)
                    {
                        var adir = Path.GetDirectoryName(PDFFile);
                        var dir = Path.GetFileName(adir);
                        Guid g;
                        if (Guid.TryParse(dir, out g))
                        {
                            File.Delete(PDFFile);
                            var di = new DirectoryInfo(adir);
                            di.Delete(true);
                        }
                    }
                }
                catch (Exception ex)
                {
                }

            }
            catch (Exception ex)
            {
                // Any failure before the modal loop ends, including in OpenDocument, is reported
                // here and the window is not kept open by this method.
                MessageBox.Show($"The document could not be opened.{Environment.NewLine}{Environment.NewLine}{ex.Message}", "BrideZo Reader", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }

        /// <summary>
        /// Wired to both KeyUp and PreviewKeyUp. Ctrl+C puts fixed text on the clipboard in place
        /// of any copied content and warns the user. Ctrl+A selects a degenerate rectangle with all
        /// four coordinates 1 on page 1 instead of the whole document.
        /// </summary>
        private void PDFViewer_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.C && (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control))
            {
                e.Handled = true;
                Clipboard.SetText("Meaning is something you build into your life.You build it out of your own past, out of your affections and loyalties, out of the experience of humankind as it is passed on to you... You are the only one who can put them together into that unique pattern that will be your life.");
                MessageBox.Show("You are not allowed to copy the contents of this document", "BrideZo", MessageBoxButton.OK, MessageBoxImage.Error);

            }
            //CTRL+A exploit fix, stop document from selecting everything
            else if (e.Key == System.Windows.Input.Key.A && (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control))
            {
                e.Handled = true;
                PdfRectangle PdfR = new PdfRectangle(1.0, 1.0, 1.0, 1.0);
                PdfDocumentArea PDFArea = new PdfDocumentArea(1, PdfR);
                PDFViewer.Select(PDFArea);
                return;
            }
        }
        /// <summary>
        /// Wired to both KeyDown and PreviewKeyDown: Ctrl+C empties the clipboard and Ctrl+A gets
        /// the same replacement selection, so both key phases are covered.
        /// </summary>
        private void PDFViewer_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.C && (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control))
            {
                e.Handled = true;
                Clipboard.SetText("");

            }
            else if (e.Key == System.Windows.Input.Key.A && (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control))
            {
                e.Handled = true;
                PdfRectangle PdfR = new PdfRectangle(1.0, 1.0, 1.0, 1.0);
                PdfDocumentArea PDFArea = new PdfDocumentArea(1, PdfR);
                PDFViewer.Select(PDFArea);
                return;
            }
        }
        /// <summary>
        /// Recomputes the buttons on each load from the payload and TotalTimesPrinted; with no
        /// payload the buttons are left as they are.
        /// </summary>
        private void PDFViewer_DocumentLoaded(object sender, RoutedEventArgs e)
        {
            if (payload != null)
            {
                btnPrint.IsEnabled = false;
                btnSave.IsEnabled = false;

                if (payload.AllowPrinting)
                {
                    try
                    {
                        // A null ExtendedProp lands in the catch and leaves Print disabled. Save
                        // stays disabled for payload documents.
                        if (TotalTimesPrinted < payload.ExtendedProp.MaxPrintsAllowed)
                        {
                            btnPrint.IsEnabled = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        btnPrint.IsEnabled = false;
                    }
                }
            }
        }
        /// <summary>
        /// Shows PasswordView modally. A cancel passes null to the viewer but keeps any earlier
        /// remembered password.
        /// </summary>
        void PDFViewer_GetDocumentPassword(DependencyObject d, GetDocumentPasswordEventArgs e)
        {
            PasswordView pw = new PasswordView();
            SecureString pass = pw.GetPassword();
            if (pass != null)
                DocumentPassword = pass;
            e.Password = pass;
            e.Handled = true;
        }
        /// <summary>
        /// Deauthorize button. On success it closes the document, and DocumentClosing then disables
        /// the button; on failure the controller's message is shown.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (payload == null)
                return;

            MessageBoxResult result = MessageBox.Show("Once you de-authorize this device, you may no longer be able to view this document. Proceed?", "PDFe Reader", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                PayLoadController pc = new PayLoadController();
                var dresult = pc.DeAuthorizeDevice(payload.Identifier);
                if (dresult.Item1)
                {
                    MessageBox.Show("Device deauthorized successfully", "PDFe Reader", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.PDFViewer.CloseDocumentCommand.Execute(null);
                }
                else
                {
                    MessageBox.Show(dresult.Item2, "PDFe Reader", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void btnOpen_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Starts a new instance of this executable instead of opening a file in this window.
            Process.Start(System.Windows.Forms.Application.ExecutablePath);
        }

        /// <summary>
        /// A plain PDF uses the viewer's own Save As. A payload document is saved to a temporary
        /// .pdf and re-encrypted by ProtectPDF to the chosen .pdfe path. Payloads without
        /// AllowSaveAs do nothing.
        /// </summary>
        private void btnSave_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (payload != null && !payload.AllowSaveAs)
                return;
            if (payload == null)
            {

                //save normaly
                this.PDFViewer.SaveAsCommand.Execute(null);
                return;
            }
            //here we need to select a location to save in and save an encrypted version of the file

            PayLoadController pc = new PayLoadController();

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog()
            {
                Title = "Save Encrypted PDF As...",
                DefaultExt = ".pdfe",
                Filter = "Encrypted PDF|*.pdfe",
                OverwritePrompt = true
            };
            var result = dlg.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // ChangeExtension only alters the path string, so the document goes to a new file
                // beside the empty temp file, for example tmpAB12.tmp becomes tmpAB12.pdf.
                var fileTarget = System.IO.Path.GetTempFileName();
                fileTarget = System.IO.Path.ChangeExtension(fileTarget, "pdf");
                this.PDFViewer.SaveDocument(fileTarget);
                // FileNameV2 takes the chosen name without its folder before the payload is
                // embedded.
                payload.FileNameV2 = System.IO.Path.GetFileName(dlg.FileName);
                pc.ProtectPDF(fileTarget, payload, dlg.FileName);
            }
        }

        /// <summary>
        /// Checks only AllowPrinting; count limits and printer rules are enforced page by page in
        /// PDFViewer_PrintPage.
        /// </summary>
        private void btnPrint_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (payload != null && !payload.AllowPrinting)
                return;
            PDFViewer.PrintDocumentCommand.Execute(null);

        }

      
    }
}
