/*
 * Registers Diego's display strings with Language.Add, each key made from one shared prefix and a
 * suffix. Skill descriptions splice in numbers from DiegoStaticValues when Init runs, so the text
 * follows the tuning values. Coefficients are multiplied by 100 to read as percentages. The style
 * and color tags are rich-text markup and must stay paired around the text they mark.
 */
using JJBAMod.Modules;

namespace JJBAMod.Survivors.Diego
{
    public static class DiegoTokens
    {
        public static void Init()
        {
            // Every key is this prefix plus a suffix, for example TELTELIX_DIEGO_NAME.
            string prefix = "TELTELIX_DIEGO_";

            // Built from pieces: the first line is plain and the tips sit inside one color tag.
            // Each tip starts after a blank line made by the two newlines.
            string desc =
                "Diego Brando from another world, and his stand The World." +
                "<color=#CCD3E0>\n\n< ! > The World's punches lock on and fly to the enemy, so keep moving while it fights." +
                "\n\n< ! > Knives thrown while time is stopped hang in the air and all strike when it starts again." +
                "\n\n< ! > Stop time, then throw knives: they all land when time starts again.</color>";

            // These entries are fixed strings with no spliced values, so tuning changes leave them
            // as they are.
            Language.Add(prefix + "NAME", "Diego Brando");
            Language.Add(prefix + "DESCRIPTION", desc);
            Language.Add(prefix + "SUBTITLE", "From Another World");
            Language.Add(prefix + "LORE", "\"The World! Time, stop!\"");

            Language.Add(prefix + "OUTRO_FLAVOR", "...and so he left, to another world.");
            Language.Add(prefix + "OUTRO_FAILURE", "...and so he vanished, with no world left to return to.");
            Language.Add(prefix + "STAND_NAME", "THE WORLD");
            Language.Add(prefix + "DEFAULT_SKIN_NAME", "Default");

            Language.Add(prefix + "PASSIVE_NAME", "Stand: The World");
            Language.Add(prefix + "PASSIVE_DESCRIPTION",
                "The World's attacks spend its <style=cIsUtility>stand meter</style>. While it's out, it takes " +
                "<style=cIsHealing>half the damage</style> aimed at Diego. If the meter runs dry, the stand <style=cDeath>breaks</style>.");

            Language.Add(prefix + "PRIMARY_PUNCH_NAME", "The World");
            // With the current values this reads 15m, 260% and 120%.
            Language.Add(prefix + "PRIMARY_PUNCH_DESCRIPTION",
                "<style=cIsUtility>Agile.</style> " +
                $"<style=cIsUtility>Lock on</style> to an enemy within {DiegoStaticValues.punchLockOnRange}m. " +
                $"The World <style=cIsUtility>dashes</style> to it and punches for <style=cIsDamage>{DiegoStaticValues.punchDamageCoefficient * 100f}% damage</style>. " +
                $"Without his stand, Diego strikes for <style=cIsDamage>{DiegoStaticValues.diegoPunchDamageCoefficient * 100f}% damage</style>.");

            Language.Add(prefix + "SECONDARY_KNIVES_NAME", "Knife Throw");
            // Reads three knives at 160% damage each.
            Language.Add(prefix + "SECONDARY_KNIVES_DESCRIPTION",
                $"Throw a fan of <style=cIsDamage>{DiegoStaticValues.knivesPerThrow}</style> knives for <style=cIsDamage>{DiegoStaticValues.knifeDamageCoefficient * 100f}% damage</style> each. " +
                "In stopped time they <style=cIsUtility>hang in the air</style> until time moves again.");

            Language.Add(prefix + "UTILITY_TIMESKIP_NAME", "Time Skip");
            // The distance 14 and coefficient 7 read as 14m and 700% damage.
            Language.Add(prefix + "UTILITY_TIMESKIP_DESCRIPTION",
                $"Time stops for an instant and you <style=cIsUtility>dash {DiegoStaticValues.timeSkipDistance}m</style> where you aim. " +
                $"The World hits everything in your path for <style=cIsDamage>{DiegoStaticValues.timeSkipDamageCoefficient * 100f}% damage</style> and <style=cIsDamage>stuns</style>.");

            Language.Add(prefix + "UTILITY_DASH_NAME", "The World: Charge");
            // The coefficient 3.5 reads as 350% damage.
            Language.Add(prefix + "UTILITY_DASH_DESCRIPTION",
                "<style=cIsUtility>Dash</style> forward behind The World, " +
                $"which strikes everything in your path for <style=cIsDamage>{DiegoStaticValues.dashDamageCoefficient * 100f}% damage</style>.");

            Language.Add(prefix + "SPECIAL_RUSH_NAME", "MUDA MUDA MUDA");
            // Reads 12 hits at 70% each, then 500% for the finisher.
            Language.Add(prefix + "SPECIAL_RUSH_DESCRIPTION",
                $"The World punches the locked-on enemy <style=cIsDamage>{DiegoStaticValues.rushHits} times for {DiegoStaticValues.rushHitDamageCoefficient * 100f}% damage</style> each, then hits once more for <style=cIsDamage>{DiegoStaticValues.rushFinisherDamageCoefficient * 100f}% damage</style>.");

            Language.Add(prefix + "ULTIMATE_TIMESTOP_NAME", "THE WORLD");
            // Splices in the 5 second duration and the 50 stand cost; the boss line is fixed text.
            Language.Add(prefix + "ULTIMATE_TIMESTOP_DESCRIPTION",
                $"<style=cIsUtility>Ultimate.</style> <style=cIsUtility>Stop time</style> for {DiegoStaticValues.timeStopDuration} seconds. Enemies and their projectiles freeze while you keep moving. " +
                $"Bosses stop for half as long. Costs {DiegoStaticValues.timeStopStandCost} stand meter.");

            Language.Add(prefix + "TIMESTOP_LABEL", "TIME STOPPED");
            Language.Add(prefix + "ULTIMATE_TITLE", "THE WORLD");

            // Shares its display name with the utility time skip, but its own description adds
            // appearing behind the locked-on enemy.
            Language.Add(prefix + "STANDSPECIAL_NAME", "Time Skip");
            Language.Add(prefix + "STANDSPECIAL_DESCRIPTION",
                "<style=cIsUtility>Stand special.</style> Time stops for an instant and " +
                $"you appear <style=cIsUtility>behind</style> the locked-on enemy (or {DiegoStaticValues.timeSkipDistance}m ahead), " +
                $"as The World strikes for <style=cIsDamage>{DiegoStaticValues.timeSkipDamageCoefficient * 100f}% damage</style> and <style=cIsDamage>stuns</style>.");

        }
    }
}
