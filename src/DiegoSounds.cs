/*
 * Holds the Wwise event names the skill states play, plus a helper that turns a combo step into a
 * shout.
 */
using RoR2.Audio;
using UnityEngine;
using JJBAMod.Modules.Stands;

namespace JJBAMod.Survivors.Diego
{
    public static class DiegoSounds
    {
        public const string diegoPunchHit = "Play_bandit2_m2_impact";
        public const string knifeThrow = "Play_Diego_KnifeThrow";
        public const string knifeHit = "Play_JJBA_KnifeHit";
        public const string dash = "Play_Diego_Dash";
        public const string gasoline = "Play_Diego_Gasoline";
        public const string timeSkip = "Play_Diego_TimeSkip";
        public const string timeSkipHit = "Play_Diego_TimeSkipHit";
        public const string rushStart = "Play_Diego_Rush";
        public const string rushFinish = "Play_Diego_RushFinish";
        public const string ultimateCut = "Play_Diego_UltCut";
        public const string ultimateAttack = "Play_Diego_UltAtk";
        public const string gunshot = "Play_bandit2_m1_shot";

        public static readonly string[] standPunchSwings =
        {
            "Play_JJBA_StandSwing1",
            "Play_JJBA_StandSwing2",
            "Play_JJBA_StandSwing3"
        };

        /// <summary>
        /// DiegoAssets builds one network sound event per entry, in this order.
        /// </summary>
        public static readonly string[] standPunchHits =
        {
            "Play_JJBA_StandHit1",
            "Play_JJBA_StandHit2",
            "Play_JJBA_StandHit3"
        };

        public const string timeStopCall = "Play_Diego_TheWorld";
        public const string timeStop = "Play_JJBA_TimeStop";
        public const string timeResume = "Play_JJBA_TimeResume";
        public const string timeResumeLine = "Play_Diego_TimeResume";

        /// <summary>
        /// Wraps the step around the shout lists, then picks one entry at random from the list it
        /// lands on. Step 4 gives 4 % 3 = 1, the second list. Each list holds one name, so the pick
        /// returns that name.
        /// </summary>
        public static string PunchShout(int step) => Pick(punchShouts[step % punchShouts.Length]);

        private static readonly string[][] punchShouts =
        {
            new[] { "Play_Diego_Shout1" },
            new[] { "Play_Diego_Shout2" },
            new[] { "Play_Diego_Shout3" },
        };

        public static readonly string[] diegoSwings =
        {
            "Play_Kira_Swing1",
            "Play_Kira_Swing2",
            "Play_Kira_Swing3"
        };

        /// <summary>
        /// UnityEngine.Random.Range with integers excludes the upper bound, so the index runs from
        /// 0 to Length - 1.
        /// </summary>
        private static string Pick(string[] options) =>
            options[Random.Range(0, options.Length)];
    }
}
