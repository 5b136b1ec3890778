using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PCLStorage;
using System.Xml.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Globalization;
using System.Threading.Tasks;

namespace PrinoVia.Core
{
    public partial class ApiHelper
    {
        /// <summary>
        /// Runs the three simulation queries one after another and bundles their lists. A failed
        /// query contributes an empty list, so callers cannot tell "failed" from "nothing found" by
        /// looking at the lists alone.
        /// </summary>
        public async Task<QueryResponse<List<SalasSimProgramadas>, List<SimProgramadas>, List<SimInscrito>>> GetSimPackage(string rut) {
            var resSS = await GetSalasSimProgramadas(rut);
            var SS = new List<SalasSimProgramadas> { };
            // A failure, including the -2 no-data result, keeps the empty default list instead of
            // passing null on.
            if (resSS.IsSuccess && resSS.Object != null) {
                SS = resSS.Object;
            }

            var resSP = await GetSimProgramadas(rut);
            var SP = new List<SimProgramadas> { };
            if (resSP.IsSuccess && resSP.Object != null) {
                SP = resSP.Object;
            }

            var resSI = await GetSimInscritos(rut);
            var SI = new List<SimInscrito> { };
            if (resSI.IsSuccess && resSI.Object != null) {
                SI = resSI.Object;
            }
            
            QueryResponse response;
            // The package counts as successful if at least one of the three queries succeeded.
            if (resSS.IsSuccess || resSP.IsSuccess || resSI.IsSuccess) {
                response = new QueryResponse(true, 0, "Ok", false);
            } else if (!resSS.IsSuccess) {
                response = new QueryResponse(false, resSS.RespCode, resSS.RespMsg); 
            } else if (!resSP.IsSuccess) {
                response = new QueryResponse(false, resSP.RespCode, resSP.RespMsg);
            } else {
                response = new QueryResponse(false, resSI.RespCode, resSI.RespMsg);
            }

            return new QueryResponse<List<SalasSimProgramadas>, List<SimProgramadas>, List<SimInscrito>>(response.IsSuccess, response.RespCode, response.RespMsg, SS, SP, SI);
        }
        /// <summary>
        /// Lists the scheduled simulation rooms for a student. It goes through the generic
        /// stored-procedure call on apiHost and adds no SOAPAction header. The reply wrapper is
        /// always ProcesosResponse and ProcesosResult, whichever procedure was run.
        /// </summary>
        public async Task<QueryResponse<List<SalasSimProgramadas>>> GetSalasSimProgramadas(string rut) {
            try {
                var resSS = new List<SalasSimProgramadas> { };

                var argumentos = new List<Tuple<string, string>>();
                argumentos.Add(new Tuple<string, string>("rut", rut));
                argumentos.Add(new Tuple<string, string>("id_sede", "-1"));

                var content = new StringContent(XmlResponseSer(argumentos, "App_ws_SalasSimProgramadasXSedeAlumno", 1).ToString(), Encoding.UTF8, "text/xml");
                using var httpClient = new HttpClient();

                using HttpResponseMessage res = await httpClient.PostAsync(apiHost, content);

                if (res.IsSuccessStatusCode) {
                    try {
                        XNamespace ws = "http://tempuri.org/";
                        XNamespace soapenv = "http://schemas.xmlsoap.org/soap/envelope/";

                        // The result holds a dataset serialized as escaped XML. Unescaping the
                        // angle brackets turns it into real child elements that can be navigated.
                        // Removing double spaces strips the indentation, but it also changes any
                        // value that contains two consecutive spaces.
                        XDocument doc = XDocument.Parse((await res.Content.ReadAsStringAsync()).Replace("&lt;", "<").Replace("&gt;", ">").Replace("  ", ""));

                        // The unescaped NewDataSet and Table1 elements are looked up in the
                        // tempuri namespace, so they must inherit it from the enclosing result
                        // element.
                        var xTables = doc.Root.Element(soapenv + "Body").Element(ws + "ProcesosResponse").Element(ws + "ProcesosResult").Element(ws + "NewDataSet").Elements(ws + "Table1");

                        if (xTables.Count() == 0) {
                            return new QueryResponse<List<SalasSimProgramadas>>(false, -2, "Sin datos para cargar.");
                        }

                        // Every field is read with .Value and converted with no fallback. A single
                        // row with a missing element or a non-numeric number throws, and the catch
                        // then discards all rows.
                        foreach (var xTable in xTables) {
                            // Only the first 10 characters of Fecha are kept, dropping any time
                            // part, and they are parsed as es-CL with the day first. A value
                            // shorter than 10 characters throws.
                            var tmpSP = new SalasSimProgramadas {
                                areaId = Convert.ToInt32(xTable.Element(ws + "id_area").Value),
                                areaName = xTable.Element(ws + "AREA_APP").Value,
                                pruebaNro = Convert.ToInt32(xTable.Element(ws + "nro_Prueba").Value),
                                pruebaType = Convert.ToInt32(xTable.Element(ws + "Tipo_Prueba").Value),
                                pruebaId = Convert.ToInt32(xTable.Element(ws + "id_evento").Value),
                                fecha = DateTime.Parse(xTable.Element(ws + "Fecha").Value.Substring(0, 10), new System.Globalization.CultureInfo("es-CL")),
                                horaInicio = TimeSpan.Parse(xTable.Element(ws + "hora_inicio").Value),
                                horaTermino = TimeSpan.Parse(xTable.Element(ws + "hora_termino").Value),
                                sala = xTable.Element(ws + "sala").Value,
                                sedeId = Convert.ToInt32(xTable.Element(ws + "id_sede").Value),
                                sedeName = xTable.Element(ws + "nombre_sede").Value,
                                cupoTotal = Convert.ToInt32(xTable.Element(ws + "cupo").Value),
                                cupoUsado = Convert.ToInt32(xTable.Element(ws + "usado").Value),
                                cupoDisponible = Convert.ToInt32(xTable.Element(ws + "cdisp").Value)
                            };

                            resSS.Add(tmpSP);
                        }

                        return new QueryResponse<List<SalasSimProgramadas>>(true, 0, "OK", resSS);
                    } catch(Exception ex) {
                        return new QueryResponse<List<SalasSimProgramadas>>(false, ex.HResult, string.Format("{0}: {1}", "getSalasSimProgramadas", ex.Message));
                    }
                } else {
                    // This service reports an HTTP error status as -1, whereas the ApiHelper
                    // methods using apiExtendedHost report -9.
                    return new QueryResponse<List<SalasSimProgramadas>>(false, -1, "No se ha podido conectar con el Servidor.");
                }
            } catch (Exception ex) {
                return new QueryResponse<List<SalasSimProgramadas>>(false, ex.HResult, string.Format("{0}: {1}", "getSalasSimProgramadas", ex.Message));
            }
        }
        /// <summary>
        /// Lists the scheduled simulations for a student. Same procedure call and all-or-nothing
        /// row mapping as GetSalasSimProgramadas.
        /// </summary>
        public async Task<QueryResponse<List<SimProgramadas>>> GetSimProgramadas(string rut) {
            try {
                var resSP = new List<SimProgramadas> { };

                var argumentos = new List<Tuple<string, string>>();
                argumentos.Add(new Tuple<string, string>("rut", rut));
                argumentos.Add(new Tuple<string, string>("id_sede", "-1"));

                var content = new StringContent(XmlResponseSer(argumentos, "App_ws_SimulacrosProgramadosXSedeAlumno", 1).ToString(), Encoding.UTF8, "text/xml");
                using var httpClient = new HttpClient();

                using HttpResponseMessage res = await httpClient.PostAsync(apiHost, content);

                if (res.IsSuccessStatusCode) {
                    try {
                        XNamespace ws = "http://tempuri.org/";
                        XNamespace soapenv = "http://schemas.xmlsoap.org/soap/envelope/";

                        XDocument doc = XDocument.Parse((await res.Content.ReadAsStringAsync()).Replace("&lt;", "<").Replace("&gt;", ">").Replace("  ", ""));

                        var xTables = doc.Root.Element(soapenv + "Body").Element(ws + "ProcesosResponse").Element(ws + "ProcesosResult").Element(ws + "NewDataSet").Elements(ws + "Table1");

                        if (xTables.Count() == 0) {
                            return new QueryResponse<List<SimProgramadas>>(false, -2, "Sin datos para cargar.");
                        }

                        foreach (var xTable in xTables) {
                            // Evento_x0020_Asociado is how DataSet XML writes a column name
                            // containing a space. Element names are case-sensitive, and nro_prueba
                            // and tipo_prueba are lower case here, unlike in the rooms query.
                            var tmpSP = new SimProgramadas {
                                nombre = xTable.Element(ws + "Prueba").Value,
                                sedeId = Convert.ToInt32(xTable.Element(ws + "id_sede").Value),
                                sedeName = xTable.Element(ws + "nombre_sede").Value,
                                areaId = Convert.ToInt32(xTable.Element(ws + "id_area").Value),
                                pruebaNro = Convert.ToInt32(xTable.Element(ws + "nro_prueba").Value),
                                pruebaType = Convert.ToInt32(xTable.Element(ws + "tipo_prueba").Value),
                                eventoId = Convert.ToInt32(xTable.Element(ws + "Evento_x0020_Asociado").Value)
                            };

                            resSP.Add(tmpSP);
                        }

                        return new QueryResponse<List<SimProgramadas>>(true, 0, "OK", resSP);
                    } catch (Exception ex) {
                        return new QueryResponse<List<SimProgramadas>>(false, ex.HResult, string.Format("{0}: {1}", "getSimProgramadas", ex.Message));
                    }
                } else {
                    return new QueryResponse<List<SimProgramadas>>(false, -1, "No se ha podido conectar con el Servidor.");
                }
            } catch (Exception ex) {
                return new QueryResponse<List<SimProgramadas>>(false, ex.HResult, string.Format("{0}: {1}", "getSimProgramadas", ex.Message));
            }
        }

