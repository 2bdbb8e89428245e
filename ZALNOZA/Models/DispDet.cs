/*
 * A settable record wide enough for several row kinds: dispatch summaries (VCHKEY, VCHNO, AMOUNT),
 * outstanding bills (TYPE, AMT, BALANCE), dispatch product lines (RKEY, SER_NO, product, quantity,
 * rate), and mail settings for sending a document (SMTP server, port, SSL flag, sender, password,
 * display name, subject, body, CC). Any one row may fill only some of these. BALANCE is a float
 * while the other amounts are doubles, SMTPSSL is an int rather than a bool, and OF1 to OF10 are
 * ten separate string fields.
 */
namespace ZALNOZA
{
    public class DispDet
    {
        public string VCHKEY { get; set; }
        public string VCHNO { get; set; }
        public string BILLDATE { get; set; }
        public string PAR_NAME { get; set; }
        public double AMOUNT { get; set; }
        public string TYPE { get; set; }
        public double AMT { get; set; }
        public float BALANCE { get; set; }
        public string RKEY { get; set; }
        public string SER_NO { get; set; }
        public string PRD_CODE { get; set; }
        public string PRD_NAME { get; set; }
        public string PRD_UNIT { get; set; }
        public int QUANTITY { get; set; }
        public string QTY { get; set; }
        public double RATE { get; set; }
        public int MOQ { get; set; }
        public string REMARKS { get; set; }
        public string IMAGENAME { get; set; }
        public string OF1 { get; set; }
        public string OF2 { get; set; }
        public string OF3 { get; set; }
        public string OF4 { get; set; }
        public string OF5 { get; set; }
        public string OF6 { get; set; }
        public string OF7 { get; set; }
        public string OF8 { get; set; }
        public string OF9 { get; set; }
        public string OF10 { get; set; }
        public string NARRATION { get; set; }
        public string SMTPSER { get; set; }
        public int SMTPPORT { get; set; }
        public int SMTPSSL { get; set; }
        public string CEMAIL { get; set; }
        public string EPASSWD { get; set; }
        public string EMAILDISPNAME { get; set; }
        public string SUBJECT { get; set; }
        public string EMAILBODY { get; set; }
        public string CC { get; set; }
    }
}
