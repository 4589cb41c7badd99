using Xunit;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    [Fact]
    public void placeholder() { EngineHost.Clear(); Assert.NotNull(Scenes.reacher_agent(RobotType_.Panda)); }
}
