/*
 * Sends GET and form POST requests to the document service through RestSharp and turns each
 * outcome into a pair: true with the response body, or false with a reason. Both public calls
 * build a RestRequest and pass it to Execute, which adds the headers, picks the base address and
 * catches any exception.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace ApiCallsHelper
{
    /// <summary>
    /// Calls the document service. The appSettings value ApiAddress, when set, is used in place
    /// of the address the caller passes.
    /// </summary>
    public static class Helper
    {
        public static Tuple<bool, string> MakePostAPICall(string address, string endpoint, Dictionary<string, string> parameters, Dictionary<string, string> headers)
        {
            var request = new RestRequest(endpoint, Method.POST);
            foreach (var p in parameters)
                request.AddParameter(p.Key, p.Value);
            return Execute(address, request, headers);
        }

        public static Tuple<bool, string> MakeGetAPICall(string address, string endpoint, Dictionary<string, string> headers)
        {
            return Execute(address, new RestRequest(endpoint, Method.GET), headers);
        }

        private static Tuple<bool, string> Execute(string address, RestRequest request, Dictionary<string, string> headers)
        {
            try
            {
                foreach (var h in headers)
                    request.AddHeader(h.Key, h.Value);
                // The configured address wins even when the caller passes one, and the tests rely
                // on this to send every call to a local service.
                var response = new RestClient(ConfigurationManager.AppSettings["ApiAddress"] ?? address).Execute(request);
                if (response.IsSuccessful)
                    return Tuple.Create(true, response.Content);
                // A status code of 0 means no HTTP reply arrived, for example when the host is
                // unreachable, so RestSharp's error message is the only reason; otherwise the
                // server's body, such as its 404 text, is returned.
                return Tuple.Create(false, response.StatusCode == 0 ? response.ErrorMessage : response.Content);
            }
            catch (Exception ex)
            {
                return Tuple.Create(false, ex.Message);
            }
        }
    }
}
