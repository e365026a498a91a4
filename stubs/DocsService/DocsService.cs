// Small working replacement for the document web service (https://docs-service.example/api/),
// which can't be had here: an in-memory HttpListener service with only the endpoints the reader
// calls. Start: DocsService.exe PREFIX DOCUMENTS.json, e.g. http://127.0.0.1:5080/api/ docs.json,
// where the JSON file holds an array of DocumentModel records.
using AapCommonModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace DocsService
{
    public class DocumentService
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, DocumentModel> documents;
        private readonly Dictionary<string, int> prints = new Dictionary<string, int>();
        private readonly List<DocumentActivationModel> activations = new List<DocumentActivationModel>();
        public readonly List<DocumentViewLogModel> ViewLogs = new List<DocumentViewLogModel>();

        public DocumentService(string documentsFile)
        {
            documents = JsonConvert.DeserializeObject<List<DocumentModel>>(File.ReadAllText(documentsFile)).ToDictionary(d => d.DocumentId);
        }

        public static void Main(string[] args)
        {
            new DocumentService(args[1]).Start(args[0]);
            Console.WriteLine("Listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    Answer(listener.GetContext());
                }
            }) { IsBackground = true }.Start();
        }

        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.TrimEnd('/');
            var name = path.Substring(path.LastIndexOf('/') + 1);
            var form = ReadForm(context.Request);
            int status = 200;
            string body = "";
            if (path.EndsWith("/document/LogDocumentPrint"))
            {
                var id = form["DocumentId"];
                prints[id] = (prints.ContainsKey(id) ? prints[id] : 0) + int.Parse(form["TotalCopies"]);
            }
            else if (path.Contains("/document/GetTotalPrints/"))
                body = (prints.ContainsKey(name) ? prints[name] : 0).ToString();
            else if (path.EndsWith("/document/LogDocumentView"))
                ViewLogs.Add(Bind<DocumentViewLogModel>(form));
            else if (path.Contains("/document/GetDocument/"))
            {
                if (documents.ContainsKey(name))
                    body = JsonConvert.SerializeObject(documents[name]);
                else
                {
                    status = 404;
                    body = "No document with the id " + name + ".";
                }
            }
            else if (path.EndsWith("/document/ValidateDevice"))
            {
                var request = Bind<DocumentValidationModel>(form);
                var held = activations.Where(a => a.DocumentId == request.DocumentId).ToList();
                body = JsonConvert.SerializeObject(new DocumentValidationResultModel { IsAlreadyActivated = held.Any(a => a.DeviceId == request.DeviceId), TotalActivations = held.Count });
            }
            else if (path.EndsWith("/document/ActivateDevice"))
                activations.Add(Bind<DocumentActivationModel>(form));
            else if (path.EndsWith("/document/DeAuthorizeDevice"))
            {
                if (activations.RemoveAll(a => a.DocumentId == form["DocumentId"] && a.DeviceId == form["DeviceId"]) == 0)
                {
                    status = 404;
                    body = "This device holds no activation of the document.";
                }
            }
            else
            {
                status = 404;
                body = "Unknown endpoint.";
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream))
                return reader.ReadToEnd().Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(pair => pair.Split('='))
                    .ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "");
        }

        private static T Bind<T>(Dictionary<string, string> form)
        {
            return JObject.FromObject(form).ToObject<T>();
        }
    }
}
