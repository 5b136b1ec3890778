/*
 * Fetches a student's progress and attendance figures from a SOAP service and maps the returned
 * rows into model objects wrapped in QueryResponse. Each method builds a name/value parameter
 * list, serializes it with XmlResponseSer into a request for a named process, posts it to apiHost,
 * then unescapes the reply so the embedded dataset can be walked down to its Table1 rows. The
 * three progress methods call the same process and differ only in the "control" value (2, 1, 0),
 * which decides which columns they read. Failures come back as QueryResponse codes rather than
 * exceptions: 0 success, -1 non-success HTTP status, -2 no rows, -3 no matching subject, otherwise
 * the caught exception's HResult.
 */
using System;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Globalization;
using System.Linq;
using PrinoVia.Core;

[assembly: Xamarin.Forms.Dependency(typeof(PrinoVia.Core.ApiHelper))]
namespace PrinoVia.Core
{
    public partial class ApiHelper
    {
        /// <summary>
        /// Returns the per-test results of one student, keeping only rows whose area_app equals
        /// materia; the result list is never empty on success.
        /// </summary>
        public async Task<QueryResponse<List<AvanceExtClass>>> GetAvanceByMateria(string rut, string materia)
        {
            try
            {
                var listaItem = new List<AvanceExtClass>();
                var Params = new List<Tuple<string, string>>();
                Params.Add(new Tuple<string, string>("rut", rut));
                // With control set to 2 the rows are read as individual test results carrying
                // nro_prueba, puntaje, fecha_correccion and an optional url_solucionario.
                Params.Add(new Tuple<string, string>("control", "2"));

                // The reply text is sent as UTF-8 "text/xml"; every method in this file passes 1
                // as the third argument to XmlResponseSer.
                var cont = new StringContent(XmlResponseSer(Params, "App_ws_notas_promedio_avance", 1).ToString(), Encoding.UTF8, "text/xml");

                // A new HttpClient is created per call and disposed, together with the response,
                // when the method returns.
                using var client = new HttpClient();
                using HttpResponseMessage respuesta = await client.PostAsync(apiHost, cont);

                if (respuesta.IsSuccessStatusCode)
                {
                    try
                    {
                        var ns = XNamespace.Get("http://tempuri.org/");
                        var soapns = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        var resultSt = await respuesta.Content.ReadAsStringAsync();
                        // The dataset arrives as escaped text inside ProcesosResult, so turning
                        // &lt; and &gt; back into angle brackets lets XDocument parse it as child
                        // elements; other entities are left as they are. If any element on this
                        // path is missing, Element returns null and the next call throws, which
                        // the inner catch reports with its HResult.
                        var xelement = XDocument.Parse(resultSt.Replace("&lt;", "<").Replace("&gt;", ">")).Root.Element(soapns + "Body").Element(ns + "ProcesosResponse").Element(ns + "ProcesosResult").Element(ns + "NewDataSet").Elements(ns + "Table1");

                        // Count() enumerates the rows once here and they are walked again in the
                        // loop; an empty set yields code -2.
                        if (xelement.Count() == 0)
                        {
                            return new QueryResponse<List<AvanceExtClass>>(false, -2, "Sin datos para cargar.");
                        }
                        foreach (XElement xElement in xelement)
                        {
                            // The subject match is an exact, case-sensitive string comparison, and
                            // a row without area_app throws a NullReferenceException.
                            if (xElement.Element(ns + "area_app").Value == materia)
                            {
                                // Convert.ToInt32 needs whole-number text, so a puntaje such as
                                // "12.5" throws FormatException; the correction date is read with
                                // the es-CL culture, which puts the day before the month.
                                AvanceExtClass item = new AvanceExtClass()
                                {
                                    rut = xElement.Element(ns + "rut").Value,
                                    areaName = xElement.Element(ns + "area_app").Value,
                                    pruebaId = Convert.ToInt32(xElement.Element(ns + "nro_prueba").Value),
                                    puntaje = Convert.ToInt32(xElement.Element(ns + "puntaje").Value),
                                    fechaCorreccion = DateTime.Parse(xElement.Element(ns + "fecha_correccion").Value, new CultureInfo("es-CL"))
                                };
                                // url_solucionario is optional, so urlSolucionario keeps its
                                // default when the element is absent.
                                if (xElement.Element(ns + "url_solucionario") != null)
                                    item.urlSolucionario = xElement.Element(ns + "url_solucionario").Value;
                                listaItem.Add(item);
                            }
                        }
                        // Rows were returned but none belonged to the requested subject, which is
                        // reported separately from the empty-dataset case.
                        if (listaItem.Count == 0)
                        {
                            return new QueryResponse<List<AvanceExtClass>>(false, -3, "No se han encontrado avances con esta materia.");
                        }

                        return new QueryResponse<List<AvanceExtClass>>(true, 0, "OK", listaItem);
                    }
                    catch (Exception ex)
                    {
                        // Parsing and mapping errors are caught here and tagged with the method
                        // name, so one malformed row fails the whole call.
                        return new QueryResponse<List<AvanceExtClass>>(false, ex.HResult, string.Format("{0}: {1}", "getAvanceByMateria", ex.Message));
                    }
                }

                // Reached only when the server answered with a non-success status; the response
                // body is not read.
                return new QueryResponse<List<AvanceExtClass>>(false, -1, "No se ha podido conectar con el Servidor.");
            }
            catch (Exception exGlobal)
            {
                // Catches failures from building the request or sending it, such as a network
                // error or an unreachable host.
                return new QueryResponse<List<AvanceExtClass>>(false, exGlobal.HResult, string.Format("{0}: {1}", "getAvanceByMateria", exGlobal.Message));
            }
        }
        /// <summary>
        /// Returns one summary for the student with control set to 1, taken from the first returned
        /// row only.
        /// </summary>
        public async Task<QueryResponse<AvanceResumeClass>> GetAvanceResume(string rut)
        {
            try
            {
                var item = new AvanceResumeClass();
                // Armado de mensaje
                var Params = new List<Tuple<string, string>>();
                Params.Add(new Tuple<string, string>("rut", rut));
                Params.Add(new Tuple<string, string>("control", "1"));

                var cont = new StringContent(XmlResponseSer(Params, "App_ws_notas_promedio_avance", 1).ToString(), Encoding.UTF8, "text/xml");

                using var client = new HttpClient();
                using HttpResponseMessage respuesta = await client.PostAsync(apiHost, cont);

                if (respuesta.IsSuccessStatusCode)
                {
                    try
                    {
                        var ns = XNamespace.Get("http://tempuri.org/");
                        var soapns = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        var resultSt = await respuesta.Content.ReadAsStringAsync();
                        // Same envelope path as the other methods, so a reply missing any level
                        // ends in the inner catch.
                        var xelement = XDocument.Parse(resultSt.Replace("&lt;", "<").Replace("&gt;", ">")).Root.Element(soapns + "Body").Element(ns + "ProcesosResponse").Element(ns + "ProcesosResult").Element(ns + "NewDataSet").Elements(ns + "Table1");

                        if (xelement.Count() == 0)
                        {
                            return new QueryResponse<AvanceResumeClass>(false, -2, "Sin datos para cargar.");
                        }
                        // Any rows after the first are ignored.
                        XElement ele = xelement.First();

                        // Each summary field falls back to 0 when its element is absent, but a
                        // present element with non-integer text still throws and fails the call.
                        if (ele.Element(ns + "Promedio_gral") != null)
                            item.promedio = Convert.ToInt32(ele.Element(ns + "Promedio_gral").Value);
                        else
                            item.promedio = 0;
                        if (ele.Element(ns + "Pruebas_rendidas") != null)
                            item.pruebasRendidas = Convert.ToInt32(ele.Element(ns + "Pruebas_rendidas").Value);
                        else
                            item.pruebasRendidas = 0;
                        if (ele.Element(ns + "total_pruebas") != null)
                            item.totalPruebas = Convert.ToInt32(ele.Element(ns + "total_pruebas").Value);
                        else
                            item.totalPruebas = 0;
                        return new QueryResponse<AvanceResumeClass>(true, 0, "OK", item);
                    }
                    catch (Exception ex)
                    {
                        return new QueryResponse<AvanceResumeClass>(false, ex.HResult, string.Format("{0}: {1}", "getAvanceResume", ex.Message));
                    }
                }

                return new QueryResponse<AvanceResumeClass>(false, -1, "No se ha podido conectar con el Servidor.");
            }
            catch (Exception exGlobal)
            {
                return new QueryResponse<AvanceResumeClass>(false, exGlobal.HResult, string.Format("{0}: {1}", "getAvanceResume", exGlobal.Message));
            }
        }
        /// <summary>
        /// Returns one AvanceClass per row with control set to 0, without filtering; each row must
        /// carry all five elements as integers except area_app.
        /// </summary>
        public async Task<QueryResponse<List<AvanceClass>>> GetAvance(string rut)
        {
            try
            {
                var listaItem = new List<AvanceClass>();
                // Armado de mensaje
                var Params = new List<Tuple<string, string>>();
                Params.Add(new Tuple<string, string>("rut", rut));
                Params.Add(new Tuple<string, string>("control", "0"));

                var cont = new StringContent(XmlResponseSer(Params, "App_ws_notas_promedio_avance", 1).ToString(), Encoding.UTF8, "text/xml");

                using var client = new HttpClient();
                using HttpResponseMessage respuesta = await client.PostAsync(apiHost, cont);

                if (respuesta.IsSuccessStatusCode)
                {
                    try
                    {
                        var ns = XNamespace.Get("http://tempuri.org/");
                        var soapns = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        var resultSt = await respuesta.Content.ReadAsStringAsync();
                        var xelement = XDocument.Parse(resultSt.Replace("&lt;", "<").Replace("&gt;", ">")).Root.Element(soapns + "Body").Element(ns + "ProcesosResponse").Element(ns + "ProcesosResult").Element(ns + "NewDataSet").Elements(ns + "Table1");

                        if (xelement.Count() == 0)
                        {
                            return new QueryResponse<List<AvanceClass>>(false, -2, "Sin datos para cargar.");
                        }
                        foreach (XElement xElement in xelement)
                        {
                            // puntaje1 and puntaje2 become the first and last scores and avance
                            // the difference as sent by the server; nothing is computed here, e.g.
                            // 40, 55 and 15 are copied as-is.
                            AvanceClass item = new AvanceClass()
                            {
                                areaId = Convert.ToInt32(xElement.Element(ns + "id_area").Value),
                                areaName = xElement.Element(ns + "area_app").Value,
                                areaFirstNote = Convert.ToInt32(xElement.Element(ns + "puntaje1").Value),
                                areaLastNote = Convert.ToInt32(xElement.Element(ns + "puntaje2").Value),
                                areaDifNote = Convert.ToInt32(xElement.Element(ns + "avance").Value)
                            };
                            listaItem.Add(item);
                        }

                        // The list has at least one item here, since an empty dataset already
                        // returned -2.
                        return new QueryResponse<List<AvanceClass>>(true, 0, "OK", listaItem);
                    }
                    catch (Exception ex)
                    {
                        return new QueryResponse<List<AvanceClass>>(false, ex.HResult, string.Format("{0}: {1}", "getAvance", ex.Message));
                    }
                }

                return new QueryResponse<List<AvanceClass>>(false, -1, "No se ha podido conectar con el Servidor.");
            }
            catch (Exception exGlobal)
            {
                return new QueryResponse<List<AvanceClass>>(false, exGlobal.HResult, string.Format("{0}: {1}", "getAvance", exGlobal.Message));
            }
        }

