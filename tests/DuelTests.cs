/*
 * Drives whole duels through Duel.Build, Start and Frame, then checks positions, rotations and the
 * scripts' flags against worked frame counts at 0.02 s each. Every test builds its own duel, and
 * Build's reset of the static scene, clock, input and cursor keeps earlier tests from leaking
 * state. Vectors are compared within 0.05. Rolls are compared through eulerAngles, which folds
 * angles into 0..360, so a roll of 462 matches 102.
 */
using System;
using System.IO;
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

    private static void Run(Duel duel, string line, int frames = 1) {
        for (var i = 0; i < frames; i++) duel.Frame(line);
    }

    private static void AssertNear(Vector3 expected, Vector3 actual) {
        Assert.Equal(expected.x, actual.x, .05);
        Assert.Equal(expected.y, actual.y, .05);
        Assert.Equal(expected.z, actual.z, .05);
    }

    // The sword's rotation as the scripts build it: Euler(270, 180, roll).
    private static void AssertRoll(float roll, Duel.Fighter fighter) =>
        AssertNear(Quaternion.Euler(270, 180, roll).eulerAngles, fighter.sword.transform.localRotation.eulerAngles);

    [Fact]
    public void StartHidesAndLocksTheCursor() {
        Started();
        // Build leaves the cursor visible and free, so these values can only come from Start.
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void BottomColliderStartFailsWithoutPlayer() {
        var duel = Duel.Build();
        // After renaming, no object is named Player, and Start is expected to throw
        // NullReferenceException.
        duel.player.body.name = "Fighter";
        Assert.Throws<NullReferenceException>(duel.Start);
    }

    [Fact]
    public void UnknownWordIsNamedAndLeftOut() {
        var duel = Started();
        var (log, error) = (Console.Error, new StringWriter());
        // Console.Error is swapped to capture the message and restored before the asserts.
        Console.SetError(error);
        Run(duel, "W jump");
        Console.SetError(log);
        Assert.Contains("left out: jump", error.ToString());
        // The unknown word does not stop W: one frame of walking moves 0.2, which is 10 units per
        // second.
        AssertNear(new Vector3(0, 1, .2f), duel.player.body.transform.position);
    }

    [Fact]
    public void WalkMovesAlongFacingAndRight() {
        var duel = Started();
        Run(duel, "W D");
        AssertNear(new Vector3(.2f, 1, .2f), duel.player.body.transform.position);
        // The opponent faces -z, so its forward and right are -z and -x: (0, 1, 4) becomes (-0.2,
        // 1, 3.8).
        AssertNear(new Vector3(-.2f, 1, 3.8f), duel.opponent.body.transform.position);
        Run(duel, "S A");
        AssertNear(new Vector3(0, 1, 0), duel.player.body.transform.position);
    }

    [Fact]
    public void TurnFollowsTheMouseAndWalkingFollowsTheFacing() {
        var duel = Started();
        Run(duel, "x=4.5");
        // A second physics tick in the same frame.
        duel.player.body.SendMessage("FixedUpdate");
        // The mouse value 4.5 stays set for the extra tick, because input changes only inside
        // Frame; together the ticks reach yaw 90.
        Assert.Equal(90, duel.player.body.transform.rotation.eulerAngles.y, .05);
        Run(duel, "W");
        AssertNear(new Vector3(.2f, 1, 0), duel.player.body.transform.position);
    }

    [Fact]
    public void SwingSweepsToTheLeftThenBackAndIgnoresAPressMidSwing() {
        var duel = Started();
        var player = duel.player;
        Run(duel, "Mouse0");
        Assert.True(player.control.attacking && player.swordTrail.activeSelf);
        Run(duel, "", 2);
        // This press arrives mid-swing and must not restart it: four frames in, the sword is at x
        // 0.2 with roll 18.
        Run(duel, "Mouse0");
        AssertNear(new Vector3(.2f, 0, 0), player.sword.transform.localPosition);
        AssertRoll(18, player);
        Run(duel, "", 5);
        Assert.False(player.control.attacking || player.swordTrail.activeSelf);
        // The last step of 0.02 s overshoots 0.15 s.
        AssertNear(new Vector3(-1.13f, 0, 0), player.sword.transform.localPosition);
        AssertRoll(-102, player);
        Run(duel, "Mouse0");
        Run(duel, "", 8);
        Assert.False(player.swordTrail.activeSelf);
        AssertNear(new Vector3(1.13f, 0, 0), player.sword.transform.localPosition);
        // The second swing sweeps back to the right, mirroring x -1.13 to 1.13; roll 462 compares
        // as 102.
        AssertRoll(462, player);
    }

    [Fact]
    public void TiltRollsAboutTwentyFourDegreesAndBackOnRelease() {
        var duel = Started();
        Run(duel, "W", 16);
        // Sixteen frames of W take the roll from 90 to 114, 24 degrees.
        AssertRoll(114, duel.player);
        Run(duel, "", 16);
        AssertRoll(90, duel.player);
    }

    [Fact]
    public void TiltMirrorsForSAndTheLeftAndWaitsForSettlingAndSwings() {
        var duel = Started();
        var player = duel.player;
        // S rolls the other way; released before the sword settled, it does not roll back.
        Run(duel, "S", 3);
        Run(duel, "", 16);
        // After three frames of S the roll stays at 66, which is 90 - 24.
        AssertRoll(66, player);
        // W pressed as a swing starts rolls only once the swing has ended, on the left.
        Run(duel, "Mouse0 W");
        Run(duel, "", 3);
        // Roll 18 equals the plain swing's value, so W has no effect during the swing.
        AssertRoll(18, player);
        Run(duel, "", 20);
        // The swing ends at -102, and the held W then adds 24, giving -78.
        AssertRoll(-78, player);
        // On the left, W rolls the other way.
        Run(duel, "W", 16);
        // On the left, W takes -78 down to -102.
        AssertRoll(-102, player);
    }

    [Fact]
    public void DashStepsOneUnitForAQuarterSecond() {
        var duel = Started();
        var player = duel.player;
        Run(duel, "", 49);
        // This is frame 50, at 1.00 s.
        Run(duel, "Space");
        Assert.True(player.control.dashing && player.playerTrail.activeSelf);
        Assert.False(duel.opponent.control.dashing);
        Run(duel, "W x=1");
        // One frame covers the whole unit without the 0.2 step from W, and the x=1 mouse movement
        // leaves the facing unchanged.
        AssertNear(new Vector3(0, 1, 1), player.body.transform.position);
        AssertNear(new Vector3(0, 0, 1), player.body.transform.forward);
        Run(duel, "", 12);
        AssertRoll(90, player);
        Assert.False(player.control.dashing || player.playerTrail.activeSelf);
        Run(duel, "W");
        // After the dash, W walks the usual 0.2 per frame.
        AssertNear(new Vector3(0, 1, 1.2f), player.body.transform.position);
    }

    [Fact]
    public void DashIsRefusedBeforeOneSecondDuringTheCooldownAndOffTheGround() {
        var duel = Started();
        Run(duel, "", 20);
        // This is frame 21, at 0.42 s.
        Run(duel, "Space");
        Assert.False(duel.player.control.dashing);
        Run(duel, "", 29);
        Run(duel, "Space");
        Run(duel, "", 12);
        // Frame 51 at 1.02 s dashes; this press at frame 64 falls within the cooldown.
        Run(duel, "Space");
        Assert.False(duel.player.control.dashing);
        var offGround = Duel.Build();
        // At x 100 the fighter is beyond the ground's 50-unit half-width, so no ray finds ground
        // below.
        offGround.player.body.transform.position = new Vector3(100, 1, 0);
        offGround.Start();
        Run(offGround, "", 50);
        Run(offGround, "Space");
        Assert.False(offGround.player.control.dashing);
    }

    [Fact]
    public void ParryStunsTheSwingingFighterForHalfASecond() {
        var duel = Started();
        var player = duel.player;
        Run(duel, "Mouse0");
        Run(duel, "clash");
        Assert.True(player.control.ifParried && duel.opponent.control.ifParried);
        // The clash is frame 2, so parriedTime records Time.time 0.04.
        Assert.Equal(.04f, player.control.parriedTime);
        Assert.True(player.parryParticles.activeSelf && player.sword.GetComponent<AudioSource>().enabled);
        Run(duel, "D x=1", 10);
        Run(duel, "Mouse0");
        Run(duel, "");
        // Ten frames of D x=1 neither moved nor turned the player, and the press at frame 13
        // started no swing.
        AssertNear(new Vector3(0, 1, 0), player.body.transform.position);
        AssertNear(new Vector3(0, 0, 1), player.body.transform.forward);
        Assert.False(player.control.attacking);
        Assert.True(player.control.ifParried);
        Run(duel, "", 15);
        // By frame 29, at 0.58 s, more than 0.5 s has passed since 0.04, and the sword is back in
        // its rest pose.
        Assert.False(player.control.ifParried);
        AssertNear(new Vector3(1, 0, 0), player.sword.transform.localPosition);
        AssertRoll(90, player);
    }

    [Fact]
    public void ClashWithoutASwingChangesNothing() {
        var duel = Started();
        Run(duel, "clash");
        // The player was not swinging, so the clash alone sets no flag and shows no particles.
        Assert.False(duel.player.control.ifParried || duel.player.parryParticles.activeSelf);
    }
}
