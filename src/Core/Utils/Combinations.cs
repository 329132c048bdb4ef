using System.Collections.Generic;

namespace Core.Utils
{
    /// <summary>
    /// Permutations of a list of values.
    /// </summary>
    public class Combinations
    {
        /// <summary>
        /// Every ordering of the list, n! in all, in lexicographic order of the input positions:
        /// for {0, 1, 2} that is 012, 021, 102, 120, 201, 210. The first is always the list as
        /// given; an empty list gives one empty ordering.
        /// </summary>
        public List<int[]> GetPer(int[] list)
        {
            List<int[]> permutations = new List<int[]>();
            int[] current = new int[list.Length];
            bool[] used = new bool[list.Length];
            AddPermutations(list, current, used, 0, permutations);
            return permutations;
        }

        private void AddPermutations(int[] list, int[] current, bool[] used, int depth, List<int[]> permutations)
        {
            if (depth == list.Length)
            {
                permutations.Add((int[])current.Clone());
                return;
            }

            for (int i = 0; i < list.Length; i++)
            {
                if (used[i])
                {
                    continue;
                }
                used[i] = true;
                current[depth] = list[i];
                AddPermutations(list, current, used, depth + 1, permutations);
                used[i] = false;
            }
        }
    }
}
