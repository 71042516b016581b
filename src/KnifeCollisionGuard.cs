using UnityEngine;

namespace JJBAMod.Survivors.Diego
{
    /// <summary>
    /// Keeps the knife's collision detection valid for its rigidbody: kinematic bodies can't use
    /// ContinuousDynamic, so while something holds the knife kinematic (another owner's stop
    /// freezing it through FrozenProjectile) it is switched to speculative, and back to continuous
    /// dynamic once the knife flies again.
    /// </summary>
    public class KnifeCollisionGuard : MonoBehaviour
    {
        private Rigidbody body;

        private void Awake()
        {
            body = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            if (!body)
                return;

            var mode = body.isKinematic ? CollisionDetectionMode.ContinuousSpeculative : CollisionDetectionMode.ContinuousDynamic;
            if (body.collisionDetectionMode != mode)
                body.collisionDetectionMode = mode;
        }
    }
}
