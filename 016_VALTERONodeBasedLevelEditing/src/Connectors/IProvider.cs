namespace VALTERO.NodeBasedLevelEditing.Connectors
{
/// <summary>
/// Something exposing connector points, registered with the Mediator so that a Point can be
/// resolved to where it currently is.
/// </summary>
public interface IProvider
{
	int ConnectorPointCount { get; }
	EvaluatedPoint GetPoint(int pointIndex);
}
}