        /// <summary>
        /// Returns overall attendance for the student from the App_WS_AsistenciaTotalXRut process,
        /// sending resumen as 0 instead of a control value.
        /// </summary>
        public async Task<QueryResponse<AsistenciaClass>> GetGlobalAssist(string rut)
        {
            try
            {
                // The same instance is filled by every row of the loop below.
                var item = new AsistenciaClass();
                // Armado de mensaje
                var Params = new List<Tuple<string, string>>();
                Params.Add(new Tuple<string, string>("rut", rut));
                Params.Add(new Tuple<string, string>("resumen", "0"));

                var cont = new StringContent(XmlResponseSer(Params, "App_WS_AsistenciaTotalXRut", 1).ToString(), Encoding.UTF8, "text/xml");

                using var client = new HttpClient();
                using HttpResponseMessage respuesta = await client.PostAsync(apiHost, cont);

                if (respuesta.IsSuccessStatusCode)
                {
                    try
                    {
                        var ns = XNamespace.Get("http://tempuri.org/");
                        var soapns = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        var resultSt = await respuesta.Content.ReadAsStringAsync();
                        var xelement = XDocument.Parse(resultSt.Replace("&lt;", "<").Replace("&gt;", ">")).Root.Element(soapns + "Body").Element(ns + "ProcesosResponse").Element(ns + "ProcesosResult").Element(ns + "NewDataSet").Elements(ns + "Table1");

                        if (xelement.Count() == 0)
                        {
                            return new QueryResponse<AsistenciaClass>(false, -2, "Sin datos para cargar.");
                        }
                        // Each row overwrites the previous values, so with two rows the result
                        // holds only the second row's figures.
                        foreach (XElement xElement in xelement)
                        {
                            item.presente = Convert.ToInt32(xElement.Element(ns + "Presente").Value);
                            item.realizadas = Convert.ToInt32(xElement.Element(ns + "realizadas").Value);
                            // Porcen_asist_total must be whole-number text; a value like "85.5"
                            // throws FormatException and is reported by the inner catch.
                            item.porcentaje = Convert.ToInt32(xElement.Element(ns + "Porcen_asist_total").Value);
                        }

                        return new QueryResponse<AsistenciaClass>(true, 0, "OK", item);
                    }
                    catch (Exception ex)
                    {
                        return new QueryResponse<AsistenciaClass>(false, ex.HResult, string.Format("{0}: {1}", "getGlobalAssist", ex.Message));
                    }
                }

                return new QueryResponse<AsistenciaClass>(false, -1, "No se ha podido conectar con el Servidor.");
            }
            catch (Exception exGlobal)
            {
                return new QueryResponse<AsistenciaClass>(false, exGlobal.HResult, string.Format("{0}: {1}", "getGlobalAssist", exGlobal.Message));
            }
        }
    }
}
