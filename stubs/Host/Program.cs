// The host example: does the part of BepInEx and the game for the plugins in its output folder.
// It loads them through the chainloader, lists the survivors they registered and, given jobs,
// spawns the survivor and enemies and presses skills as a player would, stepping the scene.
//   Host [primary|secondary|utility|special|standspecial|ultimate|cutscene|gasoline ...]
//        [--enemy x,y,z] [--boss x,y,z] [--aim x,y,z] [--move x,y,z] [--time s] [--presses n]
//        [--every s] [--hold] [--gauge g] [--attack-speed a] [--enemy-projectile] [--bundle path]
//        [--watch s]  (log where Diego, the enemies and the projectiles are every s seconds)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using EntityStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Object = UnityEngine.Object;

public static class Program
{
    private static readonly string[] Jobs = { "primary", "secondary", "utility", "special", "standspecial", "ultimate", "cutscene", "gasoline" };

    public static int Main(string[] args)
    {
        var jobs = new List<string>();
        var enemies = new List<(Vector3 position, bool boss)>();
        Vector3 aim = Vector3.forward, move = Vector3.zero;
        float? time = null, gauge = null;
        float every = 0.5f, attackSpeed = 1f, watch = 0f;
        int presses = 1;
        bool hold = false, enemyProjectile = false;
        string bundle = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--enemy": enemies.Add((Vec(args[++i]), false)); break;
                case "--boss": enemies.Add((Vec(args[++i]), true)); break;
                case "--aim": aim = Vec(args[++i]); break;
                case "--move": move = Vec(args[++i]); break;
                case "--time": time = Num(args[++i]); break;
                case "--presses": presses = int.Parse(args[++i]); break;
                case "--every": every = Num(args[++i]); break;
                case "--hold": hold = true; break;
                case "--gauge": gauge = Num(args[++i]); break;
                case "--attack-speed": attackSpeed = Num(args[++i]); break;
                case "--enemy-projectile": enemyProjectile = true; break;
                case "--bundle": bundle = args[++i]; break;
                case "--watch": watch = Num(args[++i]); break;
                default:
                    if (!Jobs.Contains(args[i]))
                    {
                        Console.Error.WriteLine($"unknown job or option {args[i]}; jobs: {string.Join(", ", Jobs)}");
                        return 2;
                    }
                    jobs.Add(args[i]);
                    break;
            }
        }

        var folder = bundle == null ? AppContext.BaseDirectory : WithBundle(AppContext.BaseDirectory, bundle);
        Chainloader.LoadPlugins(folder);
        ContentManager.LoadContent();
        var survivor = ContentManager.survivorDefs.FirstOrDefault();
        if (!survivor)
        {
            Console.WriteLine("No survivor registered.");
            return jobs.Count == 0 ? 0 : 1;
        }
        List(survivor);
        if (jobs.Count == 0)
            return 0;

        var diego = Object.Instantiate(survivor.bodyPrefab);
        diego.name = "Diego";
        diego.GetComponent<InputBankTest>().aimDirection = aim;
        diego.GetComponent<InputBankTest>().moveVector = move;
        diego.GetComponent<CharacterBody>().baseAttackSpeed = attackSpeed;
        var template = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/LemurianBody");
        var spawned = new List<CharacterBody>();
        foreach (var (position, boss) in enemies)
        {
            var enemy = Object.Instantiate(template, position, Util.QuaternionSafeLookRotation(new Vector3(-position.x, 0f, -position.z)));
            enemy.name = (boss ? "Boss " : "Lemurian ") + (spawned.Count + 1);
            enemy.GetComponent<CharacterBody>().isChampion = boss;
            spawned.Add(enemy.GetComponent<CharacterBody>());
        }
        Engine.Step();
        Engine.Step();
        var standUser = Component(diego, "StandUser");
        if (gauge.HasValue)
            standUser.GetType().GetField("gauge").SetValue(standUser, gauge.Value);
        if (enemyProjectile && spawned.Count > 0)
        {
            var grenade = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/CommandoGrenadeProjectile");
            var from = spawned[0].corePosition;
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = grenade,
                position = from,
                rotation = Util.QuaternionSafeLookRotation(diego.transform.position - from),
                owner = spawned[0].gameObject,
                damage = spawned[0].damage
            });
        }

        foreach (var job in jobs)
        {
            Debug.Log($"--- {job}");
            float duration = time ?? (job == "cutscene" ? 16f : job == "ultimate" ? 7f : 2f);
            var skill = Skill(diego, job);
            if (skill == null)
                Enter(diego, job);
            int steps = Mathf.RoundToInt(duration / Time.fixedDeltaTime);
            int pressed = 0;
            for (int s = 0; s < steps; s++)
            {
                bool due = pressed < presses && s * Time.fixedDeltaTime >= pressed * every - 1e-4f;
                if (skill != null && (hold || due))
                {
                    bool executed = skill.ExecuteIfReady();
                    if (due)
                        Debug.Log($"press {job}: {(executed ? "executed" : $"not ready (stock {skill.stock}, cooldown {skill.cooldownRemaining:0.##} s)")}");
                    pressed += due ? 1 : 0;
                }
                Engine.Step();
                if (watch > 0f && (s + 1) % Mathf.Max(1, Mathf.RoundToInt(watch / Time.fixedDeltaTime)) == 0)
                    Watch(diego, spawned);
            }
        }

        Debug.Log($"--- after: Diego at {diego.transform.position}, facing {diego.transform.forward}, gauge {standUser.GetType().GetField("gauge").GetValue(standUser)}, right hand holds {Held(diego)}");
        foreach (var enemy in spawned)
            Debug.Log($"{enemy.name} at {enemy.transform.position}: health {Mathf.Max(0f, enemy.healthComponent.health):0.##}/{enemy.maxHealth:0.##}");
        return 0;
    }

    private static void Watch(GameObject diego, List<CharacterBody> enemies)
    {
        var projectiles = InstanceTracker.GetInstancesList<ProjectileController>().Where(p => p)
            .Select(p => $"{p.name} {p.transform.position}{(p.GetComponent<Rigidbody>() is Rigidbody r && r.isKinematic ? " held" : "")}");
        var volume = (PostProcessVolume)Component(diego, "TimeStop").GetType()
            .GetField("volume", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        var grade = volume ? $"grade weight {volume.weight:0.##}, saturation {((ColorGrading)volume.sharedProfile.settings[0]).saturation.value}; " : "";
        Debug.Log($"watch: Diego {diego.transform.position} holding {Held(diego)}; {grade}" + string.Join("; ", enemies.Select(e => $"{e.name} {e.transform.position} {EntityStateMachine.FindByCustomName(e.gameObject, "Body").state.GetType().Name}"))
                  + "; " + string.Join("; ", projectiles));
    }

    private static GenericSkill Skill(GameObject body, string job)
    {
        var locator = body.GetComponent<SkillLocator>();
        var extra = Component(body, "ExtraSkillSlots");
        switch (job)
        {
            case "primary": return locator.primary;
            case "secondary": return locator.secondary;
            case "utility": return locator.utility;
            case "special": return locator.special;
            case "standspecial": return (GenericSkill)extra.GetType().GetField("standSpecial").GetValue(extra);
            case "ultimate": return (GenericSkill)extra.GetType().GetField("skill").GetValue(extra);
            default: return null;
        }
    }

    /// <summary>What any caller does to play a registered state that no skill enters.</summary>
    private static void Enter(GameObject body, string job)
    {
        var (stateName, machineName) = job == "cutscene" ? ("TheWorldCutscene", "Body") : ("GasolineThrow", "Weapon2");
        var type = ContentManager.entityStateTypes.First(t => t.Name == stateName);
        var machine = EntityStateMachine.FindByCustomName(body, machineName);
        machine.SetInterruptState((EntityState)Activator.CreateInstance(type), InterruptPriority.Death);
    }

    private static void List(SurvivorDef survivor)
    {
        var prefab = survivor.bodyPrefab;
        var body = prefab.GetComponent<CharacterBody>();
        var model = prefab.GetComponent<ModelLocator>().modelTransform;
        Console.WriteLine($"Survivor {Text(survivor.displayNameToken)}: body {prefab.name}, sort {survivor.desiredSortPosition}, outro \"{Text(survivor.outroFlavorToken)}\"");
        Console.WriteLine($"  name \"{Text(body.baseNameToken)}\", subtitle \"{Text(body.subtitleNameToken)}\"");
        Console.WriteLine($"  health {body.baseMaxHealth}, regen {body.baseRegen}, armor {body.baseArmor}, move speed {body.baseMoveSpeed}, jumps {body.baseJumpCount}, damage {body.baseDamage}");
        Console.WriteLine($"  crosshair {Name(body.defaultCrosshairPrefab)}, pod {Name(body.preferredPodPrefab)}, portrait {Name(body.portraitIcon)}");
        var renderers = model.GetComponent<CharacterModel>().baseRendererInfos.Select(r => r.renderer.name);
        Console.WriteLine($"  model {model.name} scale {model.localScale}, renderers {string.Join(", ", renderers)}, display {Name(survivor.displayPrefab)}");
        foreach (var machine in prefab.GetComponents<EntityStateMachine>())
            Console.WriteLine($"  state machine {machine.customName}: main {machine.mainStateType.stateType.Name}, initial {machine.initialStateType.stateType.Name}");
        var locator = prefab.GetComponent<SkillLocator>();
        Console.WriteLine($"  passive {Text(locator.passiveSkill.skillNameToken)}: {Text(locator.passiveSkill.skillDescriptionToken)}");
        foreach (var job in Jobs.Take(6))
        {
            var skill = Skill(prefab, job);
            var def = skill.skillDef;
            var cost = def.GetType().GetField("standCost");
            var steps = def is SteppedSkillDef stepped ? $", {stepped.stepCount} steps" : "";
            Console.WriteLine($"  {job} ({skill.skillName}): {def.skillName} -> {def.activationState.stateType.Name} on {def.activationStateMachineName}, " +
                              $"cooldown {def.baseRechargeInterval} s, stock {def.baseMaxStock}{steps}{(cost != null ? $", stand cost {cost.GetValue(def)}" : "")}");
            Console.WriteLine($"    {Text(def.skillNameToken)}: {Text(def.skillDescriptionToken)}");
        }
        foreach (var skin in model.GetComponent<ModelSkinController>().skins)
            Console.WriteLine($"  skin {skin.nameToken}: {skin.rendererInfos.Length} renderers");
        var standUser = Component(prefab, "StandUser");
        var definition = standUser.GetType().GetField("definition").GetValue(standUser);
        Console.WriteLine($"  stand user: {Text((string)Get(definition, "standNameToken"))}, gauge {Get(definition, "maxGauge")}, model {Name((Object)Get(definition, "standModelPrefab"))}");
        Console.WriteLine($"  tracker: {Get(Component(prefab, "StandTracker"), "maxTrackingDistance")} m");
        Console.WriteLine($"  sound events: {string.Join(", ", ContentManager.networkSoundEventDefs.Select(e => $"{e.eventName}#{(int)e.index}"))}");
        foreach (var projectile in ContentManager.projectilePrefabs)
            Console.WriteLine($"  projectile {projectile.name}: {Settings(projectile)}");
        foreach (var master in ContentManager.masterPrefabs)
        {
            var ai = master.GetComponent<BaseAI>();
            Console.WriteLine($"  master {master.name} for {Name(master.GetComponent<CharacterMaster>().bodyPrefab)}: aim damp {ai.aimVectorDampTime}, max speed {ai.aimVectorMaxSpeed}");
            foreach (var driver in master.GetComponents<AISkillDriver>())
                Console.WriteLine($"    driver \"{driver.customName}\": {driver.skillSlot}, {driver.minDistance}-{driver.maxDistance} m, ready {driver.requireSkillReady}, {driver.movementType}");
        }
    }

    /// <summary>The settings of a projectile prefab's movers, explosion and damage zone.</summary>
    private static string Settings(GameObject projectile)
    {
        var parts = new List<string>();
        if (projectile.GetComponent<ProjectileSimple>() is ProjectileSimple simple && simple)
            parts.Add($"speed {simple.desiredForwardSpeed}, lifetime {simple.lifetime} s");
        if (projectile.GetComponent<ProjectileImpactExplosion>() is ProjectileImpactExplosion e && e)
            parts.Add($"explosion radius {e.blastRadius}, lifetime {e.lifetime} s, falloff {e.falloffModel}, " +
                      $"children {(e.fireChildren ? $"{e.childrenCount} x {Name(e.childrenProjectilePrefab)} at {e.childrenDamageCoefficient}" : "none")}");
        if (projectile.GetComponent<ProjectileSingleTargetImpact>())
            parts.Add("single-target impact");
        if (projectile.GetComponent<ProjectileDotZone>() is ProjectileDotZone zone && zone)
            parts.Add($"damage zone {zone.resetFrequency} ticks/s for {zone.lifetime} s at {zone.damageCoefficient}, " +
                      $"{projectile.GetComponent<ProjectileDamage>().damageType}");
        if (projectile.GetComponent<Rigidbody>() is Rigidbody body && body)
            parts.Add($"gravity {body.useGravity}, frozen rotation {body.freezeRotation}");
        parts.AddRange(projectile.GetComponents<MonoBehaviour>().Select(b => b.GetType()).Where(t => t.Namespace.StartsWith("JJBAMod")).Select(t => t.Name));
        return string.Join(", ", parts);
    }

    private static string Held(GameObject body)
    {
        var hand = body.GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>().FindChild("HandR");
        return hand.childCount > 1 ? string.Join(", ", Enumerable.Range(1, hand.childCount - 1).Select(i => hand.GetChild(i).name)) : "nothing";
    }

    private static string WithBundle(string folder, string bundle)
    {
        var copy = Path.Combine(Path.GetTempPath(), "jjba-host-" + Environment.ProcessId);
        Directory.CreateDirectory(copy);
        foreach (var file in Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.bnk")))
            File.Copy(file, Path.Combine(copy, Path.GetFileName(file)), true);
        if (File.Exists(bundle))
            File.Copy(bundle, Path.Combine(copy, "jjbadiego"), true);
        return copy;
    }

    private static Component Component(GameObject gameObject, string typeName) =>
        gameObject.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == typeName);

    private static object Get(object target, string member)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        var type = target.GetType();
        return type.GetField(member, flags)?.GetValue(target) ?? type.GetProperty(member, flags)?.GetValue(target);
    }

    private static string Text(string token) => RoR2.Language.GetString(token);
    private static string Name(Object obj) => obj ? obj.name : "none";
    private static float Num(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    private static Vector3 Vec(string text)
    {
        var v = text.Split(',').Select(Num).ToArray();
        return new Vector3(v[0], v[1], v[2]);
    }
}
