/*
 * Allocates an array of MegabytesToPrewarm megabytes on Awake, drops it, then forces a garbage
 * collection.
 */
using UnityEngine;
using System;

namespace SportGamesCollection
{
  public class GarbageHeapPrewarmer : MonoBehaviour
  {
    public int MegabytesToPrewarm;

    void Awake()
    {
      var t = new long[MegabytesToPrewarm * 1024 * 1024 / 8];
      t[0] = 86;
      t[t.Length - 1] = 35;
      t = null;
      GC.Collect();
    }
  }
}
