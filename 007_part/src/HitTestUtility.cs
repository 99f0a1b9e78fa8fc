/*
 * Hit tests for lines against planes and for rays against triangles and eight-corner boxes. The
 * box test splits each of the six faces into two triangles and stops at the first triangle the ray
 * hits.
 */
using UnityEngine;

public class HitTestUtility
{
    public HitTestUtility()
    {

    }

	/// <summary>
	/// Solves for the point lineFrom + s*u on the plane through pOrigin with normal pn, where s =
	/// -pn·w / pn·u, and returns lineTo when the line is parallel or s &lt; 0. E.g. origin 0,
	/// normal (0,1,0), from (0,2,0) to (0,1,0): D = -1, N = -2, s = 2, result (0,0,0).
	/// </summary>
	public static Vector3 lineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo)
	{
		//直线与平面的交点
		Vector3 result;
		Vector3 u = lineTo - lineFrom;
		Vector3 w = lineFrom - pOrigin;
		float D = Vector3.Dot(pn, u); 
		float N = -Vector3.Dot(pn, w); 
		
		//直线与平面平行
		if (Mathf.Abs(D) < 0.0001f)
		{
			return lineTo;
		}
		
		//计算交点
		float si = N / D;
		
		//在正方向射线上碰撞	
		if (si < 0.0f) return lineTo;
		 result = lineFrom + si * u;
		
		return result;
	}

    /// <summary>
    /// Expects eight corners: 0-3 going around one face and 4-7 going around the opposite face,
    /// with 4+i matching i. The faces split as 0-1-2 / 2-3-0 and 4-5-6 / 6-7-4, and side i splits
    /// as i, i+1, 4+i+1 and 4+i+1, 4+i, i, with indices taken mod 4.
    /// </summary>
    public static bool V3RayIntersectsBox(Ray ray, Vector3[] boundVertices)
    {
		//六面体的六个小平面是三角形
		float distance;
		
		Vector3[] v_ = new Vector3[3];
		
		for (int i = 0; i < 3; i ++)
		{
        v_[i] = boundVertices[i];
		}
        if (V3RayIntersectsTriangle(ray, v_, out distance))
        {
			return true;
		}
		
		for (int i = 0; i < 3; i ++)
		{
        v_[i] = boundVertices[(i + 2) % 4];
		}
        if (V3RayIntersectsTriangle(ray, v_, out distance))
        {
			return true;
		}
		
		for (int i = 0; i < 3; i ++)
		{
        v_[i] = boundVertices[i + 4];
		}
        if (V3RayIntersectsTriangle(ray, v_, out distance))
        {
			return true;
		}
		
		for (int i = 0; i < 3; i ++)
		{
        v_[i] = boundVertices[(i + 2) % 4 + 4];
		}
        if (V3RayIntersectsTriangle(ray, v_, out distance))
        {
			return true;
		}

        for (int i = 0; i < 4; i++)
        {
            v_[0] = boundVertices[i];
            v_[1] = boundVertices[(1 + i) % 4];
            v_[2] = boundVertices[4 + (i + 1) % 4];

            if (V3RayIntersectsTriangle(ray, v_, out distance))
            {
                return true;
            }

            v_[0] = boundVertices[4 + (i + 1) % 4];
            v_[1] = boundVertices[4 + i];
            v_[2] = boundVertices[i % 4];

            if (V3RayIntersectsTriangle(ray, v_, out distance))
            {
                return true;
            }
        }
		
		return false;
    }
	
	public static bool V3RayIntersectsTriangle(Ray ray, Vector3[] vertex, out float distance)
	{
		// u and v are barycentric weights, rejected outside 0..1 or when u+v > 1. distance is t in
		// multiples of ray.direction and stays -1 on a miss. Example: triangle
		// (0,0,0),(1,0,0),(0,1,0), ray from (0.25,0.25,1) along (0,0,-1): det 1, u 0.25, v 0.25,
		// distance 1.
		distance = -1;
		//use the method "Fast Minimum Storage Ray-Triangle Intersection"
		//uvt is Ori + t*Dir
       Vector3 edge1, edge2, tvec, pvec, qvec;
       double det=0;
       float u = 0;
       float v = 0;
       edge1 = vertex[1] - vertex[0];
       edge2 = vertex[2] - vertex[0];
	   
						double inv_det = 0;
		//use convert + * to replace /
       pvec = Vector3.Cross(ray.direction, edge2);
       det = Vector3.Dot(edge1, pvec);
	   
       if (det > -float.Epsilon && det < float.Epsilon)
           return false;
       //因为u v t 的分母一样 所以可以先计算分母 将除法改为乘法
       inv_det = 1d / det;

       tvec = ray.origin - vertex[0];
       u = (float)(Vector3.Dot(tvec, pvec) * inv_det);
       if (u < 0.0 || u > 1.0)
           return false;

       qvec = Vector3.Cross(tvec, edge1);
       v = (float)(Vector3.Dot(ray.direction, qvec) * inv_det);
       if (v < 0.0 || u + v > 1.0)
           return false;

       distance = (float)(Vector3.Dot(edge2, qvec) * inv_det);

       return true;
	}
}
