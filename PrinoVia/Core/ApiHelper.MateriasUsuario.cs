/*
 * Calls two SOAP web services over HTTP: one fetches a student's course materials from apiHost,
 * and three register, look up or modify a user on apiExtendedHost. Each method builds a list of
 * name/value tuples, turns it into an XML envelope with XmlResponseSer or XmlResponseSerExtended,
 * posts it with a new HttpClient and walks the SOAP Body down to the result element. The materials
 * call reads rows of real XML, while the user calls read the result element's text as JSON or as a
 * bare number. Exceptions in all four methods are caught and returned as failed QueryResponse
 * values with a code and message, so callers must check the success flag. Locally chosen codes are
 * -1, -2, -8 and -9; other codes come from the server or from the exception's HResult.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.PushNotification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace PrinoVia.Core
{
    public partial class ApiHelper
    {
        /// <summary>
        /// Posts rut, programa, id_area and id_tipo as App_Ws_LeeMaterialesAlumno and maps each
        /// returned Table1 row to a RaldarexMateria.
        /// </summary>
        public async Task<QueryResponse<List<RaldarexMateria>>> GetMateriasByCurso(string rut, int programa, int area, int tipo)
        {
            try
            {
                // Filled row by row and returned only if every row converts; one bad row discards
                // the whole list.
                var lmateriales = new List<RaldarexMateria>();
                //XML Creation
                List<Tuple<string, string>> lArgs = new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("rut", rut),
                    new Tuple<string, string>("programa", programa.ToString()),
                    new Tuple<string, string>("id_area", area.ToString()),
                    new Tuple<string, string>("id_tipo", tipo.ToString())
                };
                // Unlike the user calls below, no SOAPAction header is added to this request.
                var content = new StringContent(XmlResponseSer(lArgs, "App_Ws_LeeMaterialesAlumno", 1).ToString(), Encoding.UTF8, "text/xml");

                // A new client is created for each call and disposed when the method returns,
                // through the using declaration.
                using var _client = new HttpClient();

                //Check the response
                using var response = await _client.PostAsync(apiHost, content);

                // On a non-success status the body is not read and the result is code -1 with a
                // connection message.
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        //Wrap the query with the right namespace
                        var soapNamespace = XNamespace.Get("http://tempuri.org/");
                        var soapEnvNamespace = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        // The data set arrives as entity-escaped text inside ProcesosResult, so
                        // turning &lt; and &gt; back into angle brackets lets XDocument parse it
                        // as nested elements. Without this, NewDataSet would not exist as an
                        // element, the chain below would throw NullReferenceException and the
                        // inner catch would report it. Only these two entities are replaced.
                        var result = await response.Content.ReadAsStringAsync();
                        //Replace tags
                        result = result.Replace("&lt;", "<").Replace("&gt;", ">");
                        var xdoc = XDocument.Parse(result);

                        //Select the node somehow
                        IEnumerable<XElement> materiales = xdoc.Root.Element(soapEnvNamespace + "Body") // Get the body
                                                               .Element(soapNamespace + "ProcesosResponse") // Get the Response section
                                                               .Element(soapNamespace + "ProcesosResult") // Get the Response Result data
                                                               .Element(soapNamespace + "NewDataSet") // Get the data set
                                                               .Elements(soapNamespace + "Table1"); // Get the table rows

                        // Zero Table1 rows gives code -2 rather than an empty successful list.
                        if (materiales.Count() == 0)
                            return new QueryResponse<List<RaldarexMateria>>(false, -2, "Sin datos para cargar.");

                        // Convert.ToInt32 throws on a non-numeric idmaterial or clase, and a
                        // missing child element throws NullReferenceException; either one ends the
                        // whole call in the catch below. Url is the escaped rutaweb, while
                        // NombreArchivo is built from the unescaped value.
                        foreach (var materialesXml in materiales)
                        {
                            // NombreArchivo appends ';' to rutaweb and matches right to left, so
                            // the lazy group captures the text between the last slash and that
                            // semicolon. For example, "docs/clase 1/guia 2.pdf" gives "guia 2.pdf"
                            // and then "guia_2.pdf". With no slash the match fails, and the title
                            // with underscores plus ".pdf" is used, such as "Guia 2" becoming
                            // "Guia_2.pdf".
                            lmateriales.Add(new RaldarexMateria()
                            {
                                Id = Convert.ToInt32(materialesXml.Element(soapNamespace + "idmaterial").Value),
                                Titulo = materialesXml.Element(soapNamespace + "Titulo_material").Value,
                                NumeroClase = Convert.ToInt32(materialesXml.Element(soapNamespace + "clase").Value),
                                Url = Uri.EscapeUriString(materialesXml.Element(soapNamespace + "rutaweb").Value),
                                NombreArchivo = (Regex.Match(materialesXml.Element(soapNamespace + "rutaweb").Value + ";", @"/(.*?);", RegexOptions.RightToLeft).Success) ? Regex.Match(materialesXml.Element(soapNamespace + "rutaweb").Value + ";", @"/(.*?);", RegexOptions.RightToLeft).Groups[1].Value.Replace(" ", "_") : $"{materialesXml.Element(soapNamespace + "Titulo_material").Value.Replace(" ", "_")}.pdf"
                            });
                        }
                        // Code 0 with "OK" carries the filled list.
                        return new QueryResponse<List<RaldarexMateria>>(true, 0, "OK", lmateriales);
                    }
                    catch (Exception ex)
                    {
                        // Parsing and conversion errors return the exception's HResult as the
                        // code, with the method name in front of the message.
                        return new QueryResponse<List<RaldarexMateria>>(false, ex.HResult, $"GetMateriasByCurso: {ex.Message}");
                    }
                }
                else
                {
                    return new QueryResponse<List<RaldarexMateria>>(false, -1, "No se ha podido conectar con el Servidor.");
                }
            }
            catch (Exception ex)
            {
                // Covers failures before any response exists, such as building the envelope or
                // PostAsync throwing on a network error.
                return new QueryResponse<List<RaldarexMateria>>(false, ex.HResult, $"GetMateriasByCurso: {ex.Message}");
            }
        }

        /// <summary>
        /// Sends the new user's data as IngresaUsuario and succeeds only when the JSON in the
        /// result element has responseCode "0".
        /// </summary>
        public async Task<QueryResponse> RegisterNewUser(Usuario newUser)
        {
            try
            {
                //XML Creation
                List<Tuple<string, string>> lArgs = new List<Tuple<string, string>>();
                lArgs.Add(new Tuple<string, string>("rut", newUser.rut));
                lArgs.Add(new Tuple<string, string>("nombre", newUser.nombre));
                // The birth date is sent as text such as "2001-03-05" for 5 March 2001.
                lArgs.Add(new Tuple<string, string>("fecha_nac", newUser.fechaNacimiento.ToString("yyyy-MM-dd")));
                lArgs.Add(new Tuple<string, string>("telefono", newUser.telefono.ToString()));
                lArgs.Add(new Tuple<string, string>("mail", newUser.email));
                // Exactly three profile fields, tipo1 to tipo3, are always sent. Extra perfilList
                // entries are dropped and missing ones are sent empty, so [4] gives "4", "" and
                // "". A null perfilList throws here and reaches the outer catch.
                for (int i = 0; i < 3; i++)
                {
                    if (i < newUser.perfilList.Count)
                        lArgs.Add(new Tuple<string, string>($"tipo{i + 1}", newUser.perfilList[i].ToString()));
                    else
                        lArgs.Add(new Tuple<string, string>($"tipo{i + 1}", ""));
                }

                // This name sets both the SOAPAction header and the expected Response and Result
                // element names, so all three follow the same server operation name.
                var apiCall = "IngresaUsuario";
                var content = new StringContent(XmlResponseSerExtended(lArgs, apiCall).ToString(), Encoding.UTF8, "text/xml");
                content.Headers.Add("SOAPAction", $"http://tempuri.org/{apiCall}");

                using var _client = new HttpClient();

                //Check the response
                using var response = await _client.PostAsync(apiExtendedHost, content);

                // A non-success status gives -9 with a generic message.
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        //Wrap the query with the right namespace
                        var soapNamespace = XNamespace.Get("http://tempuri.org/");
                        var xsdiNamespace = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
                        var xsdNamespace = XNamespace.Get("http://www.w3.org/2001/XMLSchema");
                        var xsoapNamespace = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        var result = await response.Content.ReadAsStringAsync();
                        // No entity replacement is needed here because the result is read through
                        // Value, which XDocument has already unescaped.
                        var xdoc = XDocument.Parse(result);

                        //Select the node somehow
                        XElement output = xdoc.Root.Element(xsoapNamespace + "Body") // Get the body
                                                               .Element(soapNamespace + $"{apiCall}Response") // Get the Response section
                                                               .Element(soapNamespace + $"{apiCall}Result"); // Get the Response Result data

                        // An empty value or the literal "[]" counts as no data and gives -2.
                        if (!string.IsNullOrEmpty(output.Value) && output.Value != "[]")
                        {
                            // responseCode is compared as a string, so "0" succeeds. Any other
                            // code is cast to int, and a missing or non-integer code makes that
                            // cast throw into the catch below.
                            JObject jOutput = JsonConvert.DeserializeObject<JObject>(CommonFunctions.ReformatString(output.Value));
                            if ((string)jOutput["responseCode"] == "0")
                                return new QueryResponse(true, 0, "Ok");
                            else
                                return new QueryResponse(false, (int)jOutput["responseCode"], (string)jOutput["responseMsg"]);
                        }
                        else
                        {
                            return new QueryResponse(false, -2, "Sin datos para cargar..");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parsing errors, including a missing SOAP element, report the HResult
                        // with the method name in front.
                        return new QueryResponse(false, ex.HResult, $"registerNewUser: {ex.Message}");
                    }
                }
                else
                {
                    // The body of a non-success response is never read.
                    return new QueryResponse(false, -9, "Ha ocurrido un error desconocido.");
                }
            }
            catch (Exception ex)
            {
                // Covers errors while building the argument list or sending, such as a null user
                // or a network failure.
                return new QueryResponse(false, ex.HResult, $"registerNewUser: {ex.Message}");
            }
        }

        /// <summary>
        /// Looks up a user by rut through BuscaUsuario. The result text is either a bare integer id
        /// or a JSON object with errorCode and errorMsg.
        /// </summary>
        public async Task<QueryResponse<int>> GetUserId(string rut)
        {
            try
            {
                //XML Creation
                List<Tuple<string, string>> lArgs = new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("rut", rut)
                };

                // This name must match the server operation because it also forms the Response and
                // Result element names.
                var apiCall = "BuscaUsuario";
                var content = new StringContent(XmlResponseSerExtended(lArgs, apiCall).ToString(), Encoding.UTF8, "text/xml");
                content.Headers.Add("SOAPAction", $"http://tempuri.org/{apiCall}");

                using var _client = new HttpClient();

                //Check the response
                using var response = await _client.PostAsync(apiExtendedHost, content);

                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        //Wrap the query with the right namespace
                        var soapNamespace = XNamespace.Get("http://tempuri.org/");
                        var xsdiNamespace = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
                        var xsdNamespace = XNamespace.Get("http://www.w3.org/2001/XMLSchema");
                        var xsoapNamespace = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        var result = await response.Content.ReadAsStringAsync();
                        var xdoc = XDocument.Parse(result);

                        //Select the node somehow
                        XElement output = xdoc.Root.Element(xsoapNamespace + "Body") // Get the body
                                                               .Element(soapNamespace + $"{apiCall}Response") // Get the Response section
                                                               .Element(soapNamespace + $"{apiCall}Result"); // Get the Response Result data

                        // Empty or "[]" gives -2 with data -1.
                        if (!string.IsNullOrEmpty(output.Value) && output.Value != "[]")
                        {
                            // If "errorCode" appears nowhere in the text, ignoring case, the whole
                            // value is read as the id, so "1234" gives 1234. Text that is not
                            // numeric and has no errorCode makes Convert throw, which ends in the
                            // catch with -1.
                            if (!Regex.Match(output.Value, "errorCode", RegexOptions.IgnoreCase).Success)
                            {
                                return new QueryResponse<int>(true, 0, "OK", Convert.ToInt32(output.Value));
                            }
                            else
                            {
                                // The server's errorCode becomes the response code and errorMsg
                                // the message, with data -1.
                                JObject jOutput = JsonConvert.DeserializeObject<JObject>(CommonFunctions.ReformatString(output.Value));
                                return new QueryResponse<int>(false, (int)jOutput["errorCode"], (string)jOutput["errorMsg"], -1);
                            }
                        }
                        else
                        {
                            return new QueryResponse<int>(false, -2, "Sin datos para cargar.", -1);
                        }
                    }
                    catch (Exception ex)
                    {
                        // On parsing errors the id is -1.
                        return new QueryResponse<int>(false, ex.HResult, $"getUserId: {ex.Message}", -1);
                    }
                }
                else
                {
                    // This HTTP-failure path returns data 0, while every other failure path in
                    // this method returns -1.
                    return new QueryResponse<int>(false, -9, "Ha ocurrido un error desconocido.", 0);
                }
            }
            catch (Exception ex)
            {
                // Errors before a response exists also give id -1.
                return new QueryResponse<int>(false, ex.HResult, $"getUserId: {ex.Message}", -1);
            }
        }

        /// <summary>
        /// Updates a user through ModificaUsuario. Only the id, phone and mail are sent, and the
        /// JSON result is read the same way as in RegisterNewUser.
        /// </summary>
        public async Task<QueryResponse> ModifyUser(Usuario User)
        {
            try
            {
                //XML Creation
                List<Tuple<string, string>> lArgs = new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("usuario_id", User.id.ToString()),
                    new Tuple<string, string>("telefono", User.telefono.ToString()),
                    new Tuple<string, string>("mail", User.email)
                };

                var apiCall = "ModificaUsuario";
                var content = new StringContent(XmlResponseSerExtended(lArgs, apiCall).ToString(), Encoding.UTF8, "text/xml");
                content.Headers.Add("SOAPAction", $"http://tempuri.org/{apiCall}");

                using var _client = new HttpClient();

                //Check the response
                using var response = await _client.PostAsync(apiExtendedHost, content);

                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        //Wrap the query with the right namespace
                        var soapNamespace = XNamespace.Get("http://tempuri.org/");
                        var xsdiNamespace = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
                        var xsdNamespace = XNamespace.Get("http://www.w3.org/2001/XMLSchema");
                        var xsoapNamespace = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        var result = await response.Content.ReadAsStringAsync();
                        var xdoc = XDocument.Parse(result);

                        //Select the node somehow
                        XElement output = xdoc.Root.Element(xsoapNamespace + "Body") // Get the body
                                                               .Element(soapNamespace + $"{apiCall}Response") // Get the Response section
                                                               .Element(soapNamespace + $"{apiCall}Result"); // Get the Response Result data
                        
                        // Empty or "[]" gives -2. A non-"0" responseCode is returned as the code,
                        // together with responseMsg.
                        if (!string.IsNullOrEmpty(output.Value) && output.Value != "[]")
                        {
                            JObject jOutput = JsonConvert.DeserializeObject<JObject>(CommonFunctions.ReformatString(output.Value));
                            if ((string)jOutput["responseCode"] == "0")
                                return new QueryResponse(true, 0, "Ok");
                            else
                                return new QueryResponse(false, (int)jOutput["responseCode"], (string)jOutput["responseMsg"]);
                        }
                        else
                        {
                            return new QueryResponse(false, -2, "Sin datos para cargar..");
                        }
                    }
                    catch (Exception ex)
                    {
                        // When IsDebug is set, callers get the raw HResult and exception message.
                        // Otherwise an exception of exactly type NullReferenceException, such as
                        // from a missing SOAP element, becomes -8 with a no-data message, and any
                        // other exception becomes -9.
                        if (IsDebug)
                            return new QueryResponse(false, ex.HResult, $"modifyUser: {ex.Message}");
                        else
                        {
                            if (ex.GetType() == typeof(NullReferenceException))
                                return new QueryResponse(false, -8, "Sin datos para cargar.");
                            else
                                return new QueryResponse(false, -9, $"Ha ocurrido un error: {ex.Message}");
                        }
                    }
                }
                else
                {
                    return new QueryResponse(false, -9, "Ha ocurrido un error desconocido.");
                }
            }
            catch (Exception ex)
            {
                // Outer errors, such as a failed send or a null User, are mapped by the same debug
                // and non-debug rules as the inner catch.
                if (IsDebug)
                    return new QueryResponse(false, ex.HResult, $"modifyUser: {ex.Message}");
                else
                {
                    if (ex.GetType() == typeof(NullReferenceException))
                        return new QueryResponse(false, -8, "Sin datos para cargar.");
                    else
                        return new QueryResponse(false, -9, $"Ha ocurrido un error: {ex.Message}");
                }
            }
        }
    }
}
