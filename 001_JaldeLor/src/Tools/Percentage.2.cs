/*
 * Maps a percentage onto a sub-range of 0 to 100 given by two limits.
 */
namespace JaldeLor.Tools
{
    static class Percentage
    {
        /// <summary>
        /// Needs exactly two limits, otherwise returns 0, and swaps and clamps the caller's array
        /// in place. Example: limits {80, 20} with 50 become {20, 80}, giving 60 * 50 / 100 + 20 =
        /// 50; 150 gives 110, clamped to 100.
        /// </summary>
        public static int RescaleWithinLimits(int[] limits, int percentage)
        {
            if (limits.Length != 2)
                return 0;

            if (limits[0] > limits[1])
            {
                int temp = limits[0];
                limits[0] = limits[1];
                limits[1] = temp;
            }

            for (int n = 0; n < limits.Length; n++)
                saturatePercentage(ref limits[n]);

            int minVal = limits[0];
            int maxVal = limits[1];

            int val = (maxVal - minVal) * percentage / 100 + minVal;

            int res = val;
            saturatePercentage(ref res);

            return res; 

   
        }

        private static void saturatePercentage(ref int percentage, int min=0, int max=100)
        {          
            if (percentage < min)
                percentage = min;
            else if (percentage > max)
                percentage = max;
        }
    }
}
