/*
 * Registers the mod's Valheim console commands through Jotunn and implements what they do. Each
 * ConsoleCommand subclass is a thin wrapper that forwards its name and the Terminal to a static
 * helper in WingCommandActions, or, for the creature table, runs its own scan. The helpers need a
 * loaded world: they check the local player, ObjectDB or ZNetScene first and print a console
 * message instead of throwing when these are missing. Spawning clones the item data of a
 * registered wing prefab, recipe unlocking calls Player.AddKnownRecipe through reflection, and the
 * cooldown command flips a shared flag in WingFlightRuntime.
 */
using System;
using System.Globalization;
using System.Reflection;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using WingsOfTheForgottenGods.Abilities;
using WingsOfTheForgottenGods.Core;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Commands
{
    internal static class WingCommands
    {
        /// <summary>
        /// Each spawn command captures its WingCatalog entry once, here, so the catalog's static
        /// fields must be filled before Register runs.
        /// </summary>
        internal static void Register()
        {
            CommandManager.Instance.AddConsoleCommand(new WingsCommand());
            CommandManager.Instance.AddConsoleCommand(new WingSpawnCommand("wfg.spawn.hraesvelgr", WingCatalog.Hraesvelgr));
            CommandManager.Instance.AddConsoleCommand(new WingSpawnCommand("wfg.spawn.tyr", WingCatalog.Tyr));
            CommandManager.Instance.AddConsoleCommand(new WingSpawnCommand("wfg.spawn.nidhogg", WingCatalog.Nidhogg));
            // An alias: this spawns the Nidhogg definition, the same item as wfg.spawn.nidhogg,
            // matching the crimson names accepted by FindDefinition.
            CommandManager.Instance.AddConsoleCommand(new WingSpawnCommand("wfg.spawn.crimson", WingCatalog.Nidhogg));
            CommandManager.Instance.AddConsoleCommand(new WingRecipeUnlockCommand());
            CommandManager.Instance.AddConsoleCommand(new WingCooldownCommand());
            CommandManager.Instance.AddConsoleCommand(new WingCreaturePhysicsCommand());
        }
    }

    internal static class WingCommandActions
    {
        /// <summary>
        /// The input is trimmed and lower-cased with the invariant culture, so " Tyr " and
        /// "TYRWINGS_ITEM" both resolve to Tyr. Null is treated as empty. Empty or unknown text
        /// returns null, so callers must check the result.
        /// </summary>
        internal static WingDefinition FindDefinition(string value)
        {
            switch ((value ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "hraesvelgr":
                case "hraes":
                case "hraesvelgrwings_item":
                    return WingCatalog.Hraesvelgr;
                case "metal":
                case "tyr":
                case "tyrwings_item":
                    return WingCatalog.Tyr;
                case "nidhogg":
                case "nidhogg_wings":
                case "crimson":
                case "crimson_tar":
                case "crimsontarwings_item":
                    return WingCatalog.Nidhogg;
                default:
                    return null;
            }
        }

        internal static void Spawn(WingDefinition definition, bool equip, string commandName, Terminal context)
        {
            // Outside a loaded world m_localPlayer is null, so the command only reports and
            // changes nothing.
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                context?.AddString(commandName + ": нет локального игрока");
                return;
            }
            // The prefab or its ItemDrop can be missing until the item registry has built the wing
            // prefabs, so the command reports that state.
            GameObject prefab = WingItemRegistry.GetItemPrefab(definition);
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                context?.AddString(commandName + ": prefab " + definition.ItemPrefab + " ещё не зарегистрирован");
                return;
            }
            // Cloning gives the inventory its own ItemData instead of the prefab's template
            // instance. The drop prefab and a stack of 1 are then set explicitly on the copy.
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = 1;
            // When AddItem finds no room it returns false, and the cloned item is neither equipped
            // nor kept.
            if (!player.GetInventory().AddItem(item))
            {
                context?.AddString(commandName + ": в инвентаре нет места");
                return;
            }
            if (equip) player.EquipItem(item);
            context?.AddString(commandName + ": добавлен предмет " + definition.ItemPrefab + (equip ? " и надет" : string.Empty));
        }

        /// <summary>
        /// Resolved once when the class is first used; AccessTools returns null when no method with
        /// this name and a single Recipe parameter exists, which UnlockAllRecipes checks before
        /// use.
        /// </summary>
        private static readonly MethodInfo AddKnownRecipeMethod = AccessTools.Method(typeof(Player), "AddKnownRecipe", new[] { typeof(Recipe) });

        internal static void UnlockAllRecipes(string commandName, Terminal context)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                context?.AddString(commandName + ": нет локального игрока");
                return;
            }
            if (ObjectDB.instance == null || AddKnownRecipeMethod == null)
            {
                context?.AddString(commandName + ": система рецептов Valheim ещё не готова");
                return;
            }

            // Only two outcomes are counted. Definitions without a registered recipe or with a
            // failed unlock get their own line and appear in neither total.
            int unlocked = 0;
            int alreadyKnown = 0;
            foreach (WingDefinition definition in WingCatalog.All)
            {
                GameObject prefab = WingItemRegistry.GetItemPrefab(definition);
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                // The recipe is looked up from the item's data in ObjectDB, so it exists only
                // after the mod's recipes were added there.
                Recipe recipe = drop != null ? ObjectDB.instance.GetRecipe(drop.m_itemData) : null;
                if (recipe == null)
                {
                    context?.AddString(commandName + ": рецепт " + definition.ItemPrefab + " не зарегистрирован");
                    continue;
                }
                // Valheim keys known recipes by the item's shared name token, so the check reads
                // that token from the recipe's output item.
                string recipeKey = recipe.m_item.m_itemData.m_shared.m_name;
                if (player.IsRecipeKnown(recipeKey))
                {
                    alreadyKnown++;
                    continue;
                }
                // Each recipe is unlocked in its own try block, so one failure does not stop the
                // rest of the loop.
                try
                {
                    AddKnownRecipeMethod.Invoke(player, new object[] { recipe });
                    unlocked++;
                }
                catch (Exception ex)
                {
                    // MethodInfo.Invoke wraps exceptions thrown by the target in
                    // TargetInvocationException; unwrapping logs the real cause instead of the
                    // reflection wrapper.
                    Exception actual = ex is TargetInvocationException invocation &&
                                       invocation.InnerException != null
                        ? invocation.InnerException
                        : ex;
                    ModLog.Error("Failed to unlock recipe " + definition.ItemPrefab + ": " + actual);
                    context?.AddString(commandName + ": не удалось открыть рецепт " + definition.ItemPrefab);
                }
            }
            // Example: with one unknown recipe, one already known and one not registered, this
            // prints 1 opened and 1 known, after one separate "not registered" line.
            context?.AddString(commandName + ": открыто рецептов: " + unlocked + ", уже были известны: " + alreadyKnown);
        }

        /// <summary>
        /// Only "on" and "off" change the mode, after trimming and lower-casing, so " ON " works.
        /// Any other text, including none, prints the current state and the usage and changes
        /// nothing.
        /// </summary>
        internal static void SetCooldownMode(string value, string commandName, Terminal context)
        {
            string normalized = (value ?? string.Empty).Trim().ToLowerInvariant();
            if (normalized == "on")
            {
                WingFlightRuntime.SetAbilityCooldownsEnabled(true);
                context?.AddString(commandName + ": кулдауны способностей включены");
            }
            else if (normalized == "off")
            {
                WingFlightRuntime.SetAbilityCooldownsEnabled(false);
                context?.AddString(commandName + ": кулдауны способностей полностью отключены");
            }
            else
            {
                context?.AddString(commandName + ": кулдауны сейчас " +
                                   (WingFlightRuntime.AbilityCooldownsEnabled ? "включены" : "отключены") +
                                   ". Использование: " + commandName + " <on|off>");
            }
        }
    }

    internal sealed class WingSpawnCommand : ConsoleCommand
    {
        private readonly string _name;
        private readonly WingDefinition _definition;
        internal WingSpawnCommand(string name, WingDefinition definition) { _name = name; _definition = definition; }
        public override string Name { get { return _name; } }
        public override string Help { get { return _name + " — добавить крылья в инвентарь"; } }
        /// <summary>
        /// Arguments are ignored and equip is always false, so the item only goes into the
        /// inventory.
        /// </summary>
        public override void Run(string[] args, Terminal context)
        {
            WingCommandActions.Spawn(_definition, false, Name, context);
        }
    }

    internal sealed class WingRecipeUnlockCommand : ConsoleCommand
    {
        public override string Name { get { return "wfg.unlock.recipes"; } }
        public override string Help { get { return "wfg.unlock.recipes — открыть рецепты всех трёх крыльев"; } }
        public override void Run(string[] args, Terminal context) { WingCommandActions.UnlockAllRecipes(Name, context); }
    }

    internal sealed class WingCooldownCommand : ConsoleCommand
    {
        public override string Name { get { return "wfg.cooldown"; } }
        public override string Help { get { return "wfg.cooldown <on|off> — включить или полностью отключить кулдауны способностей"; } }
        public override void Run(string[] args, Terminal context)
        {
            // Only the first argument is used; without arguments the empty string takes the
            // status-and-usage branch.
            WingCommandActions.SetCooldownMode(args.Length > 0 ? args[0] : string.Empty, Name, context);
        }
    }

    internal sealed class WingCreaturePhysicsCommand : ConsoleCommand
    {
        public override string Name { get { return "wfg.debug.creatures"; } }
        public override string Help { get { return "wfg.debug.creatures — вывести физические параметры всех существ в консоль и Player.log"; } }
        public override void Run(string[] args, Terminal context)
        {
            ZNetScene scene = ZNetScene.instance;
            // The prefab list is empty or missing before a world is entered, so there is nothing
            // to scan yet.
            if (scene == null || scene.m_prefabs == null || scene.m_prefabs.Count == 0)
            {
                WriteLine(context, Name + ": ZNetScene ещё не готова; войдите в мир и повторите команду");
                return;
            }

            System.Collections.Generic.List<CreaturePhysicsRow> rows = new System.Collections.Generic.List<CreaturePhysicsRow>();
            for (int i = 0; i < scene.m_prefabs.Count; i++)
            {
                GameObject prefab = scene.m_prefabs[i];
                if (prefab == null) continue;
                Character character = prefab.GetComponent<Character>();
                // Only non-player prefabs that carry a Character component are listed.
                if (character == null || character is Player) continue;

                // The root is checked first, then the children, including inactive ones (the true
                // argument), because some creatures keep their physics on a child object.
                Rigidbody body = prefab.GetComponent<Rigidbody>() ?? prefab.GetComponentInChildren<Rigidbody>(true);
                CapsuleCollider capsule = prefab.GetComponent<CapsuleCollider>() ??
                                          prefab.GetComponentInChildren<CapsuleCollider>(true);
                // A value of -1 marks a missing capsule; Number prints it as "-".
                float radius = -1f;
                float height = -1f;
                if (capsule != null)
                {
                    Vector3 scale = capsule.transform.lossyScale;
                    // The world radius uses the larger of the absolute x and z lossy scales, and
                    // the height is at least the diameter, because a Unity capsule's height
                    // includes both caps. Example: radius 0.5, height 2 at scale (2, 1.5, 1) gives
                    // radius 1 and height max(3, 2) = 3.
                    float horizontalScale = Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
                    radius = capsule.radius * horizontalScale;
                    height = Mathf.Max(capsule.height * Mathf.Abs(scale.y), radius * 2f);
                }

                string displayName = character.m_name ?? string.Empty;
                if (LocalizationManager.Instance != null && displayName.Length > 0)
                {
                    // Translation runs only for a non-empty name, so untranslated tokens stay as
                    // they are when the localization manager is missing.
                    displayName = LocalizationManager.Instance.TryTranslate(displayName);
                }
                // The -1 markers are passed to EffectiveMass as 0, so missing values never enter
                // the weight rules. The Mass column still keeps -1 and prints "-".
                rows.Add(new CreaturePhysicsRow
                {
                    Prefab = Clean(prefab.name),
                    DisplayName = Clean(displayName),
                    Faction = character.m_faction.ToString(),
                    BaseHealth = character.m_health,
                    Mass = body != null ? body.mass : -1f,
                    EffectiveMass = CreatureWeightRules.EffectiveMass(body != null ? body.mass : 0f,
                                                                      radius > 0f ? radius : 0f,
                                                                      height > 0f ? height : 0f),
                    Radius = radius,
                    Height = height,
                    Boss = character.m_boss,
                    Flying = character.m_flying
                });
            }

            // Sorts ascending by effective mass, then raw mass, then radius. A case-insensitive
            // prefab name comparison breaks the remaining ties, which keeps the order repeatable
            // even though List.Sort is not stable.
            rows.Sort(delegate(CreaturePhysicsRow left, CreaturePhysicsRow right)
            {
                int compare = left.EffectiveMass.CompareTo(right.EffectiveMass);
                if (compare != 0) return compare;
                compare = left.Mass.CompareTo(right.Mass);
                if (compare != 0) return compare;
                compare = left.Radius.CompareTo(right.Radius);
                return compare != 0 ? compare : string.Compare(left.Prefab, right.Prefab, StringComparison.OrdinalIgnoreCase);
            });

            WriteLine(context, Name + ": найдено существ: " + rows.Count);
            WriteLine(context, "MASS | EFFECTIVE | RADIUS | HEIGHT | BASE_HP | BOSS | FLYING | FACTION | PREFAB | NAME");
            for (int i = 0; i < rows.Count; i++)
            {
                CreaturePhysicsRow row = rows[i];
                WriteLine(context,
                    Number(row.Mass) + " | " +
                    Number(row.EffectiveMass) + " | " +
                    Number(row.Radius) + " | " +
                    Number(row.Height) + " | " +
                    Number(row.BaseHealth) + " | " +
                    (row.Boss ? "yes" : "no") + " | " +
                    (row.Flying ? "yes" : "no") + " | " +
                    row.Faction + " | " + row.Prefab + " | " + row.DisplayName);
            }
            WriteLine(context, Name + ": таблица завершена; копия записана в Player.log с меткой [CreaturePhysics]");
        }

        /// <summary>
        /// Negative values print as "-". Other values use the invariant culture, so the decimal
        /// point does not depend on the game's locale, with at most three decimals: 1.23456 prints
        /// "1.235" and 2 prints "2".
        /// </summary>
        private static string Number(float value)
        {
            return value < 0f ? "-" : value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        private static string Clean(string value)
        {
            // A '|' in a name would add a false column and a line break would split a row, so both
            // are replaced to keep one row per line.
            return (value ?? string.Empty).Replace('|', '/').Replace('\r', ' ').Replace('\n', ' ');
        }

        private static void WriteLine(Terminal context, string value)
        {
            // Each line goes to the console when one is given, and always to the log with the
            // [CreaturePhysics] tag, so the table can be found by searching for that tag.
            context?.AddString(value);
            ModLog.Info("[CreaturePhysics] " + value);
        }

        private sealed class CreaturePhysicsRow
        {
            internal string Prefab;
            internal string DisplayName;
            internal string Faction;
            internal float BaseHealth;
            internal float Mass;
            internal float EffectiveMass;
            internal float Radius;
            internal float Height;
            internal bool Boss;
            internal bool Flying;
        }
    }
}
