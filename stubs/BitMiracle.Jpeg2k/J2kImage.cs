// Stands in for BitMiracle.Jpeg2k (the JPEG 2000 codec the JPXDecode filter of Mivoza.Pdf
// calls), which NuGet does not serve. Decoding is handed on to Sdcb.SimdCodecs.Jpeg2000.

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Sdcb.SimdCodecs.Jpeg2000;

namespace BitMiracle.Jpeg2k
{
    public enum J2kColorSpace
    {
        Unknown,
        Gray,
        Srgb,
        Sycc,
        Cmyk
    }

    public class J2kOpenOptions
    {
        /// <summary>
        /// When set, the colour specification of a JP2 file is not read and the colour space is
        /// told from the number of components.
        /// </summary>
        public bool IgnoreColorInformation { get; set; }
    }

    public class J2kDecodingOptions
    {
        /// <summary>
        /// Subsampled components are brought to the size of the image; the decoder always
        /// returns them at that size.
        /// </summary>
        public bool UpsampleComponents { get; set; }
    }

    public class J2kComponentInfo
    {
        internal J2kComponentInfo(int precision)
        {
            Precision = precision;
        }

        public int Precision { get; private set; }
    }

    /// <summary>
    /// A JPEG 2000 image (raw codestream or JP2 file) read from a stream.
    /// </summary>
    public class J2kImage : IDisposable
    {
        private byte[] data;
        private Jpeg2000Info info;
        private J2kColorSpace colorSpace;
        private List<J2kComponentInfo> componentsInfo;

        public J2kImage(Stream input)
            : this(input, new J2kOpenOptions())
        {
        }

        public J2kImage(Stream input, J2kOpenOptions options)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            MemoryStream copy = new MemoryStream();
            input.CopyTo(copy);
            data = copy.ToArray();
            info = Jpeg2000Decoder.ReadInfo(data);

            componentsInfo = new List<J2kComponentInfo>();
            for (int i = 0; i < info.Components; i++)
            {
                componentsInfo.Add(new J2kComponentInfo(info.BitDepth));
            }

            colorSpace = GetColorSpace(options != null && options.IgnoreColorInformation);
        }

        public int Width
        {
            get { return info.Width; }
        }

        public int Height
        {
            get { return info.Height; }
        }

        public IReadOnlyList<J2kComponentInfo> ComponentsInfo
        {
            get { return componentsInfo; }
        }

        public J2kColorSpace ColorSpace
        {
            get { return colorSpace; }
        }

        /// <summary>
        /// Decodes every component; each sample is brought to 8 bits.
        /// </summary>
        public J2kImageData Decode(J2kDecodingOptions options)
        {
            if (data == null)
                throw new ObjectDisposedException("J2kImage");

            Jpeg2000Image image = Jpeg2000Decoder.Decode(data, CancellationToken.None);
            byte[] samples = image.To8Bit();
            int pixelCount = image.Width * image.Height;
            List<J2kComponent> components = new List<J2kComponent>();
            for (int c = 0; c < image.Components; c++)
            {
                int[] values = new int[pixelCount];
                for (int p = 0; p < pixelCount; p++)
                {
                    values[p] = samples[p * image.Components + c];
                }
                components.Add(new J2kComponent(new J2kPixels(values)));
            }
            return new J2kImageData(components);
        }

        public void Dispose()
        {
            data = null;
        }

        private J2kColorSpace GetColorSpace(bool ignoreColorInformation)
        {
            if (!ignoreColorInformation && info.Colour != null && info.Colour.EnumeratedColourSpace.HasValue)
            {
                switch (info.Colour.EnumeratedColourSpace.Value)
                {
                    case Jp2EnumeratedColourSpace.Srgb:
                        return J2kColorSpace.Srgb;
                    case Jp2EnumeratedColourSpace.Greyscale:
                        return J2kColorSpace.Gray;
                    case Jp2EnumeratedColourSpace.Sycc:
                        return J2kColorSpace.Sycc;
                }
            }

            switch (info.Components)
            {
                case 1:
                case 2:
                    return J2kColorSpace.Gray;
                case 3:
                    return J2kColorSpace.Srgb;
                case 4:
                    // Four components are RGB with opacity when the file says so, else CMYK.
                    if (info.Channels != null && info.Channels.Count == 4 && info.Channels[3].Type != Jp2ChannelType.Colour)
                        return J2kColorSpace.Srgb;
                    return J2kColorSpace.Cmyk;
                case 5:
                    return J2kColorSpace.Cmyk;
                default:
                    return J2kColorSpace.Unknown;
            }
        }
    }

    public class J2kImageData
    {
        private List<J2kComponent> components;

        internal J2kImageData(List<J2kComponent> components)
        {
            this.components = components;
        }

        public IReadOnlyList<J2kComponent> Components
        {
            get { return components; }
        }
    }

    public class J2kComponent
    {
        private J2kPixels pixels;

        internal J2kComponent(J2kPixels pixels)
        {
            this.pixels = pixels;
        }

        public J2kPixels GetPixels()
        {
            return pixels;
        }
    }

    /// <summary>
    /// The samples of one component, row by row.
    /// </summary>
    public class J2kPixels
    {
        private int[] values;

        internal J2kPixels(int[] values)
        {
            this.values = values;
        }

        public int Count
        {
            get { return values.Length; }
        }

        public int this[int index]
        {
            get { return values[index]; }
        }
    }
}
