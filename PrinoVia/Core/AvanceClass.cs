/*
 * Data holders with only auto-properties for counts, percentages, scores and area names. Ids
 * default to -1 and strings to empty, while numeric counts and scores start at zero.
 */
using System;

namespace PrinoVia.Core
{
    public class AsistenciaClass
    {
        public int presente { get; set; }
        public int realizadas { get; set; }
        /// <summary>
        /// porcentaje is stored on its own, and nothing here derives it from presente and
        /// realizadas.
        /// </summary>
        public int porcentaje { get; set; }
    }

    public class AsistenciaExpClass
    {
        public int presente { get; set; }
        public int realizadas { get; set; }
        public int porcentaje { get; set; }

        public int areaId { get; set; } = -1;
        public string areaName { get; set; } = "";
    }

    public class AvanceExtClass
    {
        public string rut { get; set; } = "";
        public string areaName { get; set; } = "";
        public int puntaje { get; set; }
        public int pruebaId { get; set; } = -1;
        public DateTime fechaCorreccion { get; set; }
        public string urlSolucionario { get; set; } = "";
    }

    public class AvanceClass
    {
        public int areaId { get; set; } = -1;
        public string areaName { get; set; } = "";
        public int areaFirstNote { get; set; }

        public int areaLastNote { get; set; }

        /// <summary>
        /// areaDifNote is a stored value rather than a computed one, so whoever fills areaFirstNote
        /// and areaLastNote must set it to match.
        /// </summary>
        public int areaDifNote { get; set; }
    }

    public class AvanceResumeClass
    {
        public int pruebasRendidas { get; set; }
        public int promedio { get; set; }
        public int totalPruebas { get; set; }
    }
}
