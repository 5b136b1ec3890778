// Stand-in for the school's web services (not the real service): proceso.asmx (routed by <rutina>),
// wsService.asmx and service.asmx (routed by the body element) and the file downloads, answered on
// http://127.0.0.1:<port>/ in the forms PrinoVia's ApiHelper parses, computed from ServerData, which keeps
// in memory what the calls change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed class SoapServer : IDisposable
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace T = "http://tempuri.org/";
        const string DownloadPrefix = "Descargas/DescargarDocumento/";
        static readonly string[] BlockStart = { "08:30", "10:00", "11:30", "13:00", "14:30", "16:00", "17:30", "19:00", "20:30" };
        static readonly string[] BlockEnd = { "09:50", "11:20", "12:50", "14:20", "15:50", "17:20", "18:50", "20:20", "21:50" };
        static readonly Dictionary<int, string> ProfileNames = new Dictionary<int, string>
        {
            [2] = "Apoderado", [9] = "Funcionario", [6] = "Relator", [34] = "Alumno", [35] = "Profesor", [33] = "Exalumno"
        };
        static readonly XElement[] NoRows = new XElement[0];

        readonly HttpListener listener;
        readonly Dictionary<string, Dictionary<string, Func<Call, object>>> endpoints;

        // The data the answers are computed from; lock it while reading it during requests.
        public ServerData Data { get; }
        public int Port { get; }
        public string BaseUrl { get; }
        public TextWriter Log { get; set; }

        // port 0: a free port; dataFile null: a fresh copy of the data.json shipped beside this assembly
        public SoapServer(int port = 0, string dataFile = null)
        {
            Data = ServerData.Load(dataFile ?? Path.Combine(Path.GetDirectoryName(typeof(SoapServer).Assembly.Location), "data.json"));
            for (int attempt = 0; ; attempt++)
            {
                Port = port != 0 ? port : FreePort();
                listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
                try
                {
                    listener.Start();
                    break;
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    listener.Close();
                }
            }
            BaseUrl = $"http://127.0.0.1:{Port}/";
            var ci = StringComparer.OrdinalIgnoreCase;
            endpoints = new Dictionary<string, Dictionary<string, Func<Call, object>>>(ci)
            {
                ["proceso.asmx"] = new Dictionary<string, Func<Call, object>>(ci)
                {
                    ["App_WS_Web_Login"] = Login,
                    ["App_WS_AlumnosdeApoderado"] = Children,
                    ["App_ws_notas_promedio_avance"] = Avance,
                    ["App_WS_AsistenciaTotalXRut"] = Asistencia,
                    ["App_WS_horarios"] = Horario,
                    ["App_ws_pagares_por_rut"] = Pagares,
                    ["App_ws_cuotas_por_pagar_pagare"] = Cuotas,
                    ["App_ws_ActualizaInscripcionAlumnoSimWeb"] = Inscripcion,
                    ["App_ws_cursos_por_alumno"] = Ramos,
                    ["App_Ws_LeeProgramasAreaAlumno"] = Programas,
                    ["App_ws_LeeCursosxProgramaAreaAlumno"] = Cursos,
                    ["App_Ws_LeeMaterialesAlumno"] = Materiales,
                    ["App_ws_SalasSimProgramadasXSedeAlumno"] = Salas,
                    ["App_ws_SimulacrosProgramadosXSedeAlumno"] = Simulacros,
                    ["App_ws_SimulacrosInscritosAlumno"] = Inscritos,
                },
                ["wsService.asmx"] = new Dictionary<string, Func<Call, object>>(ci)
                {
                    ["IngresaUsuario"] = IngresaUsuario,
                    ["BuscaUsuario"] = BuscaUsuario,
                    ["ModificaUsuario"] = ModificaUsuario,
                    ["ListaEjerciciosAleatorio"] = ListaEjercicios,
                    ["ListaMaterial"] = ListaMaterial,
                    ["ListaGrupos"] = ListaGrupos,
                    ["ListaNotificaciones"] = ListaNotificaciones,
                    ["IngresaDispositivo"] = IngresaDispositivo,
                    ["IngresaNotificacion"] = IngresaNotificacion,
                    ["MarcarNotificacionComoLeida"] = MarcarLeida,
                    ["ObtenerPublicidad"] = Publicidad,
                    ["ObtenerMat_Doc"] = MatDoc,
                },
                ["service.asmx"] = new Dictionary<string, Func<Call, object>>(ci)
                {
                    ["RutaAsincrono"] = RutaAsincrono,
                },
            };
            Task.Run(Accept);
        }

        public void Dispose()
        {
            try
            {
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Accept()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
            string name = "";
            int status = 200;
            string type = "text/xml; charset=utf-8";
            byte[] body;
            try
            {
                if (request.HttpMethod == "GET")
                {
                    body = Download(path, out type);
                    if (body == null)
                    {
                        status = 404;
                        type = "text/plain; charset=utf-8";
                        body = Encoding.UTF8.GetBytes("No encontrado: " + path);
                    }
                }
                else
                {
                    string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                    var element = XDocument.Parse(text).Root.Element(Soap + "Body").Elements().First();
                    var call = new Call { Base = request.Url.GetLeftPart(UriPartial.Authority) + "/" };
                    bool procesos = path.Equals("proceso.asmx", StringComparison.OrdinalIgnoreCase);
                    if (procesos)
                    {
                        call.Name = (element.Element(T + "rutina")?.Value ?? "").Trim('[', ']');
                        for (int i = 1; element.Element(T + ("prm" + i)) != null; i++)
                            call.Args[element.Element(T + ("prm" + i)).Value.TrimStart('@')] = element.Element(T + ("val" + i))?.Value ?? "";
                    }
                    else
                    {
                        call.Name = element.Name.LocalName;
                        foreach (var arg in element.Elements())
                            call.Args[arg.Name.LocalName] = arg.Value;
                    }
                    name = call.Name;
                    if (!endpoints.TryGetValue(path, out var table) || !table.TryGetValue(call.Name, out var routine))
                        throw new ArgumentException($"No existe {call.Name} en /{path}");
                    object result;
                    lock (Data)
                        result = routine(call);
                    string method = procesos ? "Procesos" : call.Name;
                    object content = result as string ?? (object)new XElement(T + "NewDataSet", (IEnumerable<XElement>)result);
                    body = Envelope(new XElement(T + method + "Response", new XAttribute("xmlns", T.NamespaceName),
                        new XElement(T + method + "Result", content)));
                }
            }
            catch (Exception ex)
            {
                status = 500;
                type = "text/xml; charset=utf-8";
                body = Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message)));
            }
            Log?.WriteLine($"{request.HttpMethod} /{path} {name} -> {status}");
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = type;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        static byte[] Envelope(XElement content)
        {
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName), new XElement(Soap + "Body", content));
            return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
        }

        byte[] Download(string path, out string type)
        {
            string file = path;
            lock (Data)
            {
                if (path.StartsWith(DownloadPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    int.TryParse(path.Substring(DownloadPrefix.Length), out int id);
                    file = Data.MaterialesWeb.FirstOrDefault(m => m.Id == id)?.Archivo;
                }
                type = "application/octet-stream";
                if (file == null || !Data.Archivos.TryGetValue(file, out string content))
                    return null;
                switch (Path.GetExtension(file).ToLowerInvariant())
                {
                    case ".pdf": type = "application/pdf"; break;
                    case ".docx": type = "application/vnd.openxmlformats-officedocument.wordprocessingml.document"; break;
                    case ".png": type = "image/png"; break;
                }
                return content.StartsWith("base64:") ? Convert.FromBase64String(content.Substring(7)) : Encoding.UTF8.GetBytes(content);
            }
        }

        // one request: routine or method name, its arguments by name (without '@'), and the base URL it came to
        sealed class Call
        {
            public string Name;
            public string Base;
            public Dictionary<string, string> Args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            public string this[string key] => Args.TryGetValue(key, out string value) ? value : throw new ArgumentException($"{Name}: falta el parámetro {key}");

            public int Int(string key) => int.TryParse(this[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : throw new ArgumentException($"{Name}: {key} no es un número");

            public string Url(string path) => path.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? path : Base + path;
        }

        // ---- helpers ----

        // a DataSet row: name/value pairs; a null value leaves the column out
        static XElement Row(params object[] columns)
        {
            var row = new XElement(T + "Table1");
            for (int i = 0; i < columns.Length; i += 2)
                if (columns[i + 1] != null)
                    row.Add(new XElement(T + (string)columns[i], Convert.ToString(columns[i + 1], CultureInfo.InvariantCulture)));
            return row;
        }

        static string Json(object value) => JsonConvert.SerializeObject(value);

        static string Action(int code, string message) => Json(new { responseCode = code, responseMsg = message });

        static string Error(int code, string message) => Json(new { errorCode = code, errorMsg = message });

        static int Percent(int part, int total) => total == 0 ? 0 : (int)Math.Round(100.0 * part / total, MidpointRounding.AwayFromZero);

        User FindUser(string rut) => Data.Users.FirstOrDefault(u => u.Rut == rut);

        User AppUser(int id) => Data.Users.FirstOrDefault(u => u.AppId == id);

        // calls the app makes with the logged-in RUT only: a guardian's answer covers her children too
        List<string> Scope(string rut) => new[] { rut }.Concat(FindUser(rut)?.Hijos ?? new List<string>()).ToList();

        Area AreaOf(int id) => Data.Areas.First(a => a.Id == id);

        string SedeName(int id) => Data.Sedes.FirstOrDefault(s => s.Id == id)?.Nombre ?? "";

        List<int> RamoAreas(User user) => (user?.Ramos ?? new List<string>()).Select(r => Data.Areas.FirstOrDefault(a => a.App == r)?.Id ?? 0).ToList();

        Simulacro Sim(Sala sala) => sala == null ? null : Data.Simulacros.FirstOrDefault(s => s.Id == sala.Simulacro);

        Sala SalaOf(int evento) => Data.Salas.FirstOrDefault(s => s.Evento == evento);

        // the simulacros of the student's subjects at a sede (-1: the student's own)
        List<Simulacro> SimsOf(string rut, int sede = -1)
        {
            var user = FindUser(rut);
            var areas = RamoAreas(user);
            if (sede < 0)
                sede = user?.Sede ?? 0;
            return Data.Simulacros.Where(s => s.Sede == sede && areas.Contains(s.Area)).ToList();
        }

        List<Sala> SalasOf(string rut, int sede = -1)
        {
            var sims = SimsOf(rut, sede).Select(s => s.Id).ToList();
            return Data.Salas.Where(s => sims.Contains(s.Simulacro)).ToList();
        }

        IEnumerable<Programa> ProgramasOf(string rut)
        {
            var scope = Scope(rut);
            return Data.Programas.Where(p => p.Ruts.Any(scope.Contains));
        }

        // ---- proceso.asmx ----

        object Login(Call c)
        {
            var user = FindUser(c["rut"]);
            if (user == null || user.Clave == null || !string.Equals(user.Dv, c["dv"], StringComparison.OrdinalIgnoreCase))
                return NoRows;
            if (user.Clave != c["clave"])
                return new[] { Row("resultado", "Clave incorrecta") };
            return user.Perfiles.Select(p => Row("resultado", 0, "nombre_alumno", user.Nombre, "nombre_alumno2", user.NombreCod,
                "fecha_nacimiento", string.IsNullOrEmpty(user.Nacimiento) ? null : user.Nacimiento, "id_perfil", p)).ToList();
        }

        object Children(Call c)
        {
            return (FindUser(c["rut"])?.Hijos ?? new List<string>()).Select(FindUser).Where(h => h != null)
                .Select(h => Row("Nombre_alumno", h.Nombre, "rut", h.Rut, "ID_SEDE", h.Sede)).ToList();
        }

        object Avance(Call c)
        {
            string rut = c["rut"];
            var mine = Data.Pruebas.Where(p => p.Rut == rut).OrderBy(p => p.Nro).ToList();
            switch (c.Int("control"))
            {
                case 0:
                    return mine.GroupBy(p => p.Area).Select(g => Row("id_area", g.Key, "area_app", AreaOf(g.Key).App,
                        "puntaje1", g.First().Puntaje, "puntaje2", g.Last().Puntaje, "avance", g.Last().Puntaje - g.First().Puntaje)).ToList();
                case 1:
                    if (mine.Count == 0)
                        return NoRows;
                    int total = mine.Select(p => (p.Area, p.Nro)).Union(SimsOf(rut).Select(s => (s.Area, s.Nro))).Count();
                    return new[] { Row("Promedio_gral", (int)Math.Round(mine.Average(p => p.Puntaje), MidpointRounding.AwayFromZero),
                        "Pruebas_rendidas", mine.Count, "total_pruebas", total) };
                case 2:
                    var scope = Scope(rut);
                    return Data.Pruebas.Where(p => scope.Contains(p.Rut)).OrderBy(p => p.Fecha).Select(p => Row("rut", p.Rut,
                        "area_app", AreaOf(p.Area).App, "nro_prueba", p.Nro, "puntaje", p.Puntaje, "fecha_correccion", p.Fecha,
                        "url_solucionario", string.IsNullOrEmpty(p.Solucionario) ? "" : c.Url(p.Solucionario))).ToList();
            }
            throw new ArgumentException("control no válido: " + c["control"]);
        }

        object Asistencia(Call c)
        {
            var rows = Data.Asistencia.Where(a => a.Rut == c["rut"]).ToList();
            if (c.Int("resumen") == 1)
                return rows.Select(a => Row("id_area", a.Area, "area_app", AreaOf(a.Area).App, "presente", a.Presente,
                    "realizadas", a.Realizadas, "porcen_asist", Percent(a.Presente, a.Realizadas))).ToList();
            if (rows.Count == 0)
                return NoRows;
            int present = rows.Sum(a => a.Presente), held = rows.Sum(a => a.Realizadas);
            return new[] { Row("Presente", present, "realizadas", held, "Porcen_asist_total", Percent(present, held)) };
        }

        object Horario(Call c)
        {
            string sede = SedeName(FindUser(c["rut"])?.Sede ?? 0);
            return Data.Horario.Where(b => b.Rut == c["rut"]).Select(b => Row("nombre_sede", sede, "id_area", b.Area,
                "area_app", AreaOf(b.Area).App, "dia_semana", b.Dia, "nro_bloque", b.Bloque, "sala", b.Sala,
                "hra_inicio", BlockStart[b.Bloque - 1], "hra_fin", BlockEnd[b.Bloque - 1])).ToList();
        }

        object Pagares(Call c)
        {
            return Data.Pagares.Where(p => p.Rut == c["rut"])
                .Select(p => Row("id_pagare", p.Id, "rut_alumno", p.Rut, "alumno", FindUser(p.Rut)?.Nombre ?? "")).ToList();
        }

        // looked up by numPagare; the rut (the logged-in user) must be the student or the student's guardian
        object Cuotas(Call c)
        {
            var scope = Scope(c["rut"]);
            var pagare = Data.Pagares.FirstOrDefault(p => p.Id == c.Int("numPagare") && scope.Contains(p.Rut));
            if (pagare == null)
                return NoRows;
            return pagare.Cuotas.Select(q =>
            {
                int saldo = Math.Max(0, q.Monto - q.Abono);
                return Row("id_pagare", pagare.Id, "nro_cuota", q.Nro, "Estado", saldo == 0 ? "Pagada" : "Pendiente",
                    "monto_cuota", q.Monto, "abono_cuota", q.Abono, "saldo_cuota", saldo, "recargos", q.Recargos,
                    "monto_a_pagar", saldo == 0 ? 0 : saldo + q.Recargos, "id_empresa", pagare.Empresa,
                    "conceptos", saldo == 0 ? "" : "x", "vencimiento", q.Vencimiento ?? "", "fecha_pago", q.Pago ?? "");
            }).ToList();
        }

        // "OK" or "N: message" (the client takes any "ok" as success, so the messages have none)
        object Inscripcion(Call c)
        {
            string rut = c["rut"];
            int evento = c.Int("id_evento");
            var sala = SalaOf(evento);
            if (sala == null)
                return "1: El evento no existe";
            var signup = Data.Inscripciones.FirstOrDefault(i => i.Rut == rut && i.Evento == evento);
            switch (c["accion"])
            {
                case "1":
                    if (!SalasOf(rut).Contains(sala))
                        return "2: El ensayo no corresponde al alumno";
                    if (Data.Inscripciones.Any(i => i.Rut == rut && Sim(SalaOf(i.Evento)) == Sim(sala)))
                        return "4: Ya está inscrito en este ensayo";
                    if (sala.Usado >= sala.Cupo)
                        return "3: La sala no tiene cupos disponibles";
                    Data.Inscripciones.Add(new Inscripcion { Rut = rut, Evento = evento });
                    sala.Usado++;
                    return "OK";
                case "0":
                    if (signup == null)
                        return "5: No está inscrito en esta sala";
                    Data.Inscripciones.Remove(signup);
                    sala.Usado--;
                    return "OK";
            }
            return "6: Acción no válida";
        }

        object Ramos(Call c)
        {
            return Scope(c["rut"]).Select(FindUser).Where(u => u != null).SelectMany(u => u.Ramos).Distinct()
                .Select(r => Row("area_app", r)).ToList();
        }

        object Programas(Call c)
        {
            return ProgramasOf(c["rut"]).SelectMany(p => p.Areas.Select(a => Row("nombre_area", AreaOf(a).Nombre, "id_area", a,
                "Programa", p.Nombre, "idprograma", p.Id))).ToList();
        }

        object Cursos(Call c)
        {
            int programa = c.Int("programa"), area = c.Int("area");
            if (!ProgramasOf(c["rut"]).Any(p => p.Id == programa))
                return NoRows;
            return Data.Cursos.Where(k => k.Programa == programa && k.Area == area)
                .Select(k => Row("id_tipo", k.Tipo, "Curso", k.Nombre, "diabloque", k.DiaBloque)).ToList();
        }

        object Materiales(Call c)
        {
            int programa = c.Int("programa"), area = c.Int("id_area"), tipo = c.Int("id_tipo");
            if (!ProgramasOf(c["rut"]).Any(p => p.Id == programa))
                return NoRows;
            return Data.Materiales.Where(m => m.Programa == programa && m.Area == area && m.Tipo == tipo)
                .Select(m => Row("idmaterial", m.Id, "Titulo_material", m.Titulo, "clase", m.Clase, "rutaweb", c.Url(m.Archivo))).ToList();
        }

        object Salas(Call c)
        {
            return SalasOf(c["rut"], c.Int("id_sede")).Select(s =>
            {
                var sim = Sim(s);
                return Row("id_area", sim.Area, "AREA_APP", AreaOf(sim.Area).App, "nro_Prueba", sim.Nro, "Tipo_Prueba", sim.Tipo,
                    "id_evento", s.Evento, "Fecha", s.Fecha, "hora_inicio", s.Inicio, "hora_termino", s.Fin, "sala", s.Nombre,
                    "id_sede", sim.Sede, "nombre_sede", SedeName(sim.Sede), "cupo", s.Cupo, "usado", s.Usado, "cdisp", s.Cupo - s.Usado);
            }).ToList();
        }

        object Simulacros(Call c)
        {
            return SimsOf(c["rut"], c.Int("id_sede")).Select(s => Row("Prueba", s.Nombre, "nombre_sede", SedeName(s.Sede),
                "id_sede", s.Sede, "id_area", s.Area, "nro_prueba", s.Nro, "tipo_prueba", s.Tipo,
                "Evento_x0020_Asociado", Data.Salas.FirstOrDefault(x => x.Simulacro == s.Id)?.Evento ?? 0)).ToList();
        }

        object Inscritos(Call c)
        {
            return Data.Inscripciones.Where(i => i.Rut == c["rut"]).Select(i => SalaOf(i.Evento)).Where(s => Sim(s) != null).Select(s =>
            {
                var sim = Sim(s);
                return Row("id_evento", s.Evento, "id_area", sim.Area, "AREA_APP", AreaOf(sim.Area).App, "Prueba", sim.Nombre,
                    "nro_prueba", sim.Nro, "id_sala", s.Nombre, "id_sede", sim.Sede, "FechaProg", s.Fecha,
                    "Hora_Inicio", s.Inicio, "Hora_Termino", s.Fin);
            }).ToList();
        }

        // ---- wsService.asmx ----

        object IngresaUsuario(Call c)
        {
            string rut = c["rut"];
            if (rut == "")
                return Action(400, "Falta el rut");
            var user = FindUser(rut);
            if (user?.AppId != null)
                return Action(1, "El usuario ya existe");
            if (user == null)
            {
                user = new User { Rut = rut, Nombre = c["nombre"], NombreCod = c["nombre"].Replace(' ', '_'), Dv = "" };
                user.Nacimiento = c["fecha_nac"] == "0001-01-01" ? "" : c["fecha_nac"];
                user.Perfiles = new[] { c["tipo1"], c["tipo2"], c["tipo3"] }.Where(t => t != "").Select(int.Parse).ToList();
                Data.Users.Add(user);
            }
            user.AppId = Data.Users.Max(u => u.AppId ?? 0) + 1;
            if (c.Int("telefono") != 0)
                user.Telefono = c.Int("telefono");
            if (c["mail"] != "")
                user.Email = c["mail"];
            return Action(0, "Usuario ingresado");
        }

        object BuscaUsuario(Call c)
        {
            var user = FindUser(c["rut"]);
            return user?.AppId != null ? user.AppId.Value.ToString(CultureInfo.InvariantCulture) : Error(404, "Usuario no encontrado");
        }

        object ModificaUsuario(Call c)
        {
            var user = AppUser(c.Int("usuario_id"));
            if (user == null)
                return Action(404, "Usuario no encontrado");
            user.Telefono = c.Int("telefono");
            user.Email = c["mail"];
            return Action(0, "Datos actualizados");
        }

        // the subject's questions, in the data's order; options as Eje_Opc1..n, Eje_Respuesta 1-based
        object ListaEjercicios(Call c)
        {
            var list = new JArray();
            foreach (var e in Data.Ejercicios.Where(e => e.Area == c["Materia"]))
            {
                var item = new JObject { ["Eje_ID"] = e.Id, ["Eje_Materia"] = e.Area, ["Eje_Pregunta"] = e.Pregunta, ["Eje_Respuesta"] = e.Respuesta };
                for (int i = 0; i < e.Opciones.Count; i++)
                    item["Eje_Opc" + (i + 1)] = e.Opciones[i];
                list.Add(item);
            }
            return list.ToString(Formatting.None);
        }

        object ListaMaterial(Call c)
        {
            var list = Data.MaterialesWeb.Where(m => m.Area == c["Materia"]).Select(m => new
            {
                Doc_ID = m.Id, Doc_Materia = m.Area, Doc_Descripcion = m.Descripcion, Doc_Nombre = m.Nombre, Doc_Fecha_Subida = m.Fecha
            }).ToList();
            return list.Count == 0 ? Error(404, "No hay material para esta materia") : Json(list);
        }

        object ListaGrupos(Call c)
        {
            string rut = AppUser(c.Int("idUsuario"))?.Rut;
            return Json(Data.Grupos.Where(g => g.Emisores.Contains(rut)).Select(g => new
            {
                Gru_ID = g.Id, Gru_Nombre = g.Nombre, Gru_Descripcion = g.Descripcion, Gru_Tipo = g.Tipo
            }));
        }

        object ListaNotificaciones(Call c)
        {
            string rut = c["rut"];
            return Json(Data.Notificaciones.OrderByDescending(n => n.Fecha).ThenByDescending(n => n.Id)
                .SelectMany(n => n.Destinos.Where(d => d.Rut == rut).Select(d => new
                {
                    Usu_Rut = rut, Not_ID = n.Id, Not_Fecha = n.Fecha, Not_Titulo = n.Titulo, Not_Descripcion = n.Descripcion,
                    Not_Remitente_ID = n.Remitente, Tipo_Remitente = SenderType(n.Remitente), Leido = d.Leido ? "TRUE" : "FALSE"
                })));
        }

        string SenderType(int appId)
        {
            var sender = AppUser(appId);
            return sender != null && sender.Perfiles.Count > 0 && ProfileNames.TryGetValue(sender.Perfiles[0], out string name) ? name : "";
        }

        // stored or updated by device_id (or by token when there is none); "1" = updated, both are success
        object IngresaDispositivo(Call c)
        {
            int usuario = c.Int("usuario");
            if (AppUser(usuario) == null)
                return Action(404, "Usuario no encontrado");
            string deviceId = c["device_id"], token = c["token"];
            var device = Data.Dispositivos.FirstOrDefault(d => deviceId != "" ? d.DeviceId == deviceId : d.Token == token);
            bool isNew = device == null;
            if (isNew)
                Data.Dispositivos.Add(device = new Dispositivo());
            device.Token = token;
            device.Tipo = c["tipo"];
            device.Modelo = c["modelo"];
            device.Usuario = usuario;
            device.DeviceId = deviceId;
            return isNew ? Action(0, "Dispositivo ingresado") : Action(1, "Dispositivo actualizado");
        }

        // one notification for the group's members, unread
        object IngresaNotificacion(Call c)
        {
            var sender = AppUser(c.Int("remitente"));
            var group = Data.Grupos.FirstOrDefault(g => g.Id == c.Int("grupo"));
            if (sender == null || group == null)
                return Action(404, "Remitente o grupo no encontrado");
            if (!group.Emisores.Contains(sender.Rut))
                return Action(403, "El usuario no puede enviar a este grupo");
            if (c["titulo"] == "" || c["descripcion"] == "")
                return Action(400, "Falta el título o la descripción");
            Data.Notificaciones.Add(new Notificacion
            {
                Id = Data.Notificaciones.Select(n => n.Id).DefaultIfEmpty(0).Max() + 1,
                Fecha = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                Titulo = c["titulo"],
                Descripcion = c["descripcion"],
                Remitente = sender.AppId.Value,
                Tipo = c.Int("tipo"),
                Grupo = group.Id,
                Destinos = group.Miembros.Select(r => new Destino { Rut = r }).ToList(),
            });
            return Action(0, "Notificación enviada");
        }

        object MarcarLeida(Call c)
        {
            string rut = AppUser(c.Int("usuario"))?.Rut;
            var destino = Data.Notificaciones.FirstOrDefault(n => n.Id == c.Int("notificacion"))?.Destinos.FirstOrDefault(d => d.Rut == rut);
            if (destino == null)
                return Action(404, "Notificación no encontrada");
            destino.Leido = true;
            return Action(0, "Notificación leída");
        }

        object Publicidad(Call c)
        {
            var ad = Data.Publicidad;
            return ad == null ? "[]" : Json(new[] { new { Pub_Logo = c.Url(ad.Logo), Pub_Texto = ad.Texto } });
        }

        object MatDoc(Call c)
        {
            var material = Data.Materiales.FirstOrDefault(m => m.Id == c.Int("mate_Id"));
            return material == null ? Error(404, "Material no encontrado") : Json(new { errorCode = 0, matDoc = c.Url(material.Archivo) });
        }

        // ---- service.asmx ----

        object RutaAsincrono(Call c)
        {
            var material = Data.Materiales.FirstOrDefault(m => m.Id == c.Int("idmat"));
            return material == null ? "" : "0|" + c.Url(material.Archivo);
        }
    }
}
