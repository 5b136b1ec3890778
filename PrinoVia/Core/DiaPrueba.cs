/*
 * Data holders for sessions with a date, a start and end time, a place and capacity counts, plus
 * related listing and enrollment entries. Ids and numbers default to -1 and strings to empty. Each
 * date is a DateTime, while start and end times are separate TimeSpan values.
 */
using System;

namespace PrinoVia.Core
{
    public class SalasSimProgramadas
    {
        public int pruebaId { get; set; } = -1;
        public int pruebaNro { get; set; } = -1;
        public DateTime fecha { get; set; }
        public TimeSpan horaInicio { get; set; }
        /// <summary>
        /// horaInicio and horaTermino carry no date of their own, so the day of a session comes
        /// only from fecha.
        /// </summary>
        public TimeSpan horaTermino { get; set; }
        public int pruebaType { get; set; } = -1;
        public int cupoTotal { get; set; }
        public int cupoUsado { get; set; }
        /// <summary>
        /// cupoDisponible is stored independently, and nothing here keeps it equal to cupoTotal
        /// minus cupoUsado.
        /// </summary>
        public int cupoDisponible { get; set; }
        public int sedeId { get; set; } = -1;
        public string sedeName { get; set; } = "";
        public int areaId { get; set; } = -1;
        public string areaName { get; set; } = "";
        public string sala { get; set; } = "";
    }

    public class SimProgramadas
    {
        public int eventoId { get; set; }
        public string nombre { get; set; } = "";
        public int sedeId { get; set; } = -1;
        public string sedeName { get; set; } = "";
        public int areaId { get; set; } = -1;
        public int pruebaNro { get; set; } = -1;
        public int pruebaType { get; set; } = -1;
    }

    public class SimInscrito
    {
        public int pruebaId { get; set; } = -1;
        public string pruebaName { get; set; } = "";
        public int pruebaNro { get; set; } = -1;
        public DateTime fecha { get; set; }
        public TimeSpan horaInicio { get; set; }
        public TimeSpan horaTermino { get; set; }
        public int sedeId { get; set; } = -1;
        public int areaId { get; set; } = -1;
        public string areaName { get; set; } = "";
        public string sala { get; set; } = "";
    }
}
