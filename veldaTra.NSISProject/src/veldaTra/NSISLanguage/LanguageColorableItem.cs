using System;
using System.Drawing;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;

namespace veldaTra.NSISLanguage
{
	/// <summary>
	/// A syntax colour entry whose merge priority lets it override the text editor's default
	/// colours.
	/// </summary>
	public class LanguageColorableItem : ColorableItem
	{
        /// <summary>
        /// Signed ARGB values; for example, -13022 is 0xFFFFCD22 read as an Int32.
        /// </summary>
        public const int clrLtGreen = -7092381;
        public const int clrDkWhite = -2039068;
        public const int clrYelGold = -13022;
        public const int clrLtPurple = -6257987;
        public const int clrLtMaroon = -6270419;

        public const int clrOrange = -32704;
        public const int clrTeal = -11889259;

        public const int clrNsisKeyword_Dark = -16746284;
        public const int clrNsisString_Dark = -16725816;
        public const int clrNsisVariable_Dark = -3397315;        
        
		/// <summary>
		/// Overloads without a display name reuse the name. Overloads without highlight colours
		/// pass Color.Empty, and overloads without font flags pass 0.
		/// </summary>
		public LanguageColorableItem(String name, COLORINDEX foreColor, COLORINDEX backColor)
			: base(name, name, foreColor, backColor, Color.Empty, Color.Empty, 0)
		{
		}

		public LanguageColorableItem(String name, COLORINDEX foreColor, COLORINDEX backColor, FONTFLAGS fontFlags)
			: base(name, name, foreColor, backColor, Color.Empty, Color.Empty, fontFlags)
		{
		}

		public LanguageColorableItem(String name, String displayName, COLORINDEX foreColor, COLORINDEX backColor)
			: base(name, displayName, foreColor, backColor, Color.Empty, Color.Empty, 0)
		{
		}

		public LanguageColorableItem(String name, String displayName, COLORINDEX foreColor, COLORINDEX backColor, FONTFLAGS fontFlags)
			: base(name, displayName, foreColor, backColor, Color.Empty, Color.Empty, fontFlags)
		{
		}

        public LanguageColorableItem(String name, String displayName, COLORINDEX foreColor, COLORINDEX backColor, Color hiForeColor, Color hiBackColor, FONTFLAGS fontFlags)
            : base(name, displayName, foreColor, backColor, hiForeColor, hiBackColor, fontFlags)
        {
        }
        
		public override int GetMergingPriority(out System.Int32 priority)
		{
			// Give a higher merging priority value to this colorable item so 
			// its color/style info overrides the info of any colorable items 
			// that has a lower priority (e.g. Text Editor colorable items)
			priority = 0x2000;	// MSDN: 0x2000 - Colorable item is from a language	service. 
								// Used by color/style info passed through
								// IVsColorizer.GetClassificationAttributes.
			return VSConstants.S_OK;
		}
	}
}
