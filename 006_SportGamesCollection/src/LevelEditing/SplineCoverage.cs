/*
 * Gives a spline-positioned object a span that ends at its own spline position and starts
 * AdditionalCoverageBehind earlier.
 */
using UnityEngine;

namespace SportGamesCollection.LevelEditing
{
  [RequireComponent(typeof(ISplinePositionableObject))]
  public class SplineCoverage : MonoBehaviour, ISplineSpanningObject
  {
    public float AdditionalCoverageBehind;

    private ISplinePositionableObject positional;

    void Awake()
    {
      positional = GetComponent<ISplinePositionableObject>();
    }

    public float SplinePositionStart
    {
      get { return positional.SplinePosition - AdditionalCoverageBehind; }
      // Start is kept as a gap: position 50 and start 42 store 8. Setting the end does nothing.
      set { AdditionalCoverageBehind = positional.SplinePosition - value; }
    }

    public float SplinePositionEnd
    {
      get { return positional.SplinePosition; }
      set { }
    }

    private void OnValidate()
    {
      positional = GetComponent<ISplinePositionableObject>();
    }
  }
}
