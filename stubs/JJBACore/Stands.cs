// Replacement for the core plugin's stands (JJBAMod.Modules.Stands): the stand user with its gauge,
// hitbox and actions, the tracker, stand skills, the cutscene base and its camera track.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JJBAMod.Modules.Stands
{
    /// <summary>
    /// Gives a body a stand. StandUser builds a separate stand object in Awake, with a single-box
    /// HitBoxGroup named "Stand", and keeps it at the body's offset on every physics step while no
    /// action runs. During an action it places the stand reach metres along a direction, or just
    /// short of a target's feet facing it, and returns it to idle when the time runs out. The gauge
    /// starts full, UseStand clamps it at zero, and StandSkillDef reports ready only while the
    /// body's StandUser can pay standCost. StandTracker returns the nearest living body of another
    /// team within range. The cut-in and the zoom camera here only log; the zoom component also
    /// removes itself when its time is up. StandCutscene plays its segments at 30 frames a second
    /// and sends an authority machine back to main once their total frames have passed.
    /// </summary>
    [Serializable]
    public class StandDefinition
    {
        public string standNameToken;
        public Color color = Color.white;
        public GameObject standModelPrefab;
        public float modelScale = 1f;
        public float actionModelScale = 1f;
        public Vector3 standOffset;
        public float standoffFromTarget = 1f;
        public Vector3 hitboxCenter;
        public Vector3 hitboxSize = Vector3.one;
        public float maxGauge = 100f;
    }

    public static class Stands
    {
        public static StandUser AddStandUser(GameObject bodyPrefab, string bodyName, StandDefinition definition)
        {
            var user = bodyPrefab.AddComponent<StandUser>();
            user.definition = definition;
            Log.Info($"{bodyName} is a stand user: {RoR2.Language.GetString(definition.standNameToken)}, gauge {definition.maxGauge}");
            return user;
        }
    }

    /// <summary>
    /// The stand beside its user: it waits at the offset, is sent out for actions (along a
    /// direction, or at a target), strikes through its own hitbox and spends the gauge.
    /// </summary>
    public class StandUser : MonoBehaviour
    {
        public StandDefinition definition;
        public float gauge;

        public GameObject StandObject { get; private set; }
        public HitBoxGroup hitBoxGroup { get; private set; }
        public Vector3 ActionPoint => StandObject.transform.position;

        private CharacterBody body;
        private Transform model;
        private float actionLeft;
        private HurtBox actionTarget;
        private Vector3 actionDirection;
        private float actionReach;
        private readonly List<GameObject> afterimages = new List<GameObject>();

        private string StandName => RoR2.Language.GetString(definition.standNameToken);

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            gauge = definition.maxGauge;
            StandObject = new GameObject(StandName);
            if (definition.standModelPrefab)
            {
                model = Object.Instantiate(definition.standModelPrefab, StandObject.transform, false).transform;
                model.localScale = Vector3.one * definition.modelScale;
            }
            var hitBox = new GameObject("StandHitbox");
            hitBox.transform.SetParent(StandObject.transform, false);
            hitBox.transform.localPosition = definition.hitboxCenter;
            hitBox.transform.localScale = definition.hitboxSize;
            hitBoxGroup = StandObject.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = "Stand";
            hitBoxGroup.hitBoxes = new[] { hitBox.AddComponent<HitBox>() };
            Idle();
        }

        private void OnDestroy()
        {
            ClearAfterimages();
            if (StandObject)
                Destroy(StandObject);
        }

        public bool CanUseStand(float cost) => gauge >= cost;

        public void UseStand(float cost)
        {
            gauge = Mathf.Max(0f, gauge - cost);
            Debug.Log($"{StandName} gauge -{cost:0.##}: {gauge:0.##}/{definition.maxGauge:0.##}");
        }

        /// <summary>Sends the stand out along the direction, reach metres from its user, for the duration.</summary>
        public void BeginAction(Vector3 direction, float reach, float duration)
        {
            actionTarget = null;
            actionLeft = duration;
            actionDirection = direction.normalized;
            actionReach = reach;
            SetActionScale();
            FollowDirection();
            Debug.Log($"{StandName} acts at {StandObject.transform.position} facing {actionDirection} for {duration:0.##} s");
        }

        /// <summary>Sends the stand to stand off the target, facing it, for the duration.</summary>
        public void BeginTargetedAction(HurtBox target, float duration, float delay)
        {
            actionTarget = target;
            actionLeft = duration;
            SetActionScale();
            FollowTarget();
            Debug.Log($"{StandName} goes for {target.healthComponent.name} at {StandObject.transform.position} for {duration:0.##} s");
        }

        public void EndAction()
        {
            actionLeft = 0f;
            actionTarget = null;
            Idle();
        }

        public void PlayStandAnimation(string animationName, float crossfade)
        {
            var animator = model ? model.GetComponent<Animator>() : null;
            if (animator)
                animator.CrossFadeInFixedTime(animationName, crossfade);
            Debug.Log($"{StandName} animation {animationName}");
        }

        /// <summary>Copies of the stand trailing behind it while the move lasts.</summary>
        public void ShowAfterimages(string animationName, float duration, int count, params string[] poses)
        {
            for (int i = 0; i < count; i++)
            {
                var copy = new GameObject($"{StandName} afterimage {i + 1} ({poses[i % poses.Length]})");
                copy.transform.position = StandObject.transform.position - StandObject.transform.forward * (0.4f * (i + 1));
                copy.transform.rotation = StandObject.transform.rotation;
                afterimages.Add(copy);
                Destroy(copy, duration);
            }
            Debug.Log($"{StandName} shows {count} afterimages ({animationName}) for {duration:0.##} s");
        }

        public void ClearAfterimages()
        {
            foreach (var copy in afterimages)
                if (copy)
                    Destroy(copy);
            afterimages.Clear();
        }

        private void FixedUpdate()
        {
            if (actionLeft <= 0f)
            {
                Idle();
                return;
            }
            if (actionTarget)
                FollowTarget();
            else
                FollowDirection();
            actionLeft -= Time.fixedDeltaTime;
            if (actionLeft <= 0f)
                EndAction();
        }

        /// <summary>The stand keeps ahead of its user along the action's direction.</summary>
        private void FollowDirection()
        {
            StandObject.transform.position = transform.position + actionDirection * actionReach;
            StandObject.transform.rotation = Util.QuaternionSafeLookRotation(actionDirection);
        }

        private void FollowTarget()
        {
            var targetBody = actionTarget.healthComponent.body;
            var toTarget = targetBody.footPosition - transform.position;
            toTarget.y = 0f;
            var direction = toTarget.sqrMagnitude > 1e-4f ? toTarget.normalized : transform.forward;
            StandObject.transform.position = targetBody.footPosition - direction * (definition.standoffFromTarget + targetBody.radius);
            StandObject.transform.rotation = Quaternion.LookRotation(direction);
        }

        private void SetActionScale()
        {
            if (model)
                model.localScale = Vector3.one * definition.modelScale * definition.actionModelScale;
        }

        private void Idle()
        {
            StandObject.transform.position = transform.TransformPoint(definition.standOffset);
            StandObject.transform.rotation = transform.rotation;
            if (model)
                model.localScale = Vector3.one * definition.modelScale;
        }
    }

    /// <summary>Finds the nearest living enemy within reach of its body.</summary>
    public class StandTracker : MonoBehaviour
    {
        public float maxTrackingDistance = 20f;

        public static StandTracker Of(GameObject bodyObject) => bodyObject ? bodyObject.GetComponent<StandTracker>() : null;

        public HurtBox GetTrackingTarget()
        {
            var body = GetComponent<CharacterBody>();
            var team = body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            HurtBox best = null;
            float bestDistance = maxTrackingDistance;
            foreach (var other in CharacterBody.readOnlyInstancesList)
            {
                if (other == body || !other.healthComponent || !other.healthComponent.alive || !other.mainHurtBox)
                    continue;
                if (other.teamComponent && other.teamComponent.teamIndex == team)
                    continue;
                float distance = Vector3.Distance(other.mainHurtBox.transform.position, body.corePosition);
                if (distance <= bestDistance)
                {
                    bestDistance = distance;
                    best = other.mainHurtBox;
                }
            }
            return best;
        }
    }

    /// <summary>A skill that spends the stand gauge: ready only while the gauge can pay for it.</summary>
    public class StandSkillDef : SkillDef
    {
        public float standCost;

        public override bool IsReady(GenericSkill skillSlot)
        {
            var user = skillSlot.GetComponent<StandUser>();
            return base.IsReady(skillSlot) && user && user.CanUseStand(standCost);
        }
    }

    public static class StandCutIn
    {
        public static void Show(CharacterBody body, Texture texture, float duration) =>
            Debug.Log($"cut-in {(texture ? texture.name : "none")} for {body.name}, {duration:0.##} s");
    }

    /// <summary>The camera pulled in on the body along a direction for a while.</summary>
    public class StandZoomCamera : MonoBehaviour
    {
        private float left;

        public static StandZoomCamera Begin(CharacterBody body, Vector3 direction, float zoom, float duration)
        {
            var camera = body.gameObject.AddComponent<StandZoomCamera>();
            camera.left = duration;
            Debug.Log($"camera zooms {zoom:0.##} on {body.name} along {direction} for {duration:0.##} s");
            return camera;
        }

        public void End()
        {
            Debug.Log("camera zoom ends");
            Destroy(this);
        }

        private void FixedUpdate()
        {
            left -= Time.fixedDeltaTime;
            if (left <= 0f)
                End();
        }
    }

    public static class StandCinematic
    {
        /// <summary>Camera keys by segment: each line of the track is "segment frame x,y,z".</summary>
        public class Track
        {
            public readonly Dictionary<string, List<(int frame, Vector3 position)>> segments =
                new Dictionary<string, List<(int, Vector3)>>();
        }

        public static Track LoadTrack(TextAsset asset)
        {
            if (!asset)
                return null;
            var track = new Track();
            foreach (var line in asset.text.Split('\n'))
            {
                var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3)
                    continue;
                var xyz = parts[2].Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                if (!track.segments.TryGetValue(parts[0], out var keys))
                    track.segments[parts[0]] = keys = new List<(int, Vector3)>();
                keys.Add((int.Parse(parts[1], CultureInfo.InvariantCulture), new Vector3(xyz[0], xyz[1], xyz[2])));
            }
            return track;
        }
    }

    /// <summary>
    /// A cutscene on the user's body machine: its segments play one after another at 30 frames a
    /// second, each with the user's and the stand's animation, a sound and a camera-track segment.
    /// </summary>
    public abstract class StandCutscene : BaseState
    {
        public class Segment
        {
            public string userState;
            public string standState;
            public string cameraSegment;
            public string sound;
            public int frames;
        }

        protected abstract Segment[] Segments { get; }
        protected abstract StandCinematic.Track Track { get; }
        protected abstract string TitleToken { get; }
        protected abstract Color TitleColor { get; }
        protected abstract Color TintColor { get; }

        protected float Duration => Segments.Sum(s => s.frames) / 30f;

        protected StandUser standUser;
        protected Vector3 forward;
        private int segmentIndex = -1;
        private float segmentStart;
        private bool ended;

        public override void OnEnter()
        {
            base.OnEnter();
            standUser = GetComponent<StandUser>();
            forward = characterDirection ? characterDirection.forward : transform.forward;
            Debug.Log($"cutscene {RoR2.Language.GetString(TitleToken)} ({Duration:0.##} s)");
            OnCutsceneStart();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            while (segmentIndex + 1 < Segments.Length && fixedAge >= segmentStart)
                StartSegment(Segments[++segmentIndex]);
            OnCutsceneUpdate(fixedAge);
            if (!ended && fixedAge >= Duration)
            {
                ended = true;
                OnCutsceneEnd();
                if (isAuthority)
                    outer.SetNextStateToMain();
            }
        }

        private void StartSegment(Segment segment)
        {
            segmentStart += segment.frames / 30f;
            PlayAnimation("FullBody, Override", segment.userState, "Cutscene.playbackRate", segment.frames / 30f);
            if (standUser)
                standUser.PlayStandAnimation(segment.standState ?? segment.userState, 0f);
            Util.PlaySound(segment.sound, gameObject);
            if (segment.cameraSegment != null && Track != null && Track.segments.TryGetValue(segment.cameraSegment, out var keys))
                Debug.Log($"camera track segment {segment.cameraSegment}: {keys.Count} keys");
        }

        public override void OnExit()
        {
            OnCutsceneExit();
            base.OnExit();
        }

        protected virtual void OnCutsceneStart()
        {
        }

        protected virtual void OnCutsceneUpdate(float time)
        {
        }

        protected virtual void OnCutsceneEnd()
        {
        }

        protected virtual void OnCutsceneExit()
        {
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
