/*
 * Wraps a BitmapProvider in a DeploymentContext subclass, which is created through the static
 * AttachPath factory.
 */
namespace Mivoza.Pdf.NetStandard
{
  internal class ToolboxSet : DeploymentContext
  {
    protected internal ToolboxSet( BitmapProvider provider )
      : base( provider )
    {
    }

    
    internal static ToolboxSet AttachPath( BitmapProvider provider )
    {
      return new ToolboxSet( provider );
    }
  }
}
