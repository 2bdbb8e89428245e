/*
 * One ledger row: voucher number, date string, debit and credit, with a financial-year date and an
 * opening balance carried on every row.
 */
namespace ZALNOZA
{
    public class LedgerDet
    {
        public string FYDATE { get; set; }
        public double OPNBAL { get; set; }
        public string VCHNO { get; set; }
        public string BILLDATE { get; set; }
        public double DEBIT { get; set; }
        public double CREDIT { get; set; }
    }
}
