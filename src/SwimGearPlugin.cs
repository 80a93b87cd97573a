/*
 * Lets the player keep and equip hand items while swimming, unless the settings exclude them.
 * Awake reads the settings into two static sets, keeps them current on change, and applies the
 * Harmony patches found in this assembly. The prefixes on UpdateEquipment and EquipItem store the
 * acting player in _inside, after saving its previous value in __state. While _inside holds that
 * character, the IsSwimming prefix reports "not swimming" for it. The finalizers put the saved
 * value back even if the patched method throws.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SwimGear
{
    [BepInPlugin(Guid, Name, Version)]
    public class SwimGearPlugin : BaseUnityPlugin
    {
        public const string Guid = "velvalor.swimgear";
        public const string Name = "SwimGear";
        public const string Version = "0.1.0";

        /// <summary>
        /// Excluded item types, filled by ReadLists from the ItemTypes setting.
        /// </summary>
        private static readonly HashSet<ItemDrop.ItemData.ItemType> _types = new HashSet<ItemDrop.ItemData.ItemType>();
        /// <summary>
        /// Excluded prefab names, matched ignoring case, so "tankard" also matches a prefab named
        /// "Tankard".
        /// </summary>
        private static readonly HashSet<string> _items = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // The character whose equipment is being handled right now; restored to the
        // previous value when the patched call ends, so nested calls stay correct.
        private static Character _inside;

        private static ConfigEntry<bool> _enabled;
        private static ConfigEntry<string> _deniedTypes;
        private static ConfigEntry<string> _deniedItems;

        private Harmony _harmony;

        private void Awake()
        {
            _enabled = Config.Bind("01 General", "Enabled", true,
                "Off: the game takes your gear away in the water as usual.");
            _deniedTypes = Config.Bind("02 Not in water", "ItemTypes", "",
                "Kinds of items that stay vanilla in the water (put away, cannot be equipped), " +
                "comma separated: OneHandedWeapon, TwoHandedWeapon, TwoHandedWeaponLeft, Bow, Shield, Torch, Tool. Empty: everything can be used.");
            _deniedItems = Config.Bind("02 Not in water", "Items", "",
                "Single items that stay vanilla in the water, by prefab name, comma separated. Example: Tankard,FishingRod");

            // Rebuilds both sets when a setting changes at runtime, so the next equipment call
            // already uses the new lists.
            _deniedTypes.SettingChanged += delegate { ReadLists(); };
            _deniedItems.SettingChanged += delegate { ReadLists(); };
            // Parsed once before patching so Denied has its lists from the first patched call.
            ReadLists();

            _harmony = new Harmony(Guid);
            // Scans the assembly for HarmonyPatch classes, which picks up the three nested patch
            // classes below.
            _harmony.PatchAll(typeof(SwimGearPlugin).Assembly);
            Logger.LogInfo(Name + " " + Version + " loaded.");
        }

        private void OnDestroy()
        {
            // Removes only the patches registered under this plugin's Harmony id.
            if (_harmony != null) _harmony.UnpatchSelf();
        }

        private void ReadLists()
        {
            // Cleared first so entries removed from the settings do not linger.
            _types.Clear();
            _items.Clear();

            string types = _deniedTypes.Value ?? "";
            // Comma and semicolon both separate entries: "Bow; Shield,," yields Bow and Shield,
            // and the empty pieces are skipped.
            foreach (string raw in types.Split(new[] { ',', ';' }))
            {
                string t = raw.Trim();
                if (t.Length == 0) continue;
                try
                {
                    // Case-insensitive parse, so "bow" and "Bow" both match.
                    _types.Add((ItemDrop.ItemData.ItemType)Enum.Parse(typeof(ItemDrop.ItemData.ItemType), t, true));
                }
                catch (Exception)
                {
                    // A bad name is only logged; the other entries still apply.
                    Logger.LogWarning("Unknown item type '" + t + "' in ItemTypes; ignored.");
                }
            }

            string items = _deniedItems.Value ?? "";
            foreach (string raw in items.Split(new[] { ',', ';' }))
            {
                string t = raw.Trim();
                if (t.Length > 0) _items.Add(t);
            }
        }

        private static bool Denied(ItemDrop.ItemData item)
        {
            // A null item, such as an empty hand, never blocks the override.
            if (item == null || item.m_shared == null) return false;

            if (_types.Count > 0 && _types.Contains(item.m_shared.m_itemType)) return true;
            if (_items.Count > 0 && item.m_dropPrefab != null && _items.Contains(item.m_dropPrefab.name)) return true;
            return false;
        }

        /// <summary>
        /// While equipment of the marked character is being handled, IsSwimming()
        /// answers "not swimming", so the gear is not put away.
        /// </summary>
        [HarmonyPatch(typeof(Character), nameof(Character.IsSwimming))]
        private static class Character_IsSwimming_Patch
        {
            private static bool Prefix(Character __instance, ref bool __result)
            {
                // Any other character, or no marked character at all, runs the original
                // IsSwimming.
                if (_inside == null || !ReferenceEquals(_inside, __instance)) return true;

                // Returning false skips the original, so the caller sees false.
                __result = false;
                return false;
            }
        }

        /// <summary>
        /// Marks the player during UpdateEquipment() unless one of the held items
        /// is excluded by the settings.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), "UpdateEquipment")]
        private static class Humanoid_UpdateEquipment_Patch
        {
            private static void Prefix(Humanoid __instance, ItemDrop.ItemData ___m_rightItem, ItemDrop.ItemData ___m_leftItem, out Character __state)
            {
                // Saved before any early return, so the finalizer always restores the outer value.
                __state = _inside;
                if (!_enabled.Value || !__instance.IsPlayer()) return;
                // If either hand holds an excluded item, the whole update sees the real swimming
                // state.
                if (Denied(___m_rightItem) || Denied(___m_leftItem)) return;

                _inside = __instance;
            }

            /// <summary>
            /// Runs even when UpdateEquipment throws; returning the exception lets it propagate as
            /// before.
            /// </summary>
            private static Exception Finalizer(Exception __exception, Character __state)
            {
                _inside = __state;
                return __exception;
            }
        }

        /// <summary>
        /// Marks the player during EquipItem() unless the item is excluded by the
        /// settings, so equipping and drinking work as on dry land.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
        private static class Humanoid_EquipItem_Patch
        {
            private static void Prefix(Humanoid __instance, ItemDrop.ItemData item, out Character __state)
            {
                __state = _inside;
                // Only the item being equipped is checked, not what is already held.
                if (!_enabled.Value || !__instance.IsPlayer() || Denied(item)) return;

                _inside = __instance;
            }

            private static Exception Finalizer(Exception __exception, Character __state)
            {
                _inside = __state;
                return __exception;
            }
        }
    }
}
