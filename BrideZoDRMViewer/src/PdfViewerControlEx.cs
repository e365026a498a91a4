/*
 * DevExpress PDF viewer control that disallows Save As and allows Print only when the CanPrint
 * flag is set. For DRM documents it also checks the payload's print limit. The caller sets
 * payload, PDFFile, PDFeFile and CanPrint after construction.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.DocumentViewer;
using DevExpress.Xpf.PdfViewer;
using iTextSharp.text;
using iTextSharp.text.pdf;
using PDFDRM;
using System;
using System.Printing;
using System.Windows;
using System.Windows.Resources;
using DevExpress.Mvvm.Native;
using System.IO;

namespace BrideZo_DRM_Viewer
{
    public class PdfViewerControlEx : PdfViewerControl
    {
        public DelegateCommand CustomPrintCommand { get; private set; }
        public PayloadModel payload { get; set; }
        public string PDFFile { get; set; }
        public string PDFeFile { get; set; }
        /// <summary>
        /// Printing is blocked until a caller sets this to true.
        /// </summary>
        public bool CanPrint { get; set; } = false;
        public PdfViewerControlEx()
        {
            CustomPrintCommand = DelegateCommandFactory.Create(ExecuteCustomPrint, CanExecuteCustomPrint);
            CustomPrintCommand.CanExecute(false);
        }
        public override void Print()
        {
            if (CanPrint)
            {
                if (payload != null)
                {
                    // Printing is allowed while PrintCount is below MaxPrintsAllowed; for example,
                    // 2 of 3 prints made passes, but 3 of 3 fails and clears CanPrint, so later
                    // attempts are refused at once.
                    if (payload.ExtendedProp.PrintCount < payload.ExtendedProp.MaxPrintsAllowed)
                    {
                        try
                        {
                            base.Print();
                        }
                        catch (Exception)
                        {
                            // Any exception raised by the base print is caught here and reported
                            // with this message.
                            MessageBox.Show("Failed to update print count and therefore printing is aborted.", "BrideZo", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        CanPrint = false;
                        MessageBox.Show("Printing is not allowed!", "BrideZo", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                        // Without a payload (a plain PDF), setting CanPrint is the only condition
                        // for printing.
                        base.Print();
                }

            }
            else
            {
                MessageBox.Show("Printing is not allowed!", "BrideZo", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        protected override bool CanSaveAs()
        {
            return false;
        }
        void ExecuteCustomPrint()
        {
            MessageBox.Show("test");
        }
        /// <summary>
        /// This just mirrors the CanPrint flag.
        /// </summary>
        bool CanExecuteCustomPrint()
        {
            if (!CanPrint)
            {
                return false;
            }
            else {
                        return true;
            }
        }        
    }
}
