/*
 * Data holder for a title, a subject name, a subject code and a url, all defaulting to empty
 * strings.
 */
namespace PrinoVia.Core
{
    public class LibroBiblioteca
    {
        public string titulo { get; set; } = "";
        public string materiaName { get; set; } = "";
        public string materiaCode { get; set; } = "";
        public string url { get; set; } = "";
    }
}
