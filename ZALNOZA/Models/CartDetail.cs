/*
 * One cart line as a settable record: BILLNO identifies the line, QTY is a string beside the
 * numeric QUANTITY, and RATE and AMT are floats rather than doubles.
 */
namespace ZALNOZA
{
    public class CartDetail
    {
        public int BILLNO { get; set; }
        public string PRD_CODE { get; set; }
        public string PRD_NAME { get; set; }
        public string PRD_UNIT { get; set; }
        public int QUANTITY { get; set; }
        public string QTY { get; set; }
        public float RATE { get; set; }
        public float AMT { get; set; }
        public int MOQ { get; set; }
        public string REMARKS { get; set; }
        public string BILLDATE { get; set; }
        public string IMAGENAME { get; set; }
    }
}
