/*
 * Builds SOAP requests from ordered name/value pairs, posts them with HttpClient and turns the XML
 * replies into Usuario and Children objects wrapped in QueryResponse results. Login sends
 * credentials through the routine-based envelope from XmlResponseSer and reads the returned Table1
 * rows. It then resolves the server id through GetUserId, calling RegisterNewUser and looking up
 * again when the first lookup fails. For users with profile 9 it also loads children through
 * GetChildrenFromApoderado, which repeats that lookup-or-register step for each child. Errors are
 * caught and returned as unsuccessful QueryResponse values with a code, so callers check IsSuccess
 * instead of catching.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using PCLStorage;

namespace PrinoVia.Core
{
    public partial class ApiHelper
    {

        /// <summary>
        /// Result wrapper for calls that return up to three payloads, alongside the success flag,
        /// numeric code, message and a ShowError flag for the caller.
        /// </summary>
        public class QueryResponse<T1, T2, T3>
        {
            public QueryResponse(bool success, int code, string msg, T1 obj1= default(T1), T2 obj2 = default(T2), T3 obj3 = default(T3), bool show = false)
            {
                IsSuccess = success;
                RespCode = code;
                RespMsg = msg;
                Object1 = obj1;
                Object2 = obj2;
                Object3 = obj3;
                ShowError = show;
            }
            public bool IsSuccess { get; set; }
            public bool ShowError { get; set; }

            /// <summary>
            /// The -1 and "" initializers run before the constructor body, which then overwrites
            /// them, so these defaults never survive a constructor call.
            /// </summary>
            public int RespCode { get; set; } = -1;
            public string RespMsg { get; set; } = "";

            public T1 Object1 { get; set; }
            public T2 Object2 { get; set; }
            public T3 Object3 { get; set; }
        }

        /// <summary>
        /// Payload-free variant of the result wrapper, for calls that only report success, code and
        /// message.
        /// </summary>
        public class QueryResponse
        {
            public QueryResponse(bool success, int code, string msg, bool show = false)
            {
                IsSuccess = success;
                RespCode = code;
                RespMsg = msg;
                ShowError = show;
            }
            public bool IsSuccess { get; set; }
            public bool ShowError { get; set; }

            public int RespCode { get; set; } = -1;
            public string RespMsg { get; set; } = "";
        }

        /// <summary>
        /// Single-payload variant; Login returns a Usuario in it and GetChildrenFromApoderado
        /// returns a List&lt;Children&gt;.
        /// </summary>
        public class QueryResponse<T>
        {
            public QueryResponse(bool success, int code, string msg, T obj = default(T), bool show = false)
            {
                IsSuccess = success;
                RespCode = code;
                RespMsg = msg;
                Object = obj;
                ShowError = show;
            }

            public bool IsSuccess { get; set; }
            public int RespCode { get; set; } = -1;
            public string RespMsg { get; set; } = "";
            public T Object { get; set; }
            public bool ShowError { get; set; }
        }

        /// <summary>
        /// Two-payload variant with the same fields as the others.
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
        /// Endpoint addresses are formed by appending a service path to base addresses held on App;
        /// the concatenation runs when the ApiHelper instance is created. apiHost is the endpoint
        /// both shown requests post to.
        /// </summary>
        readonly string apiHost = App.RaldarexWsIp + "proceso.asmx?WSDL";
        readonly string apiExtendedHost = App.CalrazoWsIp + "wsService.asmx";
        readonly string apiSeguro = App.SecWsIp + "service.asmx";
        readonly bool IsDebug;

        /// <summary>
        /// Returns the calling member's name through CallerMemberName, so a call inside Login
        /// yields "Login".
        /// </summary>
        string funcName([System.Runtime.CompilerServices.CallerMemberName] string name = "") => name;

        /// <summary>
        /// Authenticates a user, fills a Usuario with name, birth date and profiles, resolves its
        /// server id and builds its children list. Codes: 0 on success, -3 for rejected
        /// credentials, -1 for a non-success HTTP status, or an exception's HResult.
        /// </summary>
        public async Task<QueryResponse<Usuario>> Login(string rut, string dv, string pwd)
        {
            Usuario usuario = new Usuario();
            try
            {
                // Order matters: each pair's position becomes its prmN/valN number in the
                // envelope.
                List<Tuple<string, string>> vars = new List<Tuple<string, string>>();
                vars.Add(new Tuple<string, string>("rut", rut));
                vars.Add(new Tuple<string, string>("dv", dv));
                vars.Add(new Tuple<string, string>("clave", pwd));

                // With three pairs this yields rutina "[App_WS_Web_Login]", strbase 2, nparam 3,
                // then prm1 "@rut"/val1 rut, prm2 "@dv"/val2 dv, prm3 "@clave"/val3 pwd.
                var xcontent = new StringContent(XmlResponseSer(vars, "App_WS_Web_Login", 2).ToString(), Encoding.UTF8, "text/xml");
                // A new client is created for each call and disposed when the method exits,
                // through the using declarations.
                using var client = new HttpClient();
                using var response = await client.PostAsync(apiHost, xcontent);
                // A non-success status skips parsing and falls through to the -1 "cannot connect"
                // result.
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace vNms = XNamespace.Get("http://tempuri.org/");
                        XNamespace rootNms = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
                        string respStr = await response.Content.ReadAsStringAsync();
                        // The result table arrives as escaped XML text inside the reply; turning
                        // &lt; and &gt; back into angle brackets makes it real child elements that
                        // the navigation below can walk. Other entities are left as they are.
                        var xdoc = XDocument.Parse(respStr.Replace("&lt;", "<").Replace("&gt;", ">"));
                        usuario.rut = rut;
                        usuario.verificador = dv;
                        var rootQuery = xdoc.Root.Element(rootNms + "Body");
                        // Element returns null for a missing node, so a reply without this path
                        // makes the next chained call throw NullReferenceException, which the
                        // inner catch turns into an HResult-coded failure.
                        var response2Query = rootQuery.Element(vNms + "Procesos" +"Response")
                               .Element(vNms + "Procesos"+"Result")
                               .Element(vNms + "NewDataSet")
                               .Elements(vNms + "Table1");

                        // No Table1 rows means the credentials matched nothing.
                        if (response2Query.Count() == 0)
                            return new QueryResponse<Usuario>(false, -3, "Rut o Contraseña incorrectos.");

                        // Only the first row's resultado is checked; any value other than "0" is
                        // passed back as the error message.
                        if (response2Query.First().Element(vNms + "resultado").Value != "0")
                            return new QueryResponse<Usuario>(false, -3, response2Query.First().Element(vNms + "resultado").Value);

                        // Each row overwrites name and birth date, so the last row wins, while
                        // each row appends its id_perfil, so a user with several profiles arrives
                        // as several rows.
                        foreach (var row in response2Query)
                        {
                            usuario.nombre = row.Element(vNms + "nombre_alumno").Value;
                            usuario.nombreCod = row.Element(vNms + "nombre_alumno2").Value;
                            if(row.Element(vNms + "fecha_nacimiento") != null)
                            usuario.fechaNacimiento = DateTime.Parse( row.Element(vNms + "fecha_nacimiento").Value, new System.Globalization.CultureInfo("es-CL"));
                            else
                                usuario.fechaNacimiento = new DateTime(2015,12,25);
                            // A non-numeric id_perfil makes Convert.ToInt32 throw, which ends the
                            // login through the inner catch.
                            usuario.perfilList.Add(Convert.ToInt32(row.Element(vNms + "id_perfil").Value));
                        }
                    
                            // The password is saved as soon as the service accepts it, before id
                            // resolution, so it stays saved even if a later step fails.
                            usuario.savePwd(pwd);
                        var ret = await GetUserId(rut);

                        //sino el usuario no existe en el servidor, lo creo
                        if (!ret.IsSuccess)
                        {
                            // The registration result is not inspected; whether it worked is
                            // judged only by the second lookup.
                            var reg = await App.apiHelper.RegisterNewUser(usuario);

                            var ret2 = await GetUserId(rut);
                            if (ret2.IsSuccess)
                                usuario.id = ret2.Object;
                            else
                                return new QueryResponse<Usuario>(false, ret2.RespCode, ret2.RespMsg, null, false);

                        }
                        else
                        {
                            usuario.id = ret.Object;
                        }

                        // llenar el usuario como alumno
                        usuario.childrenList.Add(new Children()
                        {
                            id = usuario.id,
                            nombre = usuario.nombre,
                            nombreCod = usuario.nombreCod,
                            rut = usuario.rut,
                            sedeId = -1
                        });

                        //obtener la lista de apoderados y alumno
                        if (usuario.perfilList.Any(item => item == 9))// si soy apoderado
                        {
                            // Runs only when perfilList contains 9. A failed or empty children
                            // query is ignored and the login still succeeds with just the user's
                            // own entry.
                            var ret2 = await GetChildrenFromApoderado(rut);
                            if (ret2.IsSuccess && ret2.Object != null)
                                foreach (var child in ret2.Object)
                                {
                                    // The user's own entry, with sedeId -1, was added above, so a
                                    // child row with the same rut is skipped to avoid a duplicate.
                                    if (child.rut != rut)
                                    {
                                            usuario.childrenList.Add(child);
                                    }
                                }
                        }

                        return new QueryResponse<Usuario>(true, 0, "OK", usuario, false);
                    }
                    catch (Exception ex)
                    {
                        // Parse, conversion and lookup errors after a successful response land
                        // here with a "Login" prefix on the message.
                        return new QueryResponse<Usuario>(false, ex.HResult, $"{"Login"}: {ex.Message}", null, false);
                    }
                }
                return new QueryResponse<Usuario>(false, -1, "No se ha podido conectar con el Servidor.", null, false);
            }
            catch (Exception ex)
            {
                // Exceptions raised while building or sending the request, such as network
                // failures, are reported the same way.
                return new QueryResponse<Usuario>(false, ex.HResult, $"{"Login"}: {ex.Message}", null, false);
            }
        }

        /// <summary>
        /// Loads the children linked to a rut, giving each one a server id through lookup or
        /// registration. Returns -2 when the service lists none.
        /// </summary>
        public async Task<QueryResponse<List<Children>>> GetChildrenFromApoderado(string rut)
        {
            try
            {
                List<Children> childrenList = new List<Children>();

                List<Tuple<string, string>> vars = new List<Tuple<string, string>>();
                vars.Add(new Tuple<string, string>("rut", rut));

                // Same routine-based envelope as Login, but with a single parameter and strbase 1.
                var xcontent = new StringContent(XmlResponseSer(vars, "App_WS_AlumnosdeApoderado", 1).ToString(), Encoding.UTF8, "text/xml");
                using var client = new HttpClient();
                using var response = await client.PostAsync(apiHost, xcontent);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        XNamespace vNms = XNamespace.Get("http://tempuri.org/");
                        XNamespace rootNms = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
                        string respStr = await response.Content.ReadAsStringAsync();

                        // Same unescaping and path as Login; a missing element throws and is
                        // reported through the inner catch.
                        var query = XDocument.Parse(respStr.Replace("&lt;", "<").Replace("&gt;", ">"))
                               .Root.Element(rootNms + "Body")
                               .Element(vNms + "Procesos"+"Response")
                               .Element(vNms + "Procesos"+"Result")
                               .Element(vNms + "NewDataSet")
                               .Elements(vNms + "Table1");

                        if (query.Count() == 0)
                            return new QueryResponse<List<Children>>(false, -2, "Sin datos para cargar.");

                        foreach (var item in query)
                        {
                            Children children = new Children();
                            children.nombre = item.Element(vNms + "Nombre_alumno").Value;
                            // The display name with spaces turned into underscores, so "Ana Maria"
                            // becomes "Ana_Maria".
                            children.nombreCod = item.Element(vNms + "Nombre_alumno").Value.Replace(" ","_");
                            children.rut = item.Element(vNms + "rut").Value;
                            // A non-numeric ID_SEDE throws and aborts the whole list, not just
                            // this child.
                            children.sedeId = Convert.ToInt32(item.Element(vNms + "ID_SEDE").Value);

                            // Lookups run one child at a time, so a parent with n children costs
                            // at least n sequential round trips.
                            var ret = await GetUserId(children.rut);
                            if (ret.IsSuccess)
                            {
                                children.id = ret.Object;
                            }
                            else
                            {
                                // Only name, nombreCod and rut are sent when registering a child.
                                var reg = await App.apiHelper.RegisterNewUser(new Usuario() { nombre = children.nombre, nombreCod = children.nombreCod, rut = children.rut });

                                // If this second lookup also fails, the child keeps its default id
                                // and is still added to the list.
                                var ret2 = await GetUserId(children.rut);
                                if (ret2.IsSuccess)
                                    children.id = ret2.Object;
                            }

                            childrenList.Add(children);
                        }

                        return new QueryResponse<List<Children>>(true, 0, "OK", childrenList, false);
                    }
                    catch (Exception ex)
                    {
                        return new QueryResponse<List<Children>>(false, ex.HResult, $"{"getChildrenFromApoderado"}: {ex.Message}", null, false);
                    }
                }
                return new QueryResponse<List<Children>>(false, -1, "No se ha podido conectar con el Servidor.", null, false);

            }
            catch (Exception ex)
            {
                return new QueryResponse<List<Children>>(false, ex.HResult, $"{"getChildrenFromApoderado"}: {ex.Message}", null, false);
            }


        }

        //XmlResponse for services
        XDocument XmlResponseSer(List<Tuple<string, string>> args, string routine, int dBase)
        {
            //Namespaces definition
            System.Xml.Linq.XNamespace tempuri = System.Xml.Linq.XNamespace.Get("http://tempuri.org/");
            // Only tempuri and soapenv qualify elements below; the other namespaces are declared
            // on the envelope through prefixes.
            System.Xml.Linq.XNamespace xsi = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
            System.Xml.Linq.XNamespace xsd = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2001/XMLSchema");
            System.Xml.Linq.XNamespace soapenc = System.Xml.Linq.XNamespace.Get("http://schemas.xmlsoap.org/soap/encoding/");
            System.Xml.Linq.XNamespace soapenv = System.Xml.Linq.XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

            //Document creator and request template.
            XDocument query = new XDocument();
            // The envelope declares prefixes i, d, c and v for the four namespaces.
            XElement envelope =
                new XElement(soapenv + "Envelope",
                             new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "i", xsi.NamespaceName),
                             new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "d", xsd.NamespaceName),
                             new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "c", soapenc.NamespaceName),
                             new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "v", soapenv.NamespaceName)
                );

            // An empty Header element is always sent before the Body.
            XElement headers = new XElement(soapenv + "Header");
            envelope.Add(headers);

            XElement soapbody = new XElement(soapenv + "Body");
            // The explicit xmlns attribute makes tempuri the default namespace for Procesos and
            // its children.
            XElement procesos = new XElement(tempuri + "Procesos",
                                             new XAttribute("xmlns", tempuri.NamespaceName));

            // The routine name is sent wrapped in square brackets.
            procesos.Add(new XElement(tempuri + "rutina", "[" + routine + "]"));
            procesos.Add(new XElement(tempuri + "strbase", dBase));
            // nparam carries the pair count, so it matches the number of prm/val pairs written
            // below.
            procesos.Add(new XElement(tempuri + "nparam", args.Count));
            for(int i = 0; i < args.Count; i++)
            {
                // Numbering starts at 1 and each name gets an "@" prefix, so the second pair
                // ("dv", x) becomes prm2 "@dv" and val2 x.
                procesos.Add(new XElement(tempuri + ("prm" + (i+1)), "@" + args[i].Item1));
                procesos.Add(new XElement(tempuri + ("val" + (i+1)), args[i].Item2));
            }
            soapbody.Add(procesos);
            envelope.Add(soapbody);
            query.Add(envelope);
            return query;
        }

        //XmlResponse for extended service
        XDocument XmlResponseSerExtended(List<Tuple<string, string>> args, string method)
        {
            //Namespaces definition
            System.Xml.Linq.XNamespace tempuri = System.Xml.Linq.XNamespace.Get("http://tempuri.org/");
            System.Xml.Linq.XNamespace xsi = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
            System.Xml.Linq.XNamespace xsd = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2001/XMLSchema");
            System.Xml.Linq.XNamespace soap = System.Xml.Linq.XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");

            //Document creator and request template.
            XDocument query = new XDocument();
            // Unlike XmlResponseSer, this envelope uses prefixes xsi, xsd and soap and has no
            // Header element.
            XElement envelope =
                new XElement(soap + "Envelope",
                             new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "xsi", xsi.NamespaceName),
                             new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "xsd", xsd.NamespaceName),
                             new XAttribute(System.Xml.Linq.XNamespace.Xmlns + "soap", soap.NamespaceName)
                );

            XElement soapbody = new XElement(soap + "Body");
            // The method string is used as the element's local name, so it must be a valid XML
            // name or XElement throws.
            XElement procesos = new XElement(tempuri + method,
                                             new XAttribute("xmlns", tempuri.NamespaceName));
            for (int i = 0; i < args.Count; i++)
            {
                // Each pair's first item becomes the element name and its second the text, so
                // names must also be valid XML names; a duplicate name produces repeated elements.
                procesos.Add(new XElement(tempuri + args[i].Item1, args[i].Item2));
            }
            soapbody.Add(procesos);
            envelope.Add(soapbody);
            query.Add(envelope);
            return query;
        }

    }
}
