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
        public async Task<QueryResponse> setSimInscripcion(string rut, int simId, int mode)
        {
            try
            {
                List<Tuple<String, String>> reqparm = new List<Tuple<String, String>>()
                {
                    new Tuple<string, string>("rut", rut),
                    new Tuple<string, string>("id_evento", string.Format("{0}", simId)),
                    new Tuple<string, string>("accion", string.Format("{0}", mode))
                };

                StringContent xmlContent = new StringContent(XmlResponseSer(reqparm, "App_ws_ActualizaInscripcionAlumnoSimWeb", 1).ToString(), Encoding.UTF8, "text/xml");

                var client = new HttpClient();
                var response = await client.PostAsync(apiHost, xmlContent);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {

                        XNamespace myns = XNamespace.Get("http://tempuri.org/");
                        XNamespace envns = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
                        string cleanedXmlResponse = await response.Content.ReadAsStringAsync();
                        cleanedXmlResponse = cleanedXmlResponse.Replace("&lt;", "<").Replace("&gt;", ">").Replace("  ", "");
                        string apiResult = XDocument.Parse(cleanedXmlResponse)
                            .Root.Element(envns + "Body").Element(myns + "ProcesosResponse")
                            .Element(myns + "ProcesosResult").Value;
                        Match apiResultError = Regex.Match(apiResult + ";", @"([\d]+)(:| )(.*?);", RegexOptions.RightToLeft);
                        if (Regex.Match(apiResult, @"OK", RegexOptions.IgnoreCase).Success)
                        {
                            return new QueryResponse(true, 0, "Ok");
                        }
                        else if (apiResultError.Success)
                        {
                            return new QueryResponse(false, Convert.ToInt32(apiResultError.Groups[1].Value), apiResultError.Groups[3].Value);
                        }
                        else
                        {
                            return new QueryResponse(false, -9, "Error desconocido.");
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        return new QueryResponse(false, ex.HResult, String.Format("{0}: {1}",
                            nameof(setSimInscripcion), ex.Message));
                    }

                }
                else
                {
                    return new QueryResponse(false, -1, "No se ha podido conectar con el Servidor.");
                }
            }
            catch (Exception ex)
            {
                return new QueryResponse(false, ex.HResult, String.Format("{0}: {1}",
                    nameof(setSimInscripcion), ex.Message));

            }
        }

        public async Task<QueryResponse<List<RamoClass>>> getRamoByRut(string rut)
        {
            try
            {
                List<RamoClass> queryResult = new List<RamoClass>() { };

                List<Tuple<String, String>> reqparm = new List<Tuple<String, String>>()
                {
                    new Tuple<string, string>("rut", rut)
                };

                StringContent xmlContent = new StringContent(XmlResponseSer(reqparm, "App_ws_cursos_por_alumno", 1).ToString(), Encoding.UTF8, "text/xml");

                var client = new HttpClient();
                var response = await client.PostAsync(apiHost, xmlContent);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {

                        XNamespace myns = XNamespace.Get("http://tempuri.org/");
                        XNamespace envns = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
                        string cleanedXmlResponse = await response.Content.ReadAsStringAsync();
                        cleanedXmlResponse = cleanedXmlResponse.Replace("&lt;", "<").Replace("&gt;", ">").Replace("  ", "");
                        IEnumerable<XElement> ramoRows = XDocument.Parse(cleanedXmlResponse).Root
                            .Element(envns + "Body").Element(myns + "ProcesosResponse")
                            .Element(myns + "ProcesosResult").Element(myns + "NewDataSet")
                            .Elements(myns + "Table1");

                        if (ramoRows.Count() == 0)
                        {
                            return new QueryResponse<List<RamoClass>>(false, -2, "Sin datos para cargar.", null);
                        }
                        else
                        {
                            foreach (var ramoRow in ramoRows)
                            {
                                RamoClass ramoCur = new RamoClass {
                                    materiaName = ramoRow.Element(myns + "area_app").Value,
                                };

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
                            nameof(getRamoByRut), ex.Message), null);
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
                    nameof(getRamoByRut), ex.Message), null);

            }
        }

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

                var client = new HttpClient();
                var response = await client.PostAsync(apiHost, xmlContent);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace myns = XNamespace.Get("http://tempuri.org/");
                        XNamespace envns = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
                        string cleanedXmlResponse = await response.Content.ReadAsStringAsync();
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

                var client = new HttpClient();
                var response = await client.PostAsync(apiHost, xmlContent);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace myns = XNamespace.Get("http://tempuri.org/");
                        XNamespace envns = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
                        string cleanedXmlResponse = await response.Content.ReadAsStringAsync();
                        cleanedXmlResponse = cleanedXmlResponse.Replace("&lt;", "<").Replace("&gt;", ">");
                        IEnumerable<XElement> programaRows = XDocument.Parse(cleanedXmlResponse).Root
                            .Element(envns + "Body").Element(myns + "ProcesosResponse")
                            .Element(myns + "ProcesosResult").Element(myns + "NewDataSet")
                            .Elements(myns + "Table1");

                        if (programaRows.Count() == 0)
                        {
                            return new QueryResponse<List<RaldarexCurso>>(false, -2, "Sin datos para cargar.", null);
                        }
                        else
                        {
                            foreach (var programaCur in programaRows)
                            {

                                RaldarexCurso programaRow = new RaldarexCurso()
                                {
                                    TipoId = Convert.ToInt32(programaCur.Element(myns + "id_tipo").Value),
                                    CursoName = programaCur.Element(myns + "Curso").Value,
                                    CursoBloque = programaCur.Element(myns + "diabloque").Value,
                                };

                                pageCursos.Add(programaRow);
                            }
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

        public async Task<QueryResponse<List<RaldarexMateria>>> GetCursoEnsayo(string rut, int programa, int area, int tipo)
        {
            try
            {
                List<RaldarexMateria> raldarexMateriaList = new List<RaldarexMateria>();

                List<Tuple<String, String>> reqparm = new List<Tuple<String, String>>()
                {
                    new Tuple<string, string>("rut", rut),
                    new Tuple<string, string>("programa", string.Format("{0}", programa)),
                    new Tuple<string, string>("area", string.Format("{0}", area)),
                    new Tuple<string, string>("tipo", string.Format("{0}", tipo))
                };

                StringContent xmlContent = new StringContent(XmlResponseSer(reqparm, "App_Ws_LeeEnsayosAlumno", 1).ToString(), Encoding.UTF8, "text/xml");

                using (var client = new HttpClient())
                {
                    var response = await client.PostAsync(apiHost, xmlContent);
                    if (response.IsSuccessStatusCode)
                    {
                        try
                        {

                            XNamespace myns = XNamespace.Get("http://tempuri.org/");
                            XNamespace envns = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
                            string cleanedXmlResponse = await response.Content.ReadAsStringAsync();
                            cleanedXmlResponse = cleanedXmlResponse.Replace("&lt;", "<").Replace("&gt;", ">");
                            IEnumerable<XElement> queryResultRows = XDocument.Parse(cleanedXmlResponse).Root
                                .Element(envns + "Body").Element(myns + "ProcesosResponse")
                                .Element(myns + "ProcesosResult").Element(myns + "NewDataSet")
                                .Elements(myns + "Table1");

                            if (queryResultRows.Count() == 0)
                            {
                                return new QueryResponse<List<RaldarexMateria>>(false, -2, "Sin datos para cargar.", null);
                            }
                            else
                            {
                                foreach (var queryResultRow in queryResultRows)
                                {

                                    RaldarexMateria raldarexMateria = new RaldarexMateria()
                                    {
                                        alumnoRut = queryResultRow.Element(myns + "rut").Value,
                                        bloqueDias = queryResultRow.Element(myns + "diabloque").Value,
                                        Journey = queryResultRow.Element(myns + "jornada").Value,
                                        webUrl = queryResultRow.Element(myns + "appdebugger").Value,
                                        MeetingDate = queryResultRow.Element(myns + "fechaimpartir").Value,
                                        Days = queryResultRow.Element(myns + "Días").Value,
                                        TeacherName = queryResultRow.Element(myns + "nombre_profesor").Value,
                                        Materia = queryResultRow.Element(myns + "nombre_area").Value,
                                        ProgramaId = Convert.ToInt32(queryResultRow.Element(myns + "idprograma").Value),
                                        TipoId = Convert.ToInt32(queryResultRow.Element(myns + "id_tipo").Value),
                                        ProgramaNombre = queryResultRow.Element(myns + "nombre_programa").Value,
                                        plazaId = Convert.ToInt32(queryResultRow.Element(myns + "id_plaza").Value),
                                        plazaNombre = queryResultRow.Element(myns + "nombre_plaza").Value,

                                        areaId = Convert.ToInt32(queryResultRow.Element(myns + "id_area").Value),
                                    };

                                    raldarexMateria.defaultColor = CommonFunctions.GetMateColorByName(raldarexMateria.Materia);
                                    raldarexMateria.defaultBgColor = CommonFunctions.GetMateBGColorByName(raldarexMateria.Materia);

                                    raldarexMateriaList.Add(raldarexMateria);
                                }

                                return new QueryResponse<List<RaldarexMateria>>(true, 0, "OK", raldarexMateriaList);
                            }
                        }
                        catch (Exception ex)
                        {
                            return new QueryResponse<List<RaldarexMateria>>(false, ex.HResult, String.Format("{0}: {1}",
                                nameof(GetCursoEnsayo), ex.Message), null);
                        }

                    }
                    else
                    {
                        return new QueryResponse<List<RaldarexMateria>>(false, -1, "No se ha podido conectar con el Servidor.", null);
                    }
                }
            }
            catch (Exception ex)
            {
                return new QueryResponse<List<RaldarexMateria>>(false, ex.HResult, String.Format("{0}: {1}",
                    nameof(GetCursoEnsayo), ex.Message), null);

            }
        }
    }
}
