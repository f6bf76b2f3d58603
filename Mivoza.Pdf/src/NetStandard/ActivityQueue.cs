/*
 * Wraps a BitmapProvider in a DeploymentContext subclass, which is built through the static
 * AttachPath factory.
 */
namespace Mivoza.Pdf.NetStandard
{
  internal class ActivityQueue : DeploymentContext
  {
    protected internal ActivityQueue( BitmapProvider provider )
      : base( provider )
    {
    }


    internal static ActivityQueue AttachPath( BitmapProvider provider )
    {
      return new ActivityQueue( provider );
    }    
  }
}
