/*
 * One catalogue product or search hit as a record of settable properties. It holds the
 * search-result fields (CCODE, NAME, CNT, SEARCHORD, SCATGYESNO) beside the product's rate, pack
 * sizes, tax, stock, discount and picture fields, and PIMG holds a list of PrdImg. The yes/no
 * values are ints. BACKCOLOR is the only property that raises PropertyChanged, so a bound view
 * follows a highlight change but not a change made to any other property afterwards.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ZALNOZA
{
    public class ProductDet : INotifyPropertyChanged
    {
        string backColor;
        public event PropertyChangedEventHandler PropertyChanged;
        public int CCODE { get; set; }
        public string NAME { get; set; }
        public int CNT { get; set; }
        public int SEARCHORD { get; set; }
        public int SCATGYESNO { get; set; }
        public string PRD_CODE { get; set; }
        public string PRD_NAME { get; set; }
        public string CATEGORY { get; set; }
        public string SUBCATG { get; set; }
        public double RATE { get; set; }
        public int MOQ { get; set; }
        public string MCARTON { get; set; }
        public string INNERPACK { get; set; }
        public string PRD_UNIT { get; set; }
        public string PRD_DESC { get; set; }
        public string YOUTUBE { get; set; }
        public string HSN_SC { get; set; }
        public double GSTTAX { get; set; }
        public double BALANCE { get; set; }
        public double DISC { get; set; }
        public int INSTOCK { get; set; }
        public string TIMG { get; set; }
        public string IMG { get; set; }
        public string IMG1 { get; set; }
        public string IMG2 { get; set; }
        public string IMG3 { get; set; }
        public int IMGYESNO1 { get; set; }
        public int IMGYESNO2 { get; set; }
        public int IMGYESNO3 { get; set; }
        public List<PrdImg> PIMG { get; set; }
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public string BACKCOLOR
        {
            get { return backColor; }
            set
            {
                backColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BACKCOLOR)));
            }
        }
    }
}
