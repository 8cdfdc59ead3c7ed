// Stand-in for UnityEngine.Assertions (the Unity engine cannot be had here): the game names the
// namespace and calls none of its checks, so it holds only AssertionException.
using System;

namespace UnityEngine.Assertions {
    public class AssertionException : Exception {
    }
}
