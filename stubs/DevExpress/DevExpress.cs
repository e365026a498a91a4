// Stand-in for the DevExpress WPF controls, a renderer that can't be had here: only the members
// the viewer uses, doing the least that keeps its flow (it draws no PDF).
using System;
using System.Drawing.Printing;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Mvvm
{
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// This stub never raises CanExecuteChanged, so bound controls never re-query CanExecute;
        /// DevExpress's DelegateCommand does raise it.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                execute();
        }
    }
}

namespace DevExpress.Mvvm.Native
{
    public static class DelegateCommandFactory
    {
        public static DelegateCommand Create(Action execute, Func<bool> canExecute)
        {
            return new DelegateCommand(execute, canExecute);
        }
    }
}

namespace DevExpress.Xpf.Core
{
    public static class ThemeManager
    {
        /// <summary>
        /// Does nothing here; DevExpress applies the named theme.
        /// </summary>
        public static void SetThemeName(DependencyObject obj, string value) { }
    }
}

namespace DevExpress.Xpf.Bars
{
    public class ItemClickEventArgs : EventArgs { }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ToolBarControl : ToolBar { }

    public class BarButtonItem : Button
    {
        public event ItemClickEventHandler ItemClick;

        protected override void OnClick()
        {
            base.OnClick();
            ItemClick?.Invoke(this, new ItemClickEventArgs());
        }
    }
}

namespace DevExpress.Xpf.Editors
{
    public class ProgressBarEdit : ProgressBar { }
}

namespace DevExpress.Pdf
{
    public class PdfRectangle
    {
        public PdfRectangle(double left, double bottom, double right, double top) { }
    }

    public class PdfDocumentArea
    {
        public PdfDocumentArea(int pageNumber, PdfRectangle area) { }
    }
}

namespace DevExpress.Xpf.DocumentViewer
{
    public class CommandProvider
    {
        protected virtual ICommand SaveAsCommandInternal { get { return null; } }
        protected virtual ICommand CopyCommandInternal { get { return null; } }
    }
}

namespace DevExpress.Xpf.PdfViewer
{
    public enum CursorModeType { SelectTool, HandTool }

    public class PdfCommandProvider : DevExpress.Xpf.DocumentViewer.CommandProvider { }

    public class PdfDocumentState
    {
        public bool IsDocumentModified { get; set; }
    }

    public class DocumentClosingEventArgs : EventArgs
    {
        public MessageBoxResult SaveDialogResult { get; set; }
        public bool Handled { get; set; }
    }

    public class PopupMenuShowingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class PdfPrintPageEventArgs : EventArgs
    {
        public PageSettings PageSettings { get; set; }
        public bool HasMorePages { get; set; }
    }

    public class GetDocumentPasswordEventArgs : EventArgs
    {
        public SecureString Password { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void DocumentClosingEventHandler(DependencyObject d, DocumentClosingEventArgs e);
    public delegate void PopupMenuShowingEventHandler(DependencyObject d, PopupMenuShowingEventArgs e);
    public delegate void PdfPrintPageEventHandler(DependencyObject d, PdfPrintPageEventArgs e);
    public delegate void GetDocumentPasswordEventHandler(DependencyObject d, GetDocumentPasswordEventArgs e);

    public class PdfViewerControl : Control
    {
        private string documentFile;

        public PdfViewerControl()
        {
            CloseDocumentCommand = new DevExpress.Mvvm.DelegateCommand(CloseDocument);
            // Save As runs an empty action here; in DevExpress it opens a save dialog.
            SaveAsCommand = new DevExpress.Mvvm.DelegateCommand(() => { }, CanSaveAs);
            PrintDocumentCommand = new DevExpress.Mvvm.DelegateCommand(Print);
        }

        public event DocumentClosingEventHandler DocumentClosing;
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event PdfPrintPageEventHandler PrintPage;
        public event GetDocumentPasswordEventHandler GetDocumentPassword;
        public event RoutedEventHandler DocumentLoaded;

        public PdfDocumentState Document { get; private set; }
        public CursorModeType CursorMode { get; set; }
        public ICommand CloseDocumentCommand { get; }
        public ICommand SaveAsCommand { get; }
        public ICommand PrintDocumentCommand { get; }

        public DevExpress.Xpf.DocumentViewer.CommandProvider CommandProvider { get; set; }

        /// <summary>
        /// Only records the path and raises DocumentLoaded. Nothing is parsed or shown, and
        /// GetDocumentPassword is never raised, unlike the DevExpress control, which loads and
        /// renders the PDF.
        /// </summary>
        public void OpenDocument(string file)
        {
            documentFile = file;
            Document = new PdfDocumentState();
            DocumentLoaded?.Invoke(this, new RoutedEventArgs());
        }

        private void CloseDocument()
        {
            if (Document == null)
                return;
            DocumentClosing?.Invoke(this, new DocumentClosingEventArgs());
            documentFile = null;
            Document = null;
        }

        public void Select(DevExpress.Pdf.PdfDocumentArea area) { }

        public void SaveDocument(string file)
        {
            File.Copy(documentFile, file, true);
        }

        public virtual void Print()
        {
            // Raises PrintPage once and sends nothing to a printer.
            PrintPage?.Invoke(this, new PdfPrintPageEventArgs { PageSettings = new PageSettings(), HasMorePages = false });
        }

        protected virtual bool CanSaveAs()
        {
            return Document != null;
        }
    }
}
