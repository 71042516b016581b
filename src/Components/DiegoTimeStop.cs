using RoR2;
using RoR2.Projectile;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;

namespace JJBAMod.Survivors.Diego.Components
{
    /// <summary>
    /// A time stop: a client-side color grade that drains color out of
    /// everything, and on the server a real freeze of characters and
    /// projectiles in place. The owner's team is exempt.
    /// </summary>
    public class TimeStop : MonoBehaviour
    {
        private static int activeStops;
        public static readonly HashSet<TeamIndex> movingTeams = new HashSet<TeamIndex>();
        public static bool Active => activeStops > 0;
    
        private static PostProcessVolume volume;
        private static ColorGrading colorGrading;

        private CharacterBody body;
        private float remaining;
        private TeamIndex team;
        private readonly List<FrozenProjectile> frozenProjectiles = new List<FrozenProjectile>();
        private readonly HashSet<CharacterBody> caught = new HashSet<CharacterBody>();
        private float age;
        private float refreezeTimer;

        public bool Running => remaining > 0f;

        /// <summary>How long after the start the color grade waits before fading in.</summary>
        public float gradingDelay = 0f;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        public void Begin(float duration)
        {
            if (Running)
            {
                // A recast while running only extends the stop and never shortens it. It does not
                // count as a second stop in activeStops. An extension catches the bodies again, so
                // those already frozen hang for the new length too.
                if (duration > remaining && NetworkServer.active)
                {
                    caught.Clear();
                    FreezeEverything(duration);
                }
                remaining = Mathf.Max(remaining, duration);
                return;
            }

            remaining = duration;
            age = 0f;
            gradingDelay = 0f;
            team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
            // The counter and the team set are static and shared by every owner. Global state such
            // as TimeStop.Active, and the clearing of movingTeams, waits until the last stop ends.
            activeStops++;
            movingTeams.Add(team);
            CreateGrading();

            if (NetworkServer.active)
            {
                FreezeEverything(duration);
            }
        }

        private void FreezeEverything(float duration)
        {
            foreach (CharacterBody target in CharacterBody.readOnlyInstancesList)
            {
                // The caught set keeps a body from being interrupted again on every refreeze. It
                // is cleared in End and when a recast extends the stop.
                if (!target || !target.healthComponent || !target.healthComponent.alive || caught.Contains(target))
                {
                    continue;
                }
                // Our side, and the owner, are never frozen.
                if (target.teamComponent && target.teamComponent.teamIndex == team)
                {
                    continue;
                }

                EntityStateMachine stateMachine = EntityStateMachine.FindByCustomName(target.gameObject, "Body");
                SetStateOnHurt stateOnHurt = target.GetComponent<SetStateOnHurt>();
                if (stateOnHurt && stateOnHurt.targetStateMachine)
                {
                    stateMachine = stateOnHurt.targetStateMachine;
                }
                // Only a machine that would accept a Death-priority interrupt is frozen. A body
                // already in a state at that priority or above, such as dying, is skipped.
                if (!stateMachine || !stateMachine.CanInterruptState(EntityStates.InterruptPriority.Death))
                {
                    continue;
                }

                // Bosses keep only half the hang.
                float hang = target.isChampion ? duration * 0.5f : duration;
                stateMachine.SetInterruptState(new TimeStoppedState { duration = hang }, EntityStates.InterruptPriority.Death);
                caught.Add(target);

                // Idle the other machines too, so nothing acts while suspended.
                if (stateOnHurt && stateOnHurt.idleStateMachine != null)
                {
                    foreach (EntityStateMachine idle in stateOnHurt.idleStateMachine)
                    {
                        if (idle)
                        {
                            idle.SetNextState(new EntityStates.Idle());
                        }
                    }
                }
            }

            // Enemy projectiles only - our own stay live.
            foreach (ProjectileController projectile in InstanceTracker.GetInstancesList<ProjectileController>())
            {
                TeamFilter filter = projectile ? projectile.GetComponent<TeamFilter>() : null;
                // The FrozenProjectile check keeps a projectile from being frozen twice when
                // another stop already holds it.
                if (filter && filter.teamIndex != team && !projectile.GetComponent<FrozenProjectile>())
                {
                    frozenProjectiles.Add(projectile.gameObject.AddComponent<FrozenProjectile>());
                }
            }
        }

