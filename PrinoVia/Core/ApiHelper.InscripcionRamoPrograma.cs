/*
 * Four async calls to a SOAP service at apiHost work the same way. Each builds name/value pairs
 * and wraps them with XmlResponseSer into a text/xml request. It posts that request with its own
 * HttpClient and walks the reply's Body, ProcesosResponse and ProcesosResult elements.
 * SetSimInscripcion reads a status text from the reply, while the other three turn the
 * NewDataSet/Table1 rows into lists. Every outcome, including network and parse failures, comes
 * back as a QueryResponse rather than a thrown exception: -1 for an unsuccessful HTTP status, -2
 * for zero rows, and the exception's HResult for anything caught.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Linq;

namespace PrinoVia.Core
{
    public partial class ApiHelper
    {
        /// <summary>
        /// Sends rut, the event id and the action mode. The call succeeds only when the returned
        /// text contains the word OK; otherwise the last numeric code in the text becomes the
        /// error.
        /// </summary>
        public async Task<QueryResponse> SetSimInscripcion(string rut, int simId, int mode)
        {
            try
            {
                List<Tuple<String, String>> reqparm = new List<Tuple<String, String>>()
                {
                    new Tuple<string, string>("rut", rut),
                    new Tuple<string, string>("id_evento", string.Format("{0}", simId)),
                    new Tuple<string, string>("accion", string.Format("{0}", mode))
                };

                // The numeric and mode values go in as plain decimal strings formatted above. The
                // operation name chooses which service procedure runs.
                StringContent xmlContent = new StringContent(XmlResponseSer(reqparm, "App_ws_ActualizaInscripcionAlumnoSimWeb", 1).ToString(), Encoding.UTF8, "text/xml");

                // The client and the response are disposed when the method returns, whichever
                // branch returns first.
                using var client = new HttpClient();
                using var response = await client.PostAsync(apiHost, xmlContent);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {

                        XNamespace myns = XNamespace.Get("http://tempuri.org/");
                        XNamespace envns = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
                        string cleanedXmlResponse = await response.Content.ReadAsStringAsync();
                        // The service sends its result payload as escaped text, so &lt; and &gt;
                        // are turned back into angle brackets before parsing. Only these two
                        // entities are restored; double spaces are also dropped.
                        cleanedXmlResponse = cleanedXmlResponse.Replace("&lt;", "<").Replace("&gt;", ">").Replace("  ", "");
                        // Value concatenates the text of every descendant of ProcesosResult. If
                        // any element on this path is missing, Element returns null and the
                        // NullReferenceException lands in the inner catch.
                        string apiResult = XDocument.Parse(cleanedXmlResponse)
                            .Root.Element(envns + "Body").Element(myns + "ProcesosResponse")
                            .Element(myns + "ProcesosResult").Value;
                        // The appended ";" lets the last segment end the same way as earlier ones.
                        // RightToLeft makes the match the one nearest the end of the text. For
                        // example, "5 Sin cupo" plus ";" gives group 1 = "5" and group 3 = "Sin
                        // cupo".
                        Match apiResultError = Regex.Match(apiResult + ";", @"([\d]+)(:| )(.*?);", RegexOptions.RightToLeft);
                        // The OK test runs before the code test, so a text holding both counts as
                        // success. The word boundaries and IgnoreCase accept "ok" but not "TOKEN".
                        if (Regex.Match(apiResult, @"\bOK\b", RegexOptions.IgnoreCase).Success)
                        {
                            return new QueryResponse(true, 0, "Ok");
                        }
                        else if (apiResultError.Success)
                        {
                            // A digit run longer than an int can hold makes Convert.ToInt32 throw,
                            // and the inner catch returns that exception instead.
                            return new QueryResponse(false, Convert.ToInt32(apiResultError.Groups[1].Value), apiResultError.Groups[3].Value);
                        }
                        else
                        {
                            // -9 marks a reply that has neither the word OK nor a number followed
                            // by a colon or space.
                            return new QueryResponse(false, -9, "Error desconocido.");
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        // This catch covers reading and parsing the reply. The method name is
                        // prefixed so callers can tell which call failed.
                        return new QueryResponse(false, ex.HResult, String.Format("{0}: {1}",
                            nameof(SetSimInscripcion), ex.Message));
                    }

                }
                else
                {
                    // The body of a non-success reply is never read; only the fixed -1 message is
                    // returned.
                    return new QueryResponse(false, -1, "No se ha podido conectar con el Servidor.");
                }
            }
            catch (Exception ex)
            {
                // This catch covers building the request and the send itself, such as connection
                // failures or errors inside XmlResponseSer.
                return new QueryResponse(false, ex.HResult, String.Format("{0}: {1}",
                    nameof(SetSimInscripcion), ex.Message));

            }
        }

        /// <summary>
        /// Returns one RamoClass per Table1 row, filled with the area_app text and the two colors
        /// derived from it.
        /// </summary>
        public async Task<QueryResponse<List<RamoClass>>> GetRamoByRut(string rut)
        {
            try
            {
                List<RamoClass> queryResult = new List<RamoClass>() { };

                List<Tuple<String, String>> reqparm = new List<Tuple<String, String>>()
                {
                    new Tuple<string, string>("rut", rut)
                };

                StringContent xmlContent = new StringContent(XmlResponseSer(reqparm, "App_ws_cursos_por_alumno", 1).ToString(), Encoding.UTF8, "text/xml");

                using var client = new HttpClient();
                using var response = await client.PostAsync(apiHost, xmlContent);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {

                        XNamespace myns = XNamespace.Get("http://tempuri.org/");
                        XNamespace envns = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
                        string cleanedXmlResponse = await response.Content.ReadAsStringAsync();
                        cleanedXmlResponse = cleanedXmlResponse.Replace("&lt;", "<").Replace("&gt;", ">").Replace("  ", "");
                        // Elements is lazy, so Count() and the foreach below each walk the rows. A
                        // missing NewDataSet throws NullReferenceException into the inner catch. A
                        // present NewDataSet with no Table1 children yields zero rows.
                        IEnumerable<XElement> ramoRows = XDocument.Parse(cleanedXmlResponse).Root
                            .Element(envns + "Body").Element(myns + "ProcesosResponse")
                            .Element(myns + "ProcesosResult").Element(myns + "NewDataSet")
                            .Elements(myns + "Table1");

                        // An empty result is reported as failure code -2 with a null list rather
                        // than an empty one, so callers must check success before using the data.
                        if (ramoRows.Count() == 0)
                        {
                            return new QueryResponse<List<RamoClass>>(false, -2, "Sin datos para cargar.", null);
                        }
                        else
                        {
                            foreach (var ramoRow in ramoRows)
                            {
                                // A row without area_app throws and discards the whole list; no
                                // partial result is returned.
                                RamoClass ramoCur = new RamoClass {
                                    materiaName = ramoRow.Element(myns + "area_app").Value,
                                };

                                // Both colors come from the subject name alone, so rows with the
                                // same name get the same colors.
                                ramoCur.defaultColor = CommonFunctions.GetMateColorByName(ramoCur.materiaName);
                                ramoCur.defaultBgColor = CommonFunctions.GetMateBGColorByName(ramoCur.materiaName);

                                queryResult.Add(ramoCur);
                            }

                            return new QueryResponse<List<RamoClass>>(true, 0, "OK", queryResult);
                        }
                    }
                    catch (Exception ex)
                    {
                        return new QueryResponse<List<RamoClass>>(false, ex.HResult, String.Format("{0}: {1}",
                            nameof(GetRamoByRut), ex.Message), null);
                    }

                }
                else
                {
                    return new QueryResponse<List<RamoClass>>(false, -1, "No se ha podido conectar con el Servidor.", null);
                }
            }
            catch (Exception ex)
            {
                return new QueryResponse<List<RamoClass>>(false, ex.HResult, String.Format("{0}: {1}",
                    nameof(GetRamoByRut), ex.Message), null);

            }
        }

        /// <summary>
        /// Returns one RaldarexPrograma per Table1 row, with area name and id, program name and id,
        /// plus colors taken from the area name.
        /// </summary>
        public async Task<QueryResponse<List<RaldarexPrograma>>> GetProgramaList(string rut)
        {
            try
            {

                List<RaldarexPrograma> pageProgram = new List<RaldarexPrograma>();

                List<Tuple<String, String>> reqparm = new List<Tuple<String, String>>()
                {
                    new Tuple<string, string>("rut", rut)
                };

                StringContent xmlContent = new StringContent(XmlResponseSer(reqparm, "App_Ws_LeeProgramasAreaAlumno", 1).ToString(), Encoding.UTF8, "text/xml");

                using var client = new HttpClient();
                using var response = await client.PostAsync(apiHost, xmlContent);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace myns = XNamespace.Get("http://tempuri.org/");
                        XNamespace envns = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
                        string cleanedXmlResponse = await response.Content.ReadAsStringAsync();
                        // Unlike SetSimInscripcion and GetRamoByRut, this parse keeps double
                        // spaces in the reply, so text values keep their inner spacing.
                        cleanedXmlResponse = cleanedXmlResponse.Replace("&lt;", "<").Replace("&gt;", ">");
                        IEnumerable<XElement> programaRows = XDocument.Parse(cleanedXmlResponse).Root
                            .Element(envns + "Body").Element(myns + "ProcesosResponse")
                            .Element(myns + "ProcesosResult").Element(myns + "NewDataSet")
                            .Elements(myns + "Table1");

                        if (programaRows.Count() == 0)
                        {
                            return new QueryResponse<List<RaldarexPrograma>>(false, -2, "Sin datos para cargar.", null);
                        }
                        else
                        {
                            foreach (var programaCur in programaRows)
                            {
                                // id_area and idprograma go through Convert.ToInt32. Text that is
                                // not a number throws FormatException, and the catch below turns
                                // it into a failed response with a null list.
                                RaldarexPrograma programaRow = new RaldarexPrograma()
                                {
                                    materiaName = programaCur.Element(myns + "nombre_area").Value,
                                    AreaId = Convert.ToInt32(programaCur.Element(myns + "id_area").Value),
                                    PrograName = programaCur.Element(myns + "Programa").Value,
                                    PrograId = Convert.ToInt32(programaCur.Element(myns + "idprograma").Value),
                                };

                                programaRow.defaultColor = CommonFunctions.GetMateColorByName(programaRow.materiaName);
                                programaRow.defaultBgColor = CommonFunctions.GetMateBGColorByName(programaRow.materiaName);

                                pageProgram.Add(programaRow);
                            }
                            return new QueryResponse<List<RaldarexPrograma>>(true, 0, "OK", pageProgram);
                        }
                    }
                    catch (Exception ex)
                    {
                        return new QueryResponse<List<RaldarexPrograma>>(false, ex.HResult, String.Format("{0}: {1}",
                            nameof(GetProgramaList), ex.Message), null);
                    }
                }
                else
                {
                    return new QueryResponse<List<RaldarexPrograma>>(false, -1, "No se ha podido conectar con el Servidor.", null);
                }
            }
            catch (Exception ex)
            {
                return new QueryResponse<List<RaldarexPrograma>>(false, ex.HResult, String.Format("{0}: {1}",
                    nameof(GetProgramaList), ex.Message), null);

            }
        }

        /// <summary>
        /// Sends rut with the program and area ids as decimal strings and returns the course rows
        /// for that pair.
        /// </summary>
        public async Task<QueryResponse<List<RaldarexCurso>>> GetCursosByPrograma(string rut, int programa, int area)
        {
            try
            {

                List<RaldarexCurso> pageCursos = new List<RaldarexCurso>();


                List<Tuple<String, String>> reqparm = new List<Tuple<String, String>>()
                {
                    new Tuple<string, string>("rut", rut),
                    new Tuple<string, string>("programa", string.Format("{0}", programa)),
                    new Tuple<string, string>("area", string.Format("{0}", area))
                };

                StringContent xmlContent = new StringContent(XmlResponseSer(reqparm, "App_ws_LeeCursosxProgramaAreaAlumno", 1).ToString(), Encoding.UTF8, "text/xml");

                using var client = new HttpClient();
                using var response = await client.PostAsync(apiHost, xmlContent);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace myns = XNamespace.Get("http://tempuri.org/");
                        XNamespace envns = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
                        string cleanedXmlResponse = await response.Content.ReadAsStringAsync();
                        // The same unescaping as the other calls, again without stripping double
                        // spaces.
                        cleanedXmlResponse = cleanedXmlResponse.Replace("&lt;", "<").Replace("&gt;", ">");
                        IEnumerable<XElement> cursoRows = XDocument.Parse(cleanedXmlResponse).Root
                            .Element(envns + "Body").Element(myns + "ProcesosResponse")
                            .Element(myns + "ProcesosResult").Element(myns + "NewDataSet")
                            .Elements(myns + "Table1");

                        if (cursoRows.Count() == 0)
                        {
                            return new QueryResponse<List<RaldarexCurso>>(false, -2, "Sin datos para cargar.", null);
                        }
                        else
                        {
                            foreach (var cursoCur in cursoRows)
                            {

                                // No colors are set on courses. The row keeps only the type id,
                                // course name and the diabloque text as it arrives.
                                RaldarexCurso cursoRow = new RaldarexCurso()
                                {
                                    TipoId = Convert.ToInt32(cursoCur.Element(myns + "id_tipo").Value),
                                    CursoName = cursoCur.Element(myns + "Curso").Value,
                                    CursoBloque = cursoCur.Element(myns + "diabloque").Value,
                                };

                                pageCursos.Add(cursoRow);
                            }
                            // Rows keep the order in which the service lists them, because they
                            // are added while walking Table1 in document order.
                            return new QueryResponse<List<RaldarexCurso>>(true, 0, "OK", pageCursos);
                        }
                    }
                    catch (Exception ex)
                    {
                        return new QueryResponse<List<RaldarexCurso>>(false, ex.HResult, String.Format("{0}: {1}",
                            nameof(GetCursosByPrograma), ex.Message), null);
                    }
                }
                else
                {
                    return new QueryResponse<List<RaldarexCurso>>(false, -1, "No se ha podido conectar con el Servidor.", null);
                }
            }
            catch (Exception ex)
            {
                return new QueryResponse<List<RaldarexCurso>>(false, ex.HResult, String.Format("{0}: {1}",
                    nameof(GetCursosByPrograma), ex.Message), null);

            }
        }
    }
}
