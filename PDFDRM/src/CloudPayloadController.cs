using AapCommonModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PDFDRM
{
    /// <summary>
    /// Fetches the payload that the document service holds for a document, which may differ from
    /// the one in the file.
    /// </summary>
    public class CloudPayloadController
    {
        public Tuple<PayloadModel, string> GetDocument(string id)
        {
            var response = ApiCallsHelper.Helper.MakeGetAPICall(PayLoadController.API_ADDRESS, "document/GetDocument/" + id, new Dictionary<string, string>());
            if (!response.Item1)
                return new Tuple<PayloadModel, string>(null, response.Item2);
            try
            {
                var document = JsonConvert.DeserializeObject<DocumentModel>(response.Item2);
                return Tuple.Create(JsonConvert.DeserializeObject<PayloadModel>(document.PayloadJson), "");
            }
            catch (Exception ex)
            {
                return new Tuple<PayloadModel, string>(null, ex.Message);
            }
        }
    }
}
