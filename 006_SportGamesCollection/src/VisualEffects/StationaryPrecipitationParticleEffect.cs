/*
 * After each frame's movement, keeps a world-aligned particle system ahead of a rigidbody and
 * gives its particles the opposite of the body's velocity, so precipitation appears to stream past
 * the moving body. ExecuteInEditMode makes this run in the editor too.
 */
using UnityEngine;

namespace SportGamesCollection.VisualEffects
{
	[ExecuteInEditMode]
	public class StationaryPrecipitationParticleEffect : MonoBehaviour
	{
		#region Fields

		public ParticleSystem Particles;
		public Rigidbody MovingBody;

		public Vector3 FixedVelocity;
		public Vector3 TestVelocity;

		public float VelocityFactor = 1;
		public float AheadPositioningFactor = 1;

		#endregion

		#region Instance methods

		private void LateUpdate()
		{
			var velocity = TestVelocity + MovingBody.velocity;
			Particles.transform.rotation = Quaternion.identity;
			// For example, a velocity of (0,0,20) with a factor of 0.5 places the emitter 10 units
			// ahead along z.
			Particles.transform.position = MovingBody.transform.position + velocity * AheadPositioningFactor;

			var localVelocity = Particles.transform.InverseTransformVector(velocity * VelocityFactor + FixedVelocity);
			var velocityOverLifetime = Particles.velocityOverLifetime;
			velocityOverLifetime.x = new ParticleSystem.MinMaxCurve(-localVelocity.x);
			velocityOverLifetime.y = new ParticleSystem.MinMaxCurve(-localVelocity.y);
			velocityOverLifetime.z = new ParticleSystem.MinMaxCurve(-localVelocity.z);
		}

		#endregion
	}
}
