using UnityEngine;

/// <summary>
/// A curve and the transform value it drives, played by DigUIManager.EvaluateCurves.
/// </summary>
[System.Serializable]
public class AnimationData
{
	public AnimationCurve curve;
	public TransformSet transformSet;
}

public enum TransformSet { XTransform, YTransform, ZTransform, Scale }
