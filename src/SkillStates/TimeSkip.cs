/*
 * Performs a blink strike. Entering starts a short time stop unless one is running, and the
 * authority teleports the body either past the tracked target, facing back at it, or 14 units
 * along the flattened aim. The stand then acts toward the target or forward. One stunning overlap
 * hit fires partway through the attack-speed-scaled duration.
 */
using EntityStates;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Diego.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Diego.SkillStates
{
    public class TimeSkip : BaseSkillState
    {
        public static float baseDuration = .65f;
        public static float hitPercentTime = .45f;
        private float duration;
        private bool hit;
        private StandUser standUser;
        private HurtBox target;

        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 1.3, the state lasts .5 s and the hit lands at .225 s.
            duration = baseDuration / attackSpeedStat;
            standUser = GetComponent<StandUser>();
            var tracker = StandTracker.Of(gameObject);
            target = tracker ? tracker.GetTrackingTarget() : null;
            Util.PlaySound("Play_JJBA_TimeStop", gameObject);
            var stop = GetComponent<TimeStop>();
            // A time stop that is already running is neither restarted nor extended.
            if (stop && !stop.Running)
                stop.Begin(.6f);
            PlayAnimation("Gesture, Override", "Blink", "ThrowBomb.playbackRate", duration);

            if (isAuthority)
            {
                // Come around the target rather than through its existing hull.
                Vector3 destination;
                if (target && target.healthComponent)
                {
                    var toTarget = target.transform.position - characterBody.footPosition;
                    toTarget.y = 0f;
                    // Under .1 units of horizontal offset the direction is unreliable, so the
                    // current facing is used instead.
                    var directionToTarget = toTarget.sqrMagnitude > .01f ? toTarget.normalized : characterDirection.forward;
                    var targetBodyRadius = target.healthComponent.body ? target.healthComponent.body.radius : 1f;
                    // The body lands radius + 2 units past the target on the far side, with radius
                    // 1 when there is no body. Standing at the origin with the target at (10, 0,
                    // 0) and radius 1, the destination is (13, 0, 0) and the body turns to face
                    // -x.
                    destination = (target.healthComponent.body ? target.healthComponent.body.footPosition : target.transform.position) + directionToTarget * (targetBodyRadius + 2f);
                    if (characterDirection)
                        characterDirection.forward = -directionToTarget;
                }
                else
                {
                    var horizontal = GetAimRay().direction;
                    horizontal.y = 0f;
                    // Aiming straight up or down flattens to a zero vector, which normalizes to
                    // zero and leaves the destination at the current feet.
                    destination = characterBody.footPosition + horizontal.normalized * 14f;
                }

                TeleportHelper.TeleportBody(characterBody, destination);
            }

            if (standUser)
            {
                standUser.UseStand(20f);
                if (target)
                    standUser.BeginTargetedAction(target, duration, .1f);
                else
                    standUser.BeginAction(characterDirection.forward, 1.5f, duration);
                standUser.PlayStandAnimation("Punch3", .05f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The hit fires once; the shout plays on every peer, but the attack itself runs only
            // on the authority.
            if (!hit && fixedAge >= duration * hitPercentTime)
            {
                hit = true;
                Util.PlaySound(DiegoSounds.PunchShout(2), gameObject);
                // The force follows the facing set by the teleport, so a target struck from its
                // far side is pushed back toward where the user started.
                if (isAuthority && standUser && standUser.hitBoxGroup)
                    new OverlapAttack
                    {
                        attacker = gameObject,
                        inflictor = gameObject,
                        teamIndex = GetTeam(),
                        damage = DiegoStaticValues.timeSkipDamageCoefficient * damageStat,
                        procCoefficient = 1f,
                        hitEffectPrefab = SharedEffects.punchHitImpactEffect,
                        forceVector = characterDirection.forward * 2500f,
                        hitBoxGroup = standUser.hitBoxGroup,
                        isCrit = RollCrit(),
                        damageType = DamageTypeCombo.GenericSpecial | DamageType.Stun1s,
                        impactSound = DiegoAssets.standPunchHitSoundEvents[2].index
                    }.Fire();
            }

            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
