/*
 * Converts a Vector3 to and from three space-separated numbers in the invariant culture. Input
 * that does not split into exactly three parts, such as text with doubled spaces, parses as
 * Vector3.zero.
 */
using UnityEngine;

public class Vector3Utility {
	public Vector3Utility ()
	{
	}
	
	static public Vector3 parstString(string str){
		string[] strs = str.Split(new char[]{' '});
		if(strs.Length != 3){
			return Vector3.zero;
		} else {
			return new Vector3(float.Parse(strs[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(strs[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(strs[2], System.Globalization.CultureInfo.InvariantCulture));	
		}
	}
	
	static public string getString(Vector3 pos){
		return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}", pos.x, pos.y, pos.z);
	}
}
