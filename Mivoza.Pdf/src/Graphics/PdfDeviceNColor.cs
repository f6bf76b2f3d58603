/*
 * Holds the component values of one DeviceN colour, one per colorant name of its
 * PdfDeviceNColorSpace. The setter keeps the array length equal to the space's colorant count, and
 * Equals, GetHashCode and Copy all work on that one array. AllocateAspect copies the components
 * out to whatever buffer the caller supplies.
 */
using System;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represets a color in DeviceN color space.
    /// </summary>
    public class PdfDeviceNColor : PdfColor
    {
        /// <summary>
        /// Gets or set color components values for every colorant name in DeviceN color space.
        /// </summary>
        public double[] ColorComponents
        {
            get
            {
                // Returns the stored array itself, so callers can change values in place without
                // going through the length check in the setter.
                return deviceNColor;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ColorComponents", "ColorComponents cannot be null.");
                }
                // The constructor only accepts a PdfDeviceNColorSpace, so this cast finds one and
                // the count check can proceed.
                PdfDeviceNColorSpace colorSpace = ColorSpace as PdfDeviceNColorSpace;
                if (value.Length != colorSpace.ColorantNames.Count)
                {
                    throw new ArgumentOutOfRangeException("ColorComponents", "ColorComponents length must be equal to the number of DeviceN colorant names.");
                }
                deviceNColor = value;
            }
        }

        private double[] deviceNColor;

        /// <summary>
        /// Creates new instance of PdfDeviceNColor.
        /// </summary>
        /// <param name="colorSpace">DeviceN color space of the current color.</param>
        public PdfDeviceNColor(PdfDeviceNColorSpace colorSpace)
            : base(colorSpace)
        {
            if (colorSpace == null)
            {
                throw new ArgumentNullException("colorSpace", "colorSpace cannot be null");
            }

            // Starts with one component per colorant, and the setter check is not applied here.
            deviceNColor = new double[colorSpace.ColorantNames.Count];
        }

        /// <summary>
        /// Inherited.
        /// </summary>
        public override bool Equals(object obj)
        {
            PdfDeviceNColor color = obj as PdfDeviceNColor;
            if (color == null)
            {
                return false;
            }

            // Colours from different spaces are never equal, even when their components match.
            if (!ColorSpace.Equals(color.ColorSpace))
            {
                return false;
            }

            if (ColorComponents.Length != color.ColorComponents.Length)
            {
                return false;
            }

            bool equal = true;
            for (int i = 0; i < ColorComponents.Length; i++)
            {
                if (ColorComponents[i] != color.ColorComponents[i])
                {
                    equal = false;
                    break;
                }
            }

            return equal;
        }

        /// <summary>
        /// Inherited.
        /// </summary>
        public override int GetHashCode()
        {
            // Weights component i by 10^i and sums them; for example [0.2, 0.5] gives 0.2 + 5.0 =
            // 5.2, and that double's hash is returned.
            int multiplayer = 1;

            double concatValue = 0.0;
            for (int i = 0; i < deviceNColor.Length; i++)
            {
                concatValue += deviceNColor[i] * multiplayer;
                multiplayer = multiplayer * 10;
            }

            return concatValue.GetHashCode();
        }

        internal override int AllocateAspect(double[] components, int offset)
        {
            int ccLength = deviceNColor.Length;
            // Copies every component to components at offset and returns the count, so the caller
            // must provide room for that many values.
            Array.Copy(deviceNColor, 0, components, offset, ccLength);
            return ccLength;
        }

        /// <summary>
        /// Inherited.
        /// </summary>
        public override PdfColor Copy()
        {
            PdfDeviceNColor color = new PdfDeviceNColor((ColorSpace as PdfDeviceNColorSpace));
            // A fresh array of the same length passes the setter's count check, because the copy
            // shares this colour's space.
            color.ColorComponents = new double[deviceNColor.Length];
            // The getter returns the array just assigned, so this fills the copy's own array and
            // leaves the two colours unlinked.
            Array.Copy(deviceNColor, color.ColorComponents, deviceNColor.Length);

            return color;
        }
    }

}
