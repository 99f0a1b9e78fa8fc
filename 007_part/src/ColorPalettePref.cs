/*
 * Holds favorite color codes that are parsed from and written back to a comma-separated string;
 * tokens that fail int.Parse are skipped. Notify raises onMyFavoriteColorsChanged. Editing the
 * list returned by MyFavoriteColors does not raise it, so callers must call Notify after changing
 * the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorPalettePref
{
	public delegate void VoidDelegate();
	public VoidDelegate onMyFavoriteColorsChanged;
	
	// cached value
	private List<int> myFavoriteColors;
	
	public ColorPalettePref()
	{
		myFavoriteColors = new List<int>();
	}
	public ColorPalettePref(string contents):this()
	{
		if ( string.IsNullOrEmpty(contents) )
			return;
		
		string[] tokens = contents.Split(',');
		if (tokens.Length < 1)
			return;
		
		foreach(var token in tokens)
		{
			try{
				myFavoriteColors.Add(int.Parse(token));
			}catch{
			}
		}
	}
	
	public List<int> MyFavoriteColors
	{
		// Returns the live list, not a copy, so edits made by callers change this object directly.
		get { return myFavoriteColors; }
	}
	
	public void Notify()
	{
		if ( onMyFavoriteColorsChanged != null )
			onMyFavoriteColorsChanged();
	}
	
	public override string ToString ()
	{
		string val = string.Empty;
		for( int i=0; i<myFavoriteColors.Count; ++i )
		{
			val = val + myFavoriteColors[i] + ",";	
		}
		if ( val.Length > 0 )
			return val.Substring( 0, val.Length - 1 );
		else
			return val;
	}
}
