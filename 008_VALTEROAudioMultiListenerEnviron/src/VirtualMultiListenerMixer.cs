/*
 * Computes a volume for each registered multi-listener audio source from its distance to the
 * nearest virtual listener that shares its layer, then writes those volumes back to the sources.
 * Sources and listeners register in two static lists. In Update, when no run is in flight and the
 * last results have been applied, positions and rolloff settings are copied from those lists into
 * a job that goes to the global job system. Once the job reports done, LateUpdate copies the
 * volumes back to the sources by index. Removed sources leave null slots, so indices stay aligned
 * with the copied data until the slots are compacted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using VALTERO.Parallelism;

namespace VALTERO.Audio.MultiListenerEnvironmentAudio
{
    [RequireComponent( typeof(AudioListener) )]
    [DisallowMultipleComponent]
    public class VirtualMultiListenerMixer : MonoBehaviour
    {
        /// <summary>
        /// Static and shared by every mixer. Removal leaves null slots, so Count and indices
        /// include removed sources until Defragment runs.
        /// </summary>
        private static readonly CopyOnWriteList<MultiListenerAudioSource> AllAudioSourcesBacking = new CopyOnWriteList<MultiListenerAudioSource>();
        private static readonly List<VirtualAudioListener> AllVirtualListenersBacking = new List<VirtualAudioListener>();

        private readonly ComputeAudioSourcesJob job = new ComputeAudioSourcesJob();
        /// <summary>
        /// Set when a job is queued and cleared after its results are applied. Without it, Update
        /// would queue again as soon as IsWorkDone turned true, and the finished output would be
        /// overwritten before LateUpdate read it.
        /// </summary>
        private bool resultsPending = false;

        /// <summary>
        /// Exposed as IList, but calling IndexOf, Insert or RemoveAt on it throws
        /// NotSupportedException.
        /// </summary>
        public static IList<MultiListenerAudioSource> AllAudioSources
        {
            get { return AllAudioSourcesBacking; }
        }

        public static IList<VirtualAudioListener> AllVirtualListeners
        {
            get { return AllVirtualListenersBacking; }
        }

        private struct AudioListenerData
        {
            public Int32 Layer;
            public Matrix4x4 Transformation;
        }

        private struct AudioSourceData
        {
            public Int32 Layer;
            public Matrix4x4 Transformation;
            public AudioRolloffMode RollOffMode;
            public AnimationCurve RollOffCurve;
            public float RollOffMinDistance;
            public float RollOffMaxDistance;
            public float Volume;
        }

        private struct AudioSourceOutputData
        {
            public float Volume;
        }

        /// <summary>
        /// A list whose Remove only nulls the slot, so every other item keeps its index; Defragment
        /// later compacts the gaps. Add, Contains and Remove reject null arguments.
        /// </summary>
        private class CopyOnWriteList<T> : IList<T> where T : class
        {
            private List<T> internalList = new List<T>();

            #region IList<T> Members

            int IList<T>.IndexOf(T item)
            {
                throw new NotSupportedException();
            }

            void IList<T>.Insert(int index, T item)
            {
                throw new NotSupportedException();
            }

            void IList<T>.RemoveAt(int index)
            {
                throw new NotSupportedException();
            }

            public T this[int n]
            {
                get { return internalList[n]; }
            }

            T IList<T>.this[int index]
            {
                get { return internalList[index]; }
                set { internalList[index] = value; }
            }

            #endregion

            #region IEnumerable<T> Members

            public IEnumerator<T> GetEnumerator()
            {
                return internalList.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            IEnumerator IEnumerable.GetEnumerator()
            {
                return internalList.GetEnumerator();
            }

            #endregion

            /// <summary>
            /// Order is not preserved, because each gap is filled from the current end. For [A,
            /// null, B, null], slot 1 first takes the trailing null, then B, leaving endIndex at 2,
            /// so the list becomes [A, B].
            /// </summary>
            public void Defragment()
            {
                // Removes null entries, moving entries at the end of the list to gaps in the list when possible
                int endIndex = internalList.Count;

                for ( int i = 0; i < endIndex; )
                {
                    T curr = internalList[i];
                    if ( object.ReferenceEquals( curr, null ) )
                    {
                        // i is not advanced because the moved element may itself be null and must
                        // be checked in this slot.
                        internalList[i] = internalList[endIndex - 1]; // Swap last element to fill this gap
                        --endIndex;
                    }
                    else
                    {
                        ++i;
                    }
                }

                int removalCount = internalList.Count - endIndex;
                if ( removalCount > 0 )
                {
                    // Every entry past endIndex is either a null or a copy of an element already
                    // moved forward.
                    internalList.RemoveRange( endIndex, removalCount );
                }
            }

            #region ICollection<T> Members

            public void Add( T item )
            {
                if ( object.ReferenceEquals( item, null ) )
                    throw new ArgumentNullException( "item", "Can only add valid references to collection" );
                internalList.Add( item );
            }

            public void Clear()
            {
                internalList.Clear();
            }

            public bool Contains( T item )
            {
                if ( object.ReferenceEquals( item, null ) )
                    throw new ArgumentNullException( "item", "Only valid references can be stored in this collection" );
                return internalList.Contains( item );
            }

            public void CopyTo( T[] array, int arrayIndex )
            {
                internalList.CopyTo( array, arrayIndex );
            }

            /// <summary>
            /// Includes null slots left by Remove until the next Defragment.
            /// </summary>
            public int Count
            {
                get { return internalList.Count; }
            }

            public bool IsReadOnly
            {
                get { return false; }
            }

            public bool Remove( T item )
            {
                if ( object.ReferenceEquals( item, null ) )
                    throw new ArgumentNullException( "item", "Can only remove valid references from collection" );

                int idx = internalList.IndexOf( item );
                if ( idx >= 0 )
                {
                    // Nulling instead of removing keeps the indices the running job was
                    // initialized with valid for LateUpdate.
                    internalList[idx] = null; // Defer actual removal
                    return true;
                }

                return false;
            }

            #endregion
        }

        /// <summary>
        /// Initialize copies all Unity object data into plain arrays, so Work reads only those
        /// arrays; IsWorkDone gates the two steps.
        /// </summary>
        private class ComputeAudioSourcesJob : IJob
        {
            public bool IsWorkDone { get; private set; }

            public int SourceDataLength = 0;
            public int ListenerInputDataLength = 0;
            /// <summary>
            /// The arrays are reused between runs and grown only when too small. Only the first
            /// SourceDataLength and ListenerInputDataLength entries are valid.
            /// </summary>
            public AudioSourceData[] SourceInputData = new AudioSourceData[32];
            public AudioSourceOutputData[] SourceOutputData = new AudioSourceOutputData[32];
            public AudioListenerData[] ListenerInputData = new AudioListenerData[32];
            
            public ComputeAudioSourcesJob()
            {
                // Starts as done so that the first Initialize is allowed.
                IsWorkDone = true;
            }

            public void Initialize( IList<MultiListenerAudioSource> sources, IList<VirtualAudioListener> listeners )
            {
                // Keeps the arrays from being overwritten while Work is reading them.
                if ( !IsWorkDone )
                    throw new InvalidOperationException( "Can not initialize when still working on data!" );

                IsWorkDone = false;
                if ( SourceInputData.Length < sources.Count )
                {
                    // Grows with ten entries of headroom so a few added sources do not force a
                    // resize every run. The output array must grow along with the input array,
                    // since Work indexes both by i.
                    Array.Resize( ref SourceInputData, sources.Count + 10 );
                    Array.Resize( ref SourceOutputData, sources.Count + 10 );
                }

                if ( ListenerInputData.Length < listeners.Count )
                {
                    Array.Resize( ref ListenerInputData, listeners.Count + 10 );
                }

                SourceDataLength = sources.Count;

                for ( int i = 0; i < sources.Count; ++i )
                {
                    MultiListenerAudioSource src = sources[i];

                    // The layer index becomes a single bit so it can be tested against a listener
                    // mask; for example, layer 3 gives 8. The custom curve is fetched only in
                    // Custom mode, and Work reads it only in that case.
                    SourceInputData[i] = new AudioSourceData()
                    {
                        Layer = ( 1 << src.Source.gameObject.layer ),
                        Transformation = src.Source.transform.localToWorldMatrix,
                        Volume = src.Volume,
                        RollOffCurve = src.Source.rolloffMode == AudioRolloffMode.Custom ? src.Source.GetCustomCurve( AudioSourceCurveType.CustomRolloff ) : null,
                        RollOffMode = src.Source.rolloffMode,
                        RollOffMinDistance = src.Source.minDistance,
                        RollOffMaxDistance = src.Source.maxDistance
                    };
                }

                ListenerInputDataLength = listeners.Count;

                for ( int i = 0; i < listeners.Count; ++i )
                {
                    VirtualAudioListener listener = listeners[i];
                    // ListenToLayers defaults to -1, with all bits set, so such a listener matches
                    // every source layer.
                    ListenerInputData[i] = new AudioListenerData()
                    {
                        Layer = listener.ListenToLayers.value,
                        Transformation = listener.transform.localToWorldMatrix
                    };
                }
            }

            public void Work( int workerThreadId )
            {
                try
                {
                    for ( int i = 0; i < SourceDataLength; ++i )
                    {
                        AudioSourceData sourceInput = SourceInputData[i];
                        // Transforming the origin gives the object's world position.
                        Vector3 sourcePosition = sourceInput.Transformation.MultiplyPoint( Vector3.zero );
                        // If no listener shares the source's layer, this stays at float.MaxValue,
                        // which drives Logarithmic and Linear volumes to about zero.
                        float closestListenerDistance = float.MaxValue;

                        for ( int j = 0; j < ListenerInputDataLength; ++j )
                        {
                            AudioListenerData listenerData = ListenerInputData[j];
                            // Skips listeners whose mask lacks the source's layer bit.
                            if ( (listenerData.Layer & sourceInput.Layer) == 0 )
                                continue;

                            Vector3 listenerPosition = listenerData.Transformation.MultiplyPoint( Vector3.zero );
                            float dist = Vector3.Distance( sourcePosition, listenerPosition );
                            if ( dist < closestListenerDistance )
                                closestListenerDistance = dist;
                        }

                        float volume = 0.0f;

                        switch ( sourceInput.RollOffMode )
                        {
                            case AudioRolloffMode.Logarithmic:
                            {
                                // Volume is minDistance divided by distance, capped at 1. With min
                                // 1 and distance 4 it is 0.25, and anywhere within min it is 1.
                                volume = Mathf.Clamp01( sourceInput.RollOffMinDistance / closestListenerDistance );
                            }
                                break;
                            case AudioRolloffMode.Linear:
                            {
                                // The arguments are reversed so that a distance at or beyond max
                                // gives 0 and one at or inside min gives 1. With min 1, max 11 and
                                // distance 6, the result is 0.5.
                                volume = Mathf.InverseLerp( sourceInput.RollOffMaxDistance, sourceInput.RollOffMinDistance, closestListenerDistance );
                            }
                                break;
                            case AudioRolloffMode.Custom:
                            {
                                // The curve is sampled at distance divided by maxDistance, so x =
                                // 1 on the curve corresponds to maxDistance.
                                volume = sourceInput.RollOffCurve.Evaluate( closestListenerDistance / sourceInput.RollOffMaxDistance );
                            }
                                break;
                        }

                        // The rolloff factor is scaled by the source's own volume setting.
                        SourceOutputData[i].Volume = volume * sourceInput.Volume;
                    }
                }
                finally
                {
                    // Set in finally so an exception still marks the job done. Otherwise Update
                    // would never queue another run.
                    IsWorkDone = true;
                }
            }
        }

        private void Update()
        {
            // Together, the two checks mean a new run starts only after the previous results were
            // applied.
            if ( job.IsWorkDone && !resultsPending )
            {
                // Copy collection for start of work
                AllAudioSourcesBacking.Defragment();

                // After compaction the source list has no nulls, so copied index i matches list
                // index i. That match holds until LateUpdate, because Remove only nulls slots and
                // Add appends past SourceDataLength.
                job.Initialize( AllAudioSources, AllVirtualListeners );
                resultsPending = true;
                GlobalJobSystem.Instance.AddJob( job );
            }
        }

        private void LateUpdate()
        {
            // Applying happens in the first LateUpdate after the job finished, before Update can
            // start the next run.
            if ( job.IsWorkDone && resultsPending )
            {
                // Save work done and apply to sources
                for ( int i = 0; i < job.SourceDataLength; ++i )
                {
                    // Sources removed during the run read as null here and are skipped. Sources
                    // added during it sit past SourceDataLength and are left for the next run.
                    MultiListenerAudioSource src = AllAudioSourcesBacking[i];
                    if ( src != null )
                    {
                        src.Source.volume = job.SourceOutputData[i].Volume;
                    }
                }

                // Compacting happens only after applying, because compacting earlier would move
                // sources to indices that no longer match the job output.
                AllAudioSourcesBacking.Defragment();
                resultsPending = false;
            }
        }
    }
}
