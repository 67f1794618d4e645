using System;
using UnityEngine;
using Xunit;

// One class: the engine's state is static, so these tests must not run in parallel.
public class DuelTests
{
    private static Duel Started() {
        var duel = Duel.Build();
        duel.Start();
        return duel;
    }

    [Fact]
    public void StartHidesAndLocksTheCursor() {
        Started();
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void BottomColliderStartFailsWithoutPlayer() {
        var duel = Duel.Build();
        duel.player.body.name = "Fighter";
        Assert.Throws<NullReferenceException>(duel.Start);
    }
}