        private void End()
        {
            caught.Clear();
            // The floor at zero keeps extra End calls from pushing the counter negative.
            activeStops = Mathf.Max(0, activeStops - 1);
            if (activeStops == 0)
            {
                movingTeams.Clear();
            }

            foreach (FrozenProjectile projectile in frozenProjectiles)
            {
                if (projectile)
                {
                    projectile.Release();
                }
            }
            frozenProjectiles.Clear();

            Util.PlaySound("Play_JJBA_TimeResume", gameObject);
            Util.PlaySound("Play_Diego_TimeResume", gameObject);
        }

        private void Update()
        {
            if (!Running)
            {
                return;
            }

            age += Time.deltaTime;
            remaining -= Time.deltaTime;

            // Re-pin for the rest of the hang: the interrupted state drops
            // between ticks, and knockback or regen spawn bodies afterwards.
            refreezeTimer -= Time.deltaTime;
            // The 0.25 s refreeze stops once less than 0.3 s remains. Late catches would otherwise
            // hang past the end for at least a tick.
            if (NetworkServer.active && refreezeTimer <= 0f && remaining > 0.3f)
            {
                refreezeTimer = 0.25f;
                // Passing the time that remains, not the full duration, makes bodies caught late
                // still release together with the others.
                FreezeEverything(remaining);
            }
            UpdateGrading();

            if (remaining <= 0f)
            {
                remaining = 0f;
                if (volume)
                {
                    volume.weight = 0f;
                }
                End();
            }
        }

        private void OnDestroy()
        {
            // The owner died or despawned mid-hang.
            if (Running)
            {
                remaining = 0f;
                End();
            }

            // Camera color grades stay live until something turns them off.
            if (volume && !Active)
            {
                volume.weight = 0f;
            }
        }

        private void CreateGrading()
        {
            // The volume is static and made once, then reused by every stop after that. It
            // survives scene loads.
            if (volume)
            {
                return;
            }

            GameObject gradingObject = new GameObject("TheWorldTimeStopGrading");
            Object.DontDestroyOnLoad(gradingObject);
            gradingObject.layer = LayerIndex.postProcess.intVal;

            volume = gradingObject.AddComponent<PostProcessVolume>();
            volume.isGlobal = true;
            // Priority 200 lets this grade win over the game's own global volumes while it has
            // weight.
            volume.priority = 200f;
            volume.weight = 0f;

            // A grey, high-contrast world.
            PostProcessProfile profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            colorGrading = profile.AddSettings<ColorGrading>();
            colorGrading.enabled.Override(true);
            colorGrading.saturation.Override(-100f);
            colorGrading.contrast.Override(25f);
            colorGrading.hueShift.Override(0f);
            volume.sharedProfile = profile;
        }

        /// <summary>
        /// Fades the grade in and out with the hang, with a short
        /// hue-rotated, bright flash at its start.
        /// </summary>
        private void UpdateGrading()
        {
            if (!volume)
            {
                return;
            }

            float held = age - gradingDelay;
            // Release eases to nothing instead of cutting, whether it came
            // from the timer running out or a recast.
            volume.weight = Mathf.Clamp01(held / 0.15f) * Mathf.Clamp01(remaining / 0.4f);

            // For the first moment the world flashes inverted and bright.
            bool rolling = held < 0.3f;

            colorGrading.hueShift.Override(rolling ? 180f : 0f);
            colorGrading.saturation.Override(rolling ? 40f : -100f);
            colorGrading.postExposure.Override(rolling ? 0.5f : -0.2f);
        }
    }

    /// <summary>
    /// What a victim's machine holds for the duration: the animator is paused
    /// and all motion is held at zero, then restored on exit.
    /// </summary>
    public class TimeStoppedState : EntityStates.BaseState
    {
        public float duration = 3f;
        private Animator animator;
        private float animatorSpeed = 1f;
        private Vector3 storedVelocity;

        public override void OnEnter()
        {
            base.OnEnter();
            animator = GetModelAnimator();
            if (animator)
            {
                animatorSpeed = animator.speed;
                animator.speed = 0f;
            }
            if (characterMotor)
            {
                storedVelocity = characterMotor.velocity;
            }
            else if (rigidbody)
            {
                storedVelocity = rigidbody.velocity;
            }
            Hold();
        }

