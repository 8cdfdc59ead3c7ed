using System;
using System.Collections.Generic;
using UnityEngine;
using VALTERO.NodeBasedLevelEditing.Connectors;
using VALTERO.Tools.Reflection;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// Builds a road along the BSpline on its object: one child "RoadSegment_{curve}" per curve,
    /// holding one generated object per part of the segment's definition, and exposes the
    /// definitions' connectors as connector points to the Mediator.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(BSpline))]
    public class RoadCreator : MonoBehaviour, IProvider
    {
        public const string SegmentNamePrefix = "RoadSegment_";
        public const string PartNamePrefix = "RoadPart_";

        /// <summary>
        /// The definition of each curve segment; segments past the end of the list use the last
        /// one.
        /// </summary>
        public List<RoadDefinitionData> SegmentDefinitions = new List<RoadDefinitionData>();

        /// <summary>
        /// Where a connector point comes from: the segment, the connector part's UniqueId and its
        /// LocalConnectorId.
        /// </summary>
        public struct PointWithSource
        {
            public int curveIndex;
            public int partId;
            public int fixedSourceId;
            public EvaluatedPoint point;
        }

        [Serializable]
        private struct StoredConnectorPoint
        {
            public int curveIndex;
            public int partId;
            public Point point;
        }

        /// <summary>
        /// The ids of the connector points made so far; kept so that a point keeps its id.
        /// </summary>
        [SerializeField] private List<StoredConnectorPoint> connectorPoints = new List<StoredConnectorPoint>();

        public BSpline Spline
        {
            get { return GetComponent<BSpline>(); }
        }

        void OnEnable()
        {
            Mediator.RegisterProvider(this);
        }

        void OnDisable()
        {
            Mediator.UnregisterProvider(this);
        }

        public RoadDefinitionData FindDefinitionForPart(int segmentIndex)
        {
            return SegmentDefinitions[Mathf.Min(segmentIndex, SegmentDefinitions.Count - 1)];
        }

        /// <summary>
        /// The object generated for the part with that UniqueId in the segment, or null.
        /// </summary>
        public GameObject GetPartInSegment(int segmentIndex, int partUniqueId)
        {
            var segment = transform.Find(SegmentNamePrefix + segmentIndex);
            if (segment == null)
                return null;
            var part = segment.Find(PartNamePrefix + partUniqueId);
            return part == null ? null : part.gameObject;
        }

        /// <summary>
        /// Creates what is missing of the segments and their parts, removes what no longer belongs
        /// to the road, configures every part's generator and then builds them all.
        /// </summary>
        public void BuildRoad(bool immediate)
        {
            var curveCount = Spline.CurveCount;
            var generators = new List<IRoadPartGenerator>();
            for (int segmentIndex = 0; segmentIndex < curveCount; segmentIndex++)
            {
                var segment = FindOrCreateChild(transform, SegmentNamePrefix + segmentIndex);
                var definition = FindDefinitionForPart(segmentIndex);
                var partNames = new List<string>();
                foreach (var part in definition.Parts)
                {
                    var generatorType = FindGeneratorType(part.GetType());
                    if (generatorType == null)
                        continue;
                    var partObject = FindOrCreateChild(segment, PartNamePrefix + part.UniqueId);
                    partNames.Add(partObject.name);
                    var generator = partObject.GetComponent(typeof(IRoadPartGenerator)) as IRoadPartGenerator;
                    if (generator != null && !generator.IsCompatibleWith(part))
                    {
                        DestroyImmediate(partObject.gameObject);
                        partObject = FindOrCreateChild(segment, PartNamePrefix + part.UniqueId);
                        generator = null;
                    }
                    if (generator == null)
                        generator = (IRoadPartGenerator)partObject.gameObject.AddComponent(generatorType);
                    generator.Configure(this, segmentIndex, part);
                    generators.Add(generator);
                }
                foreach (var child in ChildrenOf(segment))
                {
                    if (!partNames.Contains(child.name))
                        DestroyImmediate(child.gameObject);
                }
            }
            foreach (var child in ChildrenOf(transform))
            {
                int index;
                if (child.name.StartsWith(SegmentNamePrefix) &&
                    (!int.TryParse(child.name.Substring(SegmentNamePrefix.Length), out index) || index >= curveCount))
                    DestroyImmediate(child.gameObject);
            }
            // Built only when all are configured, as a part reads the parts it is stacked on.
            foreach (var generator in generators)
                generator.Build(immediate);
        }

        /// <summary>
        /// The connector point of the connector part with that LocalConnectorId in the segment.
        /// </summary>
        public EvaluatedPoint GetPoint(int segmentIndex, int localConnectorId)
        {
            var connector = FindDefinitionForPart(segmentIndex).Parts.Find(x =>
                x is RoadDefinitionPartConnector && (x as RoadDefinitionPartConnector).LocalConnectorId == localConnectorId)
                as RoadDefinitionPartConnector;
            if (connector == null)
                throw new ArgumentException(string.Format("Segment {0} has no connector {1}", segmentIndex, localConnectorId));
            return Evaluate(segmentIndex, connector);
        }

        /// <summary>
        /// Finds which segment and connector of this road the point belongs to; false if none.
        /// </summary>
        public bool GetPoint(Point point, ref PointWithSource pointWithSource)
        {
            var curveCount = Spline.CurveCount;
            for (int segmentIndex = 0; segmentIndex < curveCount; segmentIndex++)
            {
                foreach (var connector in ConnectorsOf(segmentIndex))
                {
                    if (ConnectorPoint(segmentIndex, connector.UniqueId) == point)
                    {
                        pointWithSource = new PointWithSource
                        {
                            curveIndex = segmentIndex,
                            partId = connector.UniqueId,
                            fixedSourceId = connector.LocalConnectorId,
                            point = Evaluate(segmentIndex, connector),
                        };
                        return true;
                    }
                }
            }
            return false;
        }

        #region Connectors.IProvider
        /// <summary>
        /// One point per connector part of every segment, segment by segment.
        /// </summary>
        int IProvider.ConnectorPointCount
        {
            get
            {
                // A road not yet given a definition has no connectors (rather than failing every
                // Mediator lookup).
                if (SegmentDefinitions.Count == 0)
                    return 0;
                int count = 0;
                var curveCount = Spline.CurveCount;
                for (int segmentIndex = 0; segmentIndex < curveCount; segmentIndex++)
                    count += ConnectorsOf(segmentIndex).Count;
                return count;
            }
        }

        EvaluatedPoint IProvider.GetPoint(int pointIndex)
        {
            var curveCount = Spline.CurveCount;
            for (int segmentIndex = 0; segmentIndex < curveCount; segmentIndex++)
            {
                var connectors = ConnectorsOf(segmentIndex);
                if (pointIndex < connectors.Count)
                    return Evaluate(segmentIndex, connectors[pointIndex]);
                pointIndex -= connectors.Count;
            }
            throw new ArgumentOutOfRangeException("pointIndex");
        }
        #endregion

        private List<RoadDefinitionPartConnector> ConnectorsOf(int segmentIndex)
        {
            return FindDefinitionForPart(segmentIndex).Parts.FindAll(x => x is RoadDefinitionPartConnector)
                .ConvertAll(x => x as RoadDefinitionPartConnector);
        }

        /// <summary>
        /// A start connector sits where the segment begins, an end connector where it ends; the
        /// tangent points away from the segment, as a spline attached there leaves it.
        /// </summary>
        private EvaluatedPoint Evaluate(int segmentIndex, RoadDefinitionPartConnector connector)
        {
            var spline = Spline;
            var t = (float)(segmentIndex + (connector.IsStartConnector ? 0 : 1)) / spline.CurveCount;
            return new EvaluatedPoint
            {
                point = ConnectorPoint(segmentIndex, connector.UniqueId),
                baseTransform = spline.transform,
                localPosition = spline.GetLocalPoint(t),
                localTangent = spline.GetLocalVelocity(t) * (connector.IsStartConnector ? -1f : 1f),
                localUp = spline.GetLocalUp(t),
            };
        }

        /// <summary>
        /// The id of a connector point, made (through Mediator.CheckConnector) on first use.
        /// </summary>
        private Point ConnectorPoint(int segmentIndex, int partId)
        {
            var index = connectorPoints.FindIndex(x => x.curveIndex == segmentIndex && x.partId == partId);
            if (index >= 0)
                return connectorPoints[index].point;
            var stored = new StoredConnectorPoint { curveIndex = segmentIndex, partId = partId, point = Point.Invalid };
            Mediator.CheckConnector(ref stored.point);
            connectorPoints.Add(stored);
            return stored.point;
        }

        private static readonly Dictionary<Type, Type> generatorTypes = new Dictionary<Type, Type>();

        private static Type FindGeneratorType(Type partType)
        {
            Type found;
            if (!generatorTypes.TryGetValue(partType, out found))
            {
                found = SearchGeneratorType(partType);
                generatorTypes[partType] = found;
            }
            return found;
        }

        private static Type SearchGeneratorType(Type partType)
        {
            foreach (var type in Types.GetAllTypes())
            {
                if (!typeof(Component).IsAssignableFrom(type) || !typeof(IRoadPartGenerator).IsAssignableFrom(type) || type.IsAbstract)
                    continue;
                foreach (RoadPartGeneratorForAttribute attribute in type.GetCustomAttributes(typeof(RoadPartGeneratorForAttribute), false))
                {
                    if (attribute.RoadPartType == partType)
                        return type;
                }
            }
            return null;
        }

        private static Transform FindOrCreateChild(Transform parent, string name)
        {
            var child = parent.Find(name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.SetParent(parent, false);
            }
            return child;
        }

        private static List<Transform> ChildrenOf(Transform parent)
        {
            var children = new List<Transform>();
            for (int i = 0; i < parent.childCount; i++)
                children.Add(parent.GetChild(i));
            return children;
        }
    }
}
