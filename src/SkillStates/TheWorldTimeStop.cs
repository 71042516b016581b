/*
 * Runs the pose state that starts Diego's time stop. For 1.2 s it pins the body, shows a cut-in,
 * zooms the camera and keeps the stand posing in front. At 75% of the pose it starts the TimeStop
 * component for the configured duration. The character model's fade flag is forced on through
 * reflection and restored on exit.
 */
using System.Reflection;
using EntityStates;
using JJBAMod.Survivors.Diego.Components;
using JJBAMod.Modules.Stands;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Diego.SkillStates
{
    public class TheWorldTimeStop : BaseState
    {
        public static float poseDuration = 1.2f;
        public static float stopPercentTime = .75f;
        /// <summary>
        /// Looked up once; it is null if CharacterModel has no field of that name, in which case
        /// fade is left untouched.
        /// </summary>
        private static readonly FieldInfo disableFadeField =
            typeof(CharacterModel).GetField("disableFade",
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

        private bool stopped;
        private StandZoomCamera zoom;
        private CharacterModel characterModel;
        private bool modelFadeWasDisabled;
        private StandUser standUser;

        public override void OnEnter()
        {
            base.OnEnter();
            standUser = GetComponent<StandUser>();
            if (characterMotor)
                characterMotor.velocity = Vector3.zero;
            PlayAnimation("FullBody, Override", "TimeStopStart", "ShootGun.playbackRate", poseDuration);
            Util.PlaySound("Play_Diego_TheWorld", gameObject);
            StandCutIn.Show(characterBody, DiegoAssets.cutInTexture, 3);

            var zoomDirection = characterDirection ? characterDirection.forward : transform.forward;
            zoomDirection.y = 0f;
            zoom = StandZoomCamera.Begin(characterBody, zoomDirection, 2.01f, poseDuration + .4f);
            var modelTransform = GetModelTransform();
            characterModel = modelTransform ? modelTransform.GetComponent<CharacterModel>() : null;
            if (characterModel && disableFadeField != null)
            {
                // Saves the prior value so OnExit restores it rather than assuming false.
                modelFadeWasDisabled = (bool)disableFadeField.GetValue(characterModel);
                disableFadeField.SetValue(characterModel, true);
            }

            if (standUser)
            {
                standUser.UseStand(50f);
                standUser.BeginAction(
                    characterDirection ? characterDirection.forward : transform.forward,
                    1.2f, poseDuration);
                standUser.PlayStandAnimation("TimeStopStart", .05f);
            }

            // Server-only invincibility lasts 1.4 s, .2 s past the pose.
            if (NetworkServer.active)
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, poseDuration + .2f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && characterMotor)
                characterMotor.velocity = Vector3.zero;

            // Fires once, at 1.2 × .75 = .9 s. It isn't limited to the authority, so every peer
            // running this state starts its own TimeStop.
            if (!stopped && fixedAge >= poseDuration * stopPercentTime)
            {
                stopped = true;
                Util.PlaySound("Play_JJBA_TimeStop", gameObject);
                var stop = GetComponent<TimeStop>();
                if (stop)
                    stop.Begin(DiegoStaticValues.timeStopDuration);
            }

            if (isAuthority && fixedAge >= poseDuration)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // Ends the zoom here, since it was begun for 1.6 s, longer than the pose.
            if (zoom)
                zoom.End();
            if (characterModel && disableFadeField != null)
                disableFadeField.SetValue(characterModel, modelFadeWasDisabled);
            PlayAnimation("FullBody, Override", "BufferEmpty");
            base.OnExit();
        }

        /// <summary>
        /// Only death-level interrupts can cut the pose short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
