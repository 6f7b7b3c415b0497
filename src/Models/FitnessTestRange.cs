/*
 * Looks up score bands for one age and sex at construction and exposes them as read-only
 * properties. The constructor takes the age bracket from GetAgeRange. It then asks GetScoreRange
 * for each of the seven bands, each a (low, high) pair in which -1 marks an open end. The
 * open-ended top and bottom bands are reduced to a single threshold each.
 */
using System;

namespace MinoVex.Models
{
    public class FitnessTestRange
    {
        /// <summary>
        /// True selects the first value of every conditional pair in the tables below.
        /// </summary>
        public bool SexMale { get; }

        /// <summary>
        /// Each pair is (lower, upper); -1 in a slot means that side has no bound, as in (66, -1)
        /// for the oldest bracket.
        /// </summary>
        public Tuple<int, int> AgeRange { get; }
        public Tuple<int, int> GoodRange { get; }
        public Tuple<int, int> AboveAverageRange { get; }
        public Tuple<int, int> AverageRange { get; }
        public Tuple<int, int> BelowAverageRange { get; }
        public Tuple<int, int> PoorRange { get; }

        /// <summary>
        /// Excellent is the lower bound of the open top band and VeryPoor the upper bound of the
        /// open bottom band; a 30-year-old male gets Excellent 57 and VeryPoor 29.
        /// </summary>
        public int Excellent { get; }
        public int VeryPoor { get; }
        
        public FitnessTestRange(int age, bool sex)
        {
            SexMale = sex;
            AgeRange = GetAgeRange(age);
            GoodRange = GetScoreRange(ScoreRange.GOOD, age, sex);
            AboveAverageRange = GetScoreRange(ScoreRange.ABOVE_AVERAGE, age, sex);
            AverageRange = GetScoreRange(ScoreRange.AVERAGE, age, sex);
            BelowAverageRange = GetScoreRange(ScoreRange.BELOW_AVERAGE, age, sex);
            PoorRange = GetScoreRange(ScoreRange.POOR, age, sex);
            // Item1 and Item2 are taken because the other slot of these two bands is always -1.
            Excellent = GetScoreRange(ScoreRange.EXCELLENT, age, sex).Item1;
            VeryPoor = GetScoreRange(ScoreRange.VERY_POOR, age, sex).Item2;
        }

        /// <summary>
        /// The bracket is chosen by the first limit the age falls below, so any age under 26,
        /// including one under 12, returns (12, 25), and 66 or more returns (66, -1).
        /// </summary>
        private Tuple<int, int> GetAgeRange(int age)
        {
            if (age < 26)
                return new Tuple<int, int>(12, 25);
            if (age < 36)
                return new Tuple<int, int>(26, 35);
            if (age < 46)
                return new Tuple<int, int>(36, 45);
            if (age < 56)
                return new Tuple<int, int>(46, 55);
            if (age < 66)
                return new Tuple<int, int>(56, 65);
            return new Tuple<int, int>(66, -1);
        }

