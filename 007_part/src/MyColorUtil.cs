/*
 * Round-trips colors as r:g:b:a text in the current culture's number format; any part count other
 * than four parses as white.
 */
using UnityEngine;

public class MyColorUtil
{
	public MyColorUtil ()
	{
	}
	
	static public string ColorToString(Color color){
		return color.r + ":" + color.g + ":" + color.b + ":" + color.a;
	}
	
	static public Color ParseStringToColor(string colorString){
		string[] rgba = colorString.Split(new char[]{':'});
		if(rgba.Length != 4){
			return Color.white;	
		} else {
			return new Color(float.Parse(rgba[0]), float.Parse(rgba[1]), float.Parse(rgba[2]), float.Parse(rgba[3]));
		}
	}
}
