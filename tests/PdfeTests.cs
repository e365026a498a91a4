/*
 * Builds real .pdfe files from small PDFs and checks the round trip, the refusal of an expired
 * document, and files that are not .pdfe.
 */
using BrideZo_DRM_Viewer;
using iTextSharp.text;
using iTextSharp.text.pdf;
using PDFDRM;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    public class PdfeTests
    {
        /// <summary>
        /// Writes a one-paragraph PDF with iTextSharp into a shared temp folder, named after the
        /// payload's Identifier so that tests do not collide, then protects it beside it.
        /// </summary>
        internal static string MakePdfe(PayloadModel payload, out string pdf)
        {
            var folder = Path.Combine(Path.GetTempPath(), "pdfe-tests");
            Directory.CreateDirectory(folder);
            pdf = Path.Combine(folder, payload.Identifier + ".pdf");
            var document = new Document();
            using (var stream = File.Create(pdf))
            {
                PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new Paragraph("Protected text"));
                document.Close();
            }
            var pdfe = Path.ChangeExtension(pdf, ".pdfe");
            new PayLoadController().ProtectPDF(pdf, payload, pdfe);
            return pdfe;
        }

        [Fact]
        public void ProtectedPdfIsReadBackAndExtractedToAGuidFolder()
        {
            var payload = new PayloadModel { Identifier = Guid.NewGuid().ToString(), AllowPrinting = true, ExtendedProp = new ExtendedPropModel { MaxPrintsAllowed = 3 } };
            var pdfe = MakePdfe(payload, out var pdf);
            Assert.DoesNotContain("Protected text", File.ReadAllText(pdfe));

            var read = new PayLoadController().GetPayloadFromPDFe(pdfe);
            Assert.Equal(payload.Identifier, read.Identifier);
            Assert.Equal(3, read.ExtendedProp.MaxPrintsAllowed);

            var controller = new PayLoadController();
            var progress = new List<int>();
            controller.ExtractProgress += (message, percent) => progress.Add(percent);
            // The empty output folder means the temp path, and the null payload makes ExtractPDF
            // read the one in the file; that payload is not device-locked, so no service call is
            // made.
            var result = controller.ExtractPDF(pdfe, "", true, 2009, "", null, "");
            Assert.True(result.Success, result.Reason);
            // The folder directly above the result must be the generated GUID folder.
            Assert.True(Guid.TryParse(Path.GetFileName(Path.GetDirectoryName(result.ResultFile)), out _));
            Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(result.ResultFile));
            Assert.Equal(payload.Identifier, result.Payload.Identifier);
            Assert.NotEmpty(progress);
        }

        [Fact]
        public void ExpiredDocumentIsRefusedWithAnHtmlReason()
        {
            // The expiry is one day in the past, so the check in ExtractPDF refuses the document
            // before anything is written.
            var expiry = PayLoadController.DateToEpoch(DateTime.Now.AddDays(-1));
            var pdfe = MakePdfe(new PayloadModel { Identifier = Guid.NewGuid().ToString(), ExtendedProp = new ExtendedPropModel { ExpiryDate = expiry } }, out _);

            var result = new PayLoadController().ExtractPDF(pdfe, "", true, 2009, "", null, "");

            Assert.False(result.Success);
            Assert.Null(result.ResultFile);
            Assert.True(Utility.IsStringHTML(result.Reason));
        }

        [Fact]
        public void FileThatIsNotPdfeGivesNoPayloadAndFailedExtraction()
        {
            var file = Path.GetTempFileName();
            // The text starts like a PDF but not with the .pdfe magic, so ReadBlocks gives null
            // and the reason is plain text rather than HTML.
            File.WriteAllText(file, "%PDF-1.4 not protected");
            var controller = new PayLoadController();

            Assert.Null(controller.GetPayloadFromPDFe(file));
            var result = controller.ExtractPDF(file, "", true, 2009, "", null, "");
            Assert.False(result.Success);
            Assert.False(Utility.IsStringHTML(result.Reason));
        }
    }
}
