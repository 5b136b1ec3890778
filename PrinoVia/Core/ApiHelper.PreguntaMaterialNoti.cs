/*
 * Fetches four lists from one SOAP web service: question records and material records for a
 * Materia string, notification groups for a numeric user id, and notifications for a rut. Every
 * method takes the same path: it passes one named parameter and an operation name to
 * XmlResponseSerExtended, POSTs the result to apiExtendedHost with a SOAPAction header, walks the
 * SOAP envelope to the {operation}Result element and reads that element's text as JSON. The text
 * is handled in one of three ways: empty text or "[]" gives failure code -2, text containing
 * "errorCode" is parsed as a single error object, and anything else is parsed as an array of
 * records copied field by field into model objects. A non-success HTTP status gives -9, and
 * exceptions become failed responses carrying the exception's HResult. Each method creates and
 * disposes its own HttpClient and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace PrinoVia.Core
{
    public partial class ApiHelper
    {
        /// <summary>
        /// Returns question records for the given Materia value. On success the list holds one
        /// entry per JSON array element, and every failure path returns a response with success
        /// false and an error code instead of throwing.
        /// </summary>
        public async System.Threading.Tasks.Task<QueryResponse<List<PreguntaEjercicioClass>>> GetPreguntaList(String Materia)
        {
            // The outer try covers building and sending the request, so a network failure or a
            // faulted PostAsync ends in the outer catch and is not passed on to the caller.
            try
            {
                // Each tuple is a parameter name and value handed to XmlResponseSerExtended, and
                // the name "Materia" has to match what the service operation expects.
                var extendedPost = new List<Tuple<string, string>>()
                {
                    new Tuple<string, string>("Materia", Materia),
                };

                // This one string names the operation in the request body, the SOAPAction header
                // and the Response and Result elements read back, so changing it here keeps all of
                // them consistent.
                string method = "ListaEjerciciosAleatorio";

                // A new client is created for each call and disposed by the using declaration when
                // the method returns.
                using var client = new HttpClient();

                var content = new StringContent(XmlResponseSerExtended(extendedPost, method).ToString(), Encoding.UTF8, "text/xml");
                // The namespace string is joined directly to the operation name with no separator
                // added, so the namespace has to keep its trailing slash.
                content.Headers.Add("SOAPAction", "http://tempuri.org/" + method);

                using HttpResponseMessage res = await client.PostAsync(apiExtendedHost, content);

                // Any non-2xx status skips body parsing altogether and returns code -9.
                if (res.IsSuccessStatusCode)
                {
                    // The inner try catches failures in reading the body, navigating the XML and
                    // mapping the JSON, and reports each one with the exception's HResult.
                    try
                    {
                        // This must be the same namespace used as the SOAPAction prefix, because
                        // the Response and Result elements are looked up in it.
                        XNamespace myNamespace = "http://tempuri.org/";
                        XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
                        XNamespace xsd = "http://www.w3.org/2001/XMLSchema";
                        XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";

                        var xmlResponse = await res.Content.ReadAsStringAsync();

                        // Element returns null when a name isn't found. An envelope lacking any of
                        // the three levels therefore makes the .Value read below throw a
                        // NullReferenceException, which the inner catch reports.
                        XElement webServiceResult = XDocument.Parse(xmlResponse).Root
                          .Element(soap + "Body")
                          .Element(myNamespace + method + "Response")
                          .Element(myNamespace + method + "Result");

                        // Value joins all descendant text. An empty result or the literal "[]" is
                        // reported as code -2, so callers see an empty server list as a failure
                        // rather than as a success with zero items.
                        if (!String.IsNullOrEmpty(webServiceResult.Value) && webServiceResult.Value != "[]")
                        {
                            // The search ignores case and matches anywhere in the text. Any
                            // payload containing "errorCode", even inside a record's string field,
                            // takes the error branch and is parsed as a single object.
                            if (!Regex.Match(webServiceResult.Value, "errorCode", RegexOptions.IgnoreCase).Success)
                            {
                                List<PreguntaEjercicioClass> resultList = new List<PreguntaEjercicioClass>();

                                // The text goes through CommonFunctions.ReformatString before it
                                // is deserialized as an array of objects. A payload that is not a
                                // JSON array throws and ends in the inner catch.
                                foreach (JObject item in JsonConvert.DeserializeObject<List<JObject>>(CommonFunctions.ReformatString(webServiceResult.Value)))
                                {
                                    // Explicit casts from JToken throw when a key is missing or
                                    // its value can't convert, so one malformed record fails the
                                    // whole call. The server's answer number is 1-based while
                                    // respuestaIndex is 0-based, so Eje_Respuesta 3 becomes index
                                    // 2, the third option.
                                    PreguntaEjercicioClass preguntaClass = new PreguntaEjercicioClass()
                                    {
                                        id = (int)item["Eje_ID"],
                                        materia = (string)item["Eje_Materia"],
                                        pregunta = (string)item["Eje_Pregunta"],
                                        respuestaIndex = (int)item["Eje_Respuesta"] - 1,
                                    };

                                    // Options are read from Eje_Opc1, Eje_Opc2 and so on until the
                                    // first absent key. With Opc1 to Opc4 present the list gets
                                    // four entries, and a gap at Opc3 stops it at two even if Opc4
                                    // exists. A key present with a JSON null yields a JToken
                                    // rather than C# null, so the loop continues and adds a null
                                    // string.
                                    for (int i = 1; item["Eje_Opc" + i] != null; i++)
                                    {
                                        // Add relies on opciones already being a list on the new
                                        // object.
                                        preguntaClass.opciones.Add((string)item["Eje_Opc" + i]);
                                    }

                                    // Entries in resultList keep the order of the JSON array.
                                    resultList.Add(preguntaClass);
                                }

                                // Success carries code 0 and the message "OK".
                                return new QueryResponse<List<PreguntaEjercicioClass>>(true, 0, "OK", resultList);
                            }
                            else
                            {
                                // The error payload is expected to be one JSON object with
                                // errorCode and errorMsg. If errorCode is absent, the int cast
                                // throws and the inner catch reports that exception instead.
                                JObject err = JsonConvert.DeserializeObject<JObject>(CommonFunctions.ReformatString(webServiceResult.Value));
                                int errorCode = (int)err["errorCode"];
                                string errorMsg = (string)err["errorMsg"];

                                // The server's own code and message are passed through unchanged.
                                return new QueryResponse<List<PreguntaEjercicioClass>>(false, errorCode, errorMsg);
                            }
                        }
                        else
                        {
                            return new QueryResponse<List<PreguntaEjercicioClass>>(false, -2, "Sin datos para cargar.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The caught exception's HResult becomes the error code, and the message
                        // starts with the label, as in "getPreguntaList: " followed by the
                        // exception text.
                        return new QueryResponse<List<PreguntaEjercicioClass>>(false, ex.HResult, String.Format("{0}: {1}", "getPreguntaList", ex.Message));
                    }
                }
                else
                {
                    // The response body and status code are not read on this path, so callers get
                    // only -9.
                    return new QueryResponse<List<PreguntaEjercicioClass>>(false, -9, "Ha ocurrido un error desconocido.");
                }
            }
            catch (Exception ex)
            {
                // Reached for failures before a response exists, such as an HttpRequestException
                // from PostAsync or an exception while building the request body.
                return new QueryResponse<List<PreguntaEjercicioClass>>(false, ex.HResult, String.Format("{0}: {1}", "getPreguntaList", ex.Message));
            }
        }

        /// <summary>
        /// Uses the same request and error scheme as GetPreguntaList but calls the ListaMaterial
        /// operation, mapping each record into a MaterialClass with its upload date parsed from
        /// text.
        /// </summary>
        public async System.Threading.Tasks.Task<QueryResponse<List<MaterialClass>>> GetMaterialList(String Materia)
        {
            try
            {
                var extendedPost = new List<Tuple<string,string>>()
                {
                    new Tuple<string, string>("Materia", Materia),
                };
                
                // Besides naming the operation, this value selects the ListaMaterialResponse and
                // ListaMaterialResult elements when the reply is read.
                string method = "ListaMaterial";

                using var client = new HttpClient();

                var content = new StringContent(XmlResponseSerExtended(extendedPost, method).ToString(), Encoding.UTF8, "text/xml");
                content.Headers.Add("SOAPAction", "http://tempuri.org/" + method);

                using HttpResponseMessage res = await client.PostAsync(apiExtendedHost, content);

                if (res.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace myNamespace = "http://tempuri.org/";
                        XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
                        XNamespace xsd = "http://www.w3.org/2001/XMLSchema";
                        XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";

                        var xmlResponse = await res.Content.ReadAsStringAsync();

                        XElement webServiceResult = XDocument.Parse(xmlResponse).Root
                          .Element(soap + "Body")
                          .Element(myNamespace + method + "Response")
                          .Element(myNamespace + method + "Result");

                        if (!String.IsNullOrEmpty(webServiceResult.Value) && webServiceResult.Value != "[]")
                        {
                            if (!Regex.Match(webServiceResult.Value, "errorCode", RegexOptions.IgnoreCase).Success)
                            {
                                List<MaterialClass> resultList = new List<MaterialClass>();

                                foreach (JObject item in JsonConvert.DeserializeObject<List<JObject>>(CommonFunctions.ReformatString(webServiceResult.Value)))
                                {
                                    // Doc_Fecha_Subida is parsed with the es-CL culture, which
                                    // reads numeric dates day first, so the server must send that
                                    // order. Text that doesn't parse throws a FormatException,
                                    // which the inner catch turns into a failure of the whole
                                    // list.
                                    MaterialClass materialClass = new MaterialClass()
                                    {
                                        id = (int)item["Doc_ID"],
                                        materia = (string)item["Doc_Materia"],
                                        descripcion = (string)item["Doc_Descripcion"],
                                        nombre = (string)item["Doc_Nombre"],
                                        fechaSubida = DateTime.Parse((string)item["Doc_Fecha_Subida"], new CultureInfo("es-CL")),
                                    };

                                    resultList.Add(materialClass);
                                }

                                return new QueryResponse<List<MaterialClass>>(true, 0, "OK", resultList);
                            }
                            else
                            {
                                JObject err = JsonConvert.DeserializeObject<JObject>(CommonFunctions.ReformatString(webServiceResult.Value));
                                int errorCode = (int)err["errorCode"];
                                string errorMsg = (string)err["errorMsg"];

                                return new QueryResponse<List<MaterialClass>>(false, errorCode, errorMsg);
                            }
                        }
                        else
                        {
                            return new QueryResponse<List<MaterialClass>>(false, -2, "Sin datos para cargar.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The label "getMaterialList" prefixes the message here and in the outer
                        // catch.
                        return new QueryResponse<List<MaterialClass>>(false, ex.HResult, String.Format("{0}: {1}", "getMaterialList", ex.Message));
                    }
                }
                else
                {
                    return new QueryResponse<List<MaterialClass>>(false, -9, "Ha ocurrido un error desconocido.");
                }
            }
            catch (Exception ex)
            {
                return new QueryResponse<List<MaterialClass>>(false, ex.HResult, String.Format("{0}: {1}", "getMaterialList", ex.Message));
            }
        }

        /// <summary>
        /// Lists groups for a numeric user id through the ListaGrupos operation, mapping each
        /// record into a NotiGrupos with id, name, description and an integer type.
        /// </summary>
        public async System.Threading.Tasks.Task<QueryResponse<List<NotiGrupos>>> GetNotiGroupList(int userId)
        {
            try
            {
                // The id is converted to text because the request parameters are string pairs.
                var extendedPost = new List<Tuple<string, string>>()
                {
                    new Tuple<string, string>("idUsuario", userId.ToString()),
                };

                string method = "ListaGrupos";

                using var client = new HttpClient();

                var content = new StringContent(XmlResponseSerExtended(extendedPost, method).ToString(), Encoding.UTF8, "text/xml");
                content.Headers.Add("SOAPAction", "http://tempuri.org/" + method);

                using HttpResponseMessage res = await client.PostAsync(apiExtendedHost, content);

                if (res.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace myNamespace = "http://tempuri.org/";
                        XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
                        XNamespace xsd = "http://www.w3.org/2001/XMLSchema";
                        XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";

                        var xmlResponse = await res.Content.ReadAsStringAsync();

                        XElement webServiceResult = XDocument.Parse(xmlResponse).Root
                          .Element(soap + "Body")
                          .Element(myNamespace + method + "Response")
                          .Element(myNamespace + method + "Result");

                        if (!String.IsNullOrEmpty(webServiceResult.Value) && webServiceResult.Value != "[]")
                        {
                            if (!Regex.Match(webServiceResult.Value, "errorCode", RegexOptions.IgnoreCase).Success)
                            {
                                List<NotiGrupos> resultList = new List<NotiGrupos>();

                                foreach (JObject item in JsonConvert.DeserializeObject<List<JObject>>(CommonFunctions.ReformatString(webServiceResult.Value)))
                                {
                                    // Gru_Tipo is cast to int like Gru_ID, so a missing or
                                    // non-numeric type fails the call through the inner catch.
                                    NotiGrupos NotiGrupo = new NotiGrupos()
                                    {
                                        id = (int)item["Gru_ID"],
                                        nombre = (string)item["Gru_Nombre"],
                                        descripcion = (string)item["Gru_Descripcion"],
                                        tipo = (int)item["Gru_Tipo"],
                                    };

                                    resultList.Add(NotiGrupo);
                                }

                                return new QueryResponse<List<NotiGrupos>>(true, 0, "OK", resultList);
                            }
                            else
                            {
                                JObject err = JsonConvert.DeserializeObject<JObject>(CommonFunctions.ReformatString(webServiceResult.Value));
                                int errorCode = (int)err["errorCode"];
                                string errorMsg = (string)err["errorMsg"];

                                return new QueryResponse<List<NotiGrupos>>(false, errorCode, errorMsg);
                            }
                        }
                        else
                        {
                            // As with the other lists, a user with no groups ("[]") gets code -2,
                            // not an empty success.
                            return new QueryResponse<List<NotiGrupos>>(false, -2, "Sin datos para cargar.");
                        }
                    }
                    catch (Exception ex)
                    {
                        return new QueryResponse<List<NotiGrupos>>(false, ex.HResult, String.Format("{0}: {1}", "getNotiGroupList", ex.Message));
                    }
                }
                else
                {
                    return new QueryResponse<List<NotiGrupos>>(false, -9, "Ha ocurrido un error desconocido.");
                }
            }
            catch (Exception ex)
            {
                return new QueryResponse<List<NotiGrupos>>(false, ex.HResult, String.Format("{0}: {1}", "getNotiGroupList", ex.Message));
            }
        }

        /// <summary>
        /// Lists notifications for a user rut through the ListaNotificaciones operation. Its error
        /// messages use the label "getNotifications", which matches the method name.
        /// </summary>
        public async System.Threading.Tasks.Task<QueryResponse<List<NotiClass>>> getNotifications(string userRut)
        {
            try
            {
                var extendedPost = new List<Tuple<string, string>>()
                {
                    new Tuple<string, string>("rut", userRut),
                };

                string method = "ListaNotificaciones";

                using var client = new HttpClient();

                var content = new StringContent(XmlResponseSerExtended(extendedPost, method).ToString(), Encoding.UTF8, "text/xml");
                content.Headers.Add("SOAPAction", "http://tempuri.org/" + method);

                using HttpResponseMessage res = await client.PostAsync(apiExtendedHost, content);

                if (res.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace myNamespace = "http://tempuri.org/";
                        XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
                        XNamespace xsd = "http://www.w3.org/2001/XMLSchema";
                        XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";

                        var xmlResponse = await res.Content.ReadAsStringAsync();

                        XElement webServiceResult = XDocument.Parse(xmlResponse).Root
                          .Element(soap + "Body")
                          .Element(myNamespace + method + "Response")
                          .Element(myNamespace + method + "Result");

                        if (!String.IsNullOrEmpty(webServiceResult.Value) && webServiceResult.Value != "[]")
                        {
                            if (!Regex.Match(webServiceResult.Value, "errorCode", RegexOptions.IgnoreCase).Success)
                            {
                                List<NotiClass> resultList = new List<NotiClass>();

                                foreach (JObject item in JsonConvert.DeserializeObject<List<JObject>>(CommonFunctions.ReformatString(webServiceResult.Value)))
                                {
                                    // Not_Fecha is parsed under en-US, which reads month before
                                    // day. This differs from the es-CL parsing of material dates,
                                    // so the two fields' formats are not interchangeable.
                                    NotiClass notiClass = new NotiClass()
                                    {
                                        rut = (string)item["Usu_Rut"],
                                        id = (int)item["Not_ID"],
                                        fecha = DateTime.Parse((string)item["Not_Fecha"], new CultureInfo("en-US")),
                                        titulo = (string)item["Not_Titulo"],
                                        descripcion = (string)item["Not_Descripcion"],
                                        remitenteId = (int)item["Not_Remitente_ID"],
                                        remitenteTipo = (string)item["Tipo_Remitente"],
                                    };

                                    // The comparison is exact and case-sensitive: only the string
                                    // "FALSE" marks a notification unread. "false", a missing
                                    // Leido key (null) or any other text counts as read.
                                    if((string)item["Leido"] == "FALSE")
                                    {
                                        notiClass.leido = false;
                                    }
                                    else
                                    {
                                        notiClass.leido = true;
                                    }

                                    resultList.Add(notiClass);
                                }

                                return new QueryResponse<List<NotiClass>>(true, 0, "OK", resultList);
                            }
                            else
                            {
                                JObject err = JsonConvert.DeserializeObject<JObject>(CommonFunctions.ReformatString(webServiceResult.Value));
                                int errorCode = (int)err["errorCode"];
                                string errorMsg = (string)err["errorMsg"];

                                return new QueryResponse<List<NotiClass>>(false, errorCode, errorMsg);
                            }
                        }
                        else
                        {
                            return new QueryResponse<List<NotiClass>>(false, -2, "Sin datos para cargar.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parsing or mapping failures, including a bad Not_Fecha, are reported
                        // here with the exception's HResult.
                        return new QueryResponse<List<NotiClass>>(false, ex.HResult, String.Format("{0}: {1}", "getNotifications", ex.Message));
                    }
                }
                else
                {
                    return new QueryResponse<List<NotiClass>>(false, -9, "Ha ocurrido un error desconocido.");
                }
            }
            catch (Exception ex)
            {
                return new QueryResponse<List<NotiClass>>(false, ex.HResult, String.Format("{0}: {1}", "getNotifications", ex.Message));
            }
        }
    }
}
