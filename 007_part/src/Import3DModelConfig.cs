/*
 * Holds the options for turning a 3D model into bricks: result size, skin and base thickness, up
 * direction, merge and fill options, which brick sizes are allowed, and whether steps and
 * sub-models are generated. Field initializers supply the defaults, and the settings round-trip
 * through an eighteen-field comma-separated string.
 */
using UnityEngine;

public class Import3DModelConfig
{
	public bool m_GenerateSteps;
	public bool m_GenerateSubModel;
	public int m_resultSize = 32;
	public int m_SkinThickness = 2;
	public int m_BaseThickness = 3;
	public bool m_MergeBricks = true;
	public bool m_FillColorsForLayers = true;
	public int m_UpDirection = 1;
	public bool m_Use1x2 = true;
	public bool m_Use1x3 = true;
	public bool m_Use1x4 = true;
	public bool m_Use1x6 = true;
	public bool m_Use1x8 = true;
	public bool m_Use2x2 = true;
	public bool m_Use2x3 = true;
	public bool m_Use2x4 = true;
	public bool m_Use2x6 = true;
	public bool m_Use2x8 = true;
	public Import3DModelConfig()
	{
		
	}
	public Import3DModelConfig(string contents)
		:this()
	{
		if ( string.IsNullOrEmpty(contents) )
			return;
		
		string[] tokens = contents.Split(',');
		int i = 0;
		// A single try covers every field, so parsing stops at the first bad or missing token.
		// Fields already read keep their parsed values, and the rest keep their defaults. For
		// example, a sixteen-field string sets everything through m_Use2x8 and leaves both
		// generate flags false.
		try
		{
			m_resultSize		= int.Parse(tokens[i++]);
			m_SkinThickness	 	= int.Parse(tokens[i++]);
			m_BaseThickness		= int.Parse(tokens[i++]);
			// The parse order differs from the declaration order, for example fill colors before
			// up direction, and ToString must keep to this order.
			m_FillColorsForLayers	= bool.Parse(tokens[i++]);
			m_UpDirection		= int.Parse(tokens[i++]);
			m_MergeBricks		= bool.Parse(tokens[i++]);
			m_Use1x2			= bool.Parse(tokens[i++]);
			m_Use1x3			= bool.Parse(tokens[i++]);
			m_Use1x4			= bool.Parse(tokens[i++]);
			m_Use1x6			= bool.Parse(tokens[i++]);
			m_Use1x8			= bool.Parse(tokens[i++]);
			m_Use2x2			= bool.Parse(tokens[i++]);
			m_Use2x3			= bool.Parse(tokens[i++]);
			m_Use2x4			= bool.Parse(tokens[i++]);
			m_Use2x6			= bool.Parse(tokens[i++]);
			m_Use2x8			= bool.Parse(tokens[i++]);
			m_GenerateSteps		= bool.Parse(tokens[i++]);
			m_GenerateSubModel	= bool.Parse(tokens[i++]);

			
		} catch {}
		
	}

	
	public override string ToString ()
	{
		// Writes the fields in the order the string constructor reads them; bools come out as
		// "True"/"False", which bool.Parse reads back.
		string contents =	m_resultSize.ToString()	+ "," + 
			m_SkinThickness.ToString()	+ "," +
			m_BaseThickness.ToString()	+ "," +
			m_FillColorsForLayers + "," +
			m_UpDirection		+ "," + 
			m_MergeBricks		+ "," + 
			m_Use1x2			+ "," +
			m_Use1x3			+ "," +
			m_Use1x4			+ "," +
			m_Use1x6			+ "," +
			m_Use1x8			+ "," +
			m_Use2x2			+ "," +
			m_Use2x3			+ "," +
			m_Use2x4			+ "," +
			m_Use2x6			+ "," +
			m_Use2x8			+ "," +
			m_GenerateSteps		+ "," +
			m_GenerateSubModel;
		
		return contents;
	}
}
