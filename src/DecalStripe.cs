/*
 * Builds a ribbon mesh that trails a moving point by appending left and right edge vertices in
 * pairs and joining each new pair to the previous one with two triangles. The last pair follows
 * the current position until IsValidSpace finds the segment long enough or bent enough, and only
 * then is a new pair committed. When firstQuadIsAlsoLast is false, the first two pairs start
 * transparent and the first quad fades in as it stretches toward maxStripeLength.
 */
using System;
using Core;
using UnityEngine;
[ObfuscatorSkipProperties, ObfuscatorSkipFields, ObfuscatorSkipTypeName]
public class DecalStripe : DecalMesh2
{
	private float maxStripeLength;
	private float currentStripeLength;
	private bool firstQuadIsAlsoLast;
	private float m_uvMax = 1f;
	private float m_uvMaxReset = 0.5f;
	private bool m_uvFromLength = true;
	private float m_maxTiltAngle;
	private float m_minFactorToAdd;
	private float m_maxFactorToAdd;
	private float m_currentUVMaxCoord = 0.5f;
	private float m_constUVMinCoord;
	public DecalStripe(int i_vertexCount, int i_capacity, float decalPlaneWidth, float minStripRotationSq, float maxStripRotationSq, float maxTiltAngle, float stripeLength, bool i_clampFirstQuad, bool i_twoUVlayers = false, bool i_towNormalLayers = false, bool i_towTangetLayers = false, bool i_oneColorPerQuad = false, bool i_uvFromLength = true) : base(i_vertexCount, i_capacity, i_twoUVlayers, i_towNormalLayers, i_towTangetLayers, i_oneColorPerQuad)
	{
		this.currentStripeLength = decalPlaneWidth;
		this.m_minFactorToAdd = minStripRotationSq;
		this.m_maxFactorToAdd = maxStripRotationSq;
		this.m_maxTiltAngle = maxTiltAngle;
		this.maxStripeLength = stripeLength;
		this.firstQuadIsAlsoLast = i_clampFirstQuad;
		this.m_uvFromLength = i_uvFromLength;
	}
	/// <summary>
	/// Returns true when one more vertex pair or two more triangles would overrun the base buffers,
	/// which Update treats as full.
	/// </summary>
	public new bool GetVertices()
	{
		if (this.vertexCount + 2 > base.GetVertices().Length || this.indexCount + 6 > this.GetTriangles().Length)
		{
			return true;
		}
		return false;
	}
	public void Update(Vector3 pos, Vector3 normal, Quaternion rot)
	{
		normal.Normalize();
		// Column 0 of the rotation matrix is the rotated X axis; removing its component along the
		// normal keeps the stripe's width lying in the surface.
		Matrix4x4 matrix4x = Matrix4x4.TRS(Vector3.zero, rot, Vector3.one);
		Vector3 vector = matrix4x.GetColumn(0);
		float num = Vector3.Dot(vector, normal);
		vector += normal * -num;
		this.Update(pos, vector, normal);
	}
	public void Update(Vector3 pos, Vector3 right, Vector3? normal = null)
	{
		if (this.GetVertices())
		{
			Globals.TraceMessage("DecalStripe is full!!", null);
			return;
		}
		Vector3 normal2 = (normal != null) ? normal.Value : Vector3.up;
		right.Normalize();
		// Scaling to half the width puts pos minus right and pos plus right on the stripe's two
		// edges.
		right *= this.currentStripeLength * 0.5f;
		Vector4 ortho = new Vector4(right.x, right.y, right.z, 1f);
		bool flag = this.IsValidSpace(pos - right);
		if (flag)
		{
			if (this.m_uvFromLength)
			{
				float num = 0f;
				if (this.vertexCount >= 4)
				{
					// Vertex vertexCount-4 is the left edge of the pair before the last one, so V
					// grows by four times the distance from it.
					num = (pos - base.GetVertices()[this.vertexCount - 4]).magnitude * 4f;
				}
				this.m_currentUVMaxCoord += num;
			}
			Color32 value = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
			Vector2 value2 = new Vector2(this.m_constUVMinCoord, this.m_currentUVMaxCoord);
			Vector2 value3 = new Vector2(this.m_uvMax, this.m_currentUVMaxCoord);
			// The first two pairs get alpha 0 and V set to m_uvMaxReset, so the ribbon fades in
			// from its start.
			if (this.vertexCount < 4 && !this.firstQuadIsAlsoLast)
			{
				value.a = 0;
				this.m_currentUVMaxCoord = 0f;
				value2 = new Vector2(this.m_constUVMinCoord, this.m_uvMaxReset);
				value3 = new Vector2(this.m_uvMax, this.m_uvMaxReset);
			}
			this.AddVertex(pos - right, new Vector3?(normal2), new Color32?(value), new Vector2?(value2), default(Vector4?));
			this.AddVertex(pos + right, new Vector3?(normal2), new Color32?(value), new Vector2?(value3), default(Vector4?));
			if (this.GetTangents() != null)
			{
				this.SetVertexTangent(this.vertexCount - 2, ortho);
				this.SetVertexTangent(this.vertexCount - 1, ortho);
			}
		}
		if (this.vertexCount < 4)
		{
			return;
		}
		int index = this.vertexCount - 4;
		int num2 = this.vertexCount - 2;
		if (flag)
		{
			this.AddTriangle(index + 1, index, num2);
			this.AddTriangle(index + 1, num2, num2 + 1);
		}
		else
		{
			// No new pair is added, so the last pair is dragged to the current position. During
			// the first quad its alpha ramps with length: 1 unit of travel with maxStripeLength 2
			// gives alpha 127.
			if (this.vertexCount != 4 || this.firstQuadIsAlsoLast)
			{
				this.SetVertexPosition(num2, pos - right);
				this.SetVertexPosition(num2 + 1, pos + right);
			}
			else
			{
				Vector3 vector = pos - base.GetVertices()[this.vertexCount - 4];
				int num3 = (int)(vector.magnitude / this.maxStripeLength * 255f);
				num3 = Mathf.Min(num3, 255);
				Color32 value4 = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, (byte)num3);
				this.SetVertex(num2, pos - right, value4, null);
				this.SetVertex(num2 + 1, pos + right, value4, null);
			}
			if (normal != null)
			{
				this.SetVertexNormal(num2, normal2);
				this.SetVertexNormal(num2 + 1, normal2);
				if (this.GetTangents() != null)
				{
					this.SetVertexTangent(num2, ortho);
					this.SetVertexTangent(num2 + 1, ortho);
				}
			}
		}
	}
	private bool IsValidSpace(Vector3 pos)
	{
		// Until two pairs exist, every call adds a pair, which gives the first quad both its start
		// and its moving end.
		if (this.vertexCount < 4)
		{
			return true;
		}
		Vector3 vector = pos - base.GetVertices()[this.vertexCount - 4];
		if (!this.firstQuadIsAlsoLast && this.vertexCount == 4 && vector.sqrMagnitude >= this.maxStripeLength * this.maxStripeLength)
		{
			return true;
		}
		// Segments shorter than m_minFactorToAdd never commit and longer than m_maxFactorToAdd
		// always do. In between, a pair is committed only when the direction bends more than
		// m_maxTiltAngle degrees from the last segment.
		if (vector.sqrMagnitude < this.m_minFactorToAdd * this.m_minFactorToAdd)
		{
			return false;
		}
		if (vector.sqrMagnitude > this.m_maxFactorToAdd * this.m_maxFactorToAdd)
		{
			return true;
		}
		Vector3 from = base.GetVertices()[this.vertexCount - 4];
		Vector3 from2 = base.GetVertices()[this.vertexCount - 2];
		return Vector3.Angle(from2 - from, pos - from2) > this.m_maxTiltAngle;
	}
}
