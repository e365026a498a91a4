/*
 * Handles application startup. It registers the URL scheme, takes the first .pdf or .pdfe argument
 * (or asks for a file through a dialog), opens that file and then shuts the application down.
 * Plain PDFs go straight to the viewer. For a .pdfe file, the payload is read and validated, which
 * can mean swapping in a cloud copy and checking the user's email against an allow-list. The file
 * is then extracted and shown. Progress goes to the static Loader window, and any failure is shown
 * as a message box or an HTML dialog.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using PDFDRM;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Collections.Generic;

namespace BrideZo_DRM_Viewer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// This is static so that Controller_ExtractProgress can reach the window that OpenPDF
        /// creates; it stays null until OpenPDF first runs.
        /// </summary>
        public static LoadingWindow Loader;
        private string AppPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

        private void App_Startup(object sender, StartupEventArgs e)
        {
            Utility.RegisterUrlSchema();

            string filePath = "";
            
            // Only the first argument whose extension is .pdf or .pdfe (in any case) is used; for
            // example, the arguments "-x", "a.PDFE", "b.pdf" select "a.PDFE".
            foreach (var d in e.Args)
            {
                if (Path.GetExtension(d)?.ToLower() == ".pdf" ||
                    Path.GetExtension(d)?.ToLower() == ".pdfe")
                {
                    filePath = d;
                    break;
                }
            }
            // File.Exists returns false for the empty string. With no matching argument the dialog
            // opens without a warning, while a named file that is missing shows the warning first.
            if (File.Exists(filePath))
            {
                OpenPDF(filePath);
            }
            else
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    MessageBox.Show($"Could not access the file '{filePath}'. Please make sure that it exists and that you have full access to it.", "PDFe-Reader", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                OpenFileDialog dlg = new OpenFileDialog();
                // The pattern *.pdf* matches both .pdf and .pdfe files.
                dlg.Filter = "PDF Files|*.pdf*|All Files|*.*";
                if (dlg.ShowDialog() == true)
                {
                    OpenPDF(dlg.FileName);
                }
            }
            // This runs once OpenPDF returns, and also when the dialog is cancelled.
            this.Shutdown();
        }
       
        private bool IsLike(string maskedString, string value)
        {
            List<string> maskers = maskedString.Split('*').ToList();
            bool isLike = true;
            foreach (var m in maskers)
            {
                isLike &= value.Contains(m);
            }

            return isLike;
        }
        /// <summary>
        /// Returns the payload that extraction should use and sets userEmail through ref for
        /// ExtractPDF. Denial is signalled by throwing an Exception whose Message is written for
        /// the user, because OpenPDF shows ex.Message as it is.
        /// </summary>
        private PayloadModel validateDocumentModel(string file, PayloadModel oldModel, ref string userEmail)
        {
            bool hasAccess = false;
            // For cloud-validated documents, the local payload is replaced by the copy fetched by
            // Identifier. From here on, the email lock is read from that copy.
            if (oldModel.CloudValidation)
            {
                CloudPayloadController cloudPayloadController = new CloudPayloadController();
                var tuple = cloudPayloadController.GetDocument(oldModel.Identifier);
                var model = tuple.Item1;
                if (model == null) throw new Exception("Could not load cloud version of document. Document cannot be opened");

                oldModel = model;
            }
           // A null ExtendedProp counts as not locked, so the model is returned without asking for
           // an email.
           if(oldModel?.ExtendedProp?.IsEmailLocked == true)
            {
                PasswordView pe = new PasswordView();
                userEmail = pe.GetUserInput("Enter Email To Access Document");
                var mails = oldModel.ExtendedProp?.AllowedEmails;
                if (mails != null)
                {
                    // An entry matches if it is equal to the email ignoring case, or if it
                    // contains '*' and passes a VB Like text comparison; for example, the entry
                    // "a*" admits any email that starts with "a" or "A".
                    foreach(var m in mails)
                    {
                        if(String.Compare(m, userEmail,true) == 0)
                        {
                            hasAccess = true;
                            break;
                        }
                        if (m.Contains("*"))
                        {
                            if (LikeOperator.LikeString(userEmail, m, CompareMethod.Text))
                            {
                                hasAccess = true;
                                break;
                            }
                        }
                    }
                    if (hasAccess)
                    {
                        var logModel = new AapCommonModels.DocumentViewLogModel()
                        {
                            DocumentId = oldModel.Identifier,
                            EntryDate = PayLoadController.DateToEpoch(DateTime.Now),
                            FileTitle = oldModel.FileNameV2,
                            LogId = Guid.NewGuid().ToString(),
                            ViewBy = userEmail,
                            GeoLocation = ""
                        };

                        // The view log is written on the thread pool, so opening is not delayed;
                        // exceptions from logging do not reach this method.
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            //code will run in the background
                            PayLoadController.LogDocumentViewing(logModel);
                        });
                        return oldModel;
                    }
                    else
                    {
                        throw new Exception("You do not have access to this document");
                    }
                }
                else {
                    // A locked document with no allow-list denies every email.
                    throw new Exception("You do not have access to this document");
                }
                }
            else
            {
                // Unlocked documents are returned as they are, which may be the cloud copy.
                return oldModel;
            }
        }
        private void OpenPDF(string file)
        {
            Loader = new LoadingWindow();
            Loader.Show();
            Loader.SetProgress(40);

            MainWindow mn = new MainWindow();
            if (Path.GetExtension(file).ToLower() == ".pdfe")
            {
                PayLoadController pc = new PayLoadController();
                var payload = pc.GetPayloadFromPDFe(file);                
                string userEmail = "";               
                try
                {
                    payload = validateDocumentModel(file, payload,ref userEmail);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"The document could not be opened.{Environment.NewLine}{Environment.NewLine}{ex.Message}", "BrideZo Reader", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // The handler is attached before ExtractPDF, so the extraction's progress updates
                // reach the loader.
                pc.ExtractProgress += Controller_ExtractProgress;
                // The build number string "2009" becomes the integer 2009. The validated payload
                // and the email entered are passed through to extraction.
                var resultFile = pc.ExtractPDF(file, "", true, Convert.ToInt32(Utility.GetBuildNumber()),"",payload,userEmail);
                if (resultFile.Success)
                {
                    Loader.SetProgress(95, "Finalizing...");

                    // The viewer receives the extracted file, plus the .pdfe path for later use.
                    mn.ViewPDF(Path.GetFileName(file), resultFile.ResultFile, true, resultFile.Payload, file);
                }
                else
                {
                    // Any text that contains a tag-like "<...>" is shown as HTML in a dialog
                    // instead of in a message box.
                    if (Utility.IsStringHTML(resultFile.Reason))
                    {
                        RichExpiryMessageView view = new RichExpiryMessageView();
                        view.ShowHTMLMessage(resultFile.Reason);
                    }
                    else
                    {
                        MessageBox.Show($"The document could not be opened.{Environment.NewLine}{Environment.NewLine}{resultFile.Reason}", "BrideZo Reader", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            else
            {

                // A plain PDF needs no processing, so the bar is stepped from 41 to 95; each call
                // pumps messages, so the steps are drawn on screen.
                for (int x = 41; x <= 95; x++)
                {
                    Loader.SetProgress(x);
                }
                Loader.SetProgress(95, "Finalizing...");
                mn.ViewPDF(Path.GetFileName(file), file, false, null, "");
            }
        }
        /// <summary>
        /// Receives progress from PayLoadController.ExtractPDF; it is ignored when no loader
        /// exists.
        /// </summary>
        private void Controller_ExtractProgress(string msg, int progress)
        {
            if (Loader != null)
                Loader.SetProgress(progress, msg);
        }
    }
}
