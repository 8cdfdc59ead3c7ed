using UnityEngine;
using VALTERO.NodeBasedLevelEditing.Connectors;

namespace VALTERO.NodeBasedLevelEditing
{
[ExecuteInEditMode]
public class FreeConnector : MonoBehaviour, IProvider
{
	[SerializeField]
	Point connectorPoint;

	//invariant:
	//[connectorPoint] is generated from mediator as a guid-like ulong id pair
	//it have to be stored and invalidated when saving/loading/copying
	//in place where changes are required, Mediator.CheckConnector should be called
	//which generates a new point, if point generated is invalid
	//it's used to make sure that a hand-generated assets/components does have valid guid-like point id

	void OnEnable()
	{
		Mediator.CheckConnector(ref connectorPoint);
		Mediator.RegisterProvider(this);
	}

	void OnDisable()
	{
		Mediator.UnregisterProvider(this);
	}

	int IProvider.ConnectorPointCount { get { return 1; } }
	/// <summary>
	/// Only one point exists, so the index is ignored.
	/// </summary>
	EvaluatedPoint IProvider.GetPoint(int pointIndex)
	{
		return new EvaluatedPoint
		{
			baseTransform = transform,
			localPosition = Vector3.zero,
			localTangent = Vector3.forward * TangentLength,
			localUp = Vector3.up,
			point = connectorPoint,
		};
	}

	public float TangentLength = 1;
}
}
