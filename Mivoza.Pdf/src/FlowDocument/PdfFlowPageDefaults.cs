/*
 * Holds a page size, rotation and margins used as a template for new pages; by default the size is
 * 612 by 792, the rotation 0 and the margins built from 36. The copy constructor builds a fresh
 * margins object, so edits to a copy's margins leave the source untouched. The Margins property
 * has no setter, so margins are changed in place.
 */
namespace Mivoza.Pdf.FlowDocument
{
    public class PdfFlowPageDefaults
    {
        private double _width;
        private double _height;
        private int _rotation;
        private PdfFlowContentMargins _margins;

        public PdfFlowPageDefaults() : this(612, 792)
        {
        }

        public PdfFlowPageDefaults(double width, double height)
        {
            _width = width;
            _height = height;
            _rotation = 0;
            _margins = new PdfFlowContentMargins(36);
        }

        public PdfFlowPageDefaults(PdfFlowPageDefaults source)
        {
            _width = source._width;
            _height = source._height;
            _rotation = source._rotation;
            _margins = new PdfFlowContentMargins(source._margins);
        }

        public double Width
        {
            get
            {
                return _width;
            }
            // Width and height accept any value without checks.
            set
            {
                _width = value;
            }
        }

        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        public int Rotation
        {
            get
            {
                return _rotation;
            }
            set
            {
                // Only the right-angle values 0, 90, 180 and 270 are stored; anything else,
                // including 360 or -90, throws and keeps the old rotation.
                switch (value)
                {
                    case 0:
                    case 90:
                    case 180:
                    case 270:
                        _rotation = value;
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException("Rotation");
                }
            }
        }

        public PdfFlowContentMargins Margins
        {
            get
            {
                return _margins;
            }
        }
    }
}
