/*
 * Registers the ten entity-state types behind Diego's skills by passing each one to
 * Content.AddEntityState. Init takes no input and keeps no state.
 */
using JJBAMod.Modules;
using JJBAMod.Survivors.Diego.SkillStates;
using JJBAMod.Survivors.Diego.Components;

namespace JJBAMod.Survivors.Diego
{
    public static class DiegoStates
    {
        public static void Init()
        {
            Content.AddEntityState(typeof(TheWorldPunch));
            Content.AddEntityState(typeof(KnifeThrow));
            Content.AddEntityState(typeof(TheWorldDash));
            Content.AddEntityState(typeof(MudaRush));
            Content.AddEntityState(typeof(TheWorldUltimate));
            Content.AddEntityState(typeof(TheWorldTimeStop));
            Content.AddEntityState(typeof(TheWorldCutscene));
            Content.AddEntityState(typeof(TimeSkip));
            Content.AddEntityState(typeof(GasolineThrow));
            Content.AddEntityState(typeof(TimeStoppedState));
        }
    }
}
