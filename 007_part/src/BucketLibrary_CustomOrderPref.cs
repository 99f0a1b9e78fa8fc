/*
 * Keeps two user-defined bucket orderings, one for BuildingLego palette mode and one for XP mode,
 * as lists of (index, subIndex) pairs, and round-trips both through one comma-separated string.
 * The string constructor routes a two-field entry to the BL list and a three-field entry to the XP
 * list, ignoring the third field. UpadateCustomOrder copies the current category order from
 * BucketLibrary into the list for the mode Preferences reports. ToString writes XP entries with an
 * extra ":0" so the constructor can tell them apart.
 */
using UnityEngine;
using System.Collections.Generic;
public class BucketLibrary_CustomOrderPref
{
	private List<KeyValuePair<int,int>> m_customOrderBucketList_BL;
	private List<KeyValuePair<int,int>> m_customOrderBucketList_XP;
	public BucketLibrary_CustomOrderPref()
	{
		m_customOrderBucketList_BL = new List<KeyValuePair<int,int>>();
		m_customOrderBucketList_XP = new List<KeyValuePair<int, int>>();
	}
	public BucketLibrary_CustomOrderPref(string contents) : this()
	{
		if ( string.IsNullOrEmpty(contents) )
			return;
		
		string[] tokens = contents.Split(',');
		if (tokens.Length < 1)
			return;
		
		foreach(var token in tokens)
		{
			string[] innerTokens = token.Split(':');
		
			// Tokens with one field or four or more fields match neither branch and are dropped; a
			// non-numeric field throws, and the empty catch skips only that token.
			if ( innerTokens.Length < 1)
				continue;
			try{
				if ( innerTokens.Length == 2 )
					m_customOrderBucketList_BL.Add( new KeyValuePair<int,int>( int.Parse(innerTokens[0]), int.Parse(innerTokens[1])) );
				else if ( innerTokens.Length == 3 )
					m_customOrderBucketList_XP.Add( new KeyValuePair<int,int>( int.Parse(innerTokens[0]), int.Parse(innerTokens[1])) );
			}catch{
			}
		}
	}
	
	public List<KeyValuePair<int,int>> CustomOrderBuckets_BL
	{
		get { return m_customOrderBucketList_BL; }
	}
	public List<KeyValuePair<int,int>> CustomOrderBuckets_XP
	{
		get { return m_customOrderBucketList_XP; }
	}
	
	public void UpadateCustomOrder()
	{
		if ( Preferences.Instance.BLStudioConfig.BuildingPaletteMode == BuildingPaletteMode.BuildingLego )
		{
			m_customOrderBucketList_BL.Clear();
			foreach(var category in BucketLibrary.Instance.CategoriesForBLMode)
			{
				m_customOrderBucketList_BL.Add( new KeyValuePair<int,int>( category.Index, category.SubIndex ) );
			}
		}
		else
		{
			m_customOrderBucketList_XP.Clear();
			foreach(var category in BucketLibrary.Instance.CategoriesForXPMode)
			{
				m_customOrderBucketList_XP.Add( new KeyValuePair<int,int>( category.Index, category.SubIndex ) );
			}			
		}
	}
	
	/// <summary>
	/// Only the chosen mode's list is cleared; the other mode's ordering is kept.
	/// </summary>
	public void ResetToDefaultCustomOrder( BuildingPaletteMode mode )
	{
		if ( mode == BuildingPaletteMode.BuildingLego )
			m_customOrderBucketList_BL.Clear();
		else
			m_customOrderBucketList_XP.Clear();
	}
	
	public override string ToString ()
	{
		string val = string.Empty;
		foreach( var kv in m_customOrderBucketList_BL )
		{
			val = val + kv.Key + ":" + kv.Value + ",";
		}
		foreach( var kv in m_customOrderBucketList_XP )
		{
			// The trailing ":0" gives XP entries three fields so the parser files them apart from
			// BL entries, e.g. (5,2) is written "5:2:0".
			val = val + kv.Key + ":" + kv.Value + ":0" + ",";
		}		
		// Strips the final comma; if both lists are empty the result is empty, which the string
		// constructor reads as no entries.
		if ( val.Length > 0 )
			return val.Substring( 0, val.Length - 1 );
		else
			return val;
	}
}
