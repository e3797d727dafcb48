/*
 * Maps scene names to a description and a run action, and runs the scene named by the first
 * argument. With no argument it prints the usage line and the sorted scene list and returns 0.
 * With an unknown name it also reports that name and returns 1, so a caller can tell a mistyped
 * name from a plain help request.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The start: plays the engine's part for one scene. Each scene builds its GameObjects from the project's real
/// components, runs the stand-in's frame loop and prints what came out.
/// </summary>
public static class Program
{
    /// <summary>
    /// Keys are the command-line names. Each value pairs the text shown in the usage list with the
    /// static method that builds and runs that scene.
    /// </summary>
    static readonly Dictionary<string, (string about, Action run)> Scenes = new Dictionary<string, (string, Action)>
    {
        ["crystal"] = ("crystal generator with a Box module over a plane collider, grown by CrystalGrowing; paint and extreme generators", CrystalScene.Run),
        ["crystal-modules"] = ("each crystal positioning module over a plane collider: where crystals land", CrystalScene.Modules),
        ["crystal-native"] = ("native crystal generator: regions created, grown, removed and shattered by the destroyer", CrystalNativeScene.Run),
        ["gem"] = ("three gem tokens: key, rarity, tooltip, generated model and card, JSON round trip; palette, drop", GemScene.Run),
        ["inventory"] = ("an inventory: items added, dragged to an empty and to a taken slot, one attached to a model", InventoryScene.Run),
        ["fraktal"] = ("native fractal generator: combined mesh of a cube pattern, rebuilt by the updater", FraktalScene.Run),
        ["ornament"] = ("ornament generator: a cube laid out by a Circle and a Spiral through OrnamentCrystal", OrnamentScene.Run),
        ["ornament-native"] = ("native ornament generator: NativeCircle and NativeStar with a pipe, animated by the updater", OrnamentNativeScene.Run),
        ["ship"] = ("gem carriers on a ship: preview, place, clear; gem attack firing; item meshes merged", ShipScene.Run),
        ["chat"] = ("server launched, chat messages sent with Enter: the chat entries", ChatScene.Run),
        ["killfeed"] = ("kill feed: five kills, their texts and voice lines, then the entries fade and go", KillFeedScene.Run),
        ["lobby"] = ("PvP lobby client: bridge spawned, kill messages and a seed sent: kill feed, level built, state on the server", LobbyScene.Run),
        ["voxel"] = ("voxel shapes written by a modifier into a multiblock of voxel generators", VoxelScene.Run),
        ["level"] = ("a level generated from two seeds over the shared metaball and voxel engines, with difficulty modifiers", LevelScene.Run),
        ["metaball"] = ("metaball generator with a sphere and a box: chunks, extracted hull, re-meshing after a move", MetaballScene.Run),
        ["occlusion"] = ("occlusion camera, manager and meshes: IDs and renderer visibility", OcclusionScene.Run),
        ["servers"] = ("server browser against its local replacement: availability, list, read, seat, reservation", ServersScene.Run),
        ["wallet"] = ("wallet gem viewer fed by its local replacement: slots after the reply, the gem shown after a click", WalletScene.Run),
        ["events"] = ("a counter and a code lock driven by an event sequence: the events fired in order; the small components", EventsScene.Run),
        ["spawn"] = ("swarm spawner entered, timer spawner, impact effects: objects spawned, effects active and recycled", SpawnScene.Run),
    };

    public static int Main(string[] args)
    {
        // One check covers both a missing argument and an unknown name. Only args[0] is read, so
        // any further arguments are ignored.
        if (args.Length == 0 || !Scenes.ContainsKey(args[0]))
        {
            if (args.Length > 0) Console.WriteLine("unknown scene: " + args[0]);
            Console.WriteLine("usage: dotnet run --project example -- <scene>");
            // The list is sorted by key so it reads alphabetically. The -16 alignment left-aligns
            // each name in a 16-character column, e.g. "chat" followed by 12 spaces.
            foreach (var s in Scenes.OrderBy(s => s.Key)) Console.WriteLine($"  {s.Key,-16} {s.Value.about}");
            // The exit code is 0 when only help was asked for and 1 when a name was given but not
            // found.
            return args.Length == 0 ? 0 : 1;
        }
        // The scene runs synchronously on this thread. Any exception it throws is not caught here
        // and ends the program.
        Scenes[args[0]].run();
        return 0;
    }
}
