/*
 * Wraps calls to three SOAP web services as async methods that return QueryResponse envelopes
 * instead of throwing. Each method builds a request document with XmlResponseSer (a Procesos
 * element holding a bracketed routine name, a numeric base and numbered prm/val pairs) or with
 * XmlResponseSerExtended (an element named after the service method with one child per argument).
 * It then sends that document with a new HttpClient and reads the XML reply with LINQ to XML.
 * Several replies carry a second XML document in the root's xml:space attribute, which is parsed
 * again before any field is read. Failures inside each method's try block become a failed response
 * with code -1 and a connection message, so callers test IsSuccess and a possibly null Object. The
 * three endpoint fields are read from App settings once, when an ApiHelper instance is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Diagnostics;

namespace PrinoVia.Core
{
    public partial class ApiHelper
    {
        #pragma warning disable 0169, 1998

        /// <summary>
        /// Result envelope for one call with a single payload. Most methods here use RespCode 0
        /// with IsSuccess true and RespCode -1 with IsSuccess false, while GetUserId and
        /// SetSimInscripcion pass a server code through instead. On failure the payload stays
        /// default(T), which is null for lists and classes and 0 for int.
        /// </summary>
        public class QueryResponse<T>
        {
            /// <summary>
            /// obj and show are optional, so failure responses are written with only three
            /// arguments. No method in this file passes show, so ShowError stays false.
            /// </summary>
            public QueryResponse(bool success, int code, string msg, T obj = default(T), bool show = false)
            {
                IsSuccess = success;
                RespCode = code;
                RespMsg = msg;
                Object = obj;
                ShowError = show;
            }

            public bool IsSuccess { get; set; }
            /// <summary>
            /// The -1 and empty-string initializers run before the constructor body, which always
            /// overwrites them, so they only matter if another constructor is added.
            /// </summary>
            public int RespCode { get; set; } = -1;
            public string RespMsg { get; set; } = "";
            public T Object { get; set; }
            public bool ShowError { get; set; }
        }

		/// <summary>
		/// Same contract as QueryResponse&lt;T&gt;, with two independent payload slots that both
		/// default to default(T1) and default(T2) when omitted.
		/// </summary>
		public class QueryResponse<T1, T2>
		{
			public QueryResponse(bool success, int code, string msg, T1 obj1 = default(T1), T2 obj2 = default(T2), bool show = false)
			{
				IsSuccess = success;
				RespCode = code;
				RespMsg = msg;
				Object1 = obj1;
				Object2 = obj2;
				ShowError = show;
			}

			public bool IsSuccess { get; set; }
			public int RespCode { get; set; } = -1;
			public string RespMsg { get; set; } = "";
			public T1 Object1 { get; set; }
			public T2 Object2 { get; set; }
			public bool ShowError { get; set; }
		}

		/// <summary>
		/// Endpoint for the routine-style service reached through XmlResponseSer: Login,
		/// GetChildrenFromApoderado, GetRamoByRut, the Programa/Curso/Materia queries,
		/// RegisterNewUser, GetUserId and ModifyUser. Field initializers read App.RaldarexWsIp once
		/// per instance, so later changes to that setting do not reach an existing ApiHelper.
		/// </summary>
		readonly string apiHost = App.RaldarexWsIp + "proceso.asmx?WSDL";
        /// <summary>
        /// Endpoint for the extended service: GetAvanceResume, preguntas, materiales,
        /// notifications, devices, publicity and GetMaterialUrl. Several other extended-service
        /// calls instead send GET requests to full URLs written inside their methods.
        /// </summary>
        readonly string apiExtendedHost = App.CalrazoWsIp + "wsService.asmx";
        /// <summary>
        /// Endpoint for the pagaré and sim calls, all sent as POST with an XmlResponseSerExtended
        /// body.
        /// </summary>
        readonly string apiSeguro = App.SecWsIp + "service.asmx";
        readonly bool IsDebug;
		
        //#####################################################################
        //#  Metodos que manipulan la db del RALDAREX
        //#####################################################################

        public async Task<QueryResponse<Usuario>> Login(string rut, string dv, string pwd)
        {
            // The tuple names become prm values prefixed with "@", and their order sets the
            // numbering: pvc1 becomes prm1, and the rut travels in val1.
            var data = new[] {
                new Tuple<string, string>("pvc1", rut),
                new Tuple<string, string>("pvc2", dv),
                new Tuple<string, string>("pvc3", pwd),
            };
            // Base 2 selects the database for this routine; other callers here pass 0, 1, 3 or 4.
            var reqData = XmlResponseSer(data.ToList(), "VALIDA_USUARIO_CLAVE", 2);

            // The whole SOAP envelope is serialized with XDocument.ToString, which leaves out an
            // XML declaration, and is sent as UTF-8 text/xml.
            var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
            // The using declaration disposes the client when the method returns, after the awaited
            // send and the parsing have finished.
            using var client = new HttpClient();
            // The SOAPAction header is the same Consultar_DVP value for every routine sent to
            // apiHost this way. The routine actually run is named inside the body's rutina
            // element.
            client.DefaultRequestHeaders.Add("SOAPAction", "http://tempuri.org/Consultar_DVP");
            var request = new HttpRequestMessage()
            {
                RequestUri = new Uri(apiHost),
                Method = HttpMethod.Post,
            };
            request.Content = content;

            try
            {
                // The HTTP status is not tested here. An error reply whose body is not XML makes
                // XDocument.Parse throw, and the catch below turns that into the connection
                // failure response.
                using var response = await client.SendAsync(request);
                var result = response.Content.ReadAsStringAsync().Result;
                //we parse the results
                var doc = XDocument.Parse(result);
                var root = doc.Root;
                Usuario usuario = null;
                var ns = root.GetDefaultNamespace();
                // Walks Envelope, then Body, then Procesos, using the root's default namespace at
                // each step. Every child of Procesos is taken in document order.
                var childs = root.Elements(ns + "Body")
                                .Elements(ns + "Procesos")
                                .Elements();
                // Positions matter below: index 0 is Especialidad, 1 and 2 are the two name parts,
                // 3 is RaldarexId and 4 is UserId. A reply with fewer than five children throws
                // ArgumentOutOfRangeException, which ends in the connection error response.
                var cadena = (from item in childs select item.Value).ToList();
                var concatcadena = cadena[0] + "," + cadena[3] + "," + cadena[4] + ",";
                // Builds "c0,c3,c4," followed by "c1 c2". For values ["3","Ana","Soto","17","42"]
                // the string is "3,17,42,Ana Soto". That differs from the literal below, so a
                // Usuario is built with Especialidad 3, RaldarexId 17, UserId 42 and Name "Ana
                // Soto".
                var respString = concatcadena + cadena[1] + " " + cadena[2];
                if (respString != "0,?,?,?")
                {
                    // Convert.ToInt32 throws FormatException on text such as "?" in positions 0, 3
                    // or 4. The outer catch then reports a connection error rather than bad
                    // credentials. The password is kept on the returned object exactly as the
                    // caller passed it.
                    usuario = new Usuario
                    {
                        UserId = Convert.ToInt32(cadena[4]),
                        Rut = rut,
                        Dv = dv,
                        Name = cadena[1] + " " + cadena[2],
                        Password = pwd,
                        RaldarexId = Convert.ToInt32(cadena[3]),
                        Especialidad = Convert.ToInt32(cadena[0]),
                        IsActive = true,
                        CreatedDate = DateTime.Now
                    };
                }
                if (usuario != null)
                    return new QueryResponse<Usuario>(true, 0, "", usuario);
                // Reached only when the comparison matched, so no Usuario was built. The message
                // tells the user the credentials were wrong, and RespCode is -1.
                return new QueryResponse<Usuario>(false, -1, "Usuario o contraseña erroneos");
            }
            catch (Exception ex)
            {
                // Only the message is logged; the stack trace is dropped.
                Debug.WriteLine(ex.Message);
            }
            // Single exit for every caught exception, from a network failure to an unexpected
            // reply shape. Callers cannot tell these apart by RespCode.
            return new QueryResponse<Usuario>(false, -1, "Error de conexión al Servidor RALDAREX");
        }

		public async Task<QueryResponse<List<Children>>> GetChildrenFromApoderado(string rut)
		{
            // The apoderado's rut is sent under the parameter name Codigo_Apoderado as prm1/val1.
            var data = new[] {
                new Tuple<string, string>("Codigo_Apoderado", rut),
            };
            // Base 2, the same database Login uses.
            var reqData = XmlResponseSer(data.ToList(), "Buscar_Pupilos_Apoderado", 2);

            var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("SOAPAction", "http://tempuri.org/Consultar_DVP");
            var request = new HttpRequestMessage()
            {
                RequestUri = new Uri(apiHost),
                Method = HttpMethod.Post,
            };
            request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();
				// Body and Procesos are matched in the default namespace, but rutina and v are
				// looked up with no namespace. Only unqualified rutina elements and their v
				// descendants at any depth are found. If none match, the loop runs zero times.
				var elIter = root.Elements(ns + "Body")
								.Elements(ns + "Procesos")
								.Elements("rutina")
								.Descendants("v");
                
                var childs = new List<Children>();
                foreach(var el in elIter)
                {
                    var childString = el.Value;
                    // Each v value is "rut;name;course". For example, "12;Ana;3B" gives Rut "12",
                    // Name "Ana" and Course "3B". Fewer than three parts throws
                    // IndexOutOfRangeException and fails the whole call. Extra parts are ignored.
                    string[] childData = childString.Split(';');
                    childs.Add(new Children
                    {
                        Rut = childData[0],
                        Name = childData[1],
                        Course = childData[2],
                    });
				}

				// An empty list still counts as success, unlike GetRamoByRut, which reports an
				// empty result as a failure.
				return new QueryResponse<List<Children>>(true, 0, "", childs);
			}
			catch (Exception ex)
			{
                Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<List<Children>>(false, -1, "Error de conexión al Servidor RALDAREX");
		}

        public async Task<QueryResponse<List<AvanceExtClass>>> GetAvanceByMateria(string rut, string materia)
        {
            // These tuples feed only the SOAP body built below. The same two values are also
            // placed in the query string of the GET URL.
            var data = new[] {
                new Tuple<string, string>("Rut_Alumno", rut),
                new Tuple<string, string>("Codigo_Materia", materia),
            };
            // The method is called through its URL path with GET. The arguments are concatenated
            // into the query string as given, to a full URL rather than apiExtendedHost.
            var query = "http://service.example/wsService.asmx/Obtener_Materia_Por_Alumno_Unidad?Rut_Alumno="+rut
                +"&Codigo_Materia="+materia;

			// The SOAP body is built and attached to the GET request as content, in addition to
			// the query string.
			var reqData = XmlResponseSerExtended(data.ToList(), "Obtener_Materia_Por_Alumno_Unidad");

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(query),
				Method = HttpMethod.Get,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
                var doc = XDocument.Parse(result);
                // The reply's root holds the real payload as XML text in its xml:space attribute.
                // If the attribute is absent, FirstOrDefault returns null, the .Value access
                // throws, and the call ends in the catch.
                var nsAttrName = System.Xml.Linq.XNamespace.Xml + "space";
				var root = doc.Root.Attributes(nsAttrName).FirstOrDefault().Value;
				// Parses that attribute text as a second document; everything below reads from its
				// root.
				var xmlData = XDocument.Parse(root);
                var newRoot = xmlData.Root;
                var ns = xmlData.Root.GetDefaultNamespace();
                // XML Schema instance namespace, used to detect a nil marker in the inner
                // document.
                var nsI = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
				List<AvanceExtClass> avances;
                // A direct child element named nil in that namespace with text "true" marks an
                // empty result. Any other value, or no such child, falls through to reading
                // UnidadPorAlumno entries.
                var nilData = newRoot.Element(nsI + "nil");
                if (nilData != null && nilData.Value == "true")
                {
                    // The nil case returns success with a null list, not an empty one, so callers
                    // must null-check Object even when IsSuccess is true.
                    avances = null;
                }
                else
                {
                    // Each UnidadPorAlumno child of the inner root becomes one AvanceExtClass, in
                    // document order. No matching children gives an empty list.
                    var elements = newRoot.Elements(ns + "UnidadPorAlumno");
                    avances = new List<AvanceExtClass>();
                    foreach (var aEl in elements)
                    {
                        // Each field takes the first matching descendant anywhere under the entry.
                        // A missing field makes .Value throw and fails the whole call, not just
                        // one entry. Unidad and Porcentaje must be whole-number text: "45"
                        // converts, while "45.5" throws FormatException.
                        avances.Add(new AvanceExtClass
                        {
                            Rut = aEl.Descendants(ns + "Rut_Alumno").FirstOrDefault().Value,
                            Nombre = aEl.Descendants(ns + "Nombre_Alumno").FirstOrDefault().Value,
                            CodigoCurso = aEl.Descendants(ns + "Codigo_Curso").FirstOrDefault().Value,
                            NombreCurso = aEl.Descendants(ns + "Nombre_Curso").FirstOrDefault().Value,
							CodigoNivel = aEl.Descendants(ns + "Codigo_Nivel").FirstOrDefault().Value,
							NombreNivel = aEl.Descendants(ns + "Nombre_Nivel").FirstOrDefault().Value,
							CodigoMateria = aEl.Descendants(ns + "Codigo_Materia").FirstOrDefault().Value,
							NombreMateria = aEl.Descendants(ns + "Nombre_Materia").FirstOrDefault().Value,
                            Fecha = aEl.Descendants(ns + "Fecha_Acceso").FirstOrDefault().Value,
                            Unidad = Convert.ToInt32(aEl.Descendants(ns + "Unidad").FirstOrDefault().Value),
                            Porcentaje = Convert.ToInt32(aEl.Descendants(ns + "Porcentaje").FirstOrDefault().Value),
                        });
                    }
                }
				// Payload is null for the nil case and a possibly empty list otherwise.
				return new QueryResponse<List<AvanceExtClass>>(true, 0, "", avances);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<List<AvanceExtClass>>(false, -1, "Error de conexión al Servidor RALDAREX");
        }

		public async Task<QueryResponse<AvanceResumeClass>> GetAvanceResume(string rut)
		{
			// Only the student's rut is sent, as the single child of the Buscar_Avance_Resumen
			// element.
			var data = new[] {
				new Tuple<string, string>("Rut_Alumno", rut),
			};
			var reqData = XmlResponseSerExtended(data.ToList(), "Buscar_Avance_Resumen");

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			// Unlike its sibling queries, this one uses POST to apiExtendedHost with the SOAP body
			// and sets no SOAPAction header.
			var request = new HttpRequestMessage()
			{
                RequestUri = new Uri(apiExtendedHost),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var nsAttrName = System.Xml.Linq.XNamespace.Xml + "space";
				// Same nested-document step as GetAvanceByMateria: the xml:space attribute value
				// is itself XML.
				var root = doc.Root.Attributes(nsAttrName).FirstOrDefault().Value;
				var xmlData = XDocument.Parse(root);
				var newRoot = xmlData.Root;
				var ns = newRoot.GetDefaultNamespace();
				var nsI = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
                var nilData = newRoot.Element(nsI + "nil");
                AvanceResumeClass avances;
                // The nil check works as in GetAvanceByMateria, giving a successful response with
                // a null object.
                if(nilData != null && nilData.Value == "true")
                {
                    avances = null;
                }
                else
                {
                    // Reads one summary from the first matching descendant of each name anywhere
                    // in the inner document. Nivel comes from Codigo_Nivel, and Porcentaje must be
                    // integer text.
                    avances = new AvanceResumeClass
                    {
                        Rut = newRoot.Descendants(ns + "Rut_Alumno").FirstOrDefault().Value,
                        Nombre = newRoot.Descendants(ns + "Nombre_Alumno").FirstOrDefault().Value,
                        Nivel = newRoot.Descendants(ns + "Codigo_Nivel").FirstOrDefault().Value,
                        Fecha = newRoot.Descendants(ns + "Fecha_Avance").FirstOrDefault().Value,
                        Porcentaje = Convert.ToInt32(newRoot.Descendants(ns + "Porcentaje").FirstOrDefault().Value),
                    };
                }


				// Returns a single summary object rather than a list.
				return new QueryResponse<AvanceResumeClass>(true, 0, "", avances);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<AvanceResumeClass>(false, -1, "Error de conexión al Servidor RALDAREX");
		}

		public async Task<QueryResponse<List<AvanceClass>>> GetAvance(string rut)
        {
            var data = new[] {
                new Tuple<string, string>("Rut_Alumno", rut),
            };
            // The GET URL carries the rut in its query string; the method name
            // Obtener_Avance_Alumno is the last path segment.
            var query = "http://service.example/wsService.asmx/Obtener_Avance_Alumno?Rut_Alumno=" + rut;

			var reqData = XmlResponseSerExtended(data.ToList(), "Obtener_Avance_Alumno");

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(query),
				Method = HttpMethod.Get,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var nsAttrName = System.Xml.Linq.XNamespace.Xml + "space";
				var root = doc.Root.Attributes(nsAttrName).FirstOrDefault().Value;
				var xmlData = XDocument.Parse(root);
				var newRoot = xmlData.Root;
                // Same nil marker test as the other nested-document replies.
                var nsI = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
                List<AvanceClass> avances;
                var nilData = newRoot.Element(nsI + "nil");
                if (nilData != null && nilData.Value == "true")
                {
                    avances = null;
                }
                else
                {
                    // The namespace is resolved only in the non-nil branch because only that
                    // branch reads named elements.
                    var ns = xmlData.Root.GetDefaultNamespace();
                    // One AvanceClass per AlumnoUnidad child of the inner root. A missing field or
                    // non-integer Porcentaje fails the whole call.
                    var elements = newRoot.Elements(ns + "AlumnoUnidad");
                    avances = new List<AvanceClass>();
                    foreach (var aEl in elements)
                    {
                        avances.Add(new AvanceClass
                        {
                            Rut = aEl.Descendants(ns+"Rut_Alumno").FirstOrDefault().Value,
                            Nombre = aEl.Descendants(ns+"Nombre_Alumno").FirstOrDefault().Value,
                            Nivel = aEl.Descendants(ns+"Codigo_Nivel").FirstOrDefault().Value,
                            Porcentaje = Convert.ToInt32(aEl.Descendants(ns+"Porcentaje").FirstOrDefault().Value),
                            Fecha = aEl.Descendants(ns+"Fecha_Avance").FirstOrDefault().Value,
                        });
                    }
                }

				// Null for nil, otherwise a possibly empty list.
				return new QueryResponse<List<AvanceClass>>(true, 0, "", avances);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<List<AvanceClass>>(false, -1, "Error de conexión al Servidor RALDAREX");
		}

		public async Task<QueryResponse<AsistenciaClass>> GetGlobalAssist(string rut)
        {
            var data = new[] {
                new Tuple<string, string>("Rut_Alumno", rut),
            };
			// Percentage query through a GET URL; the rut is the only query parameter.
			var query = "http://service.example/wsService.asmx/Obtener_Asistencia_Porcentaje_Actual?Rut_Alumno="+rut;

			// The SOAP body names Consultar_DVP, while the URL path names
			// Obtener_Asistencia_Porcentaje_Actual.
			var reqData = XmlResponseSerExtended(data.ToList(), "Consultar_DVP");

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(query),
				Method = HttpMethod.Get,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var nsAttrName = System.Xml.Linq.XNamespace.Xml + "space";
				var root = doc.Root.Attributes(nsAttrName).FirstOrDefault().Value;
				var xmlData = XDocument.Parse(root);
				var newRoot = xmlData.Root;
				// No nil test here. A nil reply has no Rut_Alumno descendant, so the first .Value
				// below throws and the call returns the connection failure.
				var ns = newRoot.GetDefaultNamespace();

				// Codigo comes from Codigo_Nivel, and Porcentaje comes from Porcentaje_Actual,
				// which must be integer text.
				var asistencia = new AsistenciaClass
				{
					Rut = newRoot.Descendants(ns + "Rut_Alumno").FirstOrDefault().Value,
					Codigo = newRoot.Descendants(ns + "Codigo_Nivel").FirstOrDefault().Value,
                    Porcentaje = Convert.ToInt32(newRoot.Descendants(ns + "Porcentaje_Actual").FirstOrDefault().Value),
				};

				return new QueryResponse<AsistenciaClass>(true, 0, "", asistencia);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<AsistenciaClass>(false, -1, "Error de conexión al Servidor RALDAREX");
        }

		public async Task<QueryResponse<List<AsistenciaExpClass>>> GetTotalAssist(string rut)
        {
            var data = new[] {
                new Tuple<string, string>("Rut_Alumno", rut),
            };
			// Per-entry attendance through a GET URL with the rut in the query string.
			var query = "http://service.example/wsService.asmx/Obtener_Asistencia_Por_Alumno?Rut_Alumno=" + rut;

			var reqData = XmlResponseSerExtended(data.ToList(), "Obtener_Asistencia_Por_Alumno");

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(query),
				Method = HttpMethod.Get,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var nsAttrName = System.Xml.Linq.XNamespace.Xml + "space";
				var root = doc.Root.Attributes(nsAttrName).FirstOrDefault().Value;
				var xmlData = XDocument.Parse(root);
				var newRoot = xmlData.Root;
				var ns = newRoot.GetDefaultNamespace();
                var nsI = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
                var nilData = newRoot.Element(nsI + "nil");
                List<AsistenciaExpClass> asistencia;
                if(nilData != null && nilData.Value == "true")
                {
                    asistencia = null;
                }
                else
                {
                    // One AsistenciaExpClass per AlumnoAsistencia child. Any missing field or
                    // non-integer count fails the whole call.
                    var elements = newRoot.Elements(ns + "AlumnoAsistencia");
                    asistencia = new List<AsistenciaExpClass>();
                    foreach (var aEl in elements)
                    {
                        // Porcentaje is read from Porcentaje_Asistencia and Presente from
                        // Asistido; both go through Convert.ToInt32. Codigo holds the course code,
                        // Codigo_Curso.
                        asistencia.Add(new AsistenciaExpClass
                        {
                            Rut = aEl.Descendants(ns + "Rut_Alumno").FirstOrDefault().Value,
                            Nombre = aEl.Descendants(ns + "Nombre_Alumno").FirstOrDefault().Value,
                            Codigo = aEl.Descendants(ns + "Codigo_Curso").FirstOrDefault().Value,
                            NombreCurso = aEl.Descendants(ns + "Nombre_Curso").FirstOrDefault().Value,
                            CodigoBloque = aEl.Descendants(ns + "Codigo_Bloque").FirstOrDefault().Value,
                            NombreBloque = aEl.Descendants(ns + "Nombre_Bloque").FirstOrDefault().Value,
							CodigoNivel = aEl.Descendants(ns + "Codigo_Nivel").FirstOrDefault().Value,
							NombreNivel = aEl.Descendants(ns + "Nombre_Nivel").FirstOrDefault().Value,
							CodigoMateria = aEl.Descendants(ns + "Codigo_Materia").FirstOrDefault().Value,
							NombreMateria = aEl.Descendants(ns + "Nombre_Materia").FirstOrDefault().Value,
							CodigoTipo = aEl.Descendants(ns + "Codigo_Tipo").FirstOrDefault().Value,
							NombreTipo = aEl.Descendants(ns + "Nombre_Tipo").FirstOrDefault().Value,
                            Porcentaje = Convert.ToInt32(aEl.Descendants(ns + "Porcentaje_Asistencia").FirstOrDefault().Value),
                            Presente = Convert.ToInt32(aEl.Descendants(ns + "Asistido").FirstOrDefault().Value),
                        });
                    }
                }

				// Null for nil, otherwise a possibly empty list.
				return new QueryResponse<List<AsistenciaExpClass>>(true, 0, "", asistencia);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<List<AsistenciaExpClass>>(false, -1, "Error de conexión al Servidor RALDAREX");
        }

		public async Task<QueryResponse<List<HorarioClass>>> GetHorario(string rut)
        {
            var data = new[] {
                new Tuple<string, string>("Rut_Alumno", rut),
            };
			// Timetable through a GET URL with the rut in the query string.
			var query = "http://service.example/wsService.asmx/Obtener_Horario_Por_Alumno?Rut_Alumno=" + rut;
			var reqData = XmlResponseSerExtended(data.ToList(), "Obtener_Horario_Por_Alumno");

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(query),
				Method = HttpMethod.Get,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var nsAttrName = System.Xml.Linq.XNamespace.Xml + "space";
				var root = doc.Root.Attributes(nsAttrName).FirstOrDefault().Value;
				var xmlData = XDocument.Parse(root);
				var newRoot = xmlData.Root;
				var ns = newRoot.GetDefaultNamespace();
				var nsI = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
                var nilData = newRoot.Element(nsI + "nil");
				List<HorarioClass> horario;
                // The nil test works as in the other nested-document queries.
                if(nilData != null && nilData.Value == "true")
                {
                    horario = null;
                }
                else
                {
                    // One HorarioClass per HorarioClases child, in reply order. Entries are not
                    // sorted or grouped by day here.
                    var elements = newRoot.Elements(ns + "HorarioClases");
                    horario = new List<HorarioClass>();
                    foreach (var aEl in elements)
                    {
                        // DiaId and BloqueId are integers from Codigo_Dia and Bloque. Dates and
                        // hours are copied as the server's text, so their format is whatever the
                        // reply carries. FechaFinalizacion comes from the element named Hasa.
                        horario.Add(new HorarioClass
                        {
                            Rut = aEl.Descendants(ns + "Rut_Alumno").FirstOrDefault().Value,
                            Curso = aEl.Descendants(ns + "Codigo_Abreviado_Curso").FirstOrDefault().Value,
                            Materia = aEl.Descendants(ns + "Codigo_Abreviado_Materia").FirstOrDefault().Value,
                            Nivel = aEl.Descendants(ns + "Codigo_Abreviado_Nivel").FirstOrDefault().Value,
                            Profesor = aEl.Descendants(ns + "Docente").FirstOrDefault().Value,
                            DiaId = Convert.ToInt32(aEl.Descendants(ns + "Codigo_Dia").FirstOrDefault().Value),
                            FechaInicio = aEl.Descendants(ns + "Desde").FirstOrDefault().Value,
                            FechaFinalizacion = aEl.Descendants(ns + "Hasa").FirstOrDefault().Value,
                            BloqueId = Convert.ToInt32(aEl.Descendants(ns + "Bloque").FirstOrDefault().Value),
							HoraInicio = aEl.Descendants(ns + "Hora_Inicio").FirstOrDefault().Value,
							HoraFinalizacion = aEl.Descendants(ns + "Hora_Fin").FirstOrDefault().Value,
                        });
                    }
                }
				// Null for nil, otherwise a possibly empty list.
				return new QueryResponse<List<HorarioClass>>(true, 0, "", horario);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<List<HorarioClass>>(false, -1, "Error de conexión al Servidor RALDAREX");
        }

		public async Task<QueryResponse<List<pagareResumeClass>>> GetPagareResume(string rut)
        {
            // p_dv is always sent as "0" and comes first, before p_rut. XmlResponseSerExtended
            // keeps this order in the body.
            var data = new[] {
                new Tuple<string, string>("p_dv", "0"),
                new Tuple<string, string>("p_rut", rut),
            };
            // Same service method as GetPagareInfo; the absence of p_idpagare is the only
            // difference in the request.
            var reqData = XmlResponseSerExtended(data.ToList(), "wsaplicacionpagare");
			
            var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
                RequestUri = new Uri(apiSeguro),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();

				// Path from the outer SOAP root: Body, wsaplicacionpagare_Response, psalida, then
				// every mipagaresitem. No nested-document step is needed for this service.
				var elements = root.Elements(ns + "Body")
					.Elements(ns + "wsaplicacionpagare_Response")
					.Elements(ns + "psalida")
					.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem");

                var pagareList = new List<pagareResumeClass>();
                foreach(var el in elements)
                {
                    // Uses Elements, so each field must be a direct child of the item. A nested or
                    // missing field, or a non-integer pagareid, fails the whole call. Progress,
                    // sim and average values are kept as strings.
                    pagareList.Add(new pagareResumeClass
                    {
                        Id = Convert.ToInt32(el.Elements(ns + "pagareid").FirstOrDefault().Value),
                        Name = el.Elements(ns + "pagarenombre").FirstOrDefault().Value,
                        Fecha = el.Elements(ns + "fechapagare").FirstOrDefault().Value,
                        AvanceRestante = el.Elements(ns + "avanceenitem").FirstOrDefault().Value,
                        SimReal = el.Elements(ns + "simrealizarenitem").FirstOrDefault().Value,
                        PagarePromedio = el.Elements(ns + "pagarepromedio").FirstOrDefault().Value,
                    });
                }


				// A reply with no items gives a successful empty list.
				return new QueryResponse<List<pagareResumeClass>>(true, 0, "", pagareList);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<List<pagareResumeClass>>(false, -1, "Error de conexión al Servidor RALDAREX");
        }

		public async Task<QueryResponse<List<pagareInfoClass>>> GetPagareInfo(string rut, int pagareId)
        {
            // Adds p_idpagare after rut and dv. The id is formatted with int.ToString, so a
            // negative id is sent as "-5".
            var data = new[] {
                new Tuple<string, string>("p_dv", "0"),
                new Tuple<string, string>("p_rut", rut),
                new Tuple<string, string>("p_idpagare", pagareId.ToString()),
            };
			var reqData = XmlResponseSerExtended(data.ToList(), "wsaplicacionpagare");

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
                RequestUri = new Uri(apiSeguro),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();

				// Descends one more level into every pagaresim and simitem. Sim items under all
				// mipagaresitem entries in the reply are flattened into a single list.
				var elements = root.Elements(ns + "Body")
					.Elements(ns + "wsaplicacionpagare_Response")
					.Elements(ns + "psalida")
					.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem")
                    .Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim")
                    .Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem");

                var pagareList = new List<pagareInfoClass>();
                foreach (var el in elements)
                {
                    // Field element names repeat their full dotted path prefix. SimId, CuentaSSM,
                    // CuentaUlt, SimReal and SimInscrito go through Convert.ToInt32; the rest stay
                    // strings. Status is read from siminfrescritosim.
                    pagareList.Add(new pagareInfoClass
                    {
                        SimId = Convert.ToInt32(el.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem.simid").FirstOrDefault().Value),
                        Orden = el.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem.ordensim").FirstOrDefault().Value,
                        Name = el.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem.nombresim").FirstOrDefault().Value,
                        Curso = el.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem.cursosim").FirstOrDefault().Value,
                        Asignatura = el.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem.asignatura").FirstOrDefault().Value,
                        Descripcion = el.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem.descsim").FirstOrDefault().Value,
                        Rendido = el.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem.rendidosim").FirstOrDefault().Value,
                        Corte = el.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem.cortesim").FirstOrDefault().Value,
                        CuentaSSM = Convert.ToInt32(el.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem.cuentassm").FirstOrDefault().Value),
                        CuentaUlt = Convert.ToInt32(el.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem.cuentaultsim").FirstOrDefault().Value),
                        SimReal = Convert.ToInt32(el.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem.simrealizarsim").FirstOrDefault().Value),
                        SimInscrito = Convert.ToInt32(el.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem.siminscritosim").FirstOrDefault().Value),
                        Status = el.Elements(ns + "wwpbaseobjects.sdtpagare.mipagaresitem.pagaresim.simitem.siminfrescritosim").FirstOrDefault().Value,
                    });
                }


				// A reply with no sim items gives a successful empty list.
				return new QueryResponse<List<pagareInfoClass>>(true, 0, "", pagareList);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<List<pagareInfoClass>>(false, -1, "Error de conexión al Servidor RALDAREX");
        }

		public async Task<QueryResponse<List<SalasSimProgramadas>,
										 List<SimProgramadas>,
										 List<SimInscrito>>> GetSimPackage(string rut)
		{
			// Only the rut is sent; GetSalasSimProgramadas, GetSimProgramadas and GetSimInscritos
			// send this same request.
			var data = new[] {
                new Tuple<string, string>("p_rut", rut),
            };
			var reqData = XmlResponseSerExtended(data.ToList(), "wsaplicacion_sim_programado_v1");

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiSeguro),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
                var root = doc.Root;
                var ns = root.GetDefaultNamespace();

                // The same parsed reply is handed to three helpers, so one round trip fills all
                // three lists. An exception in any of them fails the whole package.
                var salasSimP = SalasSimProgramadaList(doc);
                var simIns = SimInscritos(doc);
                var simProg = SimProgramadaList(doc);

				// Payload order is salas, programadas, inscritos. simProg is passed second
				// although it is computed last.
				return new QueryResponse<List<SalasSimProgramadas>,
										   List<SimProgramadas>,
										   List<SimInscrito>>(true, 0, "", salasSimP, simProg, simIns);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<List<SalasSimProgramadas>,
									 List<SimProgramadas>,
                                     List<SimInscrito>>(false, -1, "Error de conexión al Servidor RALDAREX");
		}

		public async Task<QueryResponse<List<SalasSimProgramadas>>> GetSalasSimProgramadas(string rut)
		{
			var data = new[] {
                new Tuple<string, string>("p_rut", rut),
            };
			// Identical request to GetSimPackage; only the salas list is kept. Callers needing
			// more than one list save round trips by using GetSimPackage.
			var reqData = XmlResponseSerExtended(data.ToList(), "wsaplicacion_sim_programado_v1");

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiSeguro),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
                var salasSimP = SalasSimProgramadaList(doc);


				return new QueryResponse<List<SalasSimProgramadas>>(true, 0, "", salasSimP);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<List<SalasSimProgramadas>>(false, -1, "Error de conexión al Servidor RALDAREX");
		}

		public async Task<QueryResponse<List<SimProgramadas>>> GetSimProgramadas(string rut)
		{
			var data = new[] {
                new Tuple<string, string>("p_rut", rut),
            };
			// Identical request to GetSimPackage; only the programadas list is kept.
			var reqData = XmlResponseSerExtended(data.ToList(), "wsaplicacion_sim_programado_v1");

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiSeguro),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var simProg = SimProgramadaList(doc);


				return new QueryResponse<List<SimProgramadas>>(true, 0, "", simProg);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<List<SimProgramadas>>(false, -1, "Error de conexión al Servidor RALDAREX");
		}

		public async Task<QueryResponse<List<SimInscrito>>> GetSimInscritos(string rut)
		{
			var data = new[] {
                new Tuple<string, string>("p_rut", rut),
            };
			// Identical request to GetSimPackage; only the inscritos list is kept.
			var reqData = XmlResponseSerExtended(data.ToList(), "wsaplicacion_sim_programado_v1");

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiSeguro),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
                var simIns = SimInscritos(doc);

				return new QueryResponse<List<SimInscrito>>(true, 0, "", simIns);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<List<SimInscrito>>(false, -1, "Error de conexión al Servidor RALDAREX");
		}

		public async Task<QueryResponse> SetSimInscripcion(string rut, int simId, int mode)
		{
			var data = new[] {
                new Tuple<string, string>("p_rut", rut),
                new Tuple<string, string>("p_idsim", simId.ToString()),
            };
			// mode 1 enrolls; every other value, including 0 and negatives, calls the un-enroll
			// method with the same rut and sim id.
			var reqData = XmlResponseSerExtended(data.ToList(), 
                                                 (mode == 1?"wsaplicacion_inscribir_sim":"wsaplicacion_des_inscribir_sim"));

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiSeguro),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();

                // Both result blocks below are searched from the Body element of the outer reply.
                var elements = root.Elements(ns + "Body");

                // First error code, taken from a msgregistro directly under Body. If that path is
                // absent, FirstOrDefault is null, .Value throws, and the call reports a connection
                // error.
                var reg = Convert.ToInt32(elements.Elements(ns + "wwpbaseobjects.sdtsalida.msgregistro")
                                      .Elements(ns + "wwpbaseobjects.sdtsalida.msgregistro.errinfo")
                                      .Elements(ns + "wwpbaseobjects.sdtsalida.msgregistro.errinfo.errcode")
                                      .FirstOrDefault().Value);
                var regAdvert = elements.Elements(ns + "wwpbaseobjects.sdtsalida.msgregistro")
                                                .Elements(ns + "wwpbaseobjects.sdtsalida.msgregistro.errinfo")
                                                .Elements(ns + "wwpbaseobjects.sdtsalida.msgregistro.errinfo.errdescription")
                                                .FirstOrDefault().Value;

                // Second error code, taken from msgregistro inside wsaplicacion_Response and
                // psalida. Both paths must be present for the call to succeed.
                var note = Convert.ToInt32(elements.Elements(ns + "wsaplicacion_Response")
                                           .Elements(ns + "psalida")
                                           .Elements(ns + "wwpbaseobjects.sdtsalida.msgregistro")
                                           .Elements(ns + "wwpbaseobjects.sdtsalida.msgregistro.errinfo")
                                           .Elements(ns + "wwpbaseobjects.sdtsalida.msgregistro.errinfo.errcode")
                                           .FirstOrDefault().Value);
                var noteAdvert = elements.Elements(ns + "wsaplicacion_Response")
                                                 .Elements(ns + "psalida")
                                                .Elements(ns + "wwpbaseobjects.sdtsalida.msgregistro")
                                                .Elements(ns + "wwpbaseobjects.sdtsalida.msgregistro.errinfo")
                                                .Elements(ns + "wwpbaseobjects.sdtsalida.msgregistro.errinfo.errdescription")
                                                .FirstOrDefault().Value;
                
                // Bitwise OR is zero only when both codes are zero. For example, note 0 and reg 0
                // give 0, note 0 and reg 2 give 2, and note 1 and reg 2 give 3.
                var respCode = note | reg;
                // The message is empty only when note is 0 and the first description is empty.
                // Every other combination yields the text "-5", for example note 0 with a
                // non-empty description, or any nonzero note.
                var respMsg = note == 0 ? regAdvert == "" ? "" : "-5" : "-5";

				// IsSuccess is true whenever the reply parsed, even with a nonzero code. Callers
				// judge the outcome from RespCode and RespMsg.
				return new QueryResponse(true, respCode, respMsg);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse(false, -1, "Error de conexión al Servidor RALDAREX");
        }

		public async Task<QueryResponse<List<RamoClass>>> GetRamoByRut(string rut)
		{
			var data = new[] {
                new Tuple<string, string>("APODRaldarex_RutPupi", rut),
            };
			// Base 1 routine; the pupil's rut is the only parameter.
			var reqData = XmlResponseSer(data.ToList(), "Consultar_RAPiD", 1);

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiHost),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();
				// Here rutina is matched in the default namespace, unlike
				// GetChildrenFromApoderado. Each child of it is one semicolon-separated record.
				var elements = root.Elements(ns + "Body")
								   .Elements(ns + "Procesos")
								   .Elements(ns + "rutina")
								   .Elements();

				var ramoClassList = new List<RamoClass>();

				
				foreach(var el in elements)
				{
					// Each record must split into at least 15 parts; fewer throws
					// IndexOutOfRangeException and fails the whole call. Parts beyond index 14 are
					// ignored. All fifteen are passed to RamoClass as strings, in position order.
					var arrayOfRamos = el.Value.Split(';');
                    var obj = new RamoClass(
                        arrayOfRamos[0],
                        arrayOfRamos[1],
                        arrayOfRamos[2],
                        arrayOfRamos[3],
                        arrayOfRamos[4],
                        arrayOfRamos[5],
                        arrayOfRamos[6],
                        arrayOfRamos[7],
                        arrayOfRamos[8],
                        arrayOfRamos[9],
                        arrayOfRamos[10],
                        arrayOfRamos[11],
                        arrayOfRamos[12],
                        arrayOfRamos[13],
                        arrayOfRamos[14]
                    );
                    ramoClassList.Add(obj);
				}

				// An empty result is reported as a failure with a no-results message, so callers
				// can tell it from a connection error by RespMsg only, since RespCode is -1 in
				// both.
				if (ramoClassList.Count > 0)
					return new QueryResponse<List<RamoClass>>(true, 0, "", ramoClassList);
				return new QueryResponse<List<RamoClass>>(false, -1, "No se obtuvieron resultados");
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse<List<RamoClass>>(false, -1, "Error de conexión al Servidor RALDAREX");
		}


		//##### Obtener Contenido #####
		//############################
		public async Task<QueryResponse<List<RaldarexPrograma>>> GetProgramaList(string rut)
		{
			// No parameters are sent, so the request carries nparam 0 and no prm/val pairs. The
			// rut argument does not reach the request.
			var data = new Tuple<string, string>[] {
			};
            var reqData = XmlResponseSer(data.ToList(), "Consultar_Programa", 1);

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiHost),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();
				var elements = root.Elements(ns + "Body")
								   .Elements(ns + "Procesos")
								   .Elements(ns + "rutina")
								   .Elements();

				var programaClassList = new List<RaldarexPrograma>();


				foreach (var el in elements)
				{
					var arrayOfProgramas = el.Value.Split(';');
					// Positions 0, 3 and 5 must be integer text; 1, 2 and 4 stay strings. A short
					// record or a non-integer field fails the whole call.
					var obj = new RaldarexPrograma(
                        Convert.ToInt32(arrayOfProgramas[0]),
                        arrayOfProgramas[1],
                        arrayOfProgramas[2],
						Convert.ToInt32(arrayOfProgramas[3]),
                        arrayOfProgramas[4],
                        Convert.ToInt32(arrayOfProgramas[5])
					);
					programaClassList.Add(obj);
				}

				// As in GetRamoByRut, an empty list is reported as a failure with the no-results
				// message.
				if (programaClassList.Count > 0)
					return new QueryResponse<List<RaldarexPrograma>>(true, 0, "", programaClassList);
				return new QueryResponse<List<RaldarexPrograma>>(false, -1, "No se obtuvieron resultados");
			}
			catch (Exception)
			{
			}
			// The catch above logs nothing, so a failed parse here leaves no Debug output.
			return new QueryResponse<List<RaldarexPrograma>>(false, -1, "Error de conexión al Servidor RALDAREX");
		}



		public async Task<QueryResponse<List<RaldarexCurso>>> GetCursosByPrograma(string rut, int programa, int area)
		{
			// programa and area are formatted with int.ToString; the rut argument is not sent.
			var data = new[] {
				new Tuple<string, string>("CodigoPrograma", programa.ToString()),
				new Tuple<string, string>("RALDAREX_Area", area.ToString()),
			};
			var	reqData = XmlResponseSer(data.ToList(), "Consultar_Curso", 1);

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiHost),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();
				var elements = root.Elements(ns + "Body")
								   .Elements(ns + "Procesos")
								   .Elements(ns + "rutina")
								   .Elements();

				var cursoClassList = new List<RaldarexCurso>();


				foreach (var el in elements)
				{
					var arrayOfCursos = el.Value.Split(';');
					// Each record needs at least three parts; the first two must be integers.
					var obj = new RaldarexCurso(
                        Convert.ToInt32(arrayOfCursos[0]),
						Convert.ToInt32(arrayOfCursos[1]),
						arrayOfCursos[2]
					);
					cursoClassList.Add(obj);
				}

				if (cursoClassList.Count > 0)
					return new QueryResponse<List<RaldarexCurso>>(true, 0, "", cursoClassList);
				return new QueryResponse<List<RaldarexCurso>>(false, -1, "No se obtuvieron resultados");
			}
			catch (Exception)
			{
			}
			// Exceptions reach this return without being logged.
			return new QueryResponse<List<RaldarexCurso>>(false, -1, "Error de conexión al Servidor RALDAREX");
		}

		public async Task<QueryResponse<List<RaldarexMateria>>> GetMateriasByCurso(string rut, int programa, int area, int tipo)
		{
			// Adds the tipo filter after programa and area. Their order fixes prm1 to prm3.
			var data = new[] {
				new Tuple<string, string>("CodigoPrograma", programa.ToString()),
				new Tuple<string, string>("RALDAREX_Area", area.ToString()),
				new Tuple<string, string>("RALDAREX_Tipo", tipo.ToString()),
			};
			var reqData = XmlResponseSer(data.ToList(), "Consultar_Materia", 1);

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiHost),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();
				var elements = root.Elements(ns + "Body")
								   .Elements(ns + "Procesos")
								   .Elements(ns + "rutina")
								   .Elements();

				var cursoClassList = new List<RaldarexMateria>();


				foreach (var el in elements)
				{
					var arrayOfMaterias = el.Value.Split(';');
					// Same three-part record shape as RaldarexCurso: two integers and a name.
					var obj = new RaldarexMateria(
						Convert.ToInt32(arrayOfMaterias[0]),
                        Convert.ToInt32(arrayOfMaterias[1]),
						arrayOfMaterias[2]
					);
					cursoClassList.Add(obj);
				}

				if (cursoClassList.Count > 0)
					return new QueryResponse<List<RaldarexMateria>>(true, 0, "", cursoClassList);
				return new QueryResponse<List<RaldarexMateria>>(false, -1, "No se obtuvieron resultados");
			}
			catch (Exception)
			{
			}
			// Exceptions reach this return without being logged.
			return new QueryResponse<List<RaldarexMateria>>(false, -1, "Error de conexión al Servidor RALDAREX");
		}

        #pragma warning restore 0169, 1998
        //XmlResponse for services
        XDocument XmlResponseSer(List<Tuple<string, string>> args, string routine, int dBase)
        {
			//Namespaces definition
			System.Xml.Linq.XNamespace tempuri = System.Xml.Linq.XNamespace.Get("http://tempuri.org/");
			// The declared prefixes are only serialization hints; element identity comes from the
			// namespace URIs.
			System.Xml.Linq.XNamespace xsi = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
            System.Xml.Linq.XNamespace xsd = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2001/XMLSchema");
            System.Xml.Linq.XNamespace soapenc = System.Xml.Linq.XNamespace.Get("http://schemas.xmlsoap.org/soap/encoding/");
			System.Xml.Linq.XNamespace soapenv = System.Xml.Linq.XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

            //Document creator and request template.
            XDocument query = new XDocument();
			// The envelope declares the prefixes i, d, c and v, so Envelope, Header and Body
			// serialize as v: elements.
			XElement envelope =
				new XElement(soapenv + "Envelope",
				             new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "i", xsi.NamespaceName),
				             new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "d", xsd.NamespaceName),
				             new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "c", soapenc.NamespaceName),
				             new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "v", soapenv.NamespaceName)
				);

			// An empty Header element is always included, before Body.
			XElement headers = new XElement(soapenv + "Header");
			envelope.Add(headers);

			XElement soapbody = new XElement(soapenv + "Body");
            // The explicit xmlns attribute equals the element's own namespace, so Procesos and its
            // children serialize in the default namespace without a prefix.
            XElement procesos = new XElement(tempuri + "Procesos",
                                             new XAttribute("xmlns", tempuri.NamespaceName));
			
			// The routine name is wrapped in square brackets, for example "[CREA_USUARIO_WEB]".
			procesos.Add(new XElement(tempuri + "rutina", "[" + routine + "]"));
			// dBase is written as its decimal text, such as 2 for Login.
			procesos.Add(new XElement(tempuri + "strbase", dBase));
			// nparam must equal the number of prm/val pairs that follow; both come from
			// args.Count. An empty list gives nparam 0 and no pairs.
			procesos.Add(new XElement(tempuri + "nparam", args.Count));
            for(int i = 0; i < args.Count; i++)
            {
                // Names are one-based. For i = 0 with ("pvc1", rut), this writes prm1 as "@pvc1"
                // and val1 as the rut, in that order, before the next pair.
                procesos.Add(new XElement(tempuri + ("prm" + (i+1)), "@" + args[i].Item1));
                procesos.Add(new XElement(tempuri + ("val" + (i+1)), args[i].Item2));
            }
			soapbody.Add(procesos);
			envelope.Add(soapbody);
			query.Add(envelope);
			return query;
        }

		public async Task<QueryResponse> RegisterNewUser(Usuario newUser)
		{
			// Name is split on single spaces: the first token goes to pvc3 and the second to pvc4.
			// A name with no space throws before the try block, so the exception reaches the
			// awaiting caller instead of becoming a QueryResponse. A third token is dropped.
			var data = new[] {
				new Tuple<string, string>("pvc1", newUser.Rut),
				new Tuple<string, string>("pvc2", newUser.Dv),
				new Tuple<string, string>("pvc3", newUser.Name.Split(' ')[0]),
				new Tuple<string, string>("pvc4", newUser.Name.Split(' ')[1]),
				new Tuple<string, string>("pvc5", newUser.Password),
                new Tuple<string, string>("pvn6", "0"),
                new Tuple<string, string>("pvn7", "0"),
				new Tuple<string, string>("pvn8", ((int)DateTime.Now.DayOfWeek).ToString()),
                new Tuple<string, string>("pvn9", (DateTime.Now.Day).ToString()),
                new Tuple<string, string>("pvn10", (DateTime.Now.Month + 1).ToString()),
                new Tuple<string, string>("pvn11", (DateTime.Now.Year).ToString()),
                new Tuple<string, string>("pvn12", ((int)DateTime.Now.DayOfWeek).ToString()),
				new Tuple<string, string>("pvn13", (DateTime.Now.Day).ToString()),
				new Tuple<string, string>("pvn14", (DateTime.Now.Month + 1).ToString()),
				new Tuple<string, string>("pvn15", (DateTime.Now.Year).ToString()),
				new Tuple<string, string>("pvn16", ((int)DateTime.Now.DayOfWeek).ToString()),
				new Tuple<string, string>("pvn17", (DateTime.Now.Day).ToString()),
				new Tuple<string, string>("pvn18", (DateTime.Now.Month + 1).ToString()),
				new Tuple<string, string>("pvn19", (DateTime.Now.Year).ToString()),
			};
			// Base 4 routine; pvn6 and pvn7 are fixed at "0". Three identical groups of
			// day-of-week, day, month and year follow. Month is sent as Month + 1 and DayOfWeek as
			// its enum number, so Wednesday gives "3" and month 3 goes out as "4".
			var reqData = XmlResponseSer(data.ToList(), "CREA_USUARIO_WEB", 4);

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiHost),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();
				// The first child of rutina holds the numeric result. A missing child or
				// non-integer text throws and yields the connection error.
				var respCode = Convert.ToInt32(root.Elements(ns + "Body")
								   .Elements(ns + "Procesos")
								   .Elements(ns + "rutina")
								   .Elements().FirstOrDefault().Value);

				// Zero means success. Any other server code is passed through as RespCode with
				// IsSuccess false and an empty message.
				if (respCode == 0)
					return new QueryResponse(true, respCode, "");
				return new QueryResponse(false, respCode, "");
			}
			catch (Exception)
			{
			}
            // Exceptions reach this return without being logged.
            return new QueryResponse(false, -1, "Error de conexión al Servidor RALDAREX");
		}

		public async Task<QueryResponse<int>> GetUserId(string rut)
		{
			var data = new[] {
				new Tuple<string, string>("pvc1", rut),
            };

			// Base 3 routine; the rut goes out as pvc1.
			var reqData = XmlResponseSer(data.ToList(), "RECUPERA_APOD_ID", 3);

			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiHost),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();

				var resp = root.Elements(ns + "Body").Elements(ns + "Procesos").Elements(ns + "rutina").Elements().ToList();

                int uId = 0;
                // TryParse leaves uId at 0 for non-numeric text instead of throwing. An empty
                // reply list still throws at resp[0] and is caught below.
                int.TryParse(resp[0].Value, out uId);

                // Only a positive id succeeds. Zero or negative values, such as -2, are returned
                // as RespCode with IsSuccess false. Non-numeric text shows up as RespCode 0.
                if(uId > 0)
					return new QueryResponse<int>(true, 0, "", uId);
				return new QueryResponse<int>(false, uId, "");
			}
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            return new QueryResponse<int>(false, -1, "Error de conexión al Servidor RALDAREX");
		}

		public async Task<QueryResponse> ModifyUser(Usuario User)
		{
			// UserId is sent as text in pvn1. The name splits as in RegisterNewUser, so a
			// single-word name throws before the request is built.
			var data = new[] {
                new Tuple<string, string>("pvn1", User.UserId.ToString()),
				new Tuple<string, string>("pvc2", User.Name.Split(' ')[0]),
				new Tuple<string, string>("pvc3", User.Name.Split(' ')[1]),
                new Tuple<string, string>("pvc4", User.Password),
			};


			// Base 0 routine.
			var reqData = XmlResponseSer(data.ToList(), "MODIFICA_USUARIO_WEB", 0);
			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");
			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiHost),
				Method = HttpMethod.Post,
			};
			request.Content = content;

            try
            {
                using var response = await client.SendAsync(request);
                var result = response.Content.ReadAsStringAsync().Result;
                // The raw reply, including the password echoed in the request context, is not
                // logged here; only the reply body is written to Debug output.
                Debug.WriteLine(result);
                var doc = XDocument.Parse(result);
                var root = doc.Root;
                var ns = root.GetDefaultNamespace();

                var resp = root.Elements(ns + "Body").Elements(ns + "Procesos").Elements(ns + "rutina").Elements().ToList();

                // Unlike GetUserId, Convert.ToInt32 throws on non-numeric text, sending the call
                // to the catch below.
                var respCode = Convert.ToInt32(resp[0].Value);

				// Zero is success; any other server code is passed through with IsSuccess false.
				if (respCode == 0)
					return new QueryResponse(true, respCode, "");
				return new QueryResponse(false, respCode, "");
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return new QueryResponse(false, -1, "Error de conexión al Servidor RALDAREX");
		}

		public async Task<QueryResponse<List<PreguntaEjercicioClass>>> GetPreguntaList(string Materia)
		{
			//SAN09-E125
			var data = new[] {
				new Tuple<string, string>("Materia", Materia),
			};


			// GET to apiExtendedHost with the SOAP body as content; no query string is used for
			// this call.
			var reqData = XmlResponseSerExtended(data.ToList(), "Consultar_Preguntas");
			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");

			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiExtendedHost),
				Method = HttpMethod.Get,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;

				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();
                var preguntas = new List<PreguntaEjercicioClass>();
                // The inner try separates reply-shape errors, which give the no-results message,
                // from transport and XML errors, which give the connection message from the outer
                // catch.
                try {
                    // Reads Preguntas elements directly under the reply's root, with no SOAP
                    // envelope or nested-document step.
                    var resp = root.Elements(ns + "Preguntas").ToList();
                    foreach(var r in resp){
                        // Element returns null for a missing child, so .Value throws and the inner
                        // catch discards the entries collected so far. All five fields are kept as
                        // strings.
                        preguntas.Add(new PreguntaEjercicioClass{
                            MId = r.Element(ns + "materia_id").Value,
                            PNId = r.Element(ns + "pregunta_nombre_id").Value,
                            PNom = r.Element(ns + "pregunta_nombre").Value,
                            PId = r.Element(ns + ("pregunta_id")).Value,
                            PTitle = r.Element(ns + "pregunta_titulo").Value
                        });
                    }

                    // No Preguntas elements gives a successful empty list.
                    return new QueryResponse<List<PreguntaEjercicioClass>>(true, 0, "", preguntas);
				}

				catch(Exception innerEx){
					Debug.WriteLine(innerEx.Message);
				}
                return new QueryResponse<List<PreguntaEjercicioClass>>(false, -1, "No se obtuvieron resultados");
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
            return new QueryResponse<List<PreguntaEjercicioClass>>(false, -1, "Error de conexión al Servidor RALDAREX");
        }

		public async Task<QueryResponse<List<MaterialClass>>> GetMaterialList(string Materia)
		{
			//SAN09-E125
			var data = new[] {
				new Tuple<string, string>("Materia", Materia),
			};


			// Same request shape as GetPreguntaList with the Consultar_Materiales method.
			var reqData = XmlResponseSerExtended(data.ToList(), "Consultar_Materiales");
			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");

			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiExtendedHost),
				Method = HttpMethod.Get,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;

				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();
                var materiales = new List<MaterialClass>();
                try {
                    // Materiales elements directly under the root each become one MaterialClass.
                    var resp = root.Elements(ns + "Materiales").ToList();
                    foreach(var r in resp){
                        // Every field is read with Element and stored as a string. A missing child
                        // throws, and the inner catch reports no results instead of returning a
                        // partial list.
                        materiales.Add(new MaterialClass{
                            MId = r.Element(ns + "materia_id").Value,
                            MT = r.Element(ns + "material_titulo").Value,
                            MDes = r.Element(ns + "material_descrip").Value,
                            MPath = r.Element(ns + "material_path").Value,
                            MTipo = r.Element(ns + "material_tipo").Value,
                            MRec = r.Element(ns + "material_recur").Value
                        });
                    }

                    return new QueryResponse<List<MaterialClass>>(true, 0, "", materiales);
				}

				catch(Exception innerEx){
					Debug.WriteLine(innerEx.Message);
				}
                return new QueryResponse<List<MaterialClass>>(false, -1, "No se obtuvieron resultados");
			}
			catch (Exception ex)
			{
                Debug.WriteLine(ex.Message);
			}
            return new QueryResponse<List<MaterialClass>>(false, -1, "Error de conexión al Servidor RALDAREX");
        }

        public async Task<QueryResponse<List<NotiGrupos>>> GetNotiGroupList(int userId)
        {
            // The numeric user id is sent as its decimal text.
            var data = new[] {
                new Tuple<string, string>("userId", userId.ToString()),
            };
            var reqData = XmlResponseSerExtended(data.ToList(), "Get_Noti_Group");
            var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");

            using var client = new HttpClient();
            var request = new HttpRequestMessage()
            {
                RequestUri = new Uri(apiExtendedHost),
                Method = HttpMethod.Get,
            };
            request.Content = content;

            try
            {
                using var response = await client.SendAsync(request);
                var result = response.Content.ReadAsStringAsync().Result;

                var doc = XDocument.Parse(result);
                var root = doc.Root;
                var ns = root.GetDefaultNamespace();
                var grupos = new List<NotiGrupos>();
                try
                {
                    // Each VistaNotiGroup under the root becomes one group.
                    var resp = root.Elements(ns + "VistaNotiGroup").ToList();
                    foreach (var r in resp)
                    {
                        // GroupId and GroupCode must be integer text; a non-integer value fails
                        // the whole list through the inner catch.
                        grupos.Add(new NotiGrupos {
                            GroupId = Convert.ToInt32(r.Element(ns + "GroupId").Value),
                            GroupName = r.Element(ns + "GroupName").Value,
							GroupIconName = r.Element(ns + "GroupIconName").Value,
							GroupAbbr = r.Element(ns + "GroupAbbr").Value,
							GroupCode = Convert.ToInt32(r.Element(ns + "GroupCode").Value),
                        });
                    }

                    return new QueryResponse<List<NotiGrupos>>(true, 0, "", grupos);
                }

                catch (Exception innerEx)
                {
                    Debug.WriteLine(innerEx.Message);
                }
                return new QueryResponse<List<NotiGrupos>>(false, -1, "No se obtuvieron resultados");
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            return new QueryResponse<List<NotiGrupos>>(false, -1, "Error de conexión al Servidor RALDAREX");
        }

        public async Task<QueryResponse<List<NotiClass>>> GetNotifications(string userRut)
        {
            // Notifications are looked up by the user's rut, while groups above use the numeric
            // id.
            var data = new[] {
                new Tuple<string, string>("userRut", userRut),
            };

            var reqData = XmlResponseSerExtended(data.ToList(), "Get_Notifications");
            var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");

            using var client = new HttpClient();
            var request = new HttpRequestMessage()
            {
                RequestUri = new Uri(apiExtendedHost),
                Method = HttpMethod.Get,
            };
            request.Content = content;

            try
            {
                using var response = await client.SendAsync(request);
                var result = response.Content.ReadAsStringAsync().Result;

                var doc = XDocument.Parse(result);
                var root = doc.Root;
                var ns = root.GetDefaultNamespace();
                var notifications = new List<NotiClass>();
                try
                {
                    // Each VistaNotiSent under the root is one notification, in reply order.
                    var resp = root.Elements(ns + "VistaNotiSent").ToList();
                    foreach (var r in resp)
                    {
                        // SendId and Seen go through Convert.ToInt32. SendDate is kept as the
                        // server's text, so no date parsing happens here.
                        notifications.Add(new NotiClass
                        {
                            SendId = Convert.ToInt32(r.Element(ns + "SendId").Value),
                            Title = r.Element(ns + "Title").Value,
                            Content = r.Element(ns + "Content").Value,
                            Seen = Convert.ToInt32(r.Element(ns + ("Seen")).Value),
                            SendDate = r.Element(ns + ("SendDate")).Value,
                            Student = r.Element(ns + ("Student")).Value,
                            Teacher = r.Element(ns + ("Teacher")).Value,
                            PartType = r.Element(ns + ("PartType")).Value,
                        });
                    }

                    return new QueryResponse<List<NotiClass>>(true, 0, "", notifications);
                }

                catch (Exception innerEx)
                {
                    Debug.WriteLine(innerEx.Message);
                }
                return new QueryResponse<List<NotiClass>>(false, -1, "No se obtuvieron resultados");
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            return new QueryResponse<List<NotiClass>>(false, -1, "Error de conexión al Servidor RALDAREX");
        }

        public async Task<QueryResponse> RegisterDevice(NotificationTokenClass newToken)
        {

            // Chooses the device OS code. A null setting gives 0, the text "android" gives 0, and
            // any other non-null value gives 1.
            byte[] osArr = PrinoVia.Helpers.Settings.NewToken != null ? 
                ((string)PrinoVia.Helpers.Settings.NewToken == "android" ? new byte[] { 0x00 } : new byte[] {0x01}) : new byte[] { 0x00 };

            // A byte's ToString gives "0" or "1", the only two values this code can send as devOs.
            string stringOsArr = osArr[0].ToString();
            var data = new[] {
                new Tuple<string, string>("devId", newToken.Token),
                new Tuple<string, string>("userId", newToken.UserId.ToString()),
                new Tuple<string, string>("devOs", stringOsArr),
            };
            var reqData = XmlResponseSerExtended(data.ToList(), "Create_Device");
            var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");

            using var client = new HttpClient();
            var request = new HttpRequestMessage()
            {
                RequestUri = new Uri(apiExtendedHost),
                Method = HttpMethod.Post,
            };
            request.Content = content;

            try
            {
                using var response = await client.SendAsync(request);
                var result = response.Content.ReadAsStringAsync().Result;
                
                var doc = XDocument.Parse(result);
                var root = doc.Root;
				// The reply wraps a second XML document in its root's xml:space attribute; it is
				// parsed before the result code is read.
				var nsAttrName = System.Xml.Linq.XNamespace.Xml + "space";
				var xmlroot = doc.Root.Attributes(nsAttrName).FirstOrDefault().Value;
				var xmlData = XDocument.Parse(xmlroot);
				var newRoot = xmlData.Root;
                // The namespace is taken from the outer root, while the code element is looked up
                // under the inner root. The inner code element must therefore be in the outer
                // root's default namespace to be found.
                var ns = root.GetDefaultNamespace();
                try
                {
                    // A missing code element or non-integer text throws into the inner catch.
                    var respCode = Convert.ToInt32(newRoot.Element(ns + "code").Value);

                    // Only code 0 succeeds. A nonzero server code is not passed through and falls
                    // to the -1 no-results response.
                    if (respCode == 0)
                        return new QueryResponse(true, respCode, "");
                }

                catch (Exception innerEx)
                {
                    Debug.WriteLine(innerEx.Message);
                }
                return new QueryResponse(false, -1, "No se obtuvieron resultados");
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            return new QueryResponse(false, -1, "Error de conexión al Servidor RALDAREX");
        }

        public async Task<QueryResponse> RegisterNotification(sendNotificationClass newNotification)
        {
            // The notification is addressed by rut. The title and content are sent as element
            // text, which XElement escapes when serialized.
            var data = new[] {
                new Tuple<string, string>("rut", newNotification.UserRut),
                new Tuple<string, string>("title", newNotification.Title),
                new Tuple<string, string>("content", newNotification.Content),
            };
            var reqData = XmlResponseSerExtended(data.ToList(), "Send_Notification");
            var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");

            using var client = new HttpClient();
            var request = new HttpRequestMessage()
            {
                RequestUri = new Uri(apiExtendedHost),
                Method = HttpMethod.Post,
            };
            request.Content = content;

            try
            {
                using var response = await client.SendAsync(request);
                var result = response.Content.ReadAsStringAsync().Result;
                var doc = XDocument.Parse(result);
                var root = doc.Root;
                var ns = root.GetDefaultNamespace();
                try
                {
                    // Unlike RegisterDevice, code and message are read directly from the outer
                    // root with no nested-document step.
                    var respCode = Convert.ToInt32(root.Element(ns + "code").Value);
					if (respCode == 0)
					{
						// The server's message is returned only on success, in RespMsg.
						var respMsg = Convert.ToString(root.Element(ns + "message").Value);
						return new QueryResponse(true, respCode, respMsg);
					}
						
                }
                catch (Exception innerEx)
                {
                    Debug.WriteLine(innerEx.Message);
                }
                // Both a nonzero code and a malformed reply end here, with -1 and a message saying
                // the server's answer was not as expected.
                return new QueryResponse(false, -1, "Respuesta incorrecta del servidor");
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            return new QueryResponse(false, -1, "Error de conexión al Servidor RALDAREX");
        }

		public async Task<QueryResponse> MarkNotificationAsReaded(int userId, List<int> notificationsIds)
		{
            // Joins the ids with "-": for example [4, 7, 9] becomes "4-7-9", [4] becomes "4", and
            // an empty list sends an empty string.
            var notiIds = "";
            for (int j = 0; j < notificationsIds.Count; j++)
            {
                notiIds += notificationsIds[j].ToString();
                // The separator is added only between ids, never after the last one.
                if (j + 1 < notificationsIds.Count)
                    notiIds += "-";
            }

            var data = new[] {
				new Tuple<string, string>("notificationIds", notiIds),
				new Tuple<string, string>("userId", userId.ToString()),
			};
			var reqData = XmlResponseSerExtended(data.ToList(), "Set_Noti_Readed");
			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");

			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiExtendedHost),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();
				try
				{
					// Result parsing works as in RegisterNotification: code 0 returns the server's
					// message, and anything else gives -1.
					var respCode = Convert.ToInt32(root.Element(ns + "code").Value);
					if (respCode == 0)
					{
						var respMsg = Convert.ToString(root.Element(ns + "message").Value);
						return new QueryResponse(true, respCode, respMsg);
					}

				}
				catch (Exception innerEx)
				{
					Debug.WriteLine(innerEx.Message);
				}
				return new QueryResponse(false, -1, "No se obtuvieron resultados");
			}
			catch (Exception ex)
			{
                // Logs the whole exception, including its stack trace, where most methods here log
                // only Message.
                Debug.WriteLine(ex);
			}
			return new QueryResponse(false, -1, "Error de conexión al Servidor RALDAREX");
        }

        public async Task<QueryResponse<PublicidadClass>> GetPublicidad()
		{
			// No arguments, so the Get_Publicidad element is sent empty.
			var data = new Tuple<string, string>[] {
			};
			var reqData = XmlResponseSerExtended(data.ToList(), "Get_Publicidad");
			var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");

			using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiExtendedHost),
				Method = HttpMethod.Post,
			};
			request.Content = content;

			try
			{
				using var response = await client.SendAsync(request);
				var result = response.Content.ReadAsStringAsync().Result;
				//we parse the results
				var doc = XDocument.Parse(result);
				var root = doc.Root;
				var ns = root.GetDefaultNamespace();
				try
				{
                    // Each value below is the first matching descendant under any SendResult child
                    // of the root. A missing value throws into the inner catch.
                    var elements = root.Elements(ns + "SendResult");
                    var pub = elements.Descendants(ns + "PubId").FirstOrDefault().Value;
                    var name = elements.Descendants(ns + "PubN").FirstOrDefault().Value;
                    var icon = elements.Descendants(ns + "PubI").FirstOrDefault().Value;
                    // PubTypeId is converted to int and later cast to PublicRespEnum. A C# enum
                    // cast accepts any int, even one with no named member.
                    var res = Convert.ToInt32(elements.Descendants(ns + "PubTypeId").FirstOrDefault().Value);
                    // Only a SecPublically value of 1 returns the item. Any other integer reports
                    // no results, although the fields were read.
                    var pubSec = Convert.ToInt32(elements.Descendants(ns + "SecPublically").FirstOrDefault().Value);
					if (pubSec == 1)
					{
                        return new QueryResponse<PublicidadClass>(true, 0, "", new PublicidadClass {
                            PublicId = pub,
                            PublicName = name,
                            PublicIcon = icon,
                            PublicRes = (PublicRespEnum)res,
                        });
					}

				}
				catch (Exception innerEx)
				{
					Debug.WriteLine(innerEx.Message);
				}
				return new QueryResponse<PublicidadClass>(false, -1, "No se obtuvieron resultados");
			}
			catch (Exception ex)
			{
                Debug.WriteLine(ex);
			}
			return new QueryResponse<PublicidadClass>(false, -1, "Error de conexión al Servidor RALDAREX");
        }

		//#####################################################################
		//#  Metodos que manipulan la db de la empresa
		//#####################################################################

		//XmlResponse for extended service
		XDocument XmlResponseSerExtended(List<Tuple<string, string>> args, string method)
		{
			//Namespaces definition
			System.Xml.Linq.XNamespace tempuri = System.Xml.Linq.XNamespace.Get("http://tempuri.org/");
			// Only xsi, xsd and soap prefixes are declared here; unlike XmlResponseSer there is no
			// encoding namespace and no Header element.
			System.Xml.Linq.XNamespace xsi = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
			System.Xml.Linq.XNamespace xsd = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2001/XMLSchema");
			System.Xml.Linq.XNamespace soap = System.Xml.Linq.XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

			//Document creator and request template.
			XDocument query = new XDocument();
			XElement envelope =
				new XElement(soap + "Envelope",
							 new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "xsi", xsi.NamespaceName),
							 new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "xsd", xsd.NamespaceName),
							 new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "soap", soap.NamespaceName)
				);

			XElement soapbody = new XElement(soap + "Body");
			// The method name becomes the element name in the tempuri namespace. A name that is
			// not a valid XML name makes XName construction throw before any request is sent.
			XElement procesos = new XElement(tempuri + method,
											 new XAttribute("xmlns", tempuri.NamespaceName));
            for (int i = 0; i < args.Count; i++)
            {
                // Each tuple becomes one child element, named by Item1 and with Item2 as text, in
                // list order. For GetMaterialUrl(12) the body is a Get_Material_Url element
                // holding <id>12</id>.
                procesos.Add(new XElement(tempuri + args[i].Item1, args[i].Item2));
            }
			soapbody.Add(procesos);
            envelope.Add(soapbody);
			query.Add(envelope);
			// The returned document has only Envelope and Body. Callers serialize it with ToString
			// and send it as the request content.
			return query;
		}

        public async Task<QueryResponse<string>> GetMaterialUrl(int matId)
        {
            var data = new[] {
				new Tuple<string, string>("id", matId.ToString()),
			};
            // The material id is sent as the single id child of Get_Material_Url.
            var reqData = XmlResponseSerExtended(data.ToList(), "Get_Material_Url");
            var content = new StringContent(reqData.ToString(), System.Text.Encoding.UTF8, "text/xml");

            using var client = new HttpClient();
			var request = new HttpRequestMessage()
			{
				RequestUri = new Uri(apiExtendedHost),
				Method = HttpMethod.Post,
			};
			request.Content = content;

            try
            {
                using var response = await client.SendAsync(request);
                var result = response.Content.ReadAsStringAsync().Result;
                //we parse the results
                var doc = XDocument.Parse(result);
                var nsAttrName = System.Xml.Linq.XNamespace.Xml + "space";
				// The xml:space attribute of the reply's root holds the real payload as XML text,
				// as in the other nested-document replies.
				var root = doc.Root.Attributes(nsAttrName).FirstOrDefault().Value;
				var xmlData = XDocument.Parse(root);
				var newRoot = xmlData.Root;
				var ns = newRoot.GetDefaultNamespace();
				try
				{
                    var elements = new List<string>();
					// Each url element is parsed as an absolute Uri and normalized through
					// AbsoluteUri. A relative or malformed value throws UriFormatException into
					// the inner catch.
					newRoot.Elements(ns + "url").ToList().ForEach(
                        (el) => { elements.Add(new Uri(el.Value).AbsoluteUri); });

                    // Only the first URL is returned. No url elements makes elements[0] throw
                    // ArgumentOutOfRangeException, which also lands in the inner catch.
                    return new QueryResponse<string>(true, 0, "", elements[0]);
				}
				catch (Exception innerEx)
				{
					Debug.WriteLine(innerEx.Message);
				}
				// Reached for any reply-shape problem after the XML parsed. The message refers to
				// the parameters sent, with RespCode -1.
				return new QueryResponse<string>(false, -1, "Error en los parámetros enviados");
			}
			catch (Exception ex)
			{
                Debug.WriteLine(ex.Message);
			}
            return new QueryResponse<string>(false, -1, "Error de conexión al Servidor RALDAREX");
        }
	}
}
