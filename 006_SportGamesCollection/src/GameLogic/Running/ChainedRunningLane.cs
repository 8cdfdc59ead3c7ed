/*
 * Joins lanes end to end so that one distance s runs through them in array order. A lookup finds
 * the segment whose range holds s and passes on s minus that segment's start. Lengths are
 * recomputed on each call.
 */
namespace SportGamesCollection.GameLogic.Running
{
  public class ChainedRunningLane : RunningLane
  {
    public RunningLane[] Segments;

    private float[] AllSegmentLengths
    {
      get
      {
        float[] collector = new float[Segments.Length];

        for (int i = 0; i < Segments.Length; ++i)
          collector[i] = Segments[i].Length;

        return collector;
      }
    }

    private float[] PrefixSumSegmentLengths
    {
      get
      {
        var segmentLengths = AllSegmentLengths;
        float[] sum = new float[segmentLengths.Length];

        // sum[i] is where segment i starts: lengths 5, 10 and 3 give 0, 5 and 15.
        for (int i = 1; i < Segments.Length; ++i)
          sum[i] = sum[i - 1] + segmentLengths[i - 1];

        return sum;
      }
    }

    public override float Length
    {
      get
      {
        var allSegmentLengths = AllSegmentLengths;
        float sum = 0;

        for (int i = 0; i < Segments.Length; ++i)
          sum += allSegmentLengths[i];

        return sum;
      }
    }

    private int FindSegmentIndex(float s)
    {
      var prefixSumed = PrefixSumSegmentLengths;
      
      // With those starts, s = 7 picks segment 1 at local distance 2; s past the last start goes
      // to the last segment, and negative s goes to segment 0.
      for (int i = 1; i < prefixSumed.Length; ++i)
        if (prefixSumed[i] > s)
          return i-1;

      return prefixSumed.Length - 1;
    }

    public override UnityEngine.Vector3 LookupDirection(float s)
    {
      int index = FindSegmentIndex(s);

      return Segments[index].LookupDirection(s- PrefixSumSegmentLengths[index]);
    }

    public override UnityEngine.Vector3 LookupPosition(float s)
    {
      int index = FindSegmentIndex(s);

      return Segments[index].LookupPosition(s - PrefixSumSegmentLengths[index]);
    }

    protected override void OnDrawGizmos()
    {
    }
  }
}
