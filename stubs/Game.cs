// Stand-in for the game's own classes, which can't be had here, with the water rule that
// SwimGear changes. Patched methods are not inlined, so a patch reaches every caller.
using System.Runtime.CompilerServices;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

public class Character : MonoBehaviour
{
    public bool m_swimming;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsSwimming()
    {
        return m_swimming;
    }

    public virtual bool IsPlayer()
    {
        return false;
    }
}

public class Humanoid : Character
{
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;

    // Nothing can be taken in hand in the water.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (IsSwimming()) return false;
        ItemType type = item.m_shared.m_itemType;
        if (type == ItemType.Shield || type == ItemType.Bow || type == ItemType.TwoHandedWeaponLeft) m_leftItem = item;
        else m_rightItem = item;
        return true;
    }

    // Called every frame: the water puts the gear in both hands away.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateEquipment(float dt)
    {
        if (!IsSwimming()) return;
        m_rightItem = null;
        m_leftItem = null;
    }
}

public class Player : Humanoid
{
    public override bool IsPlayer()
    {
        return true;
    }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public SharedData m_shared;
        public GameObject m_dropPrefab;

        public class SharedData
        {
            public ItemType m_itemType;
        }

        public enum ItemType { None, OneHandedWeapon, TwoHandedWeapon, TwoHandedWeaponLeft, Bow, Shield, Torch, Tool }
    }
}