        // Re-asserted every frame: knockback from a hit still in flight gets
        // applied after the interrupt lands.
        private void Hold()
        {
            if (characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
            }
            if (rigidbodyMotor)
            {
                rigidbodyMotor.moveVector = Vector3.zero;
            }
            if (rigidbody && !rigidbody.isKinematic)
            {
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            // Only the authority ends the state, so every peer leaves it on the same state change
            // rather than on its own clock.
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            if (animator)
            {
                animator.speed = animatorSpeed;
            }
            if (characterMotor)
            {
                // Only the motor's velocity is restored. A plain rigidbody leaves the state at
                // rest.
                characterMotor.velocity = storedVelocity;
            }
            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The duration is sent with the state so remote copies know the length too. The write
            // and read order must match.
            writer.Write(duration);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            duration = reader.ReadSingle();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // Death priority means nothing short of death can replace the frozen state while it
            // runs.
            return EntityStates.InterruptPriority.Death;
        }
    }

    /// <summary>
    /// A projectile caught in the hang: its movers and rigidbody are set aside
    /// and restored when time moves again.
    /// </summary>
    public class FrozenProjectile : MonoBehaviour
    {
        private readonly List<Behaviour> paused = new List<Behaviour>();
        private Rigidbody body;
        private Vector3 velocity;
        private bool wasKinematic;

        private void Awake()
        {
            body = GetComponent<Rigidbody>();
            if (body)
            {
                // The velocity is saved before the body is made kinematic, and Release sets it
                // back after the kinematic flag is restored.
                velocity = body.velocity;
                wasKinematic = body.isKinematic;
                body.velocity = Vector3.zero;
                body.isKinematic = true;
            }

            // Only the movers and timers that would carry it onward: simple
            // velocity, steering, targeting, impact explosion and the fuse.
            foreach (Behaviour behaviour in GetComponents<Behaviour>())
            {
                if (!behaviour.enabled)
                {
                    continue;
                }
                if (behaviour is ProjectileSimple || behaviour is ProjectileSteerTowardTarget
                    || behaviour is ProjectileImpactExplosion || behaviour is ProjectileFuse
                    || behaviour is ProjectileDirectionalTargetFinder)
                {
                    behaviour.enabled = false;
                    paused.Add(behaviour);
                }
            }
        }

        public void Release()
        {
            foreach (Behaviour behaviour in paused)
            {
                if (behaviour)
                {
                    behaviour.enabled = true;
                }
            }
            if (body)
            {
                body.isKinematic = wasKinematic;
                body.velocity = velocity;
            }
            // Only this component is removed. The projectile carries on with its movers enabled
            // again.
            Destroy(this);
        }
    }

    /// <summary>
    /// A knife during the hang: held where it stands while time is stopped,
    /// and sent on with its old velocity once time moves again. Server-side.
    /// </summary>
    public class TimeStopKnife : MonoBehaviour
    {
        private Rigidbody body;
        private ProjectileSimple simple;
        private float age;
        private bool hanging;
        private float hangStart;
        private Vector3 velocity;

        private void Awake()
        {
            body = GetComponent<Rigidbody>();
            simple = GetComponent<ProjectileSimple>();
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active)
            {
                return;
            }

