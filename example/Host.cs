// The host's part, for the example and the tests: plays MelonLoader, which loads the mods and
// creates each from its MelonInfo, and BONELAB's world with the players of a LabFusion server.
using System;
using System.Reflection;
using BoneLib;
using BoneLib.BoneMenu;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Warehouse;
using LabFusion.Entities;
using LabFusion.Network;
using LabFusion.Player;
using LabFusion.UI.Popups;
using MelonLoader;
using ThirdEyeBonelabMod.Bots;
using UnityEngine;

public static class Host
{
    public static MelonMod Mod { get; private set; }

    /// <summary>
    /// A fresh world: you host the server (or join it as a client) with the players named, then the
    /// mods load as MelonLoader loads them.
    /// </summary>
    public static MelonMod Start(bool host, params string[] players)
    {
        Page.Root.RemoveAll();
        Menu.OpenPage(Page.Root);
        Notifier.Sent.Clear();
        PlayerIDManager.PlayerIDs.Clear();
        NetworkPlayerManager.Players.Clear();
        BotManager.Bots.Clear();
        Time.time = 0;
        NetworkInfo.IsHost = host;
        Player.RigManager = AddPlayer("You", true);
        foreach (var name in players) AddPlayer(name, false);

        Assembly.Load("Doppel");
        var info = Assembly.Load("DoppelNames").GetCustomAttribute<MelonInfoAttribute>();
        Mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        Mod.OnInitializeMelon();
        return Mod;
    }

    /// <summary>A player on the server, with a rig at a spot of its own and an avatar.</summary>
    public static RigManager AddPlayer(string name, bool me)
    {
        byte id = (byte)PlayerIDManager.PlayerIDs.Count;
        var rig = new GameObject(name).AddComponent<RigManager>();
        rig.transform.position = new Vector3(10 * id, 0, 0);
        rig.AvatarCrate = new AvatarCrate { Barcode = new Barcode("SLZ.BONELAB.Content.Avatar." + new[] { "Heavy", "Strong", "Light", "Tall" }[id % 4]) };
        var network = new NetworkPlayer();
        network.AvatarSetter.AvatarBarcode = rig.AvatarCrate.Barcode.ID;
        network.RigRefs.RigManager = rig;
        NetworkPlayerManager.Players[id] = network;
        PlayerIDManager.PlayerIDs.Add(new PlayerID(id, name, me));
        return rig;
    }
}
