// Does the host's part for SwimGear: loads it as the BepInEx loader does, handles a player's
// equipment as the game does, and destroys it as the loader does at quit.
using System;
using SwimGear;
using UnityEngine;

SwimGearPlugin plugin = new GameObject("BepInEx_Manager").AddComponent<SwimGearPlugin>();
Player player = new GameObject("Player").AddComponent<Player>();
// Each argument is an item as Prefab:ItemType, equipped on land.
ItemDrop.ItemData[] items = Array.ConvertAll(args, arg =>
{
    string[] parts = arg.Split(':');
    return new ItemDrop.ItemData
    {
        m_dropPrefab = new GameObject(parts[0]),
        m_shared = new ItemDrop.ItemData.SharedData { m_itemType = Enum.Parse<ItemDrop.ItemData.ItemType>(parts[1]) }
    };
});
Array.ForEach(items, item => player.EquipItem(item));

player.m_swimming = true;
UpdateEquipment();
foreach (ItemDrop.ItemData item in items)
{
    Console.WriteLine("equip " + item.m_dropPrefab.name + ": " + (player.EquipItem(item) ? "yes" : "no"));
}
UpdateEquipment();

UnityEngine.Object.Destroy(plugin);
UpdateEquipment();

void UpdateEquipment()
{
    player.UpdateEquipment(0.02f);
    Console.WriteLine("right: " + (player.m_rightItem?.m_dropPrefab.name ?? "-") + " left: " + (player.m_leftItem?.m_dropPrefab.name ?? "-"));
}
