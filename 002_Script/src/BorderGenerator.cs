/*
 * Lays out a box outline of twelve bars in the generator's local space, centred on the origin.
 * Each bar has the given thickness and its outer faces sit flush with the size of bounds.
 * Instantiate clones a prefab loaded once from Resources. Generate then reads thickness, color and
 * bounds, so those must be set before calling it. Bars along each axis meet at the corners without
 * leaving gaps.
 */
using UnityEngine;

public class BorderGenerator : MonoBehaviour
{		
	public float thickness;
	public Color color;
	public Bounds bounds;
	public Transform TopFront;
	public Transform TopBack;
	public Transform TopLeft;
	public Transform TopRight;
	public Transform BottomFront;
	public Transform BottomBack;
	public Transform BottomLeft;
	public Transform BottomRight;
	public Transform LeftBack;
	public Transform LeftFront;
	public Transform RightFront;
	public Transform RightBack;
	public Material BorderMaterial;

	/// <summary>
	/// This caches the prefab loaded by Instantiate, so Resources.Load runs only on the first call.
	/// </summary>
	public static GameObject Prefab;
	
	public static BorderGenerator Instantiate()
	{
		if (Prefab == null)
		{
			Prefab = Resources.Load( "BorderGenerator" ) as GameObject;
		}
		
		return GameObject.Instantiate<GameObject>( Prefab ).GetComponent<BorderGenerator>();
	}

	public void Generate()
	{
		// Setting color changes the Material object itself, so every renderer using that material
		// shows it.
		BorderMaterial.color = color;
		// Bar centres are inset by half the thickness so the outer face lies on the bounds face.
		// With size (2,1,4) and thickness 0.1, TopFront lands at (0, 0.45, 1.95).
		float halfThickness = thickness / 2;
		Vector3 boundHalfSize = bounds.size / 2;
		
		TopFront.localPosition = new Vector3( 0, boundHalfSize.y - halfThickness, boundHalfSize.z - halfThickness );
		TopBack.localPosition = new Vector3( 0, boundHalfSize.y - halfThickness, - (boundHalfSize.z - halfThickness) );		
		TopLeft.localPosition = new Vector3( -(boundHalfSize.x - halfThickness), boundHalfSize.y - halfThickness, 0 );
		TopRight.localPosition = new Vector3( boundHalfSize.x - halfThickness, boundHalfSize.y - halfThickness, 0 );

		BottomFront.localPosition = new Vector3( 0, -(boundHalfSize.y - halfThickness), boundHalfSize.z - halfThickness );
		BottomBack.localPosition = new Vector3( 0, -(boundHalfSize.y - halfThickness), -(boundHalfSize.z - halfThickness) );		
		BottomLeft.localPosition = new Vector3( -(boundHalfSize.x - halfThickness), -(boundHalfSize.y - halfThickness), 0 );
		BottomRight.localPosition = new Vector3( boundHalfSize.x - halfThickness, -(boundHalfSize.y - halfThickness), 0 );
		
		Transform widthEdge1;
		Transform widthEdge2;
		Transform widthEdge3;
		Transform widthEdge4;
		
		widthEdge1 = TopFront;
		widthEdge2 = TopBack;
		widthEdge3 = BottomFront;
		widthEdge4 = BottomBack;
		
		// Bars that run along x are shortened by two thicknesses so they fit between the corner
		// posts. For size.x 2 and thickness 0.1 they are 1.8 long.
		widthEdge4.localScale = widthEdge3.localScale = widthEdge2.localScale = widthEdge1.localScale = new Vector3( bounds.size.x - (thickness * 2), thickness, thickness );
		
		Transform depthEdge1;
		Transform depthEdge2;
		Transform depthEdge3;
		Transform depthEdge4;
		
		depthEdge1 = BottomLeft;
		depthEdge2 = BottomRight;
		depthEdge3 = TopLeft;
		depthEdge4 = TopRight;
				
		// The length along z is put in the x scale component. These four bars sit on lines
		// parallel to z, so their local rotation must turn x onto z.
		depthEdge4.localScale = depthEdge3.localScale = depthEdge2.localScale = depthEdge1.localScale = new Vector3( bounds.size.z - (thickness * 2), thickness, thickness );		

		LeftBack.localPosition = new Vector3( -(boundHalfSize.x - halfThickness), 0, -(boundHalfSize.z - halfThickness) );
		LeftFront.localPosition = new Vector3( -(boundHalfSize.x - halfThickness), 0, boundHalfSize.z - halfThickness );		
		RightFront.localPosition = new Vector3( boundHalfSize.x - halfThickness, 0, boundHalfSize.z - halfThickness );
		RightBack.localPosition = new Vector3( boundHalfSize.x - halfThickness, 0, -(boundHalfSize.z - halfThickness) );
		
		Transform heightEdge1;
		Transform heightEdge2;
		Transform heightEdge3;
		Transform heightEdge4;
		
		heightEdge1 = LeftBack;
		heightEdge2 = LeftFront;
		heightEdge3 = RightFront;
		heightEdge4 = RightBack;
				
		// The corner posts take the full height, so they overlap the ends of the top and bottom
		// bars.
		heightEdge4.localScale = heightEdge3.localScale = heightEdge2.localScale = heightEdge1.localScale = new Vector3( thickness, bounds.size.y, thickness );
	}
}
