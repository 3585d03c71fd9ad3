using System.Windows.Media;
using System.Windows.Shapes;

namespace IS.Controls.Images
{
    /// <summary>
    /// A green plus sign, scaled to the height it is given.
    /// </summary>
    public class Add : Shape
    {
        private static readonly Geometry _Geometry = Geometry.Parse("M0,5 H10 M5,0 V10");

        public Add()
        {
            Stretch = Stretch.Uniform;
            Stroke = Brushes.Green;
            StrokeThickness = 2;
        }

        protected override Geometry DefiningGeometry => _Geometry;
    }

    /// <summary>
    /// A red cross, scaled to the height it is given.
    /// </summary>
    public class Delete : Shape
    {
        private static readonly Geometry _Geometry = Geometry.Parse("M0,0 L10,10 M0,10 L10,0");

        public Delete()
        {
            Stretch = Stretch.Uniform;
            Stroke = Brushes.Red;
            StrokeThickness = 2;
        }

        protected override Geometry DefiningGeometry => _Geometry;
    }
}
