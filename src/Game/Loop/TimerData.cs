/*
 * Holds one set of round settings as a serializable value: preparation and free times, two team
 * times for king of the hill, a multi-capture time, and death match kill counts for both teams
 * together with the kill limit.
 */
namespace Game.Loop
{
    [System.Serializable]
    public struct TimerData
    {
        public float TimePrepare;
        public float TimeFree;

        public float TimeKingOfTheHillBlue;
        public float TimeKingOfTheHillYellow;
        public float TimeMultiCapture;

        public int CountKillDeathmatchBlue;
        public int CountKillDeathmatchRed;
        public int MaxKillDeathmatch;

        /// <summary>
        /// Any argument left out stays zero, the same result that the parameterless struct default
        /// gives.
        /// </summary>
        public TimerData(float timerPrepare = 0.0f, float timerFree = 0.0f, float timerKingOfTheHillBlue = 0.0f,
            float timerKingOfTheHillYellow = 0.0f, float timerMultiCapture = 0.0f,
            int countKillDeathmatchBlue = 0, int countKillDeathmatchRed = 0, int maxKillDeathmatch = 0)
        {
            TimePrepare = timerPrepare;
            TimeFree = timerFree;

            TimeKingOfTheHillBlue = timerKingOfTheHillBlue;
            TimeKingOfTheHillYellow = timerKingOfTheHillYellow;
            TimeMultiCapture = timerMultiCapture;

            CountKillDeathmatchBlue = countKillDeathmatchBlue;
            CountKillDeathmatchRed = countKillDeathmatchRed;
            MaxKillDeathmatch = maxKillDeathmatch;
        }
    }
}
