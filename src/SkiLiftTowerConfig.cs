/*
 * Holds a tower's four rope handles in local coordinates and gives SkiLift their world positions.
 * Each side has a start handle and an end handle joined by a straight section through the tower.
 * Lengths come from the local positions, and point lookups move from the start handle toward the
 * end handle in world space.
 */
using UnityEngine;

[AddComponentMenu("SC16/SkiLift/SkiLiftTowerConfig")]
[ObfuscatorSkipMonoBehaviour]
public class SkiLiftTowerConfig : MonoBehaviour
{
	

	/// <summary>
	/// Same order as the RopeHandles indices: 0 left start, 1 right start, 2 left end, 3 right end.
	/// </summary>
	public enum HandleIndex
	{
		LeftStart,
		RightStart,
		LeftEnd,
		RightEnd
	}
	
	public const int NUM_ROPE_HANDLES = 4;
	
	public const float DEFAULT_SIDE_OFFSET = 0.4f;
	public const float DEFAULT_VERTICAL_OFFSET = 0.5f;
	public const float DEFAULT_DIRECTION_OFFSET = 0.35f;
	
	public Transform TowerHeightJoint;
	public float Height;
	

	/// <summary>
	/// By default the left handles sit at negative x and the right at positive x, both 0.5 up, with
	/// start handles on +z and end handles on -z.
	/// </summary>
	public Vector3[] RopeHandles = new Vector3[]
	{
		new Vector3(-DEFAULT_SIDE_OFFSET, DEFAULT_VERTICAL_OFFSET, DEFAULT_DIRECTION_OFFSET),
		new Vector3(DEFAULT_SIDE_OFFSET, DEFAULT_VERTICAL_OFFSET, DEFAULT_DIRECTION_OFFSET), 
		new Vector3(-DEFAULT_SIDE_OFFSET, DEFAULT_VERTICAL_OFFSET, -DEFAULT_DIRECTION_OFFSET),
		new Vector3(DEFAULT_SIDE_OFFSET, DEFAULT_VERTICAL_OFFSET, -DEFAULT_DIRECTION_OFFSET), 
		
	};

	public Vector3 LeftStartRopeHandle
	{
		get { return RopeHandles[0]; }
		set { RopeHandles[0] = value; }
	}

	public Vector3 RightStartRopeHandle
	{
		get { return RopeHandles[1]; }
		set { RopeHandles[1] = value; }
	}

	public Vector3 LeftEndRopeHandle
	{
		get { return RopeHandles[2]; }
		set { RopeHandles[2] = value; }
	}

	public Vector3 RightEndRopeHandle
	{
		get { return RopeHandles[3]; }
		set { RopeHandles[3] = value; }
	}

	/// <summary>
	/// Follows the transform's current position, rotation and scale on every read.
	/// </summary>
	public Vector3 LeftStartRopeHandleWorld
	{
		get
		{
			return transform.TransformPoint(LeftStartRopeHandle);
		}
	}

	public Vector3 RightStartRopeHandleWorld
	{
		get
		{
			return transform.TransformPoint(RightStartRopeHandle);
		}
	}

	public Vector3 LeftEndRopeHandleWorld
	{
		get
		{
			return transform.TransformPoint(LeftEndRopeHandle);
		}
	}

	public Vector3 RightEndRopeHandleWorld
	{
		get
		{
			return transform.TransformPoint(RightEndRopeHandle);
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(LeftEndRopeHandleWorld, LeftStartRopeHandleWorld);
		Gizmos.DrawLine(RightEndRopeHandleWorld, RightStartRopeHandleWorld);
	}

	//simple functions to calculate length
	public float LeftRopeLength()
	{
		// Measured between local handle positions, so the transform's scale does not affect the
		// result.
		return (LeftStartRopeHandle - LeftEndRopeHandle).magnitude;
	}

	public float RightRopeLength()
	{
		return (RightStartRopeHandle - RightEndRopeHandle).magnitude;
	}
	
	public Vector3 GetLeftPointAtDistance(float pos, ref Vector3 dir)
	{
		// Steps pos units from the start handle toward the end handle and returns that unit
		// direction in dir; a pos beyond the section's length goes past the end handle.
		dir = (LeftEndRopeHandleWorld - LeftStartRopeHandleWorld).normalized;
		return LeftStartRopeHandleWorld + dir*pos;
	}

	public Vector3 GetRightPointAtDistance(float pos, ref Vector3 dir)
	{
		dir = (RightEndRopeHandleWorld - RightStartRopeHandleWorld).normalized;
		return RightStartRopeHandleWorld + dir*pos;
	}
}
