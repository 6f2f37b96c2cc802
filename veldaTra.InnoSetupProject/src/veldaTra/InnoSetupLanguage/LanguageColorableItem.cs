/*
 * Defines an editor colorable item for the Inno Setup language service. Its constructors fill the
 * base ColorableItem, using the name as display name when none is given, Color.Empty for both high
 * colors unless they are passed, and font flags 0 unless they are passed. The class also holds
 * integer color constants for callers.
 */
using System.Drawing;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;

namespace veldaTra.InnoSetupLanguage
{
	public class LanguageColorableItem : ColorableItem
	{
		public LanguageColorableItem(string name, COLORINDEX foreColor, COLORINDEX backColor)
			: base(name, name, foreColor, backColor, System.Drawing.Color.Empty, System.Drawing.Color.Empty, 0)
		{
		}

		public LanguageColorableItem(string name, COLORINDEX foreColor, COLORINDEX backColor, FONTFLAGS fontFlags)
			: base(name, name, foreColor, backColor, System.Drawing.Color.Empty, System.Drawing.Color.Empty, fontFlags)
		{
		}

		public LanguageColorableItem(string name, string displayName, COLORINDEX foreColor, COLORINDEX backColor)
			: base(name, displayName, foreColor, backColor, System.Drawing.Color.Empty, System.Drawing.Color.Empty, 0)
		{
		}

		public LanguageColorableItem(string name, string displayName, COLORINDEX foreColor, COLORINDEX backColor, FONTFLAGS fontFlags)
			: base(name, displayName, foreColor, backColor, System.Drawing.Color.Empty, System.Drawing.Color.Empty, fontFlags)
		{
		}

		public LanguageColorableItem(string name, string displayName, COLORINDEX foreColor, COLORINDEX backColor, System.Drawing.Color hiForeColor, System.Drawing.Color hiBackColor, FONTFLAGS fontFlags)
			: base(name, displayName, foreColor, backColor, hiForeColor, hiBackColor, fontFlags)
		{
		}

		/// <summary>
		/// Every item reports the same fixed merging priority, which Visual Studio compares when
		/// merging display items of the same name; the call always succeeds.
		/// </summary>
		public override int GetMergingPriority(out int priority)
		{
			priority = 8192;
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Enhanced Syntax Highlighting Constants
		/// </summary>
		public const int clrLtGreen = -7092381;
		public const int clrDkWhite = -2039068;
		public const int clrYelGold = -13022;
		public const int clrLtPurple = -6257987;
		public const int clrLtMaroon = -6270419;
		public const int clrOrange = -32704;
		public const int clrTeal = -11889259;

		/// <summary>
		/// Keywords and Comments Constants
		/// </summary>
		public const int clrInnoKeyword_Dark = -16746284;
		/// <summary>
		/// Parameters share the keyword value in both sets.
		/// </summary>
		public const int clrInnoParam_Dark = -16746284;
		public const int clrInnoPreproc_Dark = -3397315;
		public const int clrInnoString_Dark = -1734562;

		public const int clrInnoComment_Dark = -13395661;
		/// <summary>
		/// Each _Light constant holds the same value as its _Dark counterpart, so a set picked by
		/// theme yields the same colors.
		/// </summary>
		public const int clrInnoKeyword_Light = -16746284;
		public const int clrInnoParam_Light = -16746284;
		public const int clrInnoPreproc_Light = -3397315;
		public const int clrInnoString_Light = -1734562;
		public const int clrInnoComment_Light = -13395661;
	}
}
