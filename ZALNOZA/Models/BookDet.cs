/*
 * One order line of a booking or custom order as a flat record of settable properties; dates stay
 * strings, and AMT is stored as given rather than derived from QUANTITY and RATE.
 */
namespace ZALNOZA
{
    public class BookDet
    {
        public string BILLDATE { get; set; }
        public string BDATE { get; set; }
        public string VCH { get; set; }
        public string PRD_CODE { get; set; }
        public string PRD_NAME { get; set; }
        public string PRD_UNIT { get; set; }
        public int QUANTITY { get; set; }
        public double RATE { get; set; }
        public double AMT { get; set; }
        public string REMARKS { get; set; }
        public string STATUS { get; set; }
        public string COMMENT { get; set; }
        public string IMAGENAME { get; set; }
    }
}
