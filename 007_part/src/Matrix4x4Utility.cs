/*
 * Matrix helpers for affine transforms: rotation about a matrix's own position, affine
 * composition, rounded products, and splitting a matrix into translation, rotation and scale.
 * GetTRS calls GetTRSS, which divides by w, strips the translation and hands the rest to a
 * Householder QR. Q becomes the rotation quaternion and R the scale/shear part.
 */
using UnityEngine;

public class Matrix4x4Utility {
	public Matrix4x4Utility(){
	}
	
	/// <summary>
	/// The translation is taken out before the rotation is premultiplied and put back afterwards.
	/// The orientation therefore turns about the matrix's own position, and the position itself
	/// stays fixed.
	/// </summary>
	static public Matrix4x4 rotate(Matrix4x4 m1, Vector3 axis, float degree){
		Matrix4x4 m = copy(m1);
        Vector3 belowMatrix = new Vector3(m.m03, m.m13, m.m23);
        m.m03 = m.m13 = m.m23 = 0;

		m = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(degree, axis), Vector3.one) * m;

        m.m03 = belowMatrix.x;
        m.m13 = belowMatrix.y;
        m.m23 = belowMatrix.z;

		return m;
	}

	static public Matrix4x4 copy(Matrix4x4 m1){
		Matrix4x4 m = new Matrix4x4 ();
		m.m00 = m1.m00;
		m.m01 = m1.m01;
		m.m02 = m1.m02;
		m.m03 = m1.m03;
		
		m.m10 = m1.m10;
		m.m11 = m1.m11;
		m.m12 = m1.m12;
		m.m13 = m1.m13;

		m.m20 = m1.m20;
		m.m21 = m1.m21;
		m.m22 = m1.m22;
		m.m23 = m1.m23;
		
		m.m30 = m1.m30;
		m.m31 = m1.m31;
		m.m32 = m1.m32;
		m.m33 = m1.m33;
		return m;
	}

	/// <summary>
	/// Both inputs are treated as affine. The 3x3 parts are multiplied, m2's translation is carried
	/// through m1 as a point, and the bottom row is forced to 0,0,0,1 whatever the inputs hold.
	/// </summary>
	static public void combineMatrix(ref Matrix4x4 result, ref Matrix4x4 m1, ref Matrix4x4 m2){
		result.m00 = m1.m00 * m2.m00 + m1.m01 * m2.m10 + m1.m02 * m2.m20;
		result.m01 = m1.m00 * m2.m01 + m1.m01 * m2.m11 + m1.m02 * m2.m21;
		result.m02 = m1.m00 * m2.m02 + m1.m01 * m2.m12 + m1.m02 * m2.m22;
		
		result.m10 = m1.m10 * m2.m00 + m1.m11 * m2.m10 + m1.m12 * m2.m20;
		result.m11 = m1.m10 * m2.m01 + m1.m11 * m2.m11 + m1.m12 * m2.m21;
		result.m12 = m1.m10 * m2.m02 + m1.m11 * m2.m12 + m1.m12 * m2.m22;
		
		result.m20 = m1.m20 * m2.m00 + m1.m21 * m2.m10 + m1.m22 * m2.m20;
		result.m21 = m1.m20 * m2.m01 + m1.m21 * m2.m11 + m1.m22 * m2.m21;
		result.m22 = m1.m20 * m2.m02 + m1.m21 * m2.m12 + m1.m22 * m2.m22;

		Vector3 t = new Vector3(m2.m03, m2.m13, m2.m23);
		t = m1.MultiplyPoint3x4(t);
		
		result.m30 = 0;
		result.m31 = 0;
		result.m32 = 0;
		result.m33 = 1;

		result.m03 = t.x;
		result.m13 = t.y;
		result.m23 = t.z;
	}

	/// <summary>
	/// Same product as the ref overload, returned by value.
	/// </summary>
	static public Matrix4x4 combineMatrix(Matrix4x4 m1, Matrix4x4 m2){
		Matrix4x4 result;
		result.m00 = m1.m00 * m2.m00 + m1.m01 * m2.m10 + m1.m02 * m2.m20;
		result.m01 = m1.m00 * m2.m01 + m1.m01 * m2.m11 + m1.m02 * m2.m21;
		result.m02 = m1.m00 * m2.m02 + m1.m01 * m2.m12 + m1.m02 * m2.m22;
		
		result.m10 = m1.m10 * m2.m00 + m1.m11 * m2.m10 + m1.m12 * m2.m20;
		result.m11 = m1.m10 * m2.m01 + m1.m11 * m2.m11 + m1.m12 * m2.m21;
		result.m12 = m1.m10 * m2.m02 + m1.m11 * m2.m12 + m1.m12 * m2.m22;
		
		result.m20 = m1.m20 * m2.m00 + m1.m21 * m2.m10 + m1.m22 * m2.m20;
		result.m21 = m1.m20 * m2.m01 + m1.m21 * m2.m11 + m1.m22 * m2.m21;
		result.m22 = m1.m20 * m2.m02 + m1.m21 * m2.m12 + m1.m22 * m2.m22;

		Vector3 t = new Vector3(m2.m03, m2.m13, m2.m23);
		t = m1.MultiplyPoint3x4(t);
		
		result.m30 = 0;
		result.m31 = 0;
		result.m32 = 0;
		result.m33 = 1;

		result.m03 = t.x;
		result.m13 = t.y;
		result.m23 = t.z;
		return result;
	}

    /// <summary>
    /// Full 4x4 product. Each entry is accumulated in double and rounded to decimalPlaces, so
    /// 0.99999997 at 6 places becomes 1.
    /// </summary>
    static public Matrix4x4 multiplyMatrixWithRound(Matrix4x4 m1, Matrix4x4 m2, int decimalPlaces = 6)
    {
        Matrix4x4 m = new Matrix4x4();
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                double d = 0;
                for (int k = 0; k < 4; k++)
                {
                    d += m1[i, k] * m2[k, j];
                }
                m[i, j] = (float)System.Math.Round(d, decimalPlaces);
            }
        }
        return m;
    }

	static public Quaternion getQuaternionFromTransformMatrix(Matrix4x4 m){
        Vector3 forward = m.GetColumn(2);
        Vector3 upwards = m.GetColumn(1);

		return Quaternion.LookRotation(forward, upwards);
	}
	
	//QR分解
	static public bool QRDecomposition(Matrix4x4 m, out Matrix4x4 q, out Matrix4x4 r)
	{
		// Step d reflects column d of the remaining lower-right block onto s·e_d with H = I -
		// 2vvᵀ, which zeroes that column below the diagonal. If the column already equals s·e_d,
		// normalized gives zero and H is identity.
		Matrix4x4[] H = new Matrix4x4[3];
		Matrix4x4 x = m;
		try{
			for(int d = 0; d < 3; ++d){
				x = GetLowerMatrix(x, d);
				Vector4 v0 = x.GetColumn(d);
				float s = v0.magnitude;
				Vector4 I=Vector4.zero; 
				I[d]=s;
				var v1 = (v0-I).normalized;
				
				H[d] = GetHouseholderTransformation(v1);
				
				x=H[d]*x;
			}
		
			q = H[0];
			for(int i = 1; i < 3; ++i){
				q = H[i] * q;
			}
			// Q = H2·H1·H0 is orthogonal, so Q·m is the upper-triangular R, and Q's transpose
			// gives m = Q·R.
			r = q*m;
			q = q.transpose;
			
			// Negating the upper 3x3 of both keeps Q·R unchanged while making Q's determinant
			// positive, so Q is a pure rotation for the quaternion step.
			if(q.determinant < 0){
				for( int i=0; i<3;++i){
					for(int j=0; j<3; ++j){
						q[i,j] = -q[i,j];
						r[i,j] = -r[i,j];
					}
				}
			}
		}
		catch{
			q = Matrix4x4.identity;
			r = Matrix4x4.identity;
			return false;
		}
		return true;
	}
	
	//前置矩阵
	static private Matrix4x4 GetLowerMatrix(Matrix4x4 x, int d)
	{
		// Copies rows and columns d..3 and fills the rest from identity, so column d has zeros
		// above the diagonal.
		Matrix4x4 result = Matrix4x4.identity;
		for(int i=d; i<4;++i){
			for(int j=d; j<4; ++j){
				result[i,j]=x[i,j];
			}	
		}
		return result;
	}
	
	//镜像对称矩阵
	static private Matrix4x4 GetHouseholderTransformation(Vector4 u)
	{
		// u must be unit length for this reflection to be orthogonal.
		Matrix4x4 result = Matrix4x4.identity;
		for(int i=0; i<4;++i){
			for(int j=0; j<4; ++j){
				result[i,j] -=  (2*u[i]*u[j]);
			}	
		}
		return result;
	}

	static public bool GetTRSS(
                          Matrix4x4 m,
                          out Vector3 t,
                          out Quaternion r,
						  out Matrix4x4 scaleShear){
		// Only a matrix whose bottom row is 0,0,0,w with w nonzero is accepted; any other returns
		// false with identity outputs. Example: uniform scale 2 with translation (1,2,3) gives t
		// (1,2,3). Every H is identity, so r is identity and R's diagonal is 2,2,2.
		t = Vector3.zero;
		r = Quaternion.identity;
		scaleShear = Matrix4x4.identity;
		
		// Return false directly if the input matrix is invalid
		for (int i = 0; i < 3; ++i){
			if(m[3,i] != 0){
				return false;
			}
		}

		if(m[3,3]==0){
			return false;
		}
		
		// if input matrix is not normal form, it must be divided by w
		if(m[3,3] != 1){
			float reciprocal_m33 = 1/m[3,3]; 
			for( int i=0; i<4;++i){
				for(int j=0; j<4; ++j){
					m[i,j] = m[i,j] * reciprocal_m33;
				}
			}
		}
		
		// Get Translate
		t = m.GetColumn(3);
		
		// erase translate
		m.SetColumn(3, Vector4.zero);
		m[3,3] = 1;
		
		
		//QR decompose
		Matrix4x4 Q, R;
		bool ret = QRDecomposition(m, out Q, out R);
		if(ret == false) return false;
		
		r = getQuaternionFromTransformMatrix(Q);
		scaleShear = R;
		return true;
  }
  
  	static public bool GetTRS(
                          Matrix4x4 m,
                          out Vector3 t,
                          out Quaternion r,
						  out Vector3 s){
		t = Vector3.zero;
		r = Quaternion.identity;
		s = Vector3.one;
		
		Matrix4x4 scaleShear;
		
		if(!GetTRSS(m, out t, out r, out scaleShear)){
			return false;
		}
		// R's diagonal holds the column lengths from the QR, which are positive unless the
		// determinant step negated all three. The shear terms above the diagonal are dropped.
		s.x = scaleShear[0, 0];
		s.y = scaleShear[1, 1];
		s.z = scaleShear[2, 2];
		
		return true;
	}

	static public string ToStringMatrix4x4(Matrix4x4 matrix)
	{
		// Only the first three rows appear in the output, comma-separated, one row per line.
		return string.Format("{0},{1},{2},{3}\n{4},{5},{6},{7}\n{8},{9},{10},{11}",
		                                   matrix.m00, matrix.m01, matrix.m02, matrix.m03,
		                                   matrix.m10, matrix.m11, matrix.m12, matrix.m13,
		                                   matrix.m20, matrix.m21, matrix.m22, matrix.m23,
		                                   matrix.m30, matrix.m31, matrix.m32, matrix.m33);
	}
}
