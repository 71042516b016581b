using UnityEngine;

namespace JJBAMod.Survivors.Diego
{
    /// <summary>
    /// Sound event names sent to the loaded sound bank.
    /// </summary>
    public static class DiegoSounds
    {
        // Stand voice
        public static readonly string[] standPunchSwings = { "Play_JJBA_StandSwing1", "Play_JJBA_StandSwing2", "Play_JJBA_StandSwing3" };
        public static readonly string[] standPunchHits = { "Play_JJBA_StandHit1", "Play_JJBA_StandHit2", "Play_JJBA_StandHit3" };

        // Diego's own voice
        public const string diegoPunchHit = "Play_bandit2_m2_impact";

        /// <summary>
        /// Picks the shout for a combo step. The index wraps, so step 3 uses the first shout again.
        /// A negative step would give a negative index.
        /// </summary>
        public static string PunchShout(int step)
        {
            return Pick(punchShouts[step % punchShouts.Length]);
        }

        public static readonly string[] diegoSwings = { "Play_Kira_Swing1", "Play_Kira_Swing2", "Play_Kira_Swing3" };

        private static readonly string[][] punchShouts =
        {
            new string[] { "Play_Diego_Shout1" },
            new string[] { "Play_Diego_Shout2" },
            new string[] { "Play_Diego_Shout3" },
        };

        /// <summary>
        /// Random.Range with integers excludes the upper bound, so every index is valid. An empty
        /// array would throw.
        /// </summary>
        private static string Pick(string[] options)
        {
            return options[UnityEngine.Random.Range(0, options.Length)];
        }

        public const string knifeThrow = "Play_Diego_KnifeThrow";
        public const string knifeHit = "Play_JJBA_KnifeHit";
        public const string dash = "Play_Diego_Dash";
        public const string rushStart = "Play_Diego_Rush";
        public const string rushFinish = "Play_Diego_RushFinish";
        public const string ultimateCut = "Play_Diego_UltCut";
        public const string ultimateAttack = "Play_Diego_UltAtk";
        public const string gunshot = "Play_bandit2_m1_shot";

        public const string timeStopCall = "Play_Diego_TheWorld";
        public const string timeStop = "Play_JJBA_TimeStop";
        public const string timeResume = "Play_JJBA_TimeResume";
        public const string timeResumeLine = "Play_Diego_TimeResume";
    }
}
