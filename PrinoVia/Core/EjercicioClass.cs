/*
 * Extends RamoClass with buenas and malas counters and a question list, and offers factories that
 * build instances from existing RamoClass objects. The factories copy only the name and the two
 * colors, so the counters start at zero and the question list starts empty.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace PrinoVia.Core
{
    public class EjercicioClass : RamoClass
    {
        public int buenas { get; set; }
        public int malas { get; set; }
        public List<PreguntaEjercicioClass> preguntas { get; set; } = new List<PreguntaEjercicioClass>();

        public static EjercicioClass copyFromRamoClass(RamoClass ramoClass)
        {
            return new EjercicioClass()
            {
                materiaName = ramoClass.materiaName,
                defaultColor = ramoClass.defaultColor,
                defaultBgColor = ramoClass.defaultBgColor
            };
        }

        /// <summary>
        /// Creates one new object per input item, keeping the input order, so duplicates in
        /// ramoList become separate objects. A null list throws when enumerated.
        /// </summary>
        public static List<EjercicioClass> copyFromRamoList(List<RamoClass> ramoList)
        {
            var resultList = new List<EjercicioClass>();

            foreach (var ramoClass in ramoList)
            {
                var newClass = new EjercicioClass()
                {
                    materiaName = ramoClass.materiaName,
                    defaultColor = ramoClass.defaultColor,
                    defaultBgColor = ramoClass.defaultBgColor
                };

                resultList.Add(newClass);
            }
            return resultList;
        }
    }

    public class PreguntaEjercicioClass
    {
        public int id { get; set; } = -1;
        public string materia { get; set; } = "";
        public string pregunta { get; set; } = "";
        public List<string> opciones { get; set; } = new List<string>();
        /// <summary>
        /// Both indexes start at -1, which matches no position in opciones until they are set.
        /// </summary>
        public int respuestaIndex { get; set; } = -1;
        public int selectedOptIndex { get; set; } = -1;
    }
}
