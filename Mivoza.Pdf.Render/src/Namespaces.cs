// Namespaces that files import but that hold no types.
namespace Mivoza.Pdf.Rendering.Buffers { }
namespace Mivoza.Pdf.Rendering.RenderingDevices { }
namespace Mivoza.Pdf.Core.Objects { }
namespace Mivoza.Pdf.JBig2 { }
namespace Mivoza.Pdf.Errors { }
namespace Mivoza.Pdf.Parsing { }
namespace Mivoza.Pdf.JBig2.Segments { }
