/*
 * Base attribute with optional Comment, RegEx and Wild text, plus helpers that give a match
 * pattern, a scope keyword and a slash-separated type path.
 */
using System;
using Core;

public class ObfuscatorAttribute : Attribute
{
	public string Comment; //default = null;
	public string RegEx; //default = null;
	public string Wild; //default = null;

	public override string ToString()
	{
		string typeName = GetType().Name;
		return typeName.Substring(0, typeName.Length - 9);
	}
	
	public string ResolvePattern(string defValue)
	{
		// RegEx wins over Wild and gets a leading ^ anchor; Wild is returned unchanged.
		if (!string.IsNullOrEmpty(RegEx))
			return "^" + RegEx;
		else if (!string.IsNullOrEmpty(Wild))
			return Wild;
		else
			return defValue;
	}

	public static string ScopeKeyword(AccessScope scope)
	{
		switch (scope)
		{
			case AccessScope.Private:
				return "private";
			case AccessScope.Protected:
				return "protected";
			case AccessScope.Public:
				return "public";
			case AccessScope.Any:
				return "*";
		}
		return "*";
	}

	public static string ToSlashPath(string cleanMe)
	{
		// Reflection names nested types with '+', so "Outer+Inner" becomes "Outer/Inner".
		cleanMe = cleanMe.Replace('+', '/');
		return cleanMe;
	}
}
