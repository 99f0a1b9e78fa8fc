/*
 * Holds the home-screen gallery filter settings. Each filter setter raises onChangedFilter, and
 * the gallery-expand setter raises onChangedGalleryFullMode, but only when the value actually
 * changes. The settings round-trip through a seven-field comma-separated string in a fixed order.
 */
using UnityEngine;
public class HomeScreenPref
{
	public delegate void VoidDelegate();
	public VoidDelegate onChangedFilter;
	public VoidDelegate onChangedGalleryFullMode;

	// The filter codes the gallery list request of the older online API takes.
	public enum CategoryType { StuffPick, Popular, Vehicle, Military, Space, Mecha, Building, Animal, Character, Seasonal, Life, Misc, AFOL }
	/// <summary>
	/// SortType starts at 1, so the field default of 1 is TotalLikes.
	/// </summary>
	public enum SortType { TotalLikes = 1, Views, Downloads, RecentlyLiked, PublishDate }
	public enum PublishedFilter { FilterByAnyTime, FilterByPast24Hours, FilterByPastWeek, FilterByPastMonth }
	public enum VisibilityFilter { All, DisplayOnly, PublicOnly }
	
	private int m_Filter_CategoryType;
	private int m_Filter_SortType = 1;
	private int m_Filter_SortOrder = 1;
	private int m_Filter_Published;
	private int m_Filter_Visibility = 2;
	private bool m_IsExpandingGallery;
	
	private string m_Filter_MyStudio_PublishStatus = string.Empty;
	
	public HomeScreenPref()
	{
			
	}
	
	public HomeScreenPref(string contents)
		:this()
	{
		if ( string.IsNullOrEmpty(contents) )
			return;
		// Unlike the other preference parsers, this has no try/catch. Fewer than seven tokens
		// throw IndexOutOfRangeException, and a non-numeric field throws FormatException, both to
		// the caller. Tokens past the seventh are ignored.
		string[] tokens = contents.Split(',');
		
		int i = 0;
		m_Filter_CategoryType = int.Parse(tokens[i++]);
		m_Filter_SortType = int.Parse(tokens[i++]);
		m_Filter_SortOrder = int.Parse(tokens[i++]);
		m_Filter_Published = int.Parse(tokens[i++]);
		m_Filter_Visibility = int.Parse(tokens[i++]);
		// bool.Parse accepts the "True"/"False" text that ToString writes.
		m_IsExpandingGallery = bool.Parse(tokens[i++]);
		m_Filter_MyStudio_PublishStatus = tokens[i++];

	}
		
	public int Filter_CategoryType 
	{
		get { return m_Filter_CategoryType; }
		set
		{
			if ( m_Filter_CategoryType == value ) return;
			m_Filter_CategoryType = value;
			NotifyFilterChanged();
		}
	}
	
	public int Filter_SortType 
	{
		get { return m_Filter_SortType; }
		set
		{
			if ( m_Filter_SortType == value ) return;
			m_Filter_SortType = value;
			NotifyFilterChanged();
		}
	}
	public int Filter_SortOrder 
	{
		get { return m_Filter_SortOrder; }
		set
		{
			if ( m_Filter_SortOrder == value ) return;
			m_Filter_SortOrder = value;
			NotifyFilterChanged();
		}
	}
	public int Filter_Published 
	{
		get { return m_Filter_Published; }
		set
		{
			if ( m_Filter_Published == value ) return;
			m_Filter_Published = value;
			NotifyFilterChanged();
		}
	}
	public bool IsExpandingGallery 
	{
		get { return m_IsExpandingGallery; }
		set
		{
			if ( m_IsExpandingGallery == value ) return;
			m_IsExpandingGallery = value;
			NotifyGalleryFullModeChanged();
		}
	}
	
	public int Filter_Visibility
	{
		get { return m_Filter_Visibility; }
		set
		{
			if ( m_Filter_Visibility == value ) return;
			m_Filter_Visibility = value;
			NotifyFilterChanged();
		}
	}
	
	public string Filter_MyStudio_PublishStatus
	{
		get { return m_Filter_MyStudio_PublishStatus; }
		set
		{
			// String == compares by value, so assigning an equal string raises no notification.
			if ( m_Filter_MyStudio_PublishStatus == value ) return;
			m_Filter_MyStudio_PublishStatus = value;
			NotifyFilterChanged();
		}
	}
		
	public void NotifyFilterChanged()
	{
		if ( onChangedFilter != null )
			onChangedFilter();
	}
	
	public void NotifyGalleryFullModeChanged()
	{
		if ( onChangedGalleryFullMode != null )
			onChangedGalleryFullMode();
	}
	
	public override string ToString ()
	{
		// Writes the fields in the order the string constructor reads them. With the defaults the
		// result is "0,1,1,0,2,False,", where the empty status leaves an empty seventh token that
		// parses back as an empty string.
		return Filter_CategoryType + "," + m_Filter_SortType + "," + m_Filter_SortOrder + "," + m_Filter_Published + "," + m_Filter_Visibility + "," + m_IsExpandingGallery + "," + Filter_MyStudio_PublishStatus;
	}
}
