/*
 * Reads and writes the activation settings of a 3D annotation as PDF name and boolean entries in
 * the dictionary inherited from Pdf3DEntity. Getters turn stored names back into enum values and
 * fall back to a fixed value for any name they do not recognise. Setters turn the enum back into a
 * name and overwrite the entry. The public constructor writes all six entries, so a new object
 * carries explicit values rather than relying on fallbacks.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.Annotations
{
	public class Pdf3DActivation : Pdf3DEntity
	{
		public Pdf3DActivationMode ActivationMode
		{
			get
			{
				Pdf3DActivationMode result = Pdf3DActivationMode.ExplicitActivation;
				// Only /PO and /PV select other modes; any other result, including /XA or an
				// unrecognised name, leaves ExplicitActivation.
				string mode = base.UpdateRegistry.SelectSolution("/A", "");
				if (!(mode == "/PO"))
				{
					if (mode != "/PV")
					{
						if (mode == "/XA")
						{
							result = Pdf3DActivationMode.ExplicitActivation;
						}
					}
					else
					{
						result = Pdf3DActivationMode.PageVisible;
					}
				}
				else
				{
					result = Pdf3DActivationMode.PageOpen;
				}
				return result;
			}
			set
			{
				// Starts from /XA, so every value other than PageOpen or PageVisible is written as
				// the explicit-activation name.
				string name = "/XA";
				if (value != Pdf3DActivationMode.PageOpen)
				{
					if (value == Pdf3DActivationMode.PageVisible)
					{
						name = "/PV";
					}
				}
				else
				{
					name = "/PO";
				}
				base.UpdateRegistry[PdfNames.A] = PdfNames.GetMatchingName(name);
			}
		}
		public Pdf3DActivationState ActivationState
		{
			get
			{
				// Only /L reads as Live; any other stored name, such as /I, reads as Instantiated.
				return (base.UpdateRegistry.SelectSolution("/AIS", "/L") == "/L") ? Pdf3DActivationState.Live : Pdf3DActivationState.Instantiated;
			}
			set
			{
				string name = (value == Pdf3DActivationState.Live) ? "/L" : "/I";
				base.UpdateRegistry[PdfNames.AIS] = PdfNames.GetMatchingName(name);
			}
		}
		public Pdf3DDeactivationMode DeactivationMode
		{
			get
			{
				Pdf3DDeactivationMode result = Pdf3DDeactivationMode.ExplicitDeactivation;
				// /XD is not tested here: only /PC and /PI select other modes, and everything else
				// reads as ExplicitDeactivation, which the setter stores as /XD.
				string mode = base.UpdateRegistry.SelectSolution("/D", "");
				if (!(mode == "/PC"))
				{
					if (mode == "/PI")
					{
						result = Pdf3DDeactivationMode.PageInvisible;
					}
				}
				else
				{
					result = Pdf3DDeactivationMode.PageClose;
				}
				return result;
			}
			set
			{
				string name = "/XD";
				switch (value)
				{
				case Pdf3DDeactivationMode.PageClose:
					name = "/PC";
					break;
				case Pdf3DDeactivationMode.PageInvisible:
					name = "/PI";
					break;
				}
				base.UpdateRegistry[PdfNames.D] = PdfNames.GetMatchingName(name);
			}
		}
		public Pdf3DDeactivationState DeactivationState
		{
			get
			{
				Pdf3DDeactivationState result = Pdf3DDeactivationState.Uninstantiated;
				string state = base.UpdateRegistry.SelectSolution("/DIS", "");
				if (!(state == "/L"))
				{
					if (state == "/I")
					{
						result = Pdf3DDeactivationState.Instantiated;
					}
				}
				else
				{
					result = Pdf3DDeactivationState.Live;
				}
				return result;
			}
			set
			{
				// Anything but Instantiated or Live, that is Uninstantiated, is written as /U, and
				// the getter reads /U and any unknown name back as Uninstantiated.
				string name = "/U";
				if (value != Pdf3DDeactivationState.Instantiated)
				{
					if (value == Pdf3DDeactivationState.Live)
					{
						name = "/L";
					}
				}
				else
				{
					name = "/I";
				}
				base.UpdateRegistry[PdfNames.DIS] = PdfNames.GetMatchingName(name);
			}
		}
		public bool ShowToolbar
		{
			get
			{
				return base.UpdateRegistry.ExitClient("/TB", true);
			}
			set
			{
				base.UpdateRegistry[PdfNames.TB] = new PdfCosBoolean(value);
			}
		}
		public bool ShowUserInterface
		{
			get
			{
				// A missing /NP reads as false, and the public constructor writes false explicitly.
				return base.UpdateRegistry.ExitClient("/NP", false);
			}
			set
			{
				base.UpdateRegistry[PdfNames.NP] = new PdfCosBoolean(value);
			}
		}
		/// <summary>
		/// Sets every entry through the setters: explicit activation, live once activated,
		/// deactivation when the page becomes invisible, uninstantiated afterwards, toolbar shown
		/// and /NP false.
		/// </summary>
		public Pdf3DActivation()
		{
			this.ActivationMode = Pdf3DActivationMode.ExplicitActivation;
			this.ActivationState = Pdf3DActivationState.Live;
			this.DeactivationMode = Pdf3DDeactivationMode.PageInvisible;
			this.DeactivationState = Pdf3DDeactivationState.Uninstantiated;
			this.ShowToolbar = true;
			this.ShowUserInterface = false;
		}
		internal Pdf3DActivation(PdfCosDictionary dictionary) : base(dictionary)
		{
		}
	}
}