        /// <summary>
        /// Lists the simulations the student is enrolled in. Only rut is sent; there is no id_sede
        /// argument.
        /// </summary>
        public async Task<QueryResponse<List<SimInscrito>>> GetSimInscritos(string rut) {
            try {
                var resSI = new List<SimInscrito> { };

                var argumentos = new List<Tuple<string, string>>();
                argumentos.Add(new Tuple<string, string>("rut", rut));

                var content = new StringContent(XmlResponseSer(argumentos, "App_ws_SimulacrosInscritosAlumno", 1).ToString(), Encoding.UTF8, "text/xml");
                using var httpClient = new HttpClient();

                using HttpResponseMessage res = await httpClient.PostAsync(apiHost, content);

                if (res.IsSuccessStatusCode) {
                    try {
                        XNamespace ws = "http://tempuri.org/";
                        XNamespace soapenv = "http://schemas.xmlsoap.org/soap/envelope/";

                        XDocument doc = XDocument.Parse((await res.Content.ReadAsStringAsync()).Replace("&lt;", "<").Replace("&gt;", ">").Replace("  ", ""));

                        var xOutput = doc.Root.Element(soapenv + "Body").Element(ws + "ProcesosResponse").Element(ws + "ProcesosResult").Element(ws + "NewDataSet");

                        // A missing or empty NewDataSet means no enrolments. That is returned as
                        // success with an empty list, not as -2.
                        if (xOutput == null || xOutput.Value == "")
                        {
                            return new QueryResponse<List<SimInscrito>>(true, 0, "OK", new List<SimInscrito>());
                        }

                        var xTables = xOutput.Elements(ws + "Table1");

                        // A NewDataSet that holds content but no Table1 rows is still reported as
                        // -2.
                        if (xTables.Count() == 0) {
                            return new QueryResponse<List<SimInscrito>>(false, -2, "Sin datos para cargar.");
                        }

                        foreach (var xTable in xTables) {
                            // FechaProg is parsed whole, without the substring used in
                            // GetSalasSimProgramadas. The sala field is filled from id_sala.
                            var tmpSI = new SimInscrito {
                                pruebaId = Convert.ToInt32(xTable.Element(ws + "id_evento").Value),
                                areaId = Convert.ToInt32(xTable.Element(ws + "id_area").Value),
                                areaName = xTable.Element(ws + "AREA_APP").Value,
                                pruebaName = xTable.Element(ws + "Prueba").Value,
                                pruebaNro = Convert.ToInt32(xTable.Element(ws + "nro_prueba").Value),
                                sala = xTable.Element(ws + "id_sala").Value,
                                sedeId = Convert.ToInt32(xTable.Element(ws + "id_sede").Value),
                                fecha = DateTime.Parse(xTable.Element(ws + "FechaProg").Value, new CultureInfo("es-CL")),
                                horaInicio = TimeSpan.Parse(xTable.Element(ws + "Hora_Inicio").Value),
                                horaTermino = TimeSpan.Parse(xTable.Element(ws + "Hora_Termino").Value)
                            };
                            resSI.Add(tmpSI);
                        }

                        return new QueryResponse<List<SimInscrito>>(true, 0, "OK", resSI);
                    } catch (Exception ex) {
                        return new QueryResponse<List<SimInscrito>>(false, ex.HResult, string.Format("{0}: {1}", "getSimInscritos", ex.Message));
                    }
                } else {
                    return new QueryResponse<List<SimInscrito>>(false, -1, "No se ha podido conectar con el Servidor.");
                }
            } catch (Exception ex) {
                return new QueryResponse<List<SimInscrito>>(false, ex.HResult, string.Format("{0}: {1}", "getSimInscritos", ex.Message));
            }
        }
    }
}