            age += Time.fixedDeltaTime;
            // The age * 110 >= 1.5 test means about 0.0136 seconds of flight must pass first, so
            // the knife gets going before a running stop can catch it. Knives thrown during a stop
            // still hang.
            if (!hanging && TimeStop.Active && age * DiegoStaticValues.knifeSpeed >= DiegoStaticValues.knifeHangDistance)
            {
                hanging = true;
                hangStart = age;
                velocity = body ? body.velocity : Vector3.zero;
                if (simple)
                {
                    simple.enabled = false;
                }
                if (body)
                {
                    body.velocity = Vector3.zero;
                    // Kinematic bodies can't use ContinuousDynamic, so the body is switched to
                    // speculative before it is made kinematic. On release it is switched back
                    // after isKinematic is cleared.
                    body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
                    body.isKinematic = true;
                }
            }
            else if (hanging && !TimeStop.Active)
            {
                hanging = false;
                if (body)
                {
                    body.isKinematic = false;
                    body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                    body.velocity = velocity;
                }
                // The time spent stopped doesn't count against the knife's lifetime.
                if (simple)
                {
                    // The hang is added onto the lifetime. A knife with 5 s of lifetime that hangs
                    // for 2 s lives 7 s in total.
                    simple.lifetime += age - hangStart;
                    simple.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Pins the gun model to the hand every frame, aimed along the palm's
    /// heading.
    /// </summary>
    public class HeldGun : MonoBehaviour
    {
        public Transform hand;
        private Transform finger;

        // Local directions in the model's own frame: barrel along its longest
        // axis, grip along its second longest.
        private Vector3 barrelLocal = Vector3.forward;
        private Vector3 gripLocal = Vector3.down;

        private void Start()
        {
            if (hand)
            {
                foreach (Transform candidate in hand.GetComponentsInChildren<Transform>())
                {
                    if (candidate.name.StartsWith("中指"))
                    {
                        finger = candidate;
                        break;
                    }
                }
            }

            Bounds bounds = default;
            bool any = false;
            foreach (MeshFilter filter in GetComponentsInChildren<MeshFilter>())
            {
                if (!filter.sharedMesh)
                {
                    continue;
                }
                Bounds b = filter.sharedMesh.bounds;
                // Each mesh's bounds are brought into this transform's local frame, so meshes on
                // scaled or offset children line up before they are merged.
                Vector3 center = transform.InverseTransformPoint(filter.transform.TransformPoint(b.center));
                Vector3 size = Vector3.Scale(b.size, filter.transform.lossyScale);
                // Dividing by the root's own scale leaves the size in local units. The 1e-4 floor
                // keeps a zero-scaled root from dividing by zero.
                size = new Vector3(size.x / Mathf.Max(transform.lossyScale.x, 1e-4f),
                                   size.y / Mathf.Max(transform.lossyScale.y, 1e-4f),
                                   size.z / Mathf.Max(transform.lossyScale.z, 1e-4f));
                var part = new Bounds(center, size);
                // Encapsulating into a default Bounds would drag the origin into the box, so the
                // first part seeds the box instead.
                if (any)
                {
                    bounds.Encapsulate(part);
                }
                else
                {
                    bounds = part;
                }
                any = true;
            }

            // With no meshes, the barrel and grip stay at their forward and down defaults.
            if (!any)
            {
                return;
            }

            Vector3 boundsSize = bounds.size;
            // Picks the longest axis of the combined bounds; on a tie x wins over y and y over z.
            // A 0.2 x 0.5 x 1.4 gun gives index 2 (z).
            int longest = boundsSize.x >= boundsSize.y && boundsSize.x >= boundsSize.z ? 0 : (boundsSize.y >= boundsSize.z ? 1 : 2);
            int secondLongest = -1;
            for (int i = 0; i < 3; i++)
            {
                // The second longest is the longest of the two remaining axes. In the 0.2 x 0.5 x
                // 1.4 case that is y, so the grip runs along y.
                if (i != longest && (secondLongest < 0 || boundsSize[i] > boundsSize[secondLongest]))
                {
                    secondLongest = i;
                }
            }

            // The sign comes from which side of the root the mesh center sits on. A barrel
            // centered at z = 0.6 points to +z, and one at z = -0.6 points to -z.
            barrelLocal = Axis(longest, bounds.center[longest]);
            gripLocal = Axis(secondLongest, bounds.center[secondLongest]);
        }

        private static Vector3 Axis(int index, float side)
        {
            Vector3 v = Vector3.zero;
            v[index] = side < 0f ? -1f : 1f;
            return v;
        }

        private void LateUpdate()
        {
            if (!hand)
            {
                return;
            }

            transform.position = hand.position;

            Vector3 aim = finger ? finger.position - hand.position : hand.forward;
            // A finger sitting on the hand gives no direction, so the last rotation is kept.
            if (aim.sqrMagnitude < 1e-6f)
            {
                return;
            }

            // World down, flattened against the aim, is the grip's heading.
            Vector3 gripWorld = Vector3.ProjectOnPlane(Vector3.down, aim);
            // When the aim points straight up or down, world down has nothing left once flattened.
            // The hand's own down is used instead.
            if (gripWorld.sqrMagnitude < 1e-6f)
            {
                gripWorld = -hand.up;
            }

            Quaternion target = Quaternion.LookRotation(aim.normalized, -gripWorld.normalized);
            Quaternion model = Quaternion.LookRotation(barrelLocal, -gripLocal);
            // The target rotation is multiplied by the inverse of the model's own barrel and grip
            // frame. That lines the model's barrel up with the aim and its grip with world down,
            // whatever axes the mesh was authored on.
            transform.rotation = target * Quaternion.Inverse(model);
        }
    }
}
