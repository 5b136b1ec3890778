/*
 * Data holder for one entry with sede, area, day and block ids and a room, with start and end
 * times kept as strings rather than parsed time values.
 */
namespace PrinoVia.Core
{
    public class HorarioClass
    {
        public string sede { get; set; } = "";
        public int areaId { get; set; }
        public string areaName { get; set; } = "";
        public int dayId { get; set; }
        public int blockId { get; set; }
        public string sala { get; set; } = "";
        public string horaInicio { get; set; } = "";
        public string horaFin { get; set; } = "";
    }
}
