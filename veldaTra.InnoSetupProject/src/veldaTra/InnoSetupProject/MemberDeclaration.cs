using System;
using System.Collections.Generic;
using veldaTra.InnoSetupLanguage.Lexer;

namespace veldaTra.InnoSetupProject
{
	public class MemberDeclaration : IComparable
	{
		/// <summary>
		/// Member Name Text Value; LanguageToken.TYPE; LanguageToken.PASCAL_CONSTANT
		/// </summary>
		public String Name;
		/// <summary>
		/// Image Index to be shown in front of Member Name; available to LanguageToken.TYPE; <example>216 - otPublicClass</example>; <example>LanguageToken.UNDEFINED</example>
		/// </summary>
		public Int32 TypeImageIndex;
		/// <summary>
		/// Special Description Text for Member Declaration, like [nsAutomatic, nsWizardShortcut, nsQuickLaunchShortcut, nsAlwaysCreate]; LanguageToken.PASCAL_CONSTANT
		/// </summary>
		public String Description;
		/// <summary>
		/// LanguageToken.TYPE; LanguageToken.PASCAL_CONSTANT
		/// </summary>
		public LanguageToken Token;
		/// <summary>
		/// LanguageToken.TYPE; LanguageToken.PASCAL_CONSTANT
		/// </summary>
		public String ShortDescription;
		/// <summary>
		/// Required to check if Member Declaration is present in member type
		/// </summary>
		public DisplayTokenInSection TokenInSection;

		/// <summary>
		/// LanguageToken.TYPE; LanguageToken.PASCAL_CONSTANT
		/// Initializes a Member Declaration with a Name, TypeImageIndex, Description, ShortDescription, LanguageToken and display Section
		/// </summary>
		public MemberDeclaration(String name, Int32 typeImageIndex, String description, String shortDescription, LanguageToken token, DisplayTokenInSection displaySection)
		{
			this.Name = name;
			// Callers pass an offset that is shifted into the image list by 216; an offset of 11
			// gives 227.
			this.TypeImageIndex = typeImageIndex + 216;
			this.Description = description;
			this.ShortDescription = shortDescription;
			this.Token = token;
			this.TokenInSection = displaySection;
		}

		public Int32 CompareTo(Object obj)
		{
			MemberDeclaration listedMember = (MemberDeclaration)obj;
			// Ordering is by Name only; an argument of another type makes the cast throw, and a
			// null Name throws here.
			return this.Name.CompareTo(listedMember.Name);
		}

		public override string ToString()
		{
			return string.Format("{0} {1} [{2}]", this.Name, Token.ToString(), TokenInSection.ToString());
		}
	}

	/// <summary>
	/// Object, provides [Name, ParentObject, TypeImageIndex, Description, LanguageToken and Dictionary of Members]
	/// </summary>
	public class TObject : IComparable
	{
		/// <summary>
		/// Constant Name of TObject
		/// </summary>
		public String Name;
		/// <summary>
		/// Constant Name of TObject Parent
		/// </summary>
		public String ParentObject;
		/// <summary>
		/// Image Index to be shown in front of TObject listed in TObjects TypeSection
		/// </summary>
		public Int32 TypeImageIndex;
		/// <summary>
		/// To be assigned Description of TObject; Not guaranteed to be true
		/// </summary>
		public String Description;
		/// <summary>
		/// LanguageToken.TOBJECT
		/// </summary>
		public LanguageToken Token;
		/// <summary>
		/// Dictionary collection of LanguageToken.PROPERTY in Class
		/// </summary>
		public Dictionary<String, KeyValuePair<String, TObjectMemberType>> Members;

		/// <summary>
		/// Initializes a TObject by providing a Name and the Name of its Parent Object
		/// </summary>
		public TObject(String name, String parentObject)
		{
			this.Name = name;
			this.ParentObject = parentObject;
			this.TypeImageIndex = 227; // 227 - otClass
			this.Token = LanguageToken.TOBJECT;
			this.Members = new Dictionary<String, KeyValuePair<String, TObjectMemberType>>();
		}

		public void SetDescription(String description)
		{
			this.Description = description;
		}

		public String GetDescription()
		{
			return this.Description;
		}

		/// <summary>
		/// Add a Member to the Member Dictionary
		/// </summary>
		public void AddMember(String name, String description, TObjectMemberType type)
		{
			// Map the member to the Members dictionary.          
			Members.Add(name, new KeyValuePair<String, TObjectMemberType>(description, type));
		}

		/// <summary>
		/// Fill Member Dictionary with Parents of TObject
		/// </summary>
		public void ProcessParentMembers(ref Dictionary<String, TObject> TObjects, ref TObject parent, ref Dictionary<String, KeyValuePair<String, TObjectMemberType>> MembersToFill)
		{
			// Existing keys are never overwritten, so a member already in the set, or taken from a
			// nearer ancestor, wins over the same name further up.
			foreach (var item in parent.Members)
			{
				if (!MembersToFill.ContainsKey(item.Key))
				{
					MembersToFill.Add(item.Key, item.Value);
				}
			}

			// Fill TObject also with parent's Parent Member
			TObject refObject = null;
			// The walk up the chain stops at an empty parent name or at a parent name not found in
			// TObjects.
			if (!String.IsNullOrEmpty(parent.ParentObject))
			{
				// Get parent parent
				if (TObjects.TryGetValue(parent.ParentObject, out refObject))
					parent.ProcessParentMembers(ref TObjects, ref refObject, ref MembersToFill);
			}
		}

		public override String ToString()
		{
			return Name;
		}

		public Int32 CompareTo(Object obj)
		{
			TObject listedObject = (TObject)obj;
			// Sorting and lookups of objects go by Name alone, with the same casting and null
			// rules as members.
			return this.Name.CompareTo(listedObject.Name);
		}
	}
}
