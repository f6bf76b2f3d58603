/*
 * Wraps a PDF rendition dictionary: either an existing one, or a new media rendition typed
 * /Rendition with /S /MR. The name is kept under /N and the media clip's dictionary under /C. Two
 * play settings live under the /P and then /BE sub-dictionaries, which the setters create on
 * demand and write only when the new value differs from the current one.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

// ReSharper disable once CheckNamespace


namespace Mivoza.Pdf.NetStandard
{
	internal class TemplateDictionary
	{
		#region Fields

		private PdfCosDictionaryContainer _cosDictionary;
        
		private BuilderConverter _mediaClip;

		#endregion

		#region Constructors

		/// <summary>
		/// The chained constructor stores the new container first. Setting RegisterFunction to
		/// false then writes nothing, because the getter already reports false and the setter acts
		/// only on a change.
		/// </summary>
		internal TemplateDictionary()
			: this(new PdfCosDictionaryContainer())
		{
			_cosDictionary[PdfNames.Type] = PdfNames.Rendition;

			_cosDictionary[PdfNames.S] = PdfNames.MR;
			
			EditClient = new BuilderConverter();

			RegisterFunction = false;
		}

		internal TemplateDictionary(PdfCosDictionaryContainer cosDictionary)
		{
			_cosDictionary = cosDictionary;
		}

		#endregion

		#region Properties

		internal PdfCosDictionaryContainer HideDisk
		{
			get
			{
				return _cosDictionary;
			}
		}

		/// <summary>
		/// The name is stored as a string under /N; reading an absent entry gives an empty string.
		/// </summary>
		internal string ClearDialog
		{
			get
			{
				return _cosDictionary.SelectSolution("/N", "");
			}

			set
			{
				if (value != null)
				{
					_cosDictionary[PdfNames.N] = new PdfCosString(value);
				}
				else
				{
					_cosDictionary[PdfNames.N] = null;
				}
			}
		}

		/// <summary>
		/// Keeps the clip object in a field and puts its dictionary under /C; assigning null clears
		/// /C.
		/// </summary>
		internal BuilderConverter EditClient
		{
			get
			{
                return _mediaClip;
			}

			set
			{
                _mediaClip = value;

                if (_mediaClip != null)
                {
                    _cosDictionary[PdfNames.C] = _mediaClip.HideDisk;
                }
                else
                {
                    _cosDictionary[PdfNames.C] = null;
                }
			}
		}

		/// <summary>
		/// The boolean at /P /BE /C, which reads as false when any level is missing.
		/// </summary>
		internal bool RegisterFunction
		{
			get
			{
				bool replayRequested = false;

				PdfCosDictionary mediaPlayParams = _cosDictionary[PdfNames.P] as PdfCosDictionary;

				if (mediaPlayParams != null)
				{
					PdfCosDictionary btnClickedState = mediaPlayParams[PdfNames.BE] as PdfCosDictionary;

					if (btnClickedState != null)
					{
						replayRequested = btnClickedState.ExitClient("/C", false);
					}
				}

				return replayRequested;
			}

			set
			{
				if (value != this.RegisterFunction)
				{
					PdfCosDictionary mediaPlayParams = _cosDictionary[PdfNames.P] as PdfCosDictionary;

					if (mediaPlayParams == null)
					{
						mediaPlayParams = new PdfCosDictionary();

						_cosDictionary[PdfNames.P] = mediaPlayParams;
					}

					PdfCosDictionary settingsDictionary = mediaPlayParams[PdfNames.BE] as PdfCosDictionary;

					if (settingsDictionary == null)
					{
						settingsDictionary = new PdfCosDictionary();

						mediaPlayParams[PdfNames.BE] = settingsDictionary;
					}

					settingsDictionary[PdfNames.C] = new PdfCosBoolean(value);
				}
			}
		}

		/// <summary>
		/// The duration read from /P /BE /D. It is -1 when unset or of an unrecognized kind, 0 for
		/// /S /F, and for /S /T it is the /V of the /T dictionary, defaulting to -1.
		/// </summary>
		internal double RegisterBookmark
		{
			get
			{
				double presentationDuration = -1;

				PdfCosDictionary mediaPlayParams = _cosDictionary[PdfNames.P] as PdfCosDictionary;

				if (mediaPlayParams != null)
				{
					PdfCosDictionary btnClickedState = mediaPlayParams[PdfNames.BE] as PdfCosDictionary;

					if (btnClickedState != null)
					{
						PdfCosDictionary activeResources = btnClickedState[PdfNames.D] as PdfCosDictionary;

						if (activeResources != null)
						{
							string presentationMode = activeResources.SelectSolution("/S", "");

							if (presentationMode == "/T")
							{
								PdfCosDictionary presentationWindow = activeResources[PdfNames.T] as PdfCosDictionary;

								if (presentationWindow != null)
								{
									presentationDuration = presentationWindow.DeployNode("/V", -1.0);
								}
							}
							else if (presentationMode == "/F")
							{
								presentationDuration = 0;
							}
						}
					}
				}

				return presentationDuration;
			}

			set
			{
				// Only -1 is allowed below zero; it means unset, and it removes /D. For example, 5
				// builds /D << /S /T /T << /S /S /V 5 >> >>, while 0 writes /S /F and drops /T.
				if (value < 0 && value != -1)
				{
					throw new System.ArgumentOutOfRangeException("Duration", "Duration cannot be less than 0.");
				}

				if (value != this.RegisterBookmark)
				{
					PdfCosDictionary mediaPlayParams = _cosDictionary[PdfNames.P] as PdfCosDictionary;

					if (mediaPlayParams == null)
					{
						mediaPlayParams = new PdfCosDictionary();

						_cosDictionary[PdfNames.P] = mediaPlayParams;
					}

					PdfCosDictionary settingsDictionary = mediaPlayParams[PdfNames.BE] as PdfCosDictionary;

					if (settingsDictionary == null)
					{
						settingsDictionary = new PdfCosDictionary();

						mediaPlayParams[PdfNames.BE] = settingsDictionary;
					}

					PdfCosDictionary windowDictionary = settingsDictionary[PdfNames.D] as PdfCosDictionary;

					if (windowDictionary == null && value != -1)
					{
						windowDictionary = new PdfCosDictionary();

						settingsDictionary[PdfNames.D] = windowDictionary;
					}
					else if (windowDictionary != null && value == -1)
					{
						windowDictionary = null;

						settingsDictionary.HideServer("/D");
					}

					if (windowDictionary != null)
					{
						if (value == 0)
						{
							windowDictionary[PdfNames.S] = PdfNames.F;

							windowDictionary[PdfNames.T] = null;
						}
						else
						{
							windowDictionary[PdfNames.S] = PdfNames.T;

							PdfCosDictionary presentationWindow = windowDictionary[PdfNames.T] as PdfCosDictionary;

							if (presentationWindow == null)
							{
								presentationWindow = new PdfCosDictionary();

                                presentationWindow[PdfNames.S] = PdfNames.S;

								windowDictionary[PdfNames.T] = presentationWindow;
							}

							presentationWindow[PdfNames.V] = new PdfCosNumber(value);
						}
					}
				}
			}
		}

		#endregion
	}
}
