using JJBAMod.Modules;

namespace JJBAMod.Survivors.Diego
{
    /// <summary>
    /// Registers every entity state these skills use, including the state applied to frozen
    /// targets.
    /// </summary>
    public static class DiegoStates
    {
        public static void Init()
        {
            Content.AddEntityState(typeof(SkillStates.TheWorldPunch));
            Content.AddEntityState(typeof(SkillStates.KnifeThrow));
            Content.AddEntityState(typeof(SkillStates.TheWorldDash));
            Content.AddEntityState(typeof(SkillStates.MudaRush));
            Content.AddEntityState(typeof(SkillStates.TheWorldUltimate));
            Content.AddEntityState(typeof(SkillStates.TheWorldTimeStop));
            Content.AddEntityState(typeof(SkillStates.TheWorldCutscene));
            Content.AddEntityState(typeof(SkillStates.TimeSkip));

            Content.AddEntityState(typeof(Components.TimeStoppedState));
        }
    }
}
