/*
 * A category row for lists: code, names, image, count and two ordering numbers. BACKCOLOR raises
 * PropertyChanged on every set, even an unchanged one, while the other properties never notify
 * bound views.
 */
using System.ComponentModel;

namespace ZALNOZA
{
    public class Tables : INotifyPropertyChanged
    {
        string backColor;
        public event PropertyChangedEventHandler PropertyChanged;
        public int CCODE { get; set; }
        public string NAME { get; set; }
        public string CATEGORY { get; set; }
        public string SUBCATG { get; set; }
        public string PRD_IMAGE { get; set; }
        public int CNT { get; set; }
        public int FAVORDER { get; set; }
        public int ORD { get; set; }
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
