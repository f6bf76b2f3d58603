/*
 * Plain name-to-flag pair for one permission.
 */
namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class PermissionDef 
	{
		public virtual string Name
		{
			get;
			set;
		}

		public virtual bool Value
		{
			get;
			set;
		}
    }
}
