/*
 * Data holders for notification groups and notification entries. Ids and tipo default to -1 and
 * text fields to empty, while the leido flag starts false.
 */
using System;

namespace PrinoVia.Core
{
    public class NotiGrupos
    {
        public int id { get; set; } = -1;
        public string nombre { get; set; } = "";
        public string descripcion { get; set; } = "";
        public int tipo { get; set; } = -1;
    }
    public class NotiClass
    {
        public string rut { get; set; } = "";
        public int id { get; set; } = -1;
        public string titulo { get; set; } = "";
        public string descripcion { get; set; } = "";
        public  DateTime fecha { get; set; }
        public int remitenteId { get; set; } = -1;
        public string remitenteTipo { get; set; } = "";
        public bool leido { get; set; }
    }
}
