/*
 * Holds a settable displacement and an image index; the parameterless constructor leaves both at
 * zero.
 */
namespace VisualizationExtensions
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AbstractArt
    {
        public double Displacement { get; set; }
        public int ImageIndex { get; set; }

        public AbstractArt()
        {
        }
    }
}
