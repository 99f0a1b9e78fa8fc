/*
 * Tracks favorite buckets for four palette modes: shape and color as single ints, BL and XP as
 * (index, subIndex) pairs. Each getter, add and remove first checks whether the current palette is
 * the master palette. If it is, it works on this object's own lists. Otherwise it uses the current
 * palette's favorite lists, and add and remove also set that palette's IsChanged. The getters
 * resolve stored values to Bucket objects through lookup tables on BucketLibrary.Instance.
 * ToString writes only this object's own lists and encodes each entry's mode in its count of
 * colon-separated fields, which the string constructor decodes.
 */
using UnityEngine;
using System.Collections.Generic;
public class BucketLibrary_FavoritePref
{
	private List<int> m_favoriteBucketIndexList_Shape;
	private List<KeyValuePair<int,int>> m_favoriteBucketIndexList_BL;
	private List<KeyValuePair<int,int>> m_favoriteBucketIndexList_XP;
	private List<int> m_favoriteBucketIndexList_Color;
	
	public BucketLibrary_FavoritePref()
	{
		m_favoriteBucketIndexList_Shape = new List<int>();
		m_favoriteBucketIndexList_BL = new List<KeyValuePair<int,int>>();
		m_favoriteBucketIndexList_XP = new List<KeyValuePair<int, int>>();
		m_favoriteBucketIndexList_Color = new List<int>();
	}
	public BucketLibrary_FavoritePref(string contents) : this()
	{
		if ( string.IsNullOrEmpty(contents) )
			return;
		
		string[] tokens = contents.Split(',');
		if (tokens.Length < 1)
			return;
		
		foreach(var token in tokens)
		{
			string[] innerTokens = token.Split(':');
		
			if ( innerTokens.Length < 1)
				continue;
			// The field count picks the list. Two fields give a BL pair, three a color code taken
			// from the first field, and four an XP pair taken from the first two. Any other count,
			// including one, gives a shape index. For example, "7" becomes shape 7, "3:1" becomes
			// BL (3,1), "21:0:0" becomes color 21 and "3:1:0:0" becomes XP (3,1). An empty token
			// falls into the shape branch, and int.Parse throws, so it is skipped.
			try{				
				if ( innerTokens.Length == 2 )
					m_favoriteBucketIndexList_BL.Add( new KeyValuePair<int,int>( int.Parse(innerTokens[0]), int.Parse(innerTokens[1])) );
				else if ( innerTokens.Length == 3 )
					m_favoriteBucketIndexList_Color.Add(int.Parse(innerTokens[0]));
				else if ( innerTokens.Length == 4 )
					m_favoriteBucketIndexList_XP.Add( new KeyValuePair<int,int>( int.Parse(innerTokens[0]), int.Parse(innerTokens[1])) );
				else
					m_favoriteBucketIndexList_Shape.Add(int.Parse(innerTokens[0]));
			}catch{
			}
		}
	}	
	
	public List<Bucket> FavoriteBuckets_Shape
	{
		get
		{
			List<int> FavoriteBucketIndexList_Shape;
			// Off the master palette, the favorites come from the current palette's own lists, not
			// the ones parsed into this object.
			if ( BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette )
				FavoriteBucketIndexList_Shape = m_favoriteBucketIndexList_Shape;
			else
				FavoriteBucketIndexList_Shape = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_Shape;
				
			List<Bucket> favoriteBuckets = new List<Bucket>();
			Bucket category;
			foreach(var index in FavoriteBucketIndexList_Shape)
			{
				// Indices with no entry in the shape lookup are skipped. Reading this property
				// sets IsFavoriteBucket on the shared Bucket objects it returns; nothing here sets
				// the flag back to false.
				if (  BucketLibrary.Instance.indexToCategoryDicForShapeMode.TryGetValue(index, out category) )
				{
					category.IsFavoriteBucket = true;
					favoriteBuckets.Add(category);
				}
			}
			return favoriteBuckets;
		}
	}
	
