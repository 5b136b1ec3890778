/*
 * User data with profile ids and a list of children, keeping the password as Base64 text. savePwd
 * and getPwd are the encode and decode pair for that field.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;


namespace PrinoVia.Core
{
    public class Usuario
    {
        public int id { get; set; } = -1;
        public string rut { get; set; } = "";
        public string verificador { get; set; } = "";
        public string nombre { get; set; } = "";
        public string nombreCod { get; set; } = "";
        public List<int> perfilList { get; set; } = new List<int>();
        public string email { get; set; } = "";
        public string password { get; set; } = "";
        public DateTime fechaNacimiento { get; set; }
        public int telefono { get; set; }
        public List<Children> childrenList { get; set; } = new List<Children>();

        /// <summary>
        /// Reverses savePwd; the password field must hold valid Base64 or FromBase64String throws
        /// FormatException.
        /// </summary>
        public string getPwd()
        {
            var base64EncodedBytes = Convert.FromBase64String(password);
            return Encoding.UTF8.GetString(base64EncodedBytes,0, base64EncodedBytes.Count());
        }

        /// <summary>
        /// The text is UTF-8 encoded before Base64 encoding, so "abc" (bytes 61 62 63) is stored as
        /// "YWJj".
        /// </summary>
        public void savePwd(string newPwd)
        {
            var messageBytes = Encoding.UTF8.GetBytes(newPwd);
            password = Convert.ToBase64String(messageBytes);
        }
    }

    public class Children
    {
        public int id { get; set; } = -1;
        public string rut { get; set; } = "";
        public string nombre { get; set; } = "";
        public string nombreCod { get; set; } = "";
        public int sedeId { get; set; } = -1;
    }
}
