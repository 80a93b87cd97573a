/*
 * Tests the SwimGear plug-in against the stubbed loader, game and engine. Each test builds a
 * swimming player through Load, which first writes the .cfg when one is given, then checks the
 * equip and per-frame rules and the captured console log. Dispose destroys the plug-in and deletes
 * the file, so patches and settings don't carry over into the next test.
 */
using System;
using System.IO;
using HarmonyLib;
using SwimGear;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

// The patches are global, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SwimGearTests : IDisposable
{
    /// <summary>
    /// Must equal the path that BaseUnityPlugin builds from the plug-in's GUID, because the
    /// settings are read from there when the component is created.
    /// </summary>
    private const string CfgPath = "BepInEx/config/velvalor.swimgear.cfg";
    private readonly StringWriter _log = new StringWriter();
    private readonly ItemDrop.ItemData _club = Item("Club", ItemType.OneHandedWeapon);
    private readonly ItemDrop.ItemData _shield = Item("ShieldWood", ItemType.Shield);
    private SwimGearPlugin _plugin;

    public SwimGearTests()
    {
        // This redirects output for the whole process, which works only because the tests never
        // run at the same time.
        Console.SetOut(_log);
    }

    public void Dispose()
    {
        // Destroy sends OnDestroy to the plug-in, which DestroyRemovesPatches shows takes the
        // patches off; without it, one test's patches would stay active in the next.
        if (_plugin != null) UnityEngine.Object.Destroy(_plugin);
        if (File.Exists(CfgPath)) File.Delete(CfgPath);
    }

    private static ItemDrop.ItemData Item(string prefab, ItemType type)
    {
        return new ItemDrop.ItemData { m_dropPrefab = new GameObject(prefab), m_shared = new ItemDrop.ItemData.SharedData { m_itemType = type } };
    }

    // Loads the plug-in as the loader does, after writing its .cfg file when one is given, and
    // gives a swimming player holding the club and the shield.
    private Player Load(string cfg = null)
    {
        if (cfg != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CfgPath));
            // The file has to exist before AddComponent, since the ConfigFile is created in the
            // plug-in's base constructor and reads the file only then.
            File.WriteAllText(CfgPath, cfg);
        }
        _plugin = new GameObject("BepInEx_Manager").AddComponent<SwimGearPlugin>();
        Player player = new GameObject("Player").AddComponent<Player>();
        player.m_rightItem = _club;
        player.m_leftItem = _shield;
        player.m_swimming = true;
        return player;
    }

    [Fact]
    public void LoadingBindsDefaultsLogsAndPatches()
    {
        Load();
        // Bind with a different default gives back the entry the plug-in already bound, so these
        // values show the plug-in's own defaults, not false or "x".
        Assert.True(_plugin.Config.Bind("01 General", "Enabled", false, "").Value);
        Assert.Equal("", _plugin.Config.Bind("02 Not in water", "ItemTypes", "x", "").Value);
        Assert.Equal("", _plugin.Config.Bind("02 Not in water", "Items", "x", "").Value);
        Assert.Contains("[Info   :SwimGear] SwimGear 0.1.0 loaded.", _log.ToString());
        // HasAnyPatches looks patches up by owner id, so this holds only if the plug-in patches
        // under its Guid.
        Assert.True(Harmony.HasAnyPatches(SwimGearPlugin.Guid));
    }

    [Fact]
    public void SwimmingPlayerKeepsGear()
    {
        Player player = Load();
        player.UpdateEquipment(0.02f);
        Assert.Same(_club, player.m_rightItem);
        Assert.Same(_shield, player.m_leftItem);
    }

    [Fact]
    public void SwimmingPlayerCanEquip()
    {
        Player player = Load();
        player.m_rightItem = null;
        Assert.True(player.EquipItem(_club));
        Assert.Same(_club, player.m_rightItem);
    }

    [Fact]
    public void ItemTypesFromCfgExcludeIgnoringCaseAndSkipUnknownNames()
    {
        // The names are split on both ";" and ",", and "shield" in lower case still matches
        // Shield.
        Player player = Load("[02 Not in water]\nItemTypes = shield; Bogus, Torch\n");
        Assert.Contains("[Warning:SwimGear] Unknown item type 'Bogus' in ItemTypes; ignored.", _log.ToString());
        Assert.False(player.EquipItem(Item("Torch", ItemType.Torch)));
        Assert.True(player.EquipItem(_club));
        // The shield in the left hand lets the game put both hands away.
        player.UpdateEquipment(0.02f);
        Assert.Null(player.m_rightItem);
        Assert.Null(player.m_leftItem);
        Assert.False(player.EquipItem(_shield));
    }

    [Fact]
    public void ItemsChangedWhileLoadedExcludeAtNextCall()
    {
        Player player = Load();
        player.UpdateEquipment(0.02f);
        Assert.Same(_club, player.m_rightItem);
        // Bind returns the plug-in's live entry, so this changes the setting while loaded;
        // "tankard" being refused shows the prefab names match ignoring case.
        _plugin.Config.Bind("02 Not in water", "Items", "", "").Value = "Tankard;CLUB";
        Assert.False(player.EquipItem(Item("tankard", ItemType.Tool)));
        player.UpdateEquipment(0.02f);
        // The club in the right hand is now excluded, so the game runs and clears both hands, the
        // shield included.
        Assert.Null(player.m_leftItem);
    }

    [Fact]
    public void DisabledGivesGameRule()
    {
        Player player = Load("[01 General]\nEnabled = false\n");
        // With Enabled false the game's own water rule applies in full: no equipping, and the
        // update empties the hands.
        Assert.False(player.EquipItem(_club));
        player.UpdateEquipment(0.02f);
        Assert.Null(player.m_rightItem);
    }

    [Fact]
    public void OthersAndPlayerOutsideEquipmentSwimAlsoAfterThrow()
    {
        Player player = Load();
        Humanoid other = new GameObject("Troll").AddComponent<Humanoid>();
        other.m_rightItem = _club;
        other.m_swimming = true;
        other.UpdateEquipment(0.02f);
        Assert.Null(other.m_rightItem);
        Assert.False(other.EquipItem(_club));
        Assert.True(player.IsSwimming());
        // Without shared data the item reaches the game, which throws on it.
        Assert.Throws<NullReferenceException>(() => player.EquipItem(new ItemDrop.ItemData()));
        // The player still counts as swimming after the call that threw.
        Assert.True(player.IsSwimming());
    }

    [Fact]
    public void DestroyRemovesPatches()
    {
        Player player = Load();
        UnityEngine.Object.Destroy(_plugin);
        // Cleared so that Dispose doesn't send OnDestroy to the plug-in a second time.
        _plugin = null;
        Assert.False(Harmony.HasAnyPatches(SwimGearPlugin.Guid));
        // With the patches gone, the game's rule again refuses equipping in the water.
        Assert.False(player.EquipItem(_club));
    }
}
