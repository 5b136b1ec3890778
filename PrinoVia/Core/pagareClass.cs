/*
 * Data holders for a summary entry with an id, alumnoRut and alumnoName, and for one installment's
 * dates, amounts and status. Amounts are whole ints stored independently, so nothing here derives
 * cuotaSaldo or montoAPagar from the other figures.
 */
using System;

namespace PrinoVia.Core
{
    public class pagareResumeClass
    {
        public int pagareId { get; set; } = -1;
        public string alumnoRut { get; set; } = "";
        public string alumnoName { get; set; } = "";
    }

    public class pagareInfoClass
    {
        public int pagareId { get; set; } = -1;
        public int cuotaId { get; set; }
        public DateTime vencimiento { get; set; }
        /// <summary>
        /// fechaPago has no default, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime fechaPago { get; set; }
        public string status { get; set; } = "";
        public int cuotaMonto { get; set; }
        public int cuotaAbono { get; set; }
        public int cuotaSaldo { get; set; }
        public int recargo { get; set; }
        public int montoAPagar { get; set; }
        public int empresaId { get; set; }
        public bool startToPay { get; set; }
        public string conceptos { get; set; } = "";
    }
}
