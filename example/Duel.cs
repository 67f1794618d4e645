// The start: does the engine's part for the scripts in src/. It lays out the duel, sends Start, then runs one
// frame of 0.02 s for each line of standard input and prints the state after it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Fighter groups the five objects of one side; control looks up the body's PlayerControl on every
/// access and is null if the body has none.
/// </summary>
public class Duel
{
    public class Fighter
    {
        public GameObject body, sword, parryParticles, playerTrail, swordTrail;
        public PlayerControl control => body.GetComponent<PlayerControl>();
    }

    public GameObject ground;
    public Fighter player, opponent;
    /// <summary>
    /// Counts calls to Frame and drives the clock, so the n-th frame sets Time.time to n × 0.02,
    /// for example 0.06 on the third.
    /// </summary>
    private int frames;

    /// <summary>
    /// Scene.Clear runs first, so every Build starts from an empty scene, a zeroed clock and input,
    /// and a free visible cursor; each object made afterwards adds itself to the scene. The ground
    /// is a 100 × 1 × 100 box centred at y -0.5, so its top face lies at y 0 and rays find it only
    /// within 50 units of the origin in x and z. The player stands at the origin facing +z, and the
    /// opponent stands 4 units ahead, turned 180 degrees to face it.
    /// </summary>
    public static Duel Build() {
        Scene.Clear();
        var duel = new Duel { ground = new GameObject("Ground") };
        duel.ground.transform.position = new Vector3(0, -.5f, 0);
        duel.ground.transform.localScale = new Vector3(100, 1, 100);
        duel.ground.AddComponent<BoxCollider>();
        duel.ground.AddComponent<BottomCollider>();
        duel.player = Spawn("Player", new Vector3(0, 1, 0), 0, false);
        duel.opponent = Spawn("Opponent", new Vector3(0, 1, 4), 180, true);
        return duel;
    }

    /// <summary>
    /// The three effect objects start inactive, so only the scripts can show them. The sword's
    /// place one unit to the right and its rotation Euler(270, 180, 90) are the rest pose the tests
    /// expect after swings and parries. With no parent modelled, the sword's local place is also
    /// its world place.
    /// </summary>
    private static Fighter Spawn(string name, Vector3 position, float yaw, bool isOpponent) {
        var fighter = new Fighter {
            body = new GameObject(name), sword = new GameObject(name + " Sword"), parryParticles = new GameObject("Parry Particles"),
            playerTrail = new GameObject("Player Trail"), swordTrail = new GameObject("Sword Trail")
        };
        fighter.parryParticles.SetActive(false);
        fighter.playerTrail.SetActive(false);
        fighter.swordTrail.SetActive(false);
        fighter.body.transform.position = position;
        fighter.body.transform.rotation = Quaternion.Euler(0, yaw, 0);
        fighter.body.AddComponent<Rigidbody>();
        // Runs before Start, so the scripts find their references when Start is sent; each named
        // field must exist as a non-public instance field, or GetField returns null and SetValue
        // throws.
        Fill(fighter.body.AddComponent<PlayerControl>(), ("playerSword", fighter.sword), ("playerTrail", fighter.playerTrail),
            ("swordTrail", fighter.swordTrail), ("isOpponent", isOpponent));
        fighter.sword.tag = "Sword";
        fighter.sword.transform.localPosition = new Vector3(1, 0, 0);
        fighter.sword.transform.localRotation = Quaternion.Euler(270, 180, 90);
        fighter.sword.AddComponent<AudioSource>();
        Fill(fighter.sword.AddComponent<Parrying>(), ("parryParticles", fighter.parryParticles), ("swordHolder", fighter.body));
        return fighter;
    }

    // Fills serialized fields, as the engine does from a scene.
    private static void Fill(object script, params (string name, object value)[] fields) {
        foreach (var (name, value) in fields) {
            script.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(script, value);
        }
    }

    /// <summary>
    /// The order is fixed as ground, player, player sword, opponent, opponent sword, so in each
    /// phase the player's scripts act before the opponent's. The effect objects are left out
    /// because they carry no scripts.
    /// </summary>
    private GameObject[] Scripted() => new[] { ground, player.body, player.sword, opponent.body, opponent.sword };

    /// <summary>
    /// Must follow Build and come before the first Frame.
    /// </summary>
    public void Start() {
        foreach (var g in Scripted()) g.SendMessage("Start");
    }

    // One frame: the line's words are the keys held (KeyCode names), x=N for the sideways mouse movement and
    // clash to make the swords touch.
    public string Frame(string line) {
        float mouseX = 0;
        bool clash = false;
        var keys = new List<KeyCode>();
        foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
            if (word == "clash") clash = true;
            else if (Enum.IsDefined(typeof(KeyCode), word)) keys.Add(Enum.Parse<KeyCode>(word));
            else if (word.StartsWith("x=") && float.TryParse(word[2..], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)) mouseX = x;
            else Console.Error.WriteLine($"left out: {word}");
        }
        // The clock advances before any script runs, so the first frame already reads 0.02.
        Time.time = (float)(++frames * .02);
        // The previous held set becomes the last one, so GetKeyDown is true only on the first
        // frame a key appears, and GetKeyUp only on the first frame it is gone.
        Input.SetFrame(keys, mouseX);
        // FixedUpdate, then the collisions, then Update, in the engine's order within a frame.
        foreach (var g in Scripted()) g.SendMessage("FixedUpdate");
        if (clash) {
            // Each sword is told it touched the other, so both Parrying scripts see the clash in
            // the same frame.
            player.sword.SendMessage("OnCollisionEnter", new Collision { gameObject = opponent.sword });
            opponent.sword.SendMessage("OnCollisionEnter", new Collision { gameObject = player.sword });
        }
        foreach (var g in Scripted()) g.SendMessage("Update");
        // Invariant formatting keeps dots as decimal separators whatever the machine's culture.
        return FormattableString.Invariant($"{Time.time:F2} | {Describe(player)} | {Describe(opponent)}");
    }

    private static string Describe(Fighter f) {
        var c = f.control;
        return FormattableString.Invariant($"{f.body.name} {f.body.transform.position} yaw {f.body.transform.rotation.eulerAngles.y:F1} sword {f.sword.transform.localPosition} {f.sword.transform.localRotation.eulerAngles} onGround {c.onGround} attacking {c.attacking} dashing {c.dashing} ifParried {c.ifParried} playerTrail {f.playerTrail.activeSelf} swordTrail {f.swordTrail.activeSelf} parryParticles {f.parryParticles.activeSelf}");
    }

    /// <summary>
    /// An empty line still runs a frame with nothing held; input ends the loop only at end of
    /// stream.
    /// </summary>
    private static void Main() {
        var duel = Build();
        duel.Start();
        for (string line; (line = Console.ReadLine()) != null;) Console.WriteLine(duel.Frame(line));
    }
}
