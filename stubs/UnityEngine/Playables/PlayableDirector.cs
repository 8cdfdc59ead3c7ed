// Stand-in for UnityEngine.Playables' PlayableDirector and PlayableBinding (the Unity engine cannot
// be had here): a director keeps its playable asset and what each of the asset's streams is bound
// to (keyed by the binding's source object); a binding names one stream of an asset. Nothing plays.
using System.Collections.Generic;

namespace UnityEngine.Playables {
    public struct PlayableBinding {
        public string streamName { get; }

        public Object sourceObject { get; }
    }

    public class PlayableDirector : Behaviour {
        [SerializeField]
        private PlayableAsset m_PlayableAsset;
        private readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();

        public PlayableAsset playableAsset {
            get { return m_PlayableAsset; }
            set { m_PlayableAsset = value; }
        }

        // A null key binds nothing, as in Unity.
        public void SetGenericBinding(Object key, Object value) {
            if (ReferenceEquals(key, null)) {
                return;
            }
            m_Bindings[key] = value;
        }
    }
}
