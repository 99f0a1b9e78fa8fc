/*
 * Span of indices. EndIndex is inclusive, so start 3 with length 4 ends at 6, and the default -1,
 * 0 gives -2.
 */
using UnityEngine;

public class Range
{
	private int startIndex;
	private int length;
	
	public Range(){
		startIndex = -1;
		length = 0;
	}
	
	public Range(int startIndex, int length){
		this.startIndex = startIndex;
		this.length = length;
	}
	
	public int StartIndex {
		get {return startIndex;}
		set {startIndex = value;}
				}
	
	public int Length {
		get {return length;}
		set {length = value;}	
	}
	
	public int EndIndex {
		get { return startIndex + length - 1;}
	}
}
