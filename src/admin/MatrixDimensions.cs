/*
 * Holds three integer dimensions as public fields, with no behaviour.
 */
namespace WebSite.Admin
{
    public class MatrixDimensions
    {
        public int Dimension1;
        public int Dimension2;
        public int Dimension3;
    }
}
