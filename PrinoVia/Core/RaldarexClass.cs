/*
 * Subject types built on RamoClass, which holds a name and two colors that default to Transparent.
 * RaldarexPrograma adds area and program ids, and RaldarexCurso adds course fields and can take
 * its inherited values from a program. RaldarexMateria is a separate holder for numbered entries
 * with a url and a file name.
 */
using Xamarin.Forms;

namespace PrinoVia.Core
{
    public class RamoClass
    {
        public string materiaName { get; set; } = "";
        public Color defaultColor { get; set; } = Color.Transparent;
        public Color defaultBgColor { get; set; } = Color.Transparent;
    }

    public class RaldarexPrograma : RamoClass
    {
        public int AreaId { get; set; } = -1;
        public int PrograId { get; set; } = -1;
        public string PrograName { get; set; } = "";
    }

    public class RaldarexCurso : RaldarexPrograma
    {
        public int TipoId { get; set; } = -1;
        public string CursoName { get; set; } = "";
        public string CursoBloque { get; set; } = "";

        /// <summary>
        /// Overwrites every inherited field with the values from programaBase, while TipoId,
        /// CursoName and CursoBloque keep their own values. A null programaBase throws.
        /// </summary>
        public void AddBase(RaldarexPrograma programaBase)
        {
            defaultColor = programaBase.defaultColor;
            defaultBgColor = programaBase.defaultBgColor;
            materiaName = programaBase.materiaName;
            AreaId = programaBase.AreaId;
            PrograId = programaBase.PrograId;
            PrograName = programaBase.PrograName;
        }
    }

    public class RaldarexMateria
    {
        public int Id { get; set; } = -1;
        public int NumeroClase { get; set; }
        public string Titulo { get; set; } = "";
        public string Url { get; set; } = "";
        public string NombreArchivo { get; set; } = "";
    }
}
