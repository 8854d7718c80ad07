/*
 * Checks RandomRate's weighted pick and its percentage chance. The assembly-wide attribute runs
 * every test in sequence, because the tests reset and share static game state such as Master and
 * EngineLoop.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RulesTests
{
    [Fact]
    public void RandomRateTakesWeightsAsCumulativeBandsAndFallsBackToZero()
    {
        UnityEngine.Random.InitState(7);
        var counts = new int[3];
        // Over 10000 draws, the weights 20, 50 and 30 should land close to 2000, 5000 and 3000.
        for (int i = 0; i < 10000; i++) counts[Master.RandomRate(new List<int> { 20, 50, 30 })]++;
        Assert.InRange(counts[0], 1800, 2200);
        Assert.InRange(counts[1], 4700, 5300);
        Assert.InRange(counts[2], 2700, 3300);

        // With weights {0, 10}, index 1 comes up about 10% of the time, and every other draw falls
        // back to index 0.
        var fallback = Enumerable.Range(0, 1000).Count(_ => Master.RandomRate(new List<int> { 0, 10 }) == 1);
        Assert.InRange(fallback, 70, 130);
        // The int overload is a percentage chance, so 0 never succeeds and 100 always does.
        Assert.False(Master.RandomRate(0));
        Assert.True(Master.RandomRate(100));
    }
}
