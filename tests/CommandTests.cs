/*
 * Drives the mod's console commands through the shared host and checks their exact replies and
 * what they change: items added to the local player's inventory, recipes learned, ability
 * cooldowns and the flight state shown by status. Each test gets a new player from the
 * constructor, so inventory counts start from a known state. Tests that clear the local player,
 * unregister an ObjectDB prefab or switch cooldowns off restore them in finally blocks, because
 * every test in the collection uses the same host. The alias lookup and the creature weight rules
 * are also called directly, without going through a command.
 */
using System;
using System.Linq;
using UnityEngine;
using WingsOfTheForgottenGods.Abilities;
using WingsOfTheForgottenGods.Abilities.Hraesvelgr;
using WingsOfTheForgottenGods.Commands;
using WingsOfTheForgottenGods.Items;
using Xunit;

namespace WingsOfTheForgottenGods.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, and they all share the same
    /// HostFixture instance.
    /// </summary>
    [Collection("Host")]
    public sealed class CommandTests
    {
        private readonly HostFixture _host;
        /// <summary>
        /// xUnit builds a new instance for every test, so every test starts with a player that
        /// NewPlayer has just made.
        /// </summary>
        public CommandTests(HostFixture host) { _host = host; _host.Host.NewPlayer(); }

        /// <summary>
        /// This is a new snapshot on every read, so a count taken earlier does not change when the
        /// inventory does.
        /// </summary>
        private ItemDrop.ItemData[] Items => _host.Host.Player.GetInventory().GetAllItems().ToArray();
        /// <summary>
        /// Removes the trailing newline, so a reply of a single line can be compared exactly.
        /// </summary>
        private string One(string line) => _host.Run(line).TrimEnd();

        [Fact]
        public void SpawnCommandsAddOneFreshUnequippedWing()
        {
            // "crimson" is paired with the Nidhogg definition, so this checks that spawning by an
            // alias adds that wing's item.
            foreach ((string name, WingDefinition wing) in new[] { ("hraesvelgr", WingCatalog.Hraesvelgr), ("tyr", WingCatalog.Tyr), ("nidhogg", WingCatalog.Nidhogg), ("crimson", WingCatalog.Nidhogg) })
            {
                int before = Items.Length;
                Assert.Equal("wfg.spawn." + name + ": добавлен предмет " + wing.ItemPrefab, One("wfg.spawn." + name));
                // Skipping the items counted before checks that the command added exactly one
                // item.
                ItemDrop.ItemData item = Assert.Single(Items.Skip(before));
                GameObject registered = ObjectDB.instance.GetItemPrefab(wing.ItemPrefab);
                Assert.Same(registered, item.m_dropPrefab);
                // The spawned item points back to the registered prefab but is a separate object
                // from that prefab's own ItemData.
                Assert.NotSame(registered.GetComponent<ItemDrop>().m_itemData, item);
                Assert.Equal(1, item.m_stack);
                Assert.False(item.m_equipped);
            }
        }

        [Fact]
        public void CommandsFailWithNoPlayerUnregisteredItemOrFullInventory()
        {
            Player player = Player.m_localPlayer;
            // Clearing the static local player makes each command take its no-player path; the
            // finally block puts the player back for later tests.
            Player.m_localPlayer = null;
            try
            {
                Assert.Contains("wfg.spawn.tyr: нет локального игрока", _host.Run("wfg.spawn.tyr"));
                Assert.Contains("wfg.unlock.recipes: нет локального игрока", _host.Run("wfg.unlock.recipes"));
                Assert.Contains("wfg.wings: нет локального игрока", _host.Run("wfg.wings status"));
            }
            finally { Player.m_localPlayer = player; }
            Assert.Empty(Items);

            GameObject prefab = ObjectDB.instance.GetItemPrefab("TyrWings_Item");
            int index = ObjectDB.instance.m_items.IndexOf(prefab);
            // Taking the prefab out of m_items makes the item count as unregistered; it is
            // inserted again at the same index so the list order is unchanged.
            ObjectDB.instance.m_items.RemoveAt(index);
            try { Assert.Contains("wfg.spawn.tyr: prefab TyrWings_Item ещё не зарегистрирован", _host.Run("wfg.spawn.tyr")); }
            finally { ObjectDB.instance.m_items.Insert(index, prefab); }
            Assert.Empty(Items);

            // Giving Resin until the host reports a full inventory leaves no free slot, so the
            // spawn and equip commands below must both fail.
            Assert.Contains("the inventory is full", _host.Run("give Resin 40"));
            Assert.Contains("wfg.spawn.nidhogg: в инвентаре нет места", _host.Run("wfg.spawn.nidhogg"));
            // Equipping also needs a free slot, because it first adds a new wing item.
            Assert.Contains("wfg.wings: в инвентаре нет места", _host.Run("wfg.wings equip hraesvelgr"));
            Assert.All(Items, item => Assert.Equal("Resin", item.m_dropPrefab.name));
            Assert.Empty(_host.Host.Player.GetInventory().GetEquippedItems());
        }

        [Fact]
        public void WingsSpawnAndEquipTakeAnyWingNameAndEquipShowsTheWings()
        {
            // The subcommand is matched without regard to case, and "Metal" resolves to Tyr's
            // wing.
            Assert.Equal("wfg.wings: добавлен предмет TyrWings_Item", One("wfg.wings SPAWN Metal"));
            // With no subcommand, the command spawns the Hraesvelgr wing.
            Assert.Equal("wfg.wings: добавлен предмет HraesvelgrWings_Item", One("wfg.wings"));
            Assert.DoesNotContain(Items, item => item.m_equipped);

            // The 0.1 s hold lets the game apply the equip before status is read.
            string output = _host.Run("wfg.wings equip crimson_tar", "hold 0.1", "wfg.wings status");
            Assert.Contains("wfg.wings: добавлен предмет CrimsonTarWings_Item и надет", output);
            Assert.Matches(@"wfg\.wings: state=Grounded stamina=50\.0 load=\d+% multiplier=[\d.]+ .* airspeed=0\.0 pitch=0\.0 bank=0\.0", output);
            ItemDrop.ItemData wings = Assert.Single(Items, item => item.m_equipped);
            Assert.Equal("CrimsonTarWings_Item", wings.m_dropPrefab.name);
            // The search includes inactive children. Finding an Animator not named "Visual" shows
            // that equipping added an animated wing visual next to the body's Animator.
            Assert.Contains(_host.Host.Player.GetComponentsInChildren<Animator>(true), animator => animator.name != "Visual");
        }

        [Fact]
        public void UnknownWordsPrintHelpOrCooldownStateAndUsageAndChangeNothing()
        {
            string help = new WingsCommand().Help;
            Assert.Equal(help, One("wfg.wings fly"));
            Assert.Equal(help, One("wfg.wings spawn fenrir"));
            // Without the underscore, "crimsontar" is not an alias (FindDefinition accepts
            // "crimson_tar"), so this gives help and adds no item.
            Assert.Equal(help, One("wfg.wings equip crimsontar"));
            Assert.Empty(Items);
            // Without on or off, both cooldown forms print the current state and the usage, and
            // they leave cooldowns enabled.
            Assert.Equal("wfg.cooldown: кулдауны сейчас включены. Использование: wfg.cooldown <on|off>", One("wfg.cooldown"));
            Assert.Equal("wfg.wings cooldown: кулдауны сейчас включены. Использование: wfg.wings cooldown <on|off>", One("wfg.wings cooldown maybe"));
            Assert.True(Flight.WingFlightRuntime.AbilityCooldownsEnabled);
        }

        [Fact]
        public void FindDefinitionTakesEveryAliasInAnyCaseAndPadding()
        {
            // Lookup trims padding such as spaces and tabs and ignores case, but a space inside
            // the name (the "crimson tar" case below) makes it fail.
            foreach (string name in new[] { "hraesvelgr", "hraes", " HraesvelgrWings_Item " })
                Assert.Same(WingCatalog.Hraesvelgr, WingCommandActions.FindDefinition(name));
            foreach (string name in new[] { "metal", "TYR", "tyrwings_item\t" })
                Assert.Same(WingCatalog.Tyr, WingCommandActions.FindDefinition(name));
            foreach (string name in new[] { "nidhogg", "Nidhogg_Wings", "crimson", "  crimson_tar", "CrimsonTarWings_Item" })
                Assert.Same(WingCatalog.Nidhogg, WingCommandActions.FindDefinition(name));
            Assert.Null(WingCommandActions.FindDefinition(null));
            Assert.Null(WingCommandActions.FindDefinition("crimson tar"));
        }

        [Fact]
        public void UnlockTeachesTheThreeRecipesOnce()
        {
            // On a new player all three recipes are new. The second run, through the wfg.wings
            // unlock subcommand, finds all three already known.
            Assert.Equal("wfg.unlock.recipes: открыто рецептов: 3, уже были известны: 0", One("wfg.unlock.recipes"));
            foreach (WingDefinition definition in WingCatalog.All)
                Assert.True(_host.Host.Player.IsRecipeKnown(definition.DisplayNameToken), definition.ItemPrefab);
            Assert.Equal("wfg.wings: открыто рецептов: 0, уже были известны: 3", One("wfg.wings unlock"));
        }

        [Fact]
        public void CooldownToggleResetsCooldownsAndOffLetsAbilitiesRepeat()
        {
            Player player = _host.Host.Player;
            // The 0.1 s hold lets the equip settle. Then SecondaryAttack fires the gust, and the 9
            // to 10 s range leaves room for the time that hold took.
            _host.Run("wfg.wings equip hraesvelgr", "hold 0.1", "hold 0.1 SecondaryAttack");
            Assert.InRange(HraesvelgrGust.GetCooldownRemaining(player), 9f, 10f);
            try
            {
                Assert.Equal("wfg.cooldown: кулдауны способностей включены", One("wfg.cooldown on"));
                // Turning cooldowns on clears the remaining gust cooldown to 0, even though they
                // were already on.
                Assert.Equal(0f, HraesvelgrGust.GetCooldownRemaining(player));
                Assert.Equal("wfg.wings cooldown: кулдауны способностей полностью отключены", One("wfg.wings cooldown off"));
                // Two wingbeats, each once the last animation has ended: each costs 15 stamina.
                for (int i = 0; i < 2; i++)
                {
                    _host.Run("hold 1.1");
                    float stamina = player.GetStamina();
                    _host.Run("hold 0.1 SecondaryAttack");
                    // The lower bound of 14 leaves up to 1 point of room for other stamina changes
                    // during the 0.1 s hold.
                    Assert.InRange(stamina - player.GetStamina(), 14f, 15f);
                    // With cooldowns off, the gust fires again at once and records no cooldown.
                    Assert.Equal(0f, HraesvelgrGust.GetCooldownRemaining(player));
                }
            }
            finally { _host.Run("wfg.cooldown on"); }
        }

        [Fact]
        public void StatusDescribesTheFlightMachineOrSaysNotEquipped()
        {
            Assert.Equal("wfg.wings: wings are not equipped", One("wfg.wings status"));
            // Holding Jump for 1.5 s with wings equipped puts the flight machine in Climb.
            Assert.Contains("wfg.wings: state=Climb ", _host.Run("wfg.wings equip hraesvelgr", "hold 0.1", "hold 1.5 Jump", "wfg.wings status"));
        }

        [Fact]
        public void DebugCreaturesListsNonPlayerCreaturesSortedWithDashesForMissingValues()
        {
            // Two bare creatures (no body, no capsule: a tie broken by name, ignoring case) and a player,
            // left out. Inactive, so they never wake.
            GameObject[] extra = { new GameObject("ZzBare"), new GameObject("aaBare"), new GameObject("PlayerPrefab") };
            foreach (GameObject prefab in extra) prefab.SetActive(false);
            extra[0].AddComponent<Humanoid>();
            extra[1].AddComponent<Humanoid>();
            extra[2].AddComponent<Player>();
            ZNetScene.instance.m_prefabs.AddRange(extra);
            string output;
            try { output = _host.Run("wfg.debug.creatures"); }
            finally
            {
                // The extra prefabs are removed from the scene list and destroyed, so other tests
                // never list them.
                foreach (GameObject prefab in extra) { ZNetScene.instance.m_prefabs.Remove(prefab); UnityEngine.Object.DestroyImmediate(prefab); }
            }

            // Lines starting with "[" are the log's prefixed copies. Dropping them leaves only the
            // console lines, which the loop at the end then looks for in the log.
            string[] lines = output.Split('\n').Select(line => line.TrimEnd('\r')).Where(line => !line.StartsWith("[")).ToArray();
            // The 8 creatures are the two bare ones plus six from the host; the Player prefab is
            // left out.
            Assert.Equal("wfg.debug.creatures: найдено существ: 8", lines[0]);
            Assert.Equal("MASS | EFFECTIVE | RADIUS | HEIGHT | BASE_HP | BOSS | FLYING | FACTION | PREFAB | NAME", lines[1]);
            // A bare Humanoid shows dashes for mass, radius and height but still has an effective
            // mass of 0.
            Assert.StartsWith("- | 0 | - | - | 10 | no | no | ForestMonsters | aaBare", lines[2]);
            // Index 8 is the PREFAB column. An ordinal sort would put "ZzBare" before "aaBare"
            // ('Z' sorts before 'a'), so aaBare coming first shows the tie between the two bare
            // creatures ignores case.
            Assert.Equal(new[] { "aaBare", "ZzBare", "Deathsquito", "Greyling", "BlobTar", "Wolf", "Eikthyr", "Troll" },
                lines[2..10].Select(line => line.Split(" | ")[8]));
            // The Troll comes last, with a mass of 200 that the size floors leave unchanged.
            Assert.Equal("200 | 200 | 1.3 | 5 | 600 | no | no | ForestMonsters | Troll | Troll", lines[9]);
            Assert.StartsWith("wfg.debug.creatures: таблица завершена", lines[10]);
            foreach (string line in lines.Take(11))
                Assert.Contains("[CreaturePhysics] " + line + Environment.NewLine, output);
        }

        [Fact]
        public void CreatureWeightRulesFloorBySizeAndPushByMassAndDistance()
        {
            // Mass, radius, height: no floor, the 30 floor by radius or height, a bigger mass kept, the 50 floor, negatives.
            foreach ((float mass, float radius, float height, float expected) in new[] { (5f, 0.4f, 1.2f, 5f), (5f, 0.95f, 1f, 30f),
                (5f, 0.5f, 3f, 30f), (40f, 1f, 1f, 40f), (5f, 1.25f, 1f, 50f), (-5f, 0.5f, 5f, 50f), (200f, 1.3f, 5f, 200f), (-5f, 0.4f, 1.2f, 0f) })
                Assert.Equal(expected, CreatureWeightRules.EffectiveMass(mass, radius, height));
            // With force 10 and distance 4 the expected value is 10·√800/2.5 ≈ 113.137, compared
            // to 3 decimals. A zero force or a negative distance gives 0.
            Assert.Equal(10f * MathF.Sqrt(800f) / 2.5f, CreatureWeightRules.PushForceForDistance(10f, 4f), 3);
            Assert.Equal(0f, CreatureWeightRules.PushForceForDistance(0f, 4f));
            Assert.Equal(0f, CreatureWeightRules.PushForceForDistance(10f, -1f));
        }
    }
}
