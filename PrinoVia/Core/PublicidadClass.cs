/*
 * Data holder pairing an image url with text, both empty until set.
 */
namespace PrinoVia.Core
{
    public class PublicidadClass
    {
        public string imageUrl { get; set; } = "";
        public string text { get; set; } = "";
    }
}
