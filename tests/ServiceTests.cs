/*
 * Runs controllers against one in-memory DocumentService that the fixture starts at the configured
 * ApiAddress. Because ApiCallsHelper prefers that address, every call reaches this service. All
 * tests in the class share it, so most of them use fresh GUID ids to keep their activations and
 * print counts apart.
 */
using AapCommonModels;
using BrideZo_DRM_Viewer;
using DocsService;
using Newtonsoft.Json;
using PDFDRM;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class ServiceFixture
    {
        public DocumentService Service { get; }

        public ServiceFixture()
        {
            // The value 7 is the one that CloudPayloadComesFromTheServiceOrSaysWhyNot later
            // expects to read back.
            var cloudPayload = new PayloadModel { Identifier = "cloud-doc", AllowPrinting = true, ExtendedProp = new ExtendedPropModel { MaxPrintsAllowed = 7 } };
            var documents = Path.GetTempFileName();
            File.WriteAllText(documents, JsonConvert.SerializeObject(new[] { new DocumentModel { DocumentId = "cloud-doc", PayloadJson = JsonConvert.SerializeObject(cloudPayload) } }));
            Service = new DocumentService(documents);
            Service.Start(ConfigurationManager.AppSettings["ApiAddress"]);
        }
    }

    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fixture;

        public ServiceTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void PrintJobsAreAddedUpAndAnUnprintedDocumentHasNone()
        {
            var id = Guid.NewGuid().ToString();
            var controller = new PrintValidationController();

            Assert.True(controller.LogPrintJob(2, id));
            Assert.True(controller.LogPrintJob(3, id));

            // 2 and then 3 copies add up to 5, and an id that was never printed counts 0.
            Assert.Equal(5, controller.GetTotalPrintsOnDocument(id));
            Assert.Equal(0, controller.GetTotalPrintsOnDocument(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void DeviceLockedDocumentOpensOnAsManyDevicesAsItAllows()
        {
            var id = Guid.NewGuid().ToString();
            var pdfe = PdfeTests.MakePdfe(new PayloadModel { Identifier = id, ExtendedProp = new ExtendedPropModel { IsDeviceLocked = true, MaxDevices = 1 } }, out _);
            var controller = new PayLoadController();

            // With MaxDevices 1, the first call activates this machine's id and the second finds
            // it already activated. The third call, from "second-device", sees 1 activation out of
            // 1 allowed and is refused with a plain-text reason.
            Assert.True(controller.ExtractPDF(pdfe, "", true, 2009, "", null, "").Success);
            Assert.True(controller.ExtractPDF(pdfe, "", true, 2009, "", null, "").Success);
            var refused = controller.ExtractPDF(pdfe, "", true, 2009, "second-device", null, "");
            Assert.False(refused.Success);
            Assert.False(Utility.IsStringHTML(refused.Reason));

            // Removing this machine's activation frees the only slot for "second-device".
            Assert.True(controller.DeAuthorizeDevice(id).Item1);
            Assert.True(controller.ExtractPDF(pdfe, "", true, 2009, "second-device", null, "").Success);

            // This machine now holds no activation, so the service answers 404, and its text comes
            // back as Item2.
            var again = controller.DeAuthorizeDevice(id);
            Assert.False(again.Item1);
            Assert.Contains("no activation", again.Item2);
        }

        [Fact]
        public void CloudPayloadComesFromTheServiceOrSaysWhyNot()
        {
            var controller = new CloudPayloadController();

            var found = controller.GetDocument("cloud-doc");
            Assert.Equal(7, found.Item1.ExtendedProp.MaxPrintsAllowed);

            // The service answers 404 with a body that names the id, and that text becomes the
            // reason.
            var missing = controller.GetDocument("unknown-doc");
            Assert.Null(missing.Item1);
            Assert.Contains("unknown-doc", missing.Item2);
        }

        [Fact]
        public void DocumentViewIsLoggedWithTheService()
        {
            var log = new DocumentViewLogModel { LogId = Guid.NewGuid().ToString(), DocumentId = "cloud-doc", EntryDate = PayLoadController.DateToEpoch(DateTime.Now), ViewBy = "reader@example.com", FileTitle = "Report.pdf", GeoLocation = "" };

            Assert.True(PayLoadController.LogDocumentViewing(log));

            // Reads the log straight from the fixture's service, and Single also fails if the
            // entry was stored twice.
            var kept = fixture.Service.ViewLogs.Single(l => l.LogId == log.LogId);
            Assert.Equal("reader@example.com", kept.ViewBy);
            Assert.Equal("Report.pdf", kept.FileTitle);
        }
    }
}
