/*
 * Calls four remote procedures that take a rut: attendance totals per area, weekly schedule,
 * promissory note list and the installments of one note. A fifth method merges three simulation
 * queries. Each fetch builds a name/value parameter list and passes it with a procedure name to
 * XmlResponseSer to make the request body, then posts it to apiHost. It then unescapes the reply,
 * walks Envelope/Body/ProcesosResponse/ProcesosResult/NewDataSet and maps every Table1 row to a
 * typed object. All results come back in QueryResponse with one code scheme: 0 for success, -1 for
 * a non-success HTTP status, -2 for no rows, and the exception's HResult for anything thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Xml.Linq;
using System.Globalization;

namespace PrinoVia.Core
{
    public partial class ApiHelper
    {
		/// <summary>
		/// Returns one AsistenciaExpClass per Table1 row, each holding an area id and name with its
		/// presente, realizadas and porcen_asist counts. The method does not let exceptions escape,
		/// because its two catch blocks turn them into a failed QueryResponse.
		/// </summary>
		public async Task<QueryResponse<List<AsistenciaExpClass>>> GetTotalAssist (string rut)
		{
			try {
                var asistenciaResult = new List<AsistenciaExpClass> ();

                List<Tuple<string, string>> parametros = new List<Tuple<string, string>>();
                // The rut is sent as given, with no formatting or checks, so an empty or malformed
                // rut is left for the server to answer.
                parametros.Add(new Tuple<string, string>("rut", rut));
                // The resumen flag is sent as the text "1" together with the rut; the other
                // fetches in this file send no such flag.
                parametros.Add(new Tuple<string, string>("resumen", "1"));

                // Every fetch here passes 1 as the third argument to XmlResponseSer and sends the
                // resulting text as UTF-8 with a text/xml content type.
                var content = new StringContent(XmlResponseSer(parametros, "App_WS_AsistenciaTotalXRut", 1).ToString(), Encoding.UTF8, "text/xml");
                // A new client is made for each call, and both it and the response are disposed
                // when the method leaves scope, which is after the return value is built.
                using var client = new HttpClient();
                using var result = await client.PostAsync(apiHost, content);

                // Only a 2xx status goes on to parsing; any other status becomes code -1 without
                // the body being read.
                if (result.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace xNamespace = XNamespace.Get("http://tempuri.org/");
                        XNamespace soapEnvelopeNameSpace = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        var responseBody = await result.Content.ReadAsStringAsync();
                        

                        // The rows come back as escaped XML text inside ProcesosResult. Turning
                        // &lt; and &gt; back into angle brackets makes them real child elements,
                        // so the chain below can reach NewDataSet. Other entities, such as &amp;,
                        // are left as they are.
                        XDocument asistencias = XDocument.Parse(responseBody.Replace("&lt;", "<").Replace("&gt;", ">"));

                        // Element returns null for an absent node, so a missing level in this
                        // chain throws NullReferenceException, which the inner catch reports with
                        // its HResult.
                        var valoresNodes = asistencias
                                            .Root
                                            .Element(soapEnvelopeNameSpace + "Body")
                                            .Element(xNamespace + "ProcesosResponse")
                                            .Element(xNamespace + "ProcesosResult")
                                            .Element(xNamespace + "NewDataSet")
                                            .Elements(xNamespace + "Table1");

                        // Elements is lazy: Count() walks the rows once here and the foreach walks
                        // them again. Zero rows gives code -2 and a null list, not an empty list,
                        // so callers see no data as a failure.
                        if(valoresNodes.Count() == 0){
                            return new QueryResponse<List<AsistenciaExpClass>> (false, -2, "Sin datos para cargar.", null);
                        }

                        foreach(XElement valorNode in valoresNodes){
                            // Convert.ToInt32 throws FormatException on empty or non-integer text
                            // such as 85.5. The first bad row then aborts the whole list through
                            // the inner catch rather than being skipped.
                            var asistenciaArea = new AsistenciaExpClass{
                                areaId =  Convert.ToInt32(valorNode.Element(xNamespace + "id_area").Value),
                                areaName = valorNode.Element(xNamespace + "area_app").Value,
                                presente = Convert.ToInt32(valorNode.Element(xNamespace + "presente").Value),
                                realizadas = Convert.ToInt32(valorNode.Element(xNamespace + "realizadas").Value),
                                porcentaje = Convert.ToInt32(valorNode.Element(xNamespace + "porcen_asist").Value)
                            };
                            asistenciaResult.Add(asistenciaArea);
                        }

                        return new QueryResponse<List<AsistenciaExpClass>> (true, 0, "OK", asistenciaResult);
                    }
                    catch (Exception xmle)
                    {
                        // funcName() supplies the message prefix, and the error code is the
                        // exception's HResult, not -1 or -2, so callers can tell parse failures
                        // from HTTP and no-data failures.
                        return new QueryResponse<List<AsistenciaExpClass>> (false, xmle.HResult, $"{ funcName() }: { xmle.Message }", null);
                    }

                }
                else
                {
                     return new QueryResponse<List<AsistenciaExpClass>> (false, -1, "No se ha podido conectar con el Servidor.", null);
                }
			} catch (Exception e){
                // This outer catch handles failures before parsing, such as building the request
                // or the POST itself, for example an HttpRequestException when the host cannot be
                // reached.
                return new QueryResponse<List<AsistenciaExpClass>> (false, e.HResult, $"{ funcName() }: { e.Message }", null);
			}
		}

        /// <summary>
        /// Maps each Table1 row to one HorarioClass for a weekday and block number in an area, with
        /// its campus and room. hra_inicio and hra_fin are kept as raw strings, so no time parsing
        /// can fail here.
        /// </summary>
        public async Task<QueryResponse<List<HorarioClass>>> GetHorario(string rut)
        {
            try
            {
                var horarioResult = new List<HorarioClass>();
                
                List<Tuple<string, string>> parametros = new List<Tuple<string, string>>();
                parametros.Add(new Tuple<string, string>("rut", rut));

                // Only the rut is sent; the procedure name App_WS_horarios alone selects the
                // schedule query.
                var content = new StringContent(XmlResponseSer(parametros, "App_WS_horarios", 1).ToString(), Encoding.UTF8, "text/xml");
                using var client = new HttpClient();
                using var result = await client.PostAsync(apiHost, content);

                if (result.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace xNamespace = XNamespace.Get("http://tempuri.org/");
                        XNamespace soapEnvelopeNameSpace = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        var responseBody = await result.Content.ReadAsStringAsync();


                        XDocument horarios = XDocument.Parse(responseBody.Replace("&lt;", "<").Replace("&gt;", ">"));

                        var valoresNodes = horarios
                                            .Root
                                            .Element(soapEnvelopeNameSpace + "Body")
                                            .Element(xNamespace + "ProcesosResponse")
                                            .Element(xNamespace + "ProcesosResult")
                                            .Element(xNamespace + "NewDataSet")
                                            .Elements(xNamespace + "Table1");

                        // Same no-rows rule as the attendance query: code -2 with a null list.
                        if(valoresNodes.Count() == 0){
                            return new QueryResponse<List<HorarioClass>>(false, -2, "Sin datos para cargar.", null);
                        }

                        foreach (XElement valorNode in valoresNodes)
                        {
                            // dia_semana, nro_bloque and id_area must be integer text, or the
                            // whole call fails with the parse exception's HResult. The string
                            // fields only need their elements to exist.
                            var horarioByDay = new HorarioClass
                            {
                                sede = valorNode.Element(xNamespace + "nombre_sede").Value,
                                areaId = Convert.ToInt32(valorNode.Element(xNamespace + "id_area").Value),
                                areaName = valorNode.Element(xNamespace + "area_app").Value,
                                dayId = Convert.ToInt32(valorNode.Element(xNamespace + "dia_semana").Value),
                                blockId = Convert.ToInt32(valorNode.Element(xNamespace + "nro_bloque").Value),
                                sala = valorNode.Element(xNamespace + "sala").Value,
                                horaInicio = valorNode.Element(xNamespace + "hra_inicio").Value,
                                horaFin = valorNode.Element(xNamespace + "hra_fin").Value
                            };
                            horarioResult.Add(horarioByDay);
                        }

                        return new QueryResponse<List<HorarioClass>>(true, 0, "OK", horarioResult);
                    }
                    catch (Exception xmle)
                    {
                        return new QueryResponse<List<HorarioClass>>(false, xmle.HResult, $"{ funcName() }: { xmle.Message }", null);
                    }

                }
                else
                {
                    // Any non-2xx status is reported the same way as in the other fetches, so a
                    // server error and an unreachable route through the proxy look alike to
                    // callers.
                    return new QueryResponse<List<HorarioClass>>(false, -1, "No se ha podido conectar con el Servidor.", null);
                }
            }
            catch (Exception e)
            {
                return new QueryResponse<List<HorarioClass>>(false, e.HResult, $"{ funcName() }: { e.Message }", null);
            }
        }

        /// <summary>
        /// Lists the promissory notes for a rut. Only the note id, student rut and student name are
        /// read from each row; any other columns in the row are ignored.
        /// </summary>
        public async Task<QueryResponse<List<pagareResumeClass>>> GetPagareResume(string rut)
        {
            try
            {
                var pagareResumeResult = new List<pagareResumeClass>();

                List<Tuple<string, string>> parametros = new List<Tuple<string, string>>();
                parametros.Add(new Tuple<string, string>("rut", rut));

                var content = new StringContent(XmlResponseSer(parametros, "App_ws_pagares_por_rut", 1).ToString(), Encoding.UTF8, "text/xml");
                using var client = new HttpClient();
                using var result = await client.PostAsync(apiHost, content);

                if (result.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace xNamespace = XNamespace.Get("http://tempuri.org/");
                        XNamespace soapEnvelopeNameSpace = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        var responseBody = await result.Content.ReadAsStringAsync();


                        XDocument pagares = XDocument.Parse(responseBody.Replace("&lt;", "<").Replace("&gt;", ">"));

                        var valoresNodes = pagares
                                            .Root
                                            .Element(soapEnvelopeNameSpace + "Body")
                                            .Element(xNamespace + "ProcesosResponse")
                                            .Element(xNamespace + "ProcesosResult")
                                            .Element(xNamespace + "NewDataSet")
                                            .Elements(xNamespace + "Table1");

                        if(valoresNodes.Count() == 0){
                            // No notes for the rut gives code -2 with a null list.
                            return new QueryResponse<List<pagareResumeClass>> (false, -2, "Sin datos para cargar.", null);
                        }

                        foreach(XElement valorNode in valoresNodes){
                            var pagareResume = new pagareResumeClass
                            {
                                pagareId = Convert.ToInt32(valorNode.Element(xNamespace + "id_pagare").Value),
                                alumnoRut = valorNode.Element(xNamespace + "rut_alumno").Value,
                                alumnoName = valorNode.Element(xNamespace + "alumno").Value
                            };
                            // Rows are added in the order the server returned them, with no
                            // sorting or de-duplication, so a repeated id_pagare appears twice.
                            pagareResumeResult.Add(pagareResume);
                        }

                        return new QueryResponse<List<pagareResumeClass>> (true, 0, "OK", pagareResumeResult);
                    }
                    catch (Exception xmle)
                    {
                        return new QueryResponse<List<pagareResumeClass>> (false, xmle.HResult, $"{ funcName() }: { xmle.Message }", null);
                    }

                }
                else
                {
                    return new QueryResponse<List<pagareResumeClass>> (false, -1, "No se ha podido conectar con el Servidor.", null);
                }
            }
            catch (Exception e)
            {
                return new QueryResponse<List<pagareResumeClass>> (false, e.HResult, $"{ funcName() }: { e.Message }", null);
            }
        }

        /// <summary>
        /// Returns the installment rows of one note. pagareId is sent under the name numPagare as
        /// its decimal string, for example 123 becomes "123".
        /// </summary>
        public async Task<QueryResponse<List<pagareInfoClass>>> GetPagareInfo(string rut, int pagareId)
        {
            try
            {
                var resultado = new List<pagareInfoClass>();

                List<Tuple<string, string>> parametros = new List<Tuple<string, string>>();
                parametros.Add(new Tuple<string, string>("rut", rut));
                parametros.Add(new Tuple<string, string>("numPagare", pagareId.ToString()));

                var content = new StringContent(XmlResponseSer(parametros, "App_ws_cuotas_por_pagar_pagare", 1).ToString(), Encoding.UTF8, "text/xml");
                using var client = new HttpClient();
                using var result = await client.PostAsync(apiHost, content);

                if (result.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace xNamespace = XNamespace.Get("http://tempuri.org/");
                        XNamespace soapEnvelopeNameSpace = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

                        var responseBody = await result.Content.ReadAsStringAsync();
                        // Besides unescaping, every pair of spaces is removed from the whole body
                        // before parsing, so padded values shrink as well. Four spaces become
                        // none, three become one, and a value such as "x  " arrives as "x" for the
                        // check further down.
                        XDocument pagares = XDocument.Parse(responseBody.Replace("&lt;", "<").Replace("&gt;", ">").Replace("  ",""));

                        var valoresNodes = pagares
                                            .Root
                                            .Element(soapEnvelopeNameSpace + "Body")
                                            .Element(xNamespace + "ProcesosResponse")
                                            .Element(xNamespace + "ProcesosResult")
                                            .Element(xNamespace + "NewDataSet")
                                            .Elements(xNamespace + "Table1");

                        // An empty result here means the note has no debt, but it is still code -2
                        // with a null list.
                        if(valoresNodes.Count() == 0){
                            return new QueryResponse<List<pagareInfoClass>> (false, -2, "El pagare no registra deuda.", null);
                        }

                        foreach (XElement valorNode in valoresNodes)
                        {
                            // All amounts and ids are parsed as int, so a decimal amount such as
                            // 1500.5 throws FormatException and fails the whole call. conceptos is
                            // copied as text.
                            var pagareInfo = new pagareInfoClass
                            {
                                pagareId = Convert.ToInt32(valorNode.Element(xNamespace + "id_pagare").Value),
                                cuotaId = Convert.ToInt32(valorNode.Element(xNamespace + "nro_cuota").Value),
                                status = valorNode.Element(xNamespace + "Estado").Value,
                                cuotaMonto = Convert.ToInt32(valorNode.Element(xNamespace + "monto_cuota").Value),
                                cuotaAbono = Convert.ToInt32(valorNode.Element(xNamespace + "abono_cuota").Value),
                                cuotaSaldo = Convert.ToInt32(valorNode.Element(xNamespace + "saldo_cuota").Value),
                                recargo = Convert.ToInt32(valorNode.Element(xNamespace + "recargos").Value),
                                montoAPagar = Convert.ToInt32(valorNode.Element(xNamespace + "monto_a_pagar").Value),
                                empresaId = Convert.ToInt32(valorNode.Element(xNamespace + "id_empresa").Value),
                                conceptos = valorNode.Element(xNamespace + "conceptos").Value
                            };
                            // Dates are optional. An empty vencimiento element leaves the field
                            // unassigned, but an absent element throws on .Value and fails the
                            // call.
                            if(!String.IsNullOrEmpty(valorNode.Element(xNamespace + "vencimiento").Value)){
                                // Parsing with the es-CL culture reads numeric dates day first, so
                                // the same text would give a different date under an en-US
                                // culture.
                                pagareInfo.vencimiento = DateTime.Parse(valorNode.Element(xNamespace + "vencimiento").Value,new System.Globalization.CultureInfo("es-CL"));
                            }

                            // fecha_pago follows the same rule: empty means not assigned, and text
                            // is parsed with es-CL day-first order.
                            if(!String.IsNullOrEmpty(valorNode.Element(xNamespace + "fecha_pago").Value)){
                                pagareInfo.fechaPago = DateTime.Parse(valorNode.Element(xNamespace + "fecha_pago").Value,new System.Globalization.CultureInfo("es-CL"));
                            }
                             
                            // startToPay is true only when conceptos is exactly the lowercase text
                            // x, compared case-sensitively after the space stripping above. Any
                            // other value, including an empty one, sets it false.
                            if(valorNode.Element(xNamespace + "conceptos").Value == "x"){
                                pagareInfo.startToPay = true;
                            }else{
                                pagareInfo.startToPay = false;
                            }

                            resultado.Add(pagareInfo);
                        }

                        // Code 0 means every row parsed; a single failing row never gives a
                        // partial list.
                        return new QueryResponse<List<pagareInfoClass>> (true, 0, "OK", resultado);
                    }
                    catch (Exception xmle)
                    {
                        return new QueryResponse<List<pagareInfoClass>> (false, xmle.HResult,$"{ funcName() }: { xmle.Message }", null);
                    }

                }
                else
                {
                    return new QueryResponse<List<pagareInfoClass>> (false, -1, "No se ha podido conectar con el Servidor.", null);
                }
            }
            catch (Exception e)
            {
                return new QueryResponse<List<pagareInfoClass>> (false, e.HResult, $"{ funcName() }: { e.Message }", null);
            }
        }



        /// <summary>
        /// Loads three simulation lists for a rut and returns them together. The three queries are
        /// awaited one after another, so the total wait is the sum of the three.
        /// </summary>
        public async Task<QueryResponse<List<SalasSimProgramadas>,List<SimProgramadas>,List<SimInscrito>>> getSimulacionesProgramadas (string rut)
        {
            try
            {
                // These placeholder failures are overwritten by the awaits below before they are
                // read.
                var salasResult = new QueryResponse<List<SalasSimProgramadas>>(false, -2, "No hay realizado la carga.", null);
                var simuladoProgramResult = new QueryResponse<List<SimProgramadas>>(false, -2, "No hay realizado la carga.", null);
                var simuladoInscritoResult = new QueryResponse<List<SimInscrito>>(false, -2, "No hay realizado la carga.", null);

                salasResult = await GetSalasSimProgramadas(rut);
                simuladoProgramResult = await GetSimProgramadas(rut);
                simuladoInscritoResult = await GetSimInscritos(rut);

                // All three queries must succeed. If any one fails, the separate codes and
                // messages are dropped and a general -2 with three null lists is returned, even
                // when two of the lists loaded.
                if(salasResult.IsSuccess && simuladoProgramResult.IsSuccess && simuladoInscritoResult.IsSuccess){
                    return new QueryResponse<List<SalasSimProgramadas>,List<SimProgramadas>,List<SimInscrito>>
                    (true, 0, "OK", salasResult.Object, simuladoProgramResult.Object, simuladoInscritoResult.Object);
                }else{
                    return new QueryResponse<List<SalasSimProgramadas>,List<SimProgramadas>,List<SimInscrito>>
                    (false, -2, "No se ha podido obtener los datos de Simulaciones.", null, null, null);
                }
            }
            catch (Exception e)
            {
                // An exception from any of the three calls lands here, and results from calls that
                // had already finished are discarded.
                return new QueryResponse<List<SalasSimProgramadas>,List<SimProgramadas>,List<SimInscrito>>
                    (false, e.HResult, $"{ funcName() }: { e.Message }", null, null, null);
            }
        }   
    }
}
