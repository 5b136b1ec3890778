/*
 * Data holder with an id defaulting to -1, text fields defaulting to empty and an upload date.
 */
using System;

namespace PrinoVia.Core
{
    public class MaterialClass
    {
        public int id { get; set; } = -1;
        public string materia { get; set; } = "";
        public string descripcion { get; set; } = "";
        public string nombre { get; set; } = "";
        public DateTime fechaSubida { get; set; }
    }
}
