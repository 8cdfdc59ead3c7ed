/*
 * Checks the 2D and 3D segment and ray helpers, which project a point onto the shape, clamp that
 * projection to the shape's ends and measure the distance to it. It also checks the side test and
 * the normal helpers, then round-trips slope blend parameters through a packed int and a Color32
 * to show how each field is quantised.
 */
using UnityEngine;
using VALTERO.Math;
using VALTERO.SlopeBasedBlending;
using Xunit;

namespace Tests.Libraries
{
    // 014 segment and ray math, 018 slope blending bit packing.
    public class MathTests
    {
        [Fact]
        public void LineSegment2DProjectsOntoTheSegmentAndClampsAtItsEnds()
        {
            // The segment runs along +x from the origin to (4,0); (2,3) drops straight down to
            // (2,0), 3 away, so the squared distance is 9.
            Vector2 a = new Vector2(0f, 0f), b = new Vector2(4f, 0f);
            Assert.Equal(new Vector2(2f, 0f), LineSegment2D.NearestPointOnLineSegment(a, b, new Vector2(2f, 3f)));
            Assert.Equal(9f, LineSegment2D.DistanceToLineSegmentSquared(a, b, new Vector2(2f, 3f)));
            // (7,4) lies past b, so it clamps to b and the distance is sqrt(3*3 + 4*4) = 5; (-1,1)
            // lies before a and clamps to a.
            Assert.Equal(b, LineSegment2D.NearestPointOnLineSegment(a, b, new Vector2(7f, 4f)));
            Assert.Equal(5f, LineSegment2D.DistanceToLineSegment(a, b, new Vector2(7f, 4f)));
            Assert.Equal(a, LineSegment2D.NearestPointOnLineSegment(a, b, new Vector2(-1f, 1f)));
            // Going from a to b along +x, the right side is negative y; a point on the line
            // itself, even past the end, does not count.
            Assert.True(LineSegment2D.IsOnRightSide(a, b, new Vector2(2f, -1f)));
            Assert.False(LineSegment2D.IsOnRightSide(a, b, new Vector2(2f, 1f)));
            Assert.False(LineSegment2D.IsOnRightSide(a, b, new Vector2(9f, 0f)));
        }

        [Fact]
        public void LineSegment3DProjectsOntoTheSegmentAndClampsAtItsEnds()
        {
            // (1,0,3) is 1 past b on z and 1 off in x, so it clamps to b with squared distance 1 +
            // 1 = 2; (0,3,1) projects inside to (0,0,1), 3 away.
            Vector3 a = Vector3.zero, b = new Vector3(0f, 0f, 2f);
            Assert.Equal(b, LineSegment3D.NearestPointOnLineSegment(a, b, new Vector3(1f, 0f, 3f)));
            Assert.Equal(2f, LineSegment3D.DistanceToLineSegmentSquared(a, b, new Vector3(1f, 0f, 3f)));
            Assert.Equal(new Vector3(0f, 0f, 1f), LineSegment3D.NearestPointOnLineSegment(a, b, new Vector3(0f, 3f, 1f)));
            Assert.Equal(3f, LineSegment3D.DistanceToLineSegment(a, b, new Vector3(0f, 3f, 1f)));
        }

        [Fact]
        public void Ray2DHasNoEndButStartsAtItsOrigin()
        {
            Vector2 a = new Vector2(1f, 1f), d = new Vector2(2f, 0f);
            // The direction (2,0) is not a length limit: (6,2) projects to (6,1), well past origin
            // + direction. Only points behind the origin clamp to it, as (-2,5) does with 3*3 +
            // 4*4 = 25.
            Assert.Equal(new Vector2(6f, 1f), Ray2D.NearestPointOnRay(a, d, new Vector2(6f, 2f)));
            Assert.Equal(1f, Ray2D.DistanceToRay(a, d, new Vector2(6f, 2f)));
            Assert.Equal(a, Ray2D.NearestPointOnRay(a, d, new Vector2(-2f, 5f)));
            Assert.Equal(25f, Ray2D.DistanceToRaySquared(a, d, new Vector2(-2f, 5f)));
            // (-5,0) lies behind the origin yet still counts as right, so the side test uses the
            // whole line and not the ray.
            Assert.True(Ray2D.IsOnRightSide(a, d, new Vector2(-5f, 0f)));
            Assert.False(Ray2D.IsOnRightSide(a, d, new Vector2(5f, 3f)));
            // The normals keep the direction's length: (2,0) turns to (0,-2) on the right and to
            // (0,2) on the left.
            Assert.Equal(new Vector2(0f, -2f), Vector2DUtil.RightHandSideNormal(d));
            Assert.Equal(new Vector2(0f, 2f), Vector2DUtil.LeftHandSideNormal(d));
        }

        [Fact]
        public void SlopeBlendParametersSurviveAVertexColourRoundTrip()
        {
            var packer = new SlopeBasedColorBitsPackerForDefaultShader();
            // Vertical layer 31 fills the top bits, so the packed int is negative.
            int packed = packer.PackTextureIndices(31, 5, 1f, 1f, 1f);
            Assert.True(packed < 0);
            // Pack and Unpack carry all 32 bits through the four colour bytes, so even a negative
            // int comes back unchanged.
            Color32 colour = SlopeBasedColorBitsPacker.Pack(packed);
            Assert.Equal(packed, SlopeBasedColorBitsPacker.Unpack(colour));

            var bp = default(BlendParameters);
            packer.UnpackTextureIndices(SlopeBasedColorBitsPacker.Unpack(colour), out bp.VerticalLayer,
                out bp.HorizontalLayer, out bp.SlopeThreshold, out bp.UVScale, out bp.FoliageDensity);
            Assert.Equal(31, bp.VerticalLayer);
            Assert.Equal(5, bp.HorizontalLayer);
            Assert.Equal(1f, bp.SlopeThreshold);
            // UV scale is stored in 63 steps over 0 to 2. The value 1 falls at step 31.5 and comes
            // back as step 31, which gives 31/63*2, just under 1.
            Assert.Equal(31f / 63f * 2f, bp.UVScale);
            Assert.Equal(1f, bp.FoliageDensity);

            // Fields are quantised and layers beyond 5 bits wrap, without spilling into each other.
            packer.UnpackTextureIndices(packer.PackTextureIndices(33, 0, 0.5f, 2f, 0.4f), out bp.VerticalLayer,
                out bp.HorizontalLayer, out bp.SlopeThreshold, out bp.UVScale, out bp.FoliageDensity);
            // 33 keeps only its low 5 bits and becomes 1. A threshold of 0.5 falls at step 31.5 of
            // 63 and returns as 31/63, a UV scale of 2 is the top step, and a density of 0.4 is
            // exactly 6 of 15 steps.
            Assert.Equal(1, bp.VerticalLayer);
            Assert.Equal(0, bp.HorizontalLayer);
            Assert.Equal(31f / 63f, bp.SlopeThreshold);
            Assert.Equal(2f, bp.UVScale);
            Assert.Equal(6f / 15f, bp.FoliageDensity);
        }
    }
}
