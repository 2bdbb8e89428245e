/*
 * A product picture record: an image string and two product-code strings.
 */
namespace ZALNOZA
{
    public class PrdImg
    {
        public string PRD_IMG { get; set; }
        public string PRD_CODE { get; set; }
        public string PRD_CODE1 { get; set; }
    }
}
