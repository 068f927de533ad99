/*
 * Rescales a percentage into a lower/upper pair, with both bounds and the result clamped to 0–100;
 * any array without exactly two elements gives 0.
 */
namespace JaldeLor.Tools
{
    static class Percentage
    {
        public static int RescaleWithinLimits(int[] limits, int percentage)
        {
            if (limits.Length != 2)
                return 0;
            // The swap and the clamping work in place, so the caller's array is changed.
            if (limits[0] > limits[1])
            {
                int temp = limits[0];
                limits[0] = limits[1];
                limits[1] = temp;
            }
            for (int i = 0; i < limits.Length; i++)
                saturatePercentage(ref limits[i]);
            int min = limits[0];
            int max = limits[1];
            int diff = max - min;
            // Example: limits {20, 80} and percentage 50 give 60*50/100+20 = 50; integer division
            // truncates.
            int value = ((diff) * (percentage)) / 100 + (min);
            int retValue = value;
            saturatePercentage(ref retValue);
            return retValue;
        }
        private static void saturatePercentage(ref int percentage, int min = 0, int max = 100)
        {
            if (percentage < min)
                percentage = min;
            else if (percentage > max)
                percentage = max;
        }
    }
}