	public List<Bucket> FavoriteBuckets_BL
	{
		get
		{		
			List<KeyValuePair<int,int>> FavoriteBucketIndexList_BL;
			if ( BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette )
				FavoriteBucketIndexList_BL = m_favoriteBucketIndexList_BL;
			else
				FavoriteBucketIndexList_BL = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_BL;
				
			
			List<Bucket> favoriteBuckets = new List<Bucket>();
			foreach(var index in FavoriteBucketIndexList_BL)
			{
				Dictionary<int,Bucket> dicForBL;
				// The pair's key selects an inner dictionary, whose values are then all scanned
				// for a matching SubIndex; every match is added, so more than one bucket can come
				// back for one pair.
				if (  BucketLibrary.Instance.indexToSubCategoryDicForBLMode.TryGetValue(index.Key, out dicForBL) )
				{
					foreach( var category in dicForBL.Values )
					{
						if ( category.SubIndex == index.Value )
						{
							category.IsFavoriteBucket = true;
							favoriteBuckets.Add(category);
						}
					}
				}
			}
			return favoriteBuckets;
		}
	}
	
	public List<Bucket> FavoriteBuckets_XP
	{
		get
		{		
			List<KeyValuePair<int,int>> FavoriteBucketIndexList_XP;
			if ( BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette )
				FavoriteBucketIndexList_XP = m_favoriteBucketIndexList_XP;
			else
				FavoriteBucketIndexList_XP = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_XP;
				
			
			List<Bucket> favoriteBuckets = new List<Bucket>();
			foreach(var index in FavoriteBucketIndexList_XP)
			{
				Dictionary<int,Bucket> dicForXP;
				// Resolves XP pairs the same way as BL, but through the XP-mode lookup table.
				if (  BucketLibrary.Instance.indexToSubCategoryDicForXPMode.TryGetValue(index.Key, out dicForXP) )
				{
					foreach( var category in dicForXP.Values )
					{
						if ( category.SubIndex == index.Value )
						{
							category.IsFavoriteBucket = true;
							favoriteBuckets.Add(category);
						}
					}
				}
			}
			return favoriteBuckets;
		}
	}
	
	public List<Bucket> FavoriteBuckets_Color
	{
		get
		{
			List<int> FavoriteBucketIndexList_Color;			
			if ( BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette )
				FavoriteBucketIndexList_Color = m_favoriteBucketIndexList_Color;
			else
				FavoriteBucketIndexList_Color = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_Color;
			
				
			List<Bucket> favoriteBuckets = new List<Bucket>();
			Bucket category;
			foreach(var index in FavoriteBucketIndexList_Color)
			{
				// Color favorites are looked up by color code rather than by category index.
				if ( BucketLibrary.Instance.colorCodeToCategoryDicForColorMode.TryGetValue(index, out category) )
				{
					category.IsFavoriteBucket = true;
					favoriteBuckets.Add(category);
				}
			}
			return favoriteBuckets;
		}
	}
	
	public void AddToFavorite_Shape(int index)
	{	
		List<int> FavoriteBucketIndexList_Shape;
		if ( BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette )
			FavoriteBucketIndexList_Shape = m_favoriteBucketIndexList_Shape;
		else
		{
			FavoriteBucketIndexList_Shape = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_Shape;
			// Changes to a non-master palette are recorded by marking that palette changed;
			// changes to the master lists show up only through this object's ToString.
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}		
		
		// The Contains check keeps each list free of duplicates.
		if ( !FavoriteBucketIndexList_Shape.Contains(index) )
			FavoriteBucketIndexList_Shape.Add(index);
	}
	
