// Stand-in for the school's web services (not the real service): the data model the answers are computed
// from, read from data.json (keys match these names, case-insensitively) and kept in memory while it runs.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Server
{
    public class ServerData
    {
        public List<Sede> Sedes = new List<Sede>();
        public List<Area> Areas = new List<Area>();
        public List<User> Users = new List<User>();
        public List<Block> Horario = new List<Block>();
        public List<Attendance> Asistencia = new List<Attendance>();
        public List<TestResult> Pruebas = new List<TestResult>();
        public List<Pagare> Pagares = new List<Pagare>();
        public List<Simulacro> Simulacros = new List<Simulacro>();
        public List<Sala> Salas = new List<Sala>();
        public List<Inscripcion> Inscripciones = new List<Inscripcion>();
        public List<Programa> Programas = new List<Programa>();
        public List<Curso> Cursos = new List<Curso>();
        public List<Material> Materiales = new List<Material>();
        public List<WebMaterial> MaterialesWeb = new List<WebMaterial>();
        public List<Ejercicio> Ejercicios = new List<Ejercicio>();
        public List<Grupo> Grupos = new List<Grupo>();
        public List<Notificacion> Notificaciones = new List<Notificacion>();
        public List<Dispositivo> Dispositivos = new List<Dispositivo>();
        public Publicidad Publicidad;
        // relative path (as served, e.g. "Materiales/guia.pdf") -> file content; "base64:..." for binary files
        public Dictionary<string, string> Archivos = new Dictionary<string, string>();

        public static ServerData Load(string path)
        {
            return JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(path));
        }
    }

    public class Sede { public int Id; public string Nombre; }

    // Id = id_area, App = area_app (CommonFunctions' colour keys), Nombre = nombre_area
    public class Area { public int Id; public string App; public string Nombre; }

    // A person of the academic database; AppId is the app user id (wsService database), null until IngresaUsuario.
    public class User
    {
        public string Rut;
        public string Dv;
        public string Clave;
        public string Nombre;
        public string NombreCod;
        public string Nacimiento;
        public List<int> Perfiles = new List<int>();
        public string Email = "";
        public int Telefono;
        public int Sede;
        public int? AppId;
        public List<string> Hijos = new List<string>();
        public List<string> Ramos = new List<string>();
    }

    public class Block { public string Rut; public int Area; public int Dia; public int Bloque; public string Sala; }

    public class Attendance { public string Rut; public int Area; public int Presente; public int Realizadas; }

    public class TestResult { public string Rut; public int Area; public int Nro; public int Puntaje; public string Fecha; public string Solucionario = ""; }

    public class Pagare { public int Id; public string Rut; public int Empresa; public List<Cuota> Cuotas = new List<Cuota>(); }

    public class Cuota { public int Nro; public int Monto; public int Abono; public int Recargos; public string Vencimiento = ""; public string Pago = ""; }

    public class Simulacro { public int Id; public int Area; public int Nro; public int Tipo; public string Nombre; public int Sede; }

    // one room and time slot of a simulacro (id_evento); seats: Cupo, Usado
    public class Sala { public int Evento; public int Simulacro; public string Nombre; public string Fecha; public string Inicio; public string Fin; public int Cupo; public int Usado; }

    public class Inscripcion { public string Rut; public int Evento; }

    public class Programa { public int Id; public string Nombre; public List<int> Areas = new List<int>(); public List<string> Ruts = new List<string>(); }

    public class Curso { public int Programa; public int Area; public int Tipo; public string Nombre; public string DiaBloque; }

    public class Material { public int Id; public int Programa; public int Area; public int Tipo; public string Titulo; public int Clase; public string Archivo; }

    public class WebMaterial { public int Id; public string Area; public string Descripcion; public string Nombre; public string Fecha; public string Archivo; }

    public class Ejercicio { public int Id; public string Area; public string Pregunta; public List<string> Opciones = new List<string>(); public int Respuesta; }

    public class Grupo { public int Id; public string Nombre; public string Descripcion; public int Tipo; public List<string> Miembros = new List<string>(); public List<string> Emisores = new List<string>(); }

    public class Notificacion
    {
        public int Id;
        public string Fecha;
        public string Titulo;
        public string Descripcion;
        public int Remitente;
        public int Tipo;
        public int Grupo;
        public List<Destino> Destinos = new List<Destino>();
    }

    public class Destino { public string Rut; public bool Leido; }

    public class Dispositivo { public string Token; public string Tipo; public string Modelo; public int Usuario; public string DeviceId; }

    public class Publicidad { public string Logo; public string Texto; }
}
