/*
 * Requests the path for one material id from a SOAP service and always returns a QueryResponse
 * rather than throwing. The token and idmat pairs are turned by XmlResponseSerExtended into a
 * text/xml body. That body is posted to apiSeguro, and the RutaAsincronoResult element is read
 * from the reply's SOAP body. Failures map to codes: -9 for a non-success HTTP status, -2 for an
 * empty result, and the exception's HResult otherwise.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Xml.Linq;
using System.Threading.Tasks;
using PrinoVia.Core;

using System.Xml.XPath;

using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using static PrinoVia.Core.ApiHelper;

namespace PrinoVia.Core
{
    // se encarga de enviar las peticiones XmlSOAP

    public partial class ApiHelper
    {
        public async Task<QueryResponse<string>> GetMaterialPath(int matId)
        {
            try
            {
                List<Tuple<string, string>> dataList = new List<Tuple<string, string>>();
                dataList.Add(new Tuple<string, string>("token", "API_TOKEN_PLACEHOLDER"));
                dataList.Add(new Tuple<string, string>("idmat", matId.ToString()));

                // This name must match in three places: the SOAPAction header, and the Response
                // and Result element names read back from the reply.
                string funcion = "RutaAsincrono";

                using HttpClient client = new HttpClient();
                HttpContent content = new StringContent(this.XmlResponseSerExtended(dataList, funcion).ToString(), Encoding.UTF8, "text/xml");
                content.Headers.Add("SOAPAction", "http://tempuri.org/" + funcion);

                using HttpResponseMessage response = await client.PostAsync(apiSeguro, content);

                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace ns = XNamespace.Get("http://tempuri.org/");
                        XNamespace soapenv = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        var root = XDocument.Parse(await response.Content.ReadAsStringAsync()).Root;
                        // If Body, the Response element or the Result element is missing, Element
                        // returns null and the next access throws, which the inner catch reports
                        // as a failure.
                        var nodos = root
                            .Element(soapenv + "Body").Element(ns + $"{funcion}Response")
                            .Element(ns + $"{funcion}Result");

                        if (!String.IsNullOrEmpty(nodos.Value) && nodos.Value != "")
                        {
                            // Only the second '|'-separated segment is returned, so "a|b|c" yields
                            // "b". A value with no '|' throws on dataArmed[1] and ends in the
                            // inner catch.
                            var dataArmed = nodos.Value.Split('|');
                            return new QueryResponse<string>(true, 0, "OK", dataArmed[1]);
                        }
                        else
                        {
                            return new QueryResponse<string>(false, -2, "Sin datos para cargar.");
                        }
                    }
                    catch (Exception e2)
                    {
                        return new QueryResponse<string>(false, e2.HResult, $"getUserId: {e2.Message}");
                    }
                }
                else
                {
                    return new QueryResponse<string>(false, -9, "Ha ocurrido un error desconocido.");
                }
            }
            catch (Exception e1)
            {
                return new QueryResponse<string>(false, e1.HResult, $"getUserId: {e1.Message}");
            }
        }
    }
}