	public void RemoveToFavorite_Shape(int index)
	{
		List<int> FavoriteBucketIndexList_Shape;
		if ( BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette )
			FavoriteBucketIndexList_Shape = m_favoriteBucketIndexList_Shape;
		else
		{	
			FavoriteBucketIndexList_Shape = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_Shape;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
		// Removing a value that is absent does nothing, but on a non-master palette IsChanged has
		// already been set.
		FavoriteBucketIndexList_Shape.Remove(index);
	}
	
	public void AddToFavorite_BL(int index, int subIndex)
	{
		List<KeyValuePair<int,int>> FavoriteBucketIndexList_BL;
		if ( BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette )
			FavoriteBucketIndexList_BL = m_favoriteBucketIndexList_BL;
		else
		{	
			FavoriteBucketIndexList_BL = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_BL;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
			
		// KeyValuePair is a struct whose equality compares both key and value, so a newly built
		// pair matches a stored (index, subIndex).
		if ( !FavoriteBucketIndexList_BL.Contains(new KeyValuePair<int, int>(index, subIndex) ) )
			FavoriteBucketIndexList_BL.Add( new KeyValuePair<int, int>(index, subIndex) );
	}
	
	public void RemoveToFavorite_BL( int index, int subIndex )
	{
		List<KeyValuePair<int,int>> FavoriteBucketIndexList_BL;
		if ( BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette )
			FavoriteBucketIndexList_BL = m_favoriteBucketIndexList_BL;
		else
		{	
			FavoriteBucketIndexList_BL = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_BL;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
		FavoriteBucketIndexList_BL.Remove(new KeyValuePair<int, int>(index, subIndex));		
	}


	public void AddToFavorite_XP(int index, int subIndex)
	{
		List<KeyValuePair<int,int>> FavoriteBucketIndexList_XP;
		if ( BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette )
			FavoriteBucketIndexList_XP = m_favoriteBucketIndexList_XP;
		else
		{	
			FavoriteBucketIndexList_XP = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_XP;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
			
		if ( !FavoriteBucketIndexList_XP.Contains(new KeyValuePair<int, int>(index, subIndex) ) )
			FavoriteBucketIndexList_XP.Add( new KeyValuePair<int, int>(index, subIndex) );
	}
	
	public void RemoveToFavorite_XP( int index, int subIndex )
	{
		List<KeyValuePair<int,int>> FavoriteBucketIndexList_XP;
		if ( BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette )
			FavoriteBucketIndexList_XP = m_favoriteBucketIndexList_XP;
		else
		{	
			FavoriteBucketIndexList_XP = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_XP;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
		FavoriteBucketIndexList_XP.Remove(new KeyValuePair<int, int>(index, subIndex));		
	}
	
	public void AddToFavorite_Color(int colorCode)
	{
		List<int> FavoriteBucketIndexList_Color;		
		if ( BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette )
			FavoriteBucketIndexList_Color = m_favoriteBucketIndexList_Color;
		else
		{
			FavoriteBucketIndexList_Color = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_Color;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
		if ( !FavoriteBucketIndexList_Color.Contains(colorCode) )
			FavoriteBucketIndexList_Color.Add( colorCode );
	}
	
	public void RemoveToFavorite_Color(int colorCode)
	{
		List<int> FavoriteBucketIndexList_Color;
		if ( BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette )
			FavoriteBucketIndexList_Color = m_favoriteBucketIndexList_Color;
		else
		{
			FavoriteBucketIndexList_Color = BucketLibrary.Instance.CurrentPalette.FavoriteCategoryList_Color;
			BucketLibrary.Instance.CurrentPalette.IsChanged = true;
		}
		FavoriteBucketIndexList_Color.Remove(colorCode);
	}
	
	/// <summary>
	/// Writes shape, BL, color and XP entries in that order, padding with ":0" fields so the field
	/// count identifies the mode. For example, shape [7], BL [(3,1)], color [21] and XP [(4,2)]
	/// give "7,3:1,21:0:0,4:2:0:0".
	/// </summary>
	public override string ToString ()
	{
		string val = string.Empty;
		foreach( var kv in m_favoriteBucketIndexList_Shape )
		{
			val = val + kv + ",";	
		}
		foreach( var kv in m_favoriteBucketIndexList_BL )
		{
			val = val + kv.Key + ":" + kv.Value + ",";	// BL mode
		}
		foreach( var kv in m_favoriteBucketIndexList_Color )
		{
			val = val + kv + ":0:0,";	// color mode
		}
		foreach( var kv in m_favoriteBucketIndexList_XP )
		{
			val = val + kv.Key + ":" + kv.Value + ":0:0" + ",";	//XP
		}		
		if ( val.Length > 0 )
			return val.Substring( 0, val.Length - 1 );
		else
			return val;
	}
}
