// Stand-in for UnityEngine.RectOffset (the Unity engine cannot be had here): the members this project calls.
using System;

namespace UnityEngine {
    // Edge offsets of a rectangle (IMGUI margins and paddings).
    [Serializable]
    public class RectOffset {
        public RectOffset() {
        }

        public RectOffset(int left, int right, int top, int bottom) {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}
