/*
 * Hands out speed factors from a list in round-robin order, and returns 1.0 when no list is set or
 * the list is empty. Assigning a new list restarts the cycle at its first entry.
 */
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
  [ComVisible(false)]
  public class SpeedFactorContainer
  {
    int currentIndex = 0;
    double[] speedFactorList;

    public double[] SpeedFactorList
    {
      get { return speedFactorList; }
      set
      {
        speedFactorList = value;
        currentIndex = 0;
      }
    }

    public double GetNextSpeedFactor()
    {
      if (SpeedFactorList != null && SpeedFactorList.Length > 0)
      {
        double result = SpeedFactorList[currentIndex];

        currentIndex++;
        // Wraps to the start: with three entries, successive calls read indices 0, 1, 2, 0, 1.
        if (currentIndex >= SpeedFactorList.Length)
          currentIndex = 0;

        return result;
      }
      else
        return 1.0;
    }
  }
}
