/*
 * Wraps five calls to a SOAP service at apiExtendedHost: registering a device, registering a
 * notification, marking notifications as read, fetching one advertisement and fetching a
 * material's document. Each method packs its arguments as name/value tuples, has
 * XmlResponseSerExtended build the request body for the named operation, and posts it with a
 * SOAPAction header of the tempuri namespace plus that operation name. The reply's
 * Body/{method}Response/{method}Result text is JSON, passed through CommonFunctions.ReformatString
 * and then read for a status code. Every outcome, failures included, comes back as a QueryResponse
 * rather than an exception, and the methods share no state beyond apiExtendedHost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace PrinoVia.Core
{
	public partial class ApiHelper
	{
		/// <summary>
		/// Sends the device token, OS, model, user id and device id. Both responseCode 0 and 1
		/// count as success and come back as (true, 0, "Ok"); any other code comes back with the
		/// service's own code and responseMsg.
		/// </summary>
		public async Task<QueryResponse> RegisterDevice(NotificationTokenClass newToken)
		{
			try
			{
				// Tuple order is the order XmlResponseSerExtended receives the parameters in, and
				// each name must match the service's parameter name exactly.
				List<Tuple<string, string>> para = new List<Tuple<string, string>>();
				para.Add(new Tuple<string, string>("token", newToken.token));
				para.Add(new Tuple<string, string>("tipo", newToken.dispOS));
				para.Add(new Tuple<string, string>("modelo", newToken.dispModelo));
				// usuarioId is sent as its ToString() text, so every parameter travels as a
				// string.
				para.Add(new Tuple<string, string>("usuario", newToken.usuarioId.ToString()));
				para.Add(new Tuple<string, string>("device_id", newToken.dispId));

				string method = "IngresaDispositivo";

				// The envelope is sent as UTF-8 text/xml.
				var content = new StringContent(XmlResponseSerExtended(para, method).ToString(), Encoding.UTF8, "text/xml");
				// The SOAPAction value must be the namespace followed by the operation name, the
				// same string used for the Response/Result element names below.
				content.Headers.Add("SOAPAction", "http://tempuri.org/" + method);

				using var client = new HttpClient();
				using HttpResponseMessage response = await client.PostAsync(apiExtendedHost, content);
				// A non-success HTTP status skips parsing and falls through to the -9 result.
				if (response.IsSuccessStatusCode)
				{
					try
					{
                        XNamespace xnsTempuri = XNamespace.Get("http://tempuri.org/");
                        XNamespace xnsInstance = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
                        XNamespace xnsSchema = XNamespace.Get("http://www.w3.org/2001/XMLSchema");
                        XNamespace xnsSoap = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        string responseBody = await response.Content.ReadAsStringAsync();

						// If the Body, Response or Result element is missing, Element returns null
						// and reading .Value throws a NullReferenceException, which the inner
						// catch turns into a failure carrying its HResult.
						XElement result1 = XDocument.Parse(responseBody).Root.Element(xnsSoap + "Body")
							.Element(xnsTempuri + method + "Response")
							.Element(xnsTempuri + method + "Result");
						// An empty result or a literal "[]" yields code -2 without trying to parse
						// JSON.
						if (!string.IsNullOrEmpty(result1.Value) && result1.Value != "[]")
						{
							var jsonResponse = JsonConvert.DeserializeObject<JObject>(CommonFunctions.ReformatString(result1.Value));

							if ((string)jsonResponse["responseCode"] == "0" || (string)jsonResponse["responseCode"] == "1")
							{
								return new QueryResponse(true, 0, "Ok");
							}
							else
							{
								// The (int) cast throws if responseCode is absent or not numeric;
								// the inner catch then reports that exception instead of the
								// service's message.
								return new QueryResponse(false, (int)jsonResponse["responseCode"], (string)jsonResponse["responseMsg"]);
							}
						}
						else
						{
							return new QueryResponse(false, -2, "Sin datos para cargar..");
						}
					}
					catch (Exception ex)
					{
						// Parse and JSON errors are tagged "registerDevice" so the message shows
						// which call failed.
						return new QueryResponse(false, ex.HResult, string.Format("{0}: {1}", "registerDevice", ex.Message));
					}
				}

				return new QueryResponse(false, -9, "Ha ocurrido un error desconocido.");
			}
			catch (Exception ex)
			{
				// The outer catch covers request building and transport failures, such as an
				// unreachable host.
				return new QueryResponse(false, ex.HResult, string.Format("{0}: {1}", "registerDevice", ex.Message));
			}
		}

		/// <summary>
		/// Same flow as RegisterDevice, except that only responseCode 0 counts as success; a 1 here
		/// is returned as a failure.
		/// </summary>
		public async Task<QueryResponse> RegisterNotification(sendNotificationClass newNotification)
		{
			try
			{
				List<Tuple<string, string>> para = new List<Tuple<string, string>>();
				para.Add(new Tuple<string, string>("titulo", newNotification.titulo));
				para.Add(new Tuple<string, string>("descripcion", newNotification.descripcion));
				// Sender, type and group ids are sent as their decimal text.
				para.Add(new Tuple<string, string>("remitente", newNotification.remitenteId.ToString()));
				para.Add(new Tuple<string, string>("tipo", newNotification.tipoId.ToString()));
				para.Add(new Tuple<string, string>("grupo", newNotification.groupId.ToString()));

				string method = "IngresaNotificacion";

				var content = new StringContent(XmlResponseSerExtended(para, method).ToString(), Encoding.UTF8, "text/xml");
				content.Headers.Add("SOAPAction", "http://tempuri.org/" + method);

				using var client = new HttpClient();
				using HttpResponseMessage response = await client.PostAsync(apiExtendedHost, content);
				if (response.IsSuccessStatusCode)
				{
					try
					{
						XNamespace xnsTempuri = XNamespace.Get("http://tempuri.org/");
						XNamespace xnsInstance = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
						XNamespace xnsSchema = XNamespace.Get("http://www.w3.org/2001/XMLSchema");
						XNamespace xnsSoap = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

						string responseBody = await response.Content.ReadAsStringAsync();

						XElement result1 = XDocument.Parse(responseBody).Root.Element(xnsSoap + "Body")
							.Element(xnsTempuri + method + "Response")
							.Element(xnsTempuri + method + "Result");
						if (!string.IsNullOrEmpty(result1.Value) && result1.Value != "[]")
						{
							var jsonResponse = JsonConvert.DeserializeObject<JObject>(CommonFunctions.ReformatString(result1.Value));

							if ((string)jsonResponse["responseCode"] == "0")
							{
								return new QueryResponse(true, 0, "Ok");
							}
							else
							{
								return new QueryResponse(false, (int)jsonResponse["responseCode"], (string)jsonResponse["responseMsg"]);
							}
						}
						else
						{
							return new QueryResponse(false, -2, "Sin datos para cargar..");
						}
					}
					catch (Exception ex)
					{
						return new QueryResponse(false, ex.HResult, string.Format("{0}: {1}", "registerNotification", ex.Message));
					}
				}

				return new QueryResponse(false, -9, "Ha ocurrido un error desconocido.");
			}
			catch (Exception ex)
			{
				return new QueryResponse(false, ex.HResult, string.Format("{0}: {1}", "registerNotification", ex.Message));
			}
		}

		/// <summary>
		/// Sends one request per notification id, one after another, each with the same user id. It
		/// stops at the first failure and returns it, so requests already sent for earlier ids are
		/// not rolled back. An empty list sends nothing and returns success.
		/// </summary>
		public async Task<QueryResponse> markNotificationsAsReaded(List<int> notificationsIds, int userId)
		{
			try
			{
                foreach (int notificationId in notificationsIds)
                {
                    List<Tuple<string, string>> para = new List<Tuple<string, string>>();
                    para.Add(new Tuple<string, string>("usuario", userId.ToString()));
                    para.Add(new Tuple<string, string>("notificacion", notificationId.ToString()));

                    string method = "MarcarNotificacionComoLeida";

                    var content = new StringContent(XmlResponseSerExtended(para, method).ToString(), Encoding.UTF8, "text/xml");
                    content.Headers.Add("SOAPAction", "http://tempuri.org/" + method);

                    // A new client and response are created and disposed on each pass of the loop.
                    using var client = new HttpClient();
                    using HttpResponseMessage response = await client.PostAsync(apiExtendedHost, content);
                    if (response.IsSuccessStatusCode)
                    {
                        try
                        {
                            XNamespace xnsTempuri = XNamespace.Get("http://tempuri.org/");
                            XNamespace xnsInstance = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
                            XNamespace xnsSchema = XNamespace.Get("http://www.w3.org/2001/XMLSchema");
                            XNamespace xnsSoap = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                            string responseBody = await response.Content.ReadAsStringAsync();

                            XElement result1 = XDocument.Parse(responseBody).Root.Element(xnsSoap + "Body")
                                .Element(xnsTempuri + method + "Response")
                                .Element(xnsTempuri + method + "Result");
                            // Unlike the other methods, a "[]" result is not rejected here and
                            // goes on to JSON parsing.
                            if (!string.IsNullOrEmpty(result1.Value))
                            {
                                var jsonResponse = JsonConvert.DeserializeObject<JObject>(CommonFunctions.ReformatString(result1.Value));

                                // Code 0 returns nothing and the loop moves on; any other code
                                // ends the loop with the service's code and message.
                                if ((string)jsonResponse["responseCode"] != "0")
                                {
                                    return new QueryResponse(false, (int)jsonResponse["responseCode"], (string)jsonResponse["responseMsg"]);
                                }
                            }
                            else
                            {
                                return new QueryResponse(false, -2, "Sin datos para cargar..");
                            }
                        }
                        catch (Exception ex)
                        {
                            return new QueryResponse(false, ex.HResult, string.Format("{0}: {1}", "markNotificationAsReaded", ex.Message));
                        }
                    }
                    else
                    {
                        // A non-success HTTP status here gives -1 instead of the -9 the other
                        // methods return.
                        return new QueryResponse(false, -1, "No se ha podido establecer conexión con el Servidor.");
                    }
                }

                // Reached only after every id got code 0.
                return new QueryResponse(true, 0, "Ok");
            }
			catch (Exception ex)
			{
				return new QueryResponse(false, ex.HResult, string.Format("{0}: {1}", "markNotificationAsReaded", ex.Message));
			}
		}

		/// <summary>
		/// Takes no arguments, so the parameter list stays empty. A success reply is a JSON array
		/// whose first object supplies Pub_Logo as imageUrl and Pub_Texto as text; an error reply
		/// is a single object carrying errorCode and errorMsg.
		/// </summary>
		public async Task<QueryResponse<PublicidadClass>> GetPublicidad()
		{
			try
			{
				List<Tuple<string, string>> para = new List<Tuple<string, string>>();

				string method = "ObtenerPublicidad";

				var content = new StringContent(XmlResponseSerExtended(para, method).ToString(), Encoding.UTF8, "text/xml");
				content.Headers.Add("SOAPAction", "http://tempuri.org/" + method);

				using var client = new HttpClient();
				using HttpResponseMessage response = await client.PostAsync(apiExtendedHost, content);
				if (response.IsSuccessStatusCode)
				{
					try
					{
						XNamespace xnsTempuri = XNamespace.Get("http://tempuri.org/");
						XNamespace xnsInstance = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
						XNamespace xnsSchema = XNamespace.Get("http://www.w3.org/2001/XMLSchema");
						XNamespace xnsSoap = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

						string responseBody = await response.Content.ReadAsStringAsync();

						XElement result1 = XDocument.Parse(responseBody).Root.Element(xnsSoap + "Body")
							.Element(xnsTempuri + method + "Response")
							.Element(xnsTempuri + method + "Result");
						if (!string.IsNullOrEmpty(result1.Value) && result1.Value != "[]")
						{
							// The reply's shape is chosen by a case-insensitive search for the
							// text errorCode anywhere in the raw result. If it is absent, the
							// result is read as a list of objects; if present, as one error
							// object.
							if (!Regex.Match(result1.Value, "errorCode", RegexOptions.IgnoreCase).Success)
                            {
                                //El servicio devolvio un objeto JSON
								var objPublicidad = JsonConvert.DeserializeObject<List<JObject>>(CommonFunctions.ReformatString(result1.Value)).FirstOrDefault();

                                // Only the first advertisement in the array is used, and any
                                // others are ignored.
                                PublicidadClass output = new PublicidadClass()
                                {
                                    imageUrl = (string)objPublicidad["Pub_Logo"],
                                    text = (string)objPublicidad["Pub_Texto"]
                                };

                                if(!Uri.IsWellFormedUriString(output.imageUrl, UriKind.Absolute))
                                {
                                    output.imageUrl = "http://" + output.imageUrl;
                                }

                                // The success message here is "OK", where the other methods use
                                // "Ok".
                                return new QueryResponse<PublicidadClass>(true, 0, "OK", output);
                            }
                            else
							{
								var objResponse = JsonConvert.DeserializeObject<JObject>(CommonFunctions.ReformatString(result1.Value));
                                // The error object's errorCode becomes the response code; a
                                // non-numeric errorCode throws and is reported by the catch below.
                                return new QueryResponse<PublicidadClass>(false, (int)objResponse["errorCode"], (string)objResponse["errorMsg"], null);
							}
						}
						else
						{
							return new QueryResponse<PublicidadClass>(false, -2, "Sin datos para cargar.", null);
						}
					}
					catch (Exception ex)
					{
						// Failures in this method carry null data.
						return new QueryResponse<PublicidadClass>(false, ex.HResult, string.Format("{0}: {1}", "getPublicidad", ex.Message), null);
					}
				}

				return new QueryResponse<PublicidadClass>(false, -9, "Ha ocurrido un error desconocido.", null);
			}
			catch (Exception ex)
			{
				return new QueryResponse<PublicidadClass>(false, ex.HResult, string.Format("{0}: {1}", "getPublicidad", ex.Message), null);
			}
		}

        /// <summary>
        /// Asks the service for the document of one material by its id. Unlike the methods above,
        /// status is read from errorCode and errorMsg, and on code 0 the matDoc string is returned
        /// as the data.
        /// </summary>
        public async Task<QueryResponse<string>> GetMaterialUrl(int matId)
		{
			try
			{
                List<Tuple<string, string>> para = new List<Tuple<string, string>>();
                // The material id is sent under the parameter name mate_Id.
                para.Add(new Tuple<string, string>("mate_Id", matId.ToString()));

                string method = "ObtenerMat_Doc";

                var content = new StringContent(XmlResponseSerExtended(para, method).ToString(), Encoding.UTF8, "text/xml");
                content.Headers.Add("SOAPAction", "http://tempuri.org/" + method);

                using var client = new HttpClient();
                using HttpResponseMessage response = await client.PostAsync(apiExtendedHost, content);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace xnsTempuri = XNamespace.Get("http://tempuri.org/");
                        XNamespace xnsInstance = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
                        XNamespace xnsSchema = XNamespace.Get("http://www.w3.org/2001/XMLSchema");
                        XNamespace xnsSoap = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        string responseBody = await response.Content.ReadAsStringAsync();

                        XElement result1 = XDocument.Parse(responseBody).Root.Element(xnsSoap + "Body")
                            .Element(xnsTempuri + method + "Response")
                            .Element(xnsTempuri + method + "Result");
                        if (!string.IsNullOrEmpty(result1.Value) && result1.Value != "[]")
                        {
                            var jsonResponse = JsonConvert.DeserializeObject<JObject>(CommonFunctions.ReformatString(result1.Value));

                            // errorCode is compared as a string, so only the text 0 counts as
                            // success.
                            if ((string)jsonResponse["errorCode"] == "0")
                            {
                                return new QueryResponse<string>(true, 0, "Ok", (string)jsonResponse["matDoc"]);
                            }
                            else
                            {
                                // Failures return an empty string as data rather than null.
                                return new QueryResponse<string>(false, (int)jsonResponse["errorCode"], (string)jsonResponse["errorMsg"], "");
                            }
                        }
                        else
                        {
                            return new QueryResponse<string>(false, -2, "Sin datos para cargar.", "");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions in this method are tagged "getMatDoc".
                        return new QueryResponse<string>(false, ex.HResult, string.Format("{0}: {1}", "getMatDoc", ex.Message), "");
                    }
                }

                // A non-success HTTP status returns -9 with an empty string as data.
                return new QueryResponse<string>(false, -9, "Ha ocurrido un error desconocido.", "");
            }
            catch (Exception ex)
			{
				// Transport and request-building errors also return an empty string as data.
				return new QueryResponse<string>(false, ex.HResult, string.Format("{0}: {1}", "getMatDoc", ex.Message), "");
			}
		}
    }
}
