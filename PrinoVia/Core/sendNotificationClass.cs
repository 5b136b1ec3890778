/*
 * Data holder with title, description, and sender and group ids that default to -1; tipoId starts
 * at 2 unless it is set.
 */
namespace PrinoVia.Core
{
    public class sendNotificationClass
    {
        public int id { get; set; } = -1;
        public string titulo { get; set; } = "";
        public string descripcion { get; set; } = "";
        public int remitenteId { get; set; } = -1;
        public int tipoId { get; set; } = 2;
        public int groupId { get; set; } = -1;
    }
}
