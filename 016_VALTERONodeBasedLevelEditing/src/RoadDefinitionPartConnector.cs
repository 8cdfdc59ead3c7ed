namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// A connector point at the start or end of every segment using the definition, through which
    /// other roads and splines attach (see RoadCreator as Connectors.IProvider).
    /// </summary>
    public class RoadDefinitionPartConnector : RoadDefinitionPart
    {
        public bool IsStartConnector;
        /// <summary>
        /// The connector's number within the definition, named by the terrain parts.
        /// </summary>
        public int LocalConnectorId;
    }
}
