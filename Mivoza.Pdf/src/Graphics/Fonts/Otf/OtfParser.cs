using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	/// <summary>
	/// The tables a font is read with by default, and the lookup of an installed font program by
	/// its name in the system font folders.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class OtfParser
	{
		/// <summary>
		/// cmap, head, hhea, hmtx, maxp, OS/2, loca, post, glyf, CFF, name and kern.
		/// </summary>
		internal static int[] lastVariable = new int[]
		{
			0x636D6170, 0x68656164, 0x68686561, 0x686D7478, 0x6D617870, 0x4F532F32,
			0x6C6F6361, 0x706F7374, 0x676C7966, 0x43464620, 0x6E616D65, 0x6B65726E
		};

		private static readonly object syncRoot = new object();

		private static Dictionary<string, string> installedFonts;

		/// <summary>
		/// Returns the program of the installed font whose PostScript, family or file name matches
		/// fontName (a leading slash, spaces and a ",Style" suffix are ignored), read into memory,
		/// or null when no such font is installed.
		/// </summary>
		internal static Stream CopyStream(string fontName, int fontIndex)
		{
			if (string.IsNullOrEmpty(fontName))
				return null;

			string key = NormalizeName(fontName);
			Dictionary<string, string> fonts = GetInstalledFonts();
			string path;
			if (!fonts.TryGetValue(key, out path))
				return null;

			try
			{
				return new MemoryStream(File.ReadAllBytes(path));
			}
			catch (IOException)
			{
				return null;
			}
			catch (UnauthorizedAccessException)
			{
				return null;
			}
		}

		private static string NormalizeName(string name)
		{
			if (name.StartsWith("/"))
				name = name.Substring(1);
			int comma = name.IndexOf(',');
			if (comma >= 0)
				name = name.Substring(0, comma);
			return name.Replace(" ", "").ToUpperInvariant();
		}

		private static Dictionary<string, string> GetInstalledFonts()
		{
			lock (syncRoot)
			{
				if (installedFonts != null)
					return installedFonts;

				Dictionary<string, string> fonts = new Dictionary<string, string>();
				foreach (string folder in GetFontFolders())
				{
					if (!System.IO.Directory.Exists(folder))
						continue;

					string[] files;
					try
					{
						files = System.IO.Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories);
					}
					catch (Exception)
					{
						continue;
					}

					// Sorted so that the shortest, usually the regular, file of a family is met
					// first and keeps the family name.
					Array.Sort(files, (a, b) => a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b));
					foreach (string file in files)
					{
						string extension = Path.GetExtension(file).ToLowerInvariant();
						if (extension != ".ttf" && extension != ".otf")
							continue;

						AddName(fonts, Path.GetFileNameWithoutExtension(file), file);
						try
						{
							using (FileStream fileStream = File.OpenRead(file))
							{
								OtfStreamParser parser = new OtfStreamParser(fileStream, 0, new int[] { 0x6E616D65 });
								OtfFont font = parser.LoadFont();
								OtfNameTable names = font.GetFontTable(0x6E616D65) as OtfNameTable;
								if (names != null)
								{
									AddName(fonts, names.LatinFontFamily, file);
									AddName(fonts, names.CjkFontFamily, file);
								}
							}
						}
						catch (Exception)
						{
							// A file that is no readable font is skipped.
						}
					}
				}

				installedFonts = fonts;
				return installedFonts;
			}
		}

		private static void AddName(Dictionary<string, string> fonts, string name, string file)
		{
			if (string.IsNullOrEmpty(name) || name == "Unknown")
				return;

			string key = NormalizeName(name);
			if (!fonts.ContainsKey(key))
				fonts[key] = file;
		}

		private static IEnumerable<string> GetFontFolders()
		{
			string windows = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
			if (!string.IsNullOrEmpty(windows))
				yield return windows;

			string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			if (!string.IsNullOrEmpty(home))
			{
				yield return Path.Combine(home, ".fonts");
				yield return Path.Combine(home, ".local", "share", "fonts");
				yield return Path.Combine(home, "Library", "Fonts");
			}

			yield return "/usr/share/fonts";
			yield return "/usr/local/share/fonts";
			yield return "/Library/Fonts";
			yield return "/System/Library/Fonts";
		}
	}
}
