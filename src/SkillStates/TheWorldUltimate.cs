/*
 * On the authority, forces the Body state machine into TheWorldTimeStop at death priority, then
 * returns this skill's own machine to its main state at once; other peers only run the base entry.
 */
using EntityStates;
using RoR2;

namespace JJBAMod.Survivors.Diego.SkillStates
{
    public class TheWorldUltimate : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                var body = EntityStateMachine.FindByCustomName(gameObject, "Body");
                if (body)
                    body.SetInterruptState(new TheWorldTimeStop(), InterruptPriority.Death);
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
