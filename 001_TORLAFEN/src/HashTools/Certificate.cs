/*
 * Holds an application title, a version and a hash code. They are built from parts or parsed from
 * a strong-name style string, and formatted back for display.
 */
using System;
using System.Text.RegularExpressions;
    

namespace TORLAFEN.HashTools
{
	class Certificate
	{
		private	string	m_AppTitle;
		private	string	m_Version;
		private	string	m_HashCode;

		public	string	AppTitle {get{return m_AppTitle;}}
		public	string	Version	{get{return m_Version;}}
		public	string	HashCode{get{return m_HashCode;}}

		public Certificate(string AppTitle,string Version, string HashCode)
		{
			m_AppTitle = AppTitle;
			m_Version  = Version;
			m_HashCode = HashCode;
		}
		
		public Certificate(string Value)
		{
			Parse(Value);
		}
/*
	 *	 Backward compatibility without CULTURE
	 */	
		public void Parse(string Value)
		{
			// Matches "Name, Version=x, Culture=y, PublicKeyToken=z"; the culture is captured but
			// not kept, and the token is stored as HashCode.
			Regex CultureStrongName = 
				new Regex(@"^(?<AppName>.*?),\s\bVersion=\b(?<Version>.*?),\s\bCulture=\b(?<Culture>.*?),\s\bPublicKeyToken=(?<HashCode>.*)$");
			// The form without a culture: "Name, Version=x, HashCode=z".
			Regex StrongName = 
				new Regex(@"^(?<AppName>.*?),\s\bVersion=\b(?<Version>.*?),\s\bHashCode=(?<HashCode>.*)$");

			Match match1 = CultureStrongName.Match(Value);
			Match match2 = StrongName.Match(Value);


			// The culture form wins when both patterns match.
			Match match = match1.Success?match1:match2.Success?match2:null;
			if(match!=null)
			{
                m_AppTitle = match.Groups["AppName"].Value;
                m_Version = match.Groups["Version"].Value;
                m_HashCode = match.Groups["HashCode"].Value;
			}
			else
			{
				// Input that matches neither pattern gets placeholder values instead of an
				// exception.
				m_AppTitle = "Unknown App";
				m_Version  = "";
				m_HashCode = "";
			}
		}

		public string AppTitleVersion{get{return string.Format("{0} {1}", m_AppTitle, m_Version);}}
		
		public string StrongName
		{
			get{return ToString();}
		}

		public override string ToString()
		{
			// Always emits the HashCode form, so a parsed culture string comes back in the shorter
			// form, with PublicKeyToken renamed and Culture dropped.
			return string.Format("{0}, Version={1}, HashCode={2}", m_AppTitle, m_Version, m_HashCode);
		}

	}
}
