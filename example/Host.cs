/*
 * Loads the WingsOfTheForgottenGods plugin onto its own GameObject, builds a small world of item,
 * creature and status-effect prefabs, and drives it from text lines. The constructor's order
 * matters: the plugin is attached first, then ObjectDB and ZNetScene are filled, then Jotunn's
 * vanilla-prefabs event is raised so handlers can clone prefabs that already exist, and only then
 * is the first player made. Run either acts on the player and world directly or hands the line to
 * the console. "hold" repeats Frame, which feeds held buttons to ZInput, steps every character,
 * sets the local player's controls and advances the engine loop. NewPlayer resets the shared
 * static world state between cases.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace WingsOfTheForgottenGods.Example
{
    /// <summary>
    /// The host's part: loads the plugin as BepInEx does, builds a small Valheim world from plain
    /// data, and plays the player's keys and the world's events from typed lines.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// Every number read from a line and every number printed by Stats uses this culture, so
        /// "0.5" parses the same on any machine locale.
        /// </summary>
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        /// <summary>
        /// Material prefabs registered at weight 1. The stub ItemManager rejects a custom item
        /// whose requirement is not in ObjectDB, so recipes can only name items from this list or
        /// the others built below.
        /// </summary>
        private static readonly string[] Ingredients = { "Feathers", "BoneFragments", "WolfHairBundle", "Resin", "BlackMetal", "LinenThread", "Tar", "GiantBloodSack", "Eitr" };

        /// <summary>
        /// Inactive parent of every prefab built here. Object.Instantiate without a parent gives a
        /// root copy, so spawned creatures are active even though their template is not.
        /// </summary>
        private readonly GameObject _prefabRoot;
        /// <summary>
        /// Receives every line that Run does not recognise.
        /// </summary>
        private Terminal _terminal;
        /// <summary>
        /// Set by "remote" and destroyed by NewPlayer.
        /// </summary>
        private Player _remote;

        public BaseUnityPlugin Plugin { get; }
        public Player Player { get; private set; }
        /// <summary>
        /// Filled by "spawn". An entry can be a destroyed object that compares equal to null, so
        /// NewPlayer and Stats check each one.
        /// </summary>
        public List<Character> Creatures { get; } = new List<Character>();

        public Host()
        {
            // As BepInEx: the plugin's assembly is searched for its BaseUnityPlugin, which is added
            // to a new GameObject, so its Awake runs; the engine loop then calls its Update.
            Type pluginType = Assembly.Load("WingsOfTheForgottenGods").GetTypes()
                .First(type => typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.GetCustomAttribute<BepInPlugin>() != null);
            // Assembly.Load throws if the assembly is absent, and First throws
            // InvalidOperationException if no type both derives from BaseUnityPlugin and carries
            // BepInPlugin.
            Plugin = (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(pluginType);

            // As Valheim: prefabs live under an inactive root, so they never wake or update.
            _prefabRoot = new GameObject("Prefabs");
            _prefabRoot.SetActive(false);
            // Item and Creature register through ObjectDB.instance and ZNetScene.instance, so the
            // world must exist before the event that lets handlers look prefabs up.
            BuildWorld();
            // RaiseVanillaPrefabsAvailable throws unless both ObjectDB and ZNetScene exist, which
            // BuildWorld has just ensured.
            PrefabManager.RaiseVanillaPrefabsAvailable();
            // Runs last because it looks up the PlayerUnarmed item, which BuildWorld registers.
            NewPlayer();
        }

        private void BuildWorld()
        {
            // ObjectDB and ZNetScene are created before any Item or Creature call, since those
            // calls add to the managers' lists.
            ObjectDB db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
            new GameObject("ZNetScene").AddComponent<ZNetScene>();
            new GameObject("ZNet").AddComponent<ZNet>();
            new GameObject("EnvMan").AddComponent<EnvMan>();
            new GameObject("MessageHud").AddComponent<MessageHud>();
            new GameObject("GameCamera").AddComponent<GameCamera>();
            _terminal = new GameObject("Console").AddComponent<Terminal>();

            // Shoulder-type base item with an attach_cape child transform. Object.Instantiate
            // copies children, so any clone of this cape carries that child too.
            GameObject cape = Item("CapeDeerHide", ItemDrop.ItemData.ItemType.Shoulder, 1f);
            new GameObject("attach_cape").transform.SetParent(cape.transform, false);
            // Each ingredient gets the name "$item_" plus its lower-cased prefab name. For
            // example, "WolfHairBundle" becomes "$item_wolfhairbundle".
            foreach (string ingredient in Ingredients) Item(ingredient, ItemDrop.ItemData.ItemType.Material, 1f);
            // BlackMetal weighs 12, so 40 bars are more than the carry weight.
            db.GetItemPrefab("BlackMetal").GetComponent<ItemDrop>().m_itemData.m_shared.m_weight = 12f;

            // Ammo of weight 0.1 with ammo type "$ammo_bolts", 62 pierce damage and a projectile
            // that flies at 60.
            GameObject bolt = Item("BoltBlackmetal", ItemDrop.ItemData.ItemType.Ammo, 0.1f);
            ItemDrop.ItemData.SharedData boltData = bolt.GetComponent<ItemDrop>().m_itemData.m_shared;
            boltData.m_ammoType = "$ammo_bolts";
            boltData.m_damages.m_pierce = 62f;
            boltData.m_attackForce = 5f;
            // The projectile template has a Projectile component whose visual is a child object,
            // so copies of the projectile keep their visual.
            GameObject projectile = Prefab("bolt_blackmetal_projectile");
            projectile.AddComponent<Projectile>().m_visual = new GameObject("visual");
            projectile.GetComponent<Projectile>().m_visual.transform.SetParent(projectile.transform, false);
            boltData.m_attack.m_attackProjectile = projectile;
            boltData.m_attack.m_projectileVel = 60f;

            // Weightless weapon with 10 blunt damage, given to every new player as the unarmed
            // weapon.
            Item("PlayerUnarmed", ItemDrop.ItemData.ItemType.OneHandedWeapon, 0f).GetComponent<ItemDrop>().m_itemData.m_shared.m_damages.m_blunt = 10f;
            // Bow with draw enabled, a minimum draw duration of 1 s and 32 pierce damage.
            ItemDrop.ItemData.SharedData bow = Item("BowFineWood", ItemDrop.ItemData.ItemType.Bow, 1f).GetComponent<ItemDrop>().m_itemData.m_shared;
            bow.m_attack.m_bowDraw = true;
            bow.m_attack.m_drawDurationMin = 1f;
            bow.m_damages.m_pierce = 32f;
            // The bow shoots the bolt's projectile (the game takes it from the ammo).
            bow.m_attack.m_attackProjectile = projectile;
            bow.m_attack.m_projectileVel = 60f;

            // Two bare status effects with a 10 s lifetime. The stub ItemManager refuses a later
            // effect with the same name, so a custom effect named Tared or Immobilized would not
            // be added.
            foreach (string name in new[] { "Tared", "Immobilized" })
            {
                StatusEffect effect = ScriptableObject.CreateInstance<StatusEffect>();
                effect.name = name;
                effect.m_ttl = 10f;
                db.m_StatusEffects.Add(effect);
            }

            // Creatures of different mass and capsule size: light, medium, huge, tar kin, a boss
            // and a flyer.
            Creature("Greyling", Character.Faction.ForestMonsters, 5f, 0.4f, 1.2f, 20f);
            Creature("Wolf", Character.Faction.MountainMonsters, 25f, 0.5f, 1.2f, 80f);
            Creature("Troll", Character.Faction.ForestMonsters, 200f, 1.3f, 5f, 600f);
            Creature("BlobTar", Character.Faction.PlainsMonsters, 10f, 0.6f, 1f, 100f);
            Creature("Eikthyr", Character.Faction.Boss, 50f, 1f, 2.5f, 500f).m_boss = true;
            Creature("Deathsquito", Character.Faction.PlainsMonsters, 2f, 0.3f, 0.6f, 10f).m_flying = true;
        }

        /// <summary>
        /// Parenting with worldPositionStays false keeps the new object at its local origin under
        /// the inactive root.
        /// </summary>
        private GameObject Prefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.transform.SetParent(_prefabRoot.transform, false);
            return prefab;
        }

        /// <summary>
        /// Adds the prefab to ObjectDB's item list, where GetItemPrefab finds it by object name, as
        /// Give and the equip lookup rely on.
        /// </summary>
        private GameObject Item(string name, ItemDrop.ItemData.ItemType type, float weight)
        {
            GameObject prefab = Prefab(name);
            ItemDrop.ItemData.SharedData shared = prefab.AddComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = "$item_" + name.ToLowerInvariant();
            shared.m_itemType = type;
            shared.m_weight = weight;
            ObjectDB.instance.m_items.Add(prefab);
            return prefab;
        }

        /// <summary>
        /// Builds a network view, a rigidbody with the given mass, a capsule, a Humanoid character
        /// and a BaseAI. Adding the prefab to ZNetScene's list is what lets Spawn find it by name.
        /// </summary>
        private Character Creature(string name, Character.Faction faction, float mass, float radius, float height, float health)
        {
            GameObject prefab = Prefab(name);
            prefab.AddComponent<ZNetView>();
            prefab.AddComponent<Rigidbody>().mass = mass;
            CapsuleCollider capsule = prefab.AddComponent<CapsuleCollider>();
            capsule.radius = radius;
            capsule.height = height;
            Character character = prefab.AddComponent<Humanoid>();
            character.m_name = name;
            character.m_faction = faction;
            character.m_health = health;
            prefab.AddComponent<BaseAI>();
            ZNetScene.instance.m_prefabs.Add(prefab);
            return character;
        }

        /// <summary>
        /// A fresh local player at the origin, with a humanoid body for the wing visuals, and no
        /// creatures, water, tar or wind around, in English. Tests start each case from here.
        /// </summary>
        public void NewPlayer()
        {
            // DestroyImmediate rather than Destroy is needed here, above all for the corpse loop
            // below. With a deferred destroy, FindObjectOfType would keep returning the same
            // Ragdoll and the loop would never end.
            if (Player != null) Object.DestroyImmediate(Player.gameObject);
            if (_remote != null) Object.DestroyImmediate(_remote.gameObject);
            for (Ragdoll corpse; (corpse = Object.FindObjectOfType<Ragdoll>()) != null;) Object.DestroyImmediate(corpse.gameObject);
            // Spawned creatures that are already destroyed compare equal to null and are skipped.
            foreach (Character creature in Creatures) if (creature != null) Object.DestroyImmediate(creature.gameObject);
            Creatures.Clear();
            // Puts the water surface far below the origin for the fresh player. A "water" line
            // sets it again.
            Character.s_waterSurface = -10000f;
            // Clears wind and language left over from earlier "wind" and "language" lines, since
            // both live in shared managers.
            EnvMan.instance.SetWind(0f, 0f);
            global::Localization.instance.SetLanguage("English");
            GameObject body = new GameObject("Player");
            body.AddComponent<ZNetView>();
            // The local body has mass 10 and a capsule of radius 0.4 and height 1.8.
            body.AddComponent<Rigidbody>().mass = 10f;
            CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
            capsule.radius = 0.4f;
            capsule.height = 1.8f;
            Player = Body(body);
            Player.m_unarmedWeapon = ObjectDB.instance.GetItemPrefab("PlayerUnarmed").GetComponent<ItemDrop>();
            // m_localPlayer is replaced by the new player, so the destroyed one is no longer
            // referenced there.
            Player.m_localPlayer = Player;
        }

        /// <summary>
        /// Builds a "Visual" child holding a humanoid Animator and a bone tree, then adds Player
        /// and VisEquipment. Both the local body and the remote copy are built by this method.
        /// Stats later tells the body's own animator from others by the name "Visual".
        /// </summary>
        private static Player Body(GameObject body)
        {
            GameObject visual = new GameObject("Visual");
            visual.transform.SetParent(body.transform, false);
            Animator animator = visual.AddComponent<Animator>();
            animator.isHuman = true;
            // Inner Bone calls run first, so each bone is created as a root and then moved under
            // its parent with its local offset kept. Heights above the body work out as: Hips 1,
            // Spine 1.15, Chest 1.3, UpperChest 1.45, Neck 1.6, Head 1.7. Arms hang from
            // UpperChest and legs from Hips.
            Bone(animator, visual.transform, HumanBodyBones.Hips, 0f, 1f, 0f,
                Bone(animator, null, HumanBodyBones.Spine, 0f, 0.15f, 0f,
                    Bone(animator, null, HumanBodyBones.Chest, 0f, 0.15f, 0f,
                        Bone(animator, null, HumanBodyBones.UpperChest, 0f, 0.15f, 0f,
                            Bone(animator, null, HumanBodyBones.Neck, 0f, 0.15f, 0f,
                                Bone(animator, null, HumanBodyBones.Head, 0f, 0.1f, 0f)),
                            Arm(animator, -1f), Arm(animator, 1f)))),
                Leg(animator, -1f), Leg(animator, 1f));
            // Player is added only after the skeleton exists under the body.
            Player player = body.AddComponent<Player>();
            player.m_visual = visual;
            body.AddComponent<VisEquipment>();
            return player;
        }

        /// <summary>
        /// Side -1 builds the left arm and +1 the right, mirroring the offsets. For the right arm,
        /// the upper arm sits at x 0.2 from UpperChest, the lower arm 0.3 further out and the hand
        /// 0.25 further still, giving 0.75 in total.
        /// </summary>
        private static Transform Arm(Animator animator, float side)
        {
            bool left = side < 0f;
            return Bone(animator, null, left ? HumanBodyBones.LeftUpperArm : HumanBodyBones.RightUpperArm, 0.2f * side, 0f, 0f,
                Bone(animator, null, left ? HumanBodyBones.LeftLowerArm : HumanBodyBones.RightLowerArm, 0.3f * side, 0f, 0f,
                    Bone(animator, null, left ? HumanBodyBones.LeftHand : HumanBodyBones.RightHand, 0.25f * side, 0f, 0f)));
        }

        /// <summary>
        /// The upper leg sits 0.1 to the side and 0.1 below Hips, and the lower leg 0.45 below
        /// that.
        /// </summary>
        private static Transform Leg(Animator animator, float side)
        {
            bool left = side < 0f;
            return Bone(animator, null, left ? HumanBodyBones.LeftUpperLeg : HumanBodyBones.RightUpperLeg, 0.1f * side, -0.1f, 0f,
                Bone(animator, null, left ? HumanBodyBones.LeftLowerLeg : HumanBodyBones.RightLowerLeg, 0f, -0.45f, 0f));
        }

        /// <summary>
        /// Every bone except Hips gets a null parent, because the caller reparents it afterwards.
        /// worldPositionStays false keeps each child's local offset when it is moved under this
        /// bone.
        /// </summary>
        private static Transform Bone(Animator animator, Transform parent, HumanBodyBones id, float x, float y, float z, params Transform[] children)
        {
            Transform bone = new GameObject(id.ToString()).transform;
            if (parent != null) bone.SetParent(parent, false);
            bone.localPosition = new Vector3(x, y, z);
            foreach (Transform child in children) child.SetParent(bone, false);
            animator.SetBoneTransform(id, bone);
            return bone;
        }

        /// <summary>
        /// One typed line: a host action (the player's keys and the world), else a console command.
        /// </summary>
        public void Run(string line)
        {
            // Splitting with RemoveEmptyEntries lets words be separated by any number of spaces. A
            // missing argument throws IndexOutOfRangeException, and a malformed number throws
            // FormatException.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # do nothing.
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            switch (words[0])
            {
                case "hold":
                    // The frame count is seconds divided by the fixed step, rounded half to even.
                    // With a step of 0.02, "hold 1.5 Forward Jump" runs 75 frames with both keys
                    // down, "hold 0.03" runs 2 frames and "hold 0.01" runs none.
                    int frames = (int)Math.Round(float.Parse(words[1], Invariant) / Time.fixedDeltaTime);
                    for (int i = 0; i < frames; i++) Frame(words.Skip(2).ToArray());
                    break;
                case "spawn":
                    // The distance defaults to 3 m in front of the player, and the count in "give"
                    // defaults to 1.
                    Spawn(words[1], words.Length > 2 ? float.Parse(words[2], Invariant) : 3f);
                    break;
                case "give":
                    Give(words[1], words.Length > 2 ? int.Parse(words[2], Invariant) : 1);
                    break;
                case "equip":
                    // Toggles the first inventory item whose drop prefab has the given name: it is
                    // unequipped if worn and equipped otherwise.
                    ItemDrop.ItemData item = Player.GetInventory().GetAllItems().FirstOrDefault(candidate => candidate.m_dropPrefab != null && candidate.m_dropPrefab.name == words[1]);
                    if (item == null) Console.WriteLine("no " + words[1] + " in the inventory");
                    else if (Player.IsItemEquiped(item)) Player.UnequipItem(item);
                    else Player.EquipItem(item);
                    break;
                case "water":
                    Character.s_waterSurface = float.Parse(words[1], Invariant);
                    break;
                case "tar":
                    Player.StepIntoTar();
                    break;
                case "wind":
                    // Both numbers go to SetWind in order, and NewPlayer resets them to 0 and 0.
                    EnvMan.instance.SetWind(float.Parse(words[1], Invariant), float.Parse(words[2], Invariant));
                    break;
                case "upgrade":
                    Upgrade();
                    break;
                case "language":
                    global::Localization.instance.SetLanguage(words[1]);
                    break;
                case "stats":
                    Stats();
                    break;
                case "remote":
                    Remote();
                    break;
                case "die":
                    Player.SetHealth(0f);
                    break;
                case "teleport":
                    // The player moves to x y z and keeps its current rotation.
                    Player.TeleportTo(new Vector3(float.Parse(words[1], Invariant), float.Parse(words[2], Invariant), float.Parse(words[3], Invariant)), Player.transform.rotation, true);
                    break;
                default:
                    // The console gets the trimmed line, including its first word.
                    _terminal.TryRunCommand(line.Trim());
                    break;
            }
        }

        /// <summary>
        /// One frame of 0.02 s: the keys, the physics step, the local player's controls and the
        /// engine loop (the plugin's Update, behaviours, the camera).
        /// </summary>
        private void Frame(string[] held)
        {
            // The same held set is given to ZInput on every frame of a hold.
            ZInput.SetButtons(held);
            // Iterates over a copy, so characters spawned or destroyed during a step do not break
            // the loop. Destroyed ones are skipped.
            foreach (Character character in Character.GetAllCharacters().ToArray())
                if (character != null) character.CustomFixedUpdate(Time.fixedDeltaTime);
            if (Player != null)
            {
                // Movement keys in world space: Forward is +Z, Right is +X.
                Vector3 move = Vector3.zero;
                if (ZInput.GetButton("Forward")) move += Vector3.forward;
                if (ZInput.GetButton("Backward")) move -= Vector3.forward;
                if (ZInput.GetButton("Right")) move += Vector3.right;
                if (ZInput.GetButton("Left")) move -= Vector3.right;
                // Only attack, secondary attack, jump and run come from keys. The other flags
                // passed are always false.
                Player.SetControls(move, ZInput.GetButtonDown("Attack"), ZInput.GetButton("Attack"),
                    ZInput.GetButtonDown("SecondaryAttack"), ZInput.GetButton("SecondaryAttack"), false, false,
                    ZInput.GetButtonDown("Jump"), false, ZInput.GetButton("Run"), false, false);
            }
            // The engine step comes after the controls, so behaviours see this frame's input.
            EngineLoop.Step();
        }

        private void Spawn(string name, float metres)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(name);
            if (prefab == null) { Console.WriteLine("no creature " + name); return; }
            Vector3 position = Player.transform.position + Player.transform.forward * metres;
            // With the player at the origin facing +Z, "spawn Wolf" places the wolf at (0, 0, 3)
            // facing -Z, back toward the player.
            GameObject creature = Object.Instantiate(prefab, position, Quaternion.LookRotation(-Player.transform.forward));
            Creatures.Add(creature.GetComponent<Character>());
        }

        private void Give(string name, int count)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(name);
            if (prefab == null) { Console.WriteLine("no item " + name); return; }
            for (int i = 0; i < count; i++)
            {
                // Each unit is a separate clone with a stack of 1 that points back to its prefab,
                // so "give Resin 5" makes five AddItem calls. The first refusal stops the loop,
                // and the items already added stay.
                ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
                item.m_dropPrefab = prefab;
                item.m_stack = 1;
                if (!Player.GetInventory().AddItem(item)) { Console.WriteLine("the inventory is full"); return; }
            }
        }

        private void Upgrade()
        {
            // The first equipped Shoulder-type item is treated as the wings.
            ItemDrop.ItemData wings = Player.GetInventory().GetEquippedItems().FirstOrDefault(item => item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shoulder);
            if (wings == null) { Console.WriteLine("no wings equipped"); return; }
            // Quality never rises past the shared maximum.
            if (wings.m_quality >= wings.m_shared.m_maxQuality) { Console.WriteLine("the wings are at their highest quality"); return; }
            // As at a crafting station: the item leaves the body, gains a level and is worn again.
            Player.UnequipItem(wings);
            wings.m_quality++;
            Player.EquipItem(wings);
        }

        private void Remote()
        {
            // A second client's copy of the local player: the same ZDO, not owned, so it learns the
            // wings only through what the owner publishes.
            GameObject body = new GameObject("RemotePlayer");
            // The copy is placed 2 m along +X from the local player.
            body.transform.position = Player.transform.position + Vector3.right * 2f;
            body.AddComponent<ZNetView>().ReplicateFrom(Player.GetComponent<ZNetView>());
            _remote = Body(body);
        }

        private void Stats()
        {
            // Health and stamina print with at most two decimals, and the draw is a percentage
            // with none. For example, a draw of 0.5 prints "draw 50%".
            Console.WriteLine(string.Format(Invariant, "health {0:0.##}/{1:0.##} stamina {2:0.##}/{3:0.##} max eitr {4:0.##} position {5} velocity {6} fov {7:0.##} draw {8:0}%",
                Player.GetHealth(), Player.GetMaxHealth(), Player.GetStamina(), Player.GetMaxStamina(), Player.GetMaxEitr(),
                Player.transform.position, Player.GetVelocity(), GameCamera.instance.m_currentFov, Player.GetAttackDrawPercentage() * 100f));
            foreach (ItemDrop.ItemData item in Player.GetInventory().GetAllItems())
                Console.WriteLine("item " + item.m_dropPrefab?.name + " " + global::Localization.instance.Localize(item.m_shared.m_name) + " quality " + item.m_quality + (item.m_equipped ? " equipped" : string.Empty));
            foreach (StatusEffect effect in Player.GetSEMan().GetStatusEffects())
                Console.WriteLine("effect " + effect.name + " " + global::Localization.instance.Localize(effect.m_name) + " [" + effect.GetIconText() + "]\n" + effect.GetTooltipString());
            foreach (Character creature in Creatures)
            {
                if (creature == null) continue;
                // A creature without a BaseAI prints "target none".
                Character target = creature.GetComponent<BaseAI>()?.GetTargetCreature();
                Console.WriteLine(string.Format(Invariant, "creature {0} health {1:0.##}/{2:0.##} position {3} effects [{4}] target {5}{6}",
                    creature.m_name, creature.GetHealth(), creature.GetMaxHealth(), creature.transform.position,
                    string.Join(", ", creature.GetSEMan().GetStatusEffects().Select(effect => effect.name)), target != null ? target.name : "none", creature.IsStaggering() ? " staggered" : ""));
            }
            if (_remote != null) Wings("remote", _remote.gameObject);
            // Only the first Ragdoll found is reported.
            Ragdoll corpse = Object.FindObjectOfType<Ragdoll>();
            if (corpse != null) Wings("ragdoll", corpse.gameObject);
        }

        /// <summary>
        /// The wing objects on a body (every animator but the body's own) and the clip each plays.
        /// </summary>
        private static void Wings(string owner, GameObject body)
        {
            // Inactive animators are included, and only the body's own animator named "Visual" is
            // left out.
            Animator[] wings = body.GetComponentsInChildren<Animator>(true).Where(animator => animator.name != "Visual").ToArray();
            foreach (Animator animator in wings)
            {
                // Reports the controller clip whose name matches the current state on layer 0. A
                // missing controller or no match prints "nothing".
                AnimationClip clip = animator.runtimeAnimatorController?.animationClips.FirstOrDefault(candidate => animator.GetCurrentAnimatorStateInfo(0).IsName(candidate.name));
                Console.WriteLine(owner + " wings " + animator.name + " playing " + (clip != null ? clip.name : "nothing"));
            }
            if (wings.Length == 0) Console.WriteLine(owner + " wings none");
        }

        /// <summary>
        /// As BepInEx at the game's end: the plugin's object is destroyed, so its OnDestroy runs.
        /// </summary>
        public void Stop() => Object.DestroyImmediate(Plugin.gameObject);
    }
}
