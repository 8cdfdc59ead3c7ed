// Stand-in for UnityEngine.Playables' PlayableGraph, Playable, ScriptPlayable<T>, PlayableBehaviour,
// PlayableAsset and FrameData (the Unity engine cannot be had here): a graph holds playables, each
// with its behaviour and its input ports (the playable connected there and its weight). Nothing
// plays a graph here: whatever drives it (a timeline, a test) connects the playables, sets the
// weights and calls the behaviours' callbacks itself.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Playables {
    /// <summary>What the player passes to a behaviour's callbacks about the frame being evaluated.</summary>
    public struct FrameData {
    }

    public abstract class PlayableBehaviour {
        public virtual void OnGraphStart(Playable playable) {
        }

        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) {
        }
    }

    public struct PlayableGraph {
        internal sealed class Node {
            internal PlayableBehaviour behaviour;
            internal readonly List<Node> inputs = new List<Node>();
            internal readonly List<float> weights = new List<float>();
        }

        private List<Node> m_Nodes;

        public static PlayableGraph Create() {
            PlayableGraph graph = new PlayableGraph();
            graph.m_Nodes = new List<Node>();
            return graph;
        }

        internal Node AddNode(PlayableBehaviour behaviour, int inputCount) {
            if (m_Nodes == null) {
                throw new InvalidOperationException("The PlayableGraph is invalid.");
            }
            Node node = new Node();
            node.behaviour = behaviour;
            for (int i = 0; i < inputCount; i++) {
                node.inputs.Add(null);
                node.weights.Add(0f);
            }
            m_Nodes.Add(node);
            return node;
        }

        /// <summary>Connects source to the destination's input port (its weight stays as it was).</summary>
        public bool Connect(Playable source, int sourceOutputPort, Playable destination, int destinationInputPort) {
            if (source.m_Node == null || destination.m_Node == null) {
                return false;
            }
            if (destinationInputPort < 0 || destinationInputPort >= destination.m_Node.inputs.Count) {
                return false;
            }
            if (destination.m_Node.inputs[destinationInputPort] != null) {
                Debug.LogError("Cannot connect input port " + destinationInputPort + ": it is already connected.");
                return false;
            }
            destination.m_Node.inputs[destinationInputPort] = source.m_Node;
            return true;
        }
    }

    public struct Playable {
        internal readonly PlayableGraph.Node m_Node;

        internal Playable(PlayableGraph.Node node) {
            m_Node = node;
        }

        public static Playable Null { get { return new Playable(null); } }

        /// <summary>A playable with no behaviour and inputCount empty inputs.</summary>
        public static Playable Create(PlayableGraph graph, int inputCount = 0) {
            return new Playable(graph.AddNode(null, inputCount));
        }

        public int GetInputCount() {
            return m_Node == null ? 0 : m_Node.inputs.Count;
        }

        /// <summary>The playable connected to that input, or Playable.Null.</summary>
        public Playable GetInput(int inputPort) {
            if (m_Node == null || inputPort < 0 || inputPort >= m_Node.inputs.Count) {
                return Null;
            }
            return new Playable(m_Node.inputs[inputPort]);
        }

        /// <summary>0 for a port that does not exist.</summary>
        public float GetInputWeight(int inputIndex) {
            if (m_Node == null || inputIndex < 0 || inputIndex >= m_Node.weights.Count) {
                return 0f;
            }
            return m_Node.weights[inputIndex];
        }

        public void SetInputWeight(int inputIndex, float weight) {
            if (m_Node == null || inputIndex < 0 || inputIndex >= m_Node.weights.Count) {
                return;
            }
            m_Node.weights[inputIndex] = weight;
        }
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new() {
        private readonly Playable m_Playable;

        private ScriptPlayable(Playable playable) {
            m_Playable = playable;
        }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) {
            return new ScriptPlayable<T>(new Playable(graph.AddNode(new T(), inputCount)));
        }

        /// <summary>The behaviour is a copy of the template (field by field), as Unity clones it.</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0) {
            T behaviour = template == null ? new T() : (T)s_MemberwiseClone.Invoke(template, null);
            return new ScriptPlayable<T>(new Playable(graph.AddNode(behaviour, inputCount)));
        }

        private static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public T GetBehaviour() {
            return m_Playable.m_Node == null ? null : (T)m_Playable.m_Node.behaviour;
        }

        public static implicit operator Playable(ScriptPlayable<T> playable) {
            return playable.m_Playable;
        }

        /// <summary>As in Unity, a null playable converts; one whose behaviour is not a T throws.</summary>
        public static explicit operator ScriptPlayable<T>(Playable playable) {
            if (playable.m_Node != null && !(playable.m_Node.behaviour is T)) {
                throw new InvalidCastException("Incompatible handle: Cannot convert to ScriptPlayable<" + typeof(T).Name + ">.");
            }
            return new ScriptPlayable<T>(playable);
        }
    }

    public abstract class PlayableAsset : ScriptableObject {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        /// <summary>The streams the asset gives out (a timeline's tracks); none unless a subclass names them.</summary>
        public virtual IEnumerable<PlayableBinding> outputs {
            get { return new PlayableBinding[0]; }
        }
    }
}
