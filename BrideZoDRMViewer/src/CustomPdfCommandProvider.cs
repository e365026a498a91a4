/*
 * Replaces the DevExpress PDF viewer's Save As and Copy commands with local handlers. Save As is
 * bound to SaveDocumentAs, and Copy now sets the clipboard to an empty string instead of copying
 * the selection.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.PdfViewer;
using System.Windows.Input;

namespace BrideZo_DRM_Viewer
{
    public class CustomPdfCommandProvider : PdfCommandProvider
    {        
        private ICommand openPDFCommand;
        private ICommand SavePDFCommand;
        private ICommand SavePDFAsCommand;
        protected override ICommand SaveAsCommandInternal
        {
            // The command is created the first time it is read, then cached in SavePDFAsCommand.
            get { return SavePDFAsCommand ??(SavePDFAsCommand= new DelegateCommand(SaveDocumentAs, CanSaveDocumentAs)); }
        }
        protected override ICommand CopyCommandInternal {
            // Each read builds a new command.
            get { return new DelegateCommand(CopyCommandCustom);  }
        }
        
        void CopyCommandCustom()
        {
            // Whatever text was on the clipboard is overwritten with an empty string.
            System.Windows.Clipboard.SetText("");
        }

        void SaveDocumentAs()
        {
        }
        bool CanSaveDocumentAs()
        {
            return true;
        }
        bool CanCopy()
        {
            return false;
        }
    }
}