        /// <summary>
        /// Every band uses the same six brackets as GetAgeRange; age 40 with sex false gives GOOD
        /// (38, 45), AVERAGE (31, 33) and POOR (22, 26). Reading bounds as inclusive, the seven
        /// bands of each bracket meet without gap or overlap: for a 30-year-old male POOR ends at
        /// 34 and BELOW_AVERAGE starts at 35.
        /// </summary>
        private Tuple<int, int> GetScoreRange(ScoreRange range, int age, bool sex)
        {
            if (range == ScoreRange.EXCELLENT)
            {
                if (age < 26)
                    return new Tuple<int, int>(sex ? 61 : 57, -1);
                if (age < 36)
                    return new Tuple<int, int>(sex ? 57 : 53, -1);
                if (age < 46)
                    return new Tuple<int, int>(sex ? 52 : 46, -1);
                if (age < 56)
                    return new Tuple<int, int>(sex ? 46 : 41, -1);
                if (age < 66)
                    return new Tuple<int, int>(sex ? 42 : 38, -1);
                return new Tuple<int, int>(sex ? 38 : 33, -1);
            }

            if (range == ScoreRange.GOOD)
            {
                if (age < 26)
                    return new Tuple<int, int>(sex ? 52 : 47, sex ? 60 : 56);
                if (age < 36)
                    return new Tuple<int, int>(sex ? 49 : 45, sex ? 56 : 52);
                if (age < 46)
                    return new Tuple<int, int>(sex ? 43 : 38, sex ? 51 : 45);
                if (age < 56)
                    return new Tuple<int, int>(sex ? 39 : 34, sex ? 45 : 40);
                if (age < 66)
                    return new Tuple<int, int>(sex ? 36 : 32, sex ? 41 : 37);
                return new Tuple<int, int>(sex ? 33 : 28, sex ? 37 : 32);
            }

            if (range == ScoreRange.ABOVE_AVERAGE)
            {
                if (age < 26)
                    return new Tuple<int, int>(sex ? 47 : 42, sex ? 51 : 46);
                if (age < 36)
                    return new Tuple<int, int>(sex ? 43 : 39, sex ? 48 : 44);
                if (age < 46)
                    return new Tuple<int, int>(sex ? 39 : 34, sex ? 42 : 37);
                if (age < 56)
                    return new Tuple<int, int>(sex ? 36 : 31, sex ? 38 : 33);
                if (age < 66)
                    return new Tuple<int, int>(sex ? 32 : 28, sex ? 35 : 31);
                return new Tuple<int, int>(sex ? 29 : 25, sex ? 32 : 27);
            }

            if (range == ScoreRange.AVERAGE)
            {
                if (age < 26)
                    return new Tuple<int, int>(sex ? 42 : 38, sex ? 46 : 41);
                if (age < 36)
                    return new Tuple<int, int>(sex ? 40 : 35, sex ? 42 : 38);
                if (age < 46)
                    return new Tuple<int, int>(sex ? 35 : 31, sex ? 38 : 33);
                if (age < 56)
                    return new Tuple<int, int>(sex ? 32 : 28, sex ? 35 : 30);
                if (age < 66)
                    return new Tuple<int, int>(sex ? 30 : 25, sex ? 31 : 27);
                return new Tuple<int, int>(sex ? 26 : 22, sex ? 28 : 24);
            }

            if (range == ScoreRange.BELOW_AVERAGE)
            {
                if (age < 26)
                    return new Tuple<int, int>(sex ? 37 : 33, sex ? 41 : 37);
                if (age < 36)
                    return new Tuple<int, int>(sex ? 35 : 31, sex ? 39 : 34);
                if (age < 46)
                    return new Tuple<int, int>(sex ? 31 : 27, sex ? 34 : 30);
                if (age < 56)
                    return new Tuple<int, int>(sex ? 29 : 25, sex ? 31 : 27);
                if (age < 66)
                    return new Tuple<int, int>(sex ? 26 : 22, sex ? 29 : 24);
                return new Tuple<int, int>(sex ? 22 : 19, sex ? 25 : 21);
            }

            if (range == ScoreRange.POOR)
            {
                if (age < 26)
                    return new Tuple<int, int>(sex ? 32 : 28, sex ? 36 : 32);
                if (age < 36)
                    return new Tuple<int, int>(sex ? 30 : 26, sex ? 34 : 30);
                if (age < 46)
                    return new Tuple<int, int>(sex ? 26 : 22, sex ? 30 : 26);
                if (age < 56)
                    return new Tuple<int, int>(sex ? 25 : 20, sex ? 28 : 24);
                if (age < 66)
                    return new Tuple<int, int>(sex ? 22 : 18, sex ? 25 : 21);
                return new Tuple<int, int>(sex ? 20 : 17, sex ? 21 : 18);
            }
            if (range == ScoreRange.VERY_POOR)
            {
                if (age < 26)
                    return new Tuple<int, int>(-1, sex ? 31 : 27);
                if (age < 36)
                    return new Tuple<int, int>(-1, sex ? 29 : 25);
                if (age < 46)
                    return new Tuple<int, int>(-1, sex ? 25 : 21);
                if (age < 56)
                    return new Tuple<int, int>(-1, sex ? 24 : 19);
                if (age < 66)
                    return new Tuple<int, int>(-1, sex ? 21 : 17);
                return new Tuple<int, int>(-1, sex ? 19 : 16);
            }
            // Not reached for the seven defined values, the only ones the constructor passes; any
            // other value yields (-1, -1).
            return new Tuple<int, int>(-1, -1);
        }

        /// <summary>
        /// Private selector for GetScoreRange; EXCELLENT and VERY_POOR have no Tuple property of
        /// their own.
        /// </summary>
        private enum ScoreRange
        {
            EXCELLENT,
            GOOD,
            ABOVE_AVERAGE,
            AVERAGE,
            BELOW_AVERAGE,
            POOR,
            VERY_POOR
        }
    }
}
