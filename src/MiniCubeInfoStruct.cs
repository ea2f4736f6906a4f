using UnityEngine;

/// <summary>
/// One saved block: its type, position and rotation.
/// </summary>
[System.Serializable]
public struct MiniCubeInfoStruct
{
	public int cubeType;
	public Vector3 cubePos;
	public Quaternion cubeRotation;
}
