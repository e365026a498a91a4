/*
 * Wraps two REST calls to the document service through ApiCallsHelper.Helper. One logs a print job
 * with its number of copies, and the other reads how many prints a document has. Both send a
 * form-urlencoded content-type header.
 */
using RestSharp;
using System;
using System.Collections.Generic;

namespace BrideZo_DRM_Viewer
{
    public class PrintValidationController
    {
        private const string API_ADDRESS = "https://docs-service.example/api/";

        private Dictionary<string, string> GetApiHeaders()
        {
            Dictionary<string, string> Headers = new Dictionary<string, string>();
            Headers.Add("content-type", "application/x-www-form-urlencoded");           
            return Headers;
        }

        /// <summary>
        /// Returns only the success flag from the helper; the response body is not used.
        /// </summary>
        public bool LogPrintJob(int copies, string documentId)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("DocumentId", documentId);
            parameters.Add("TotalCopies", copies.ToString());
            var headers = GetApiHeaders();

            var tuple = ApiCallsHelper.Helper.MakePostAPICall(API_ADDRESS, "document/LogDocumentPrint", parameters,headers);
            return tuple.Item1;
        }

        public int GetTotalPrintsOnDocument(string documentId)
        {
            var headers = GetApiHeaders();
            // The document id is appended to the path as it is, without encoding.
            var tuple = ApiCallsHelper.Helper.MakeGetAPICall(API_ADDRESS, "document/GetTotalPrints/" + documentId, headers);
            if (tuple.Item1)
            {
                var response = tuple.Item2;               
               // The response is converted with Convert.ToInt32, and any error from that
               // conversion is not caught here.
               return Convert.ToInt32(response);
            }
            else
            {
                // If the call fails, the result is 999 instead of a real count.
                return 999;
            }
        }
    }
}
