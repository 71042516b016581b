/*
 * Builds the AI master for the Diego body: a blank master prefab gets its aim smoothing tuned and
 * five skill drivers, one for each skill slot plus a plain chase. BaseAI tries the drivers in the
 * order they are added and uses the first whose conditions hold. The order here is therefore the
 * priority list: knives, dash, special, punch, then chase. Init keeps no state of its own.
 */
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using JJBAMod.Modules;

namespace JJBAMod.Survivors.Diego
{
    public static class DiegoAI
    {
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject master = Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);

            // Relies on the master from CreateBlankMasterPrefab carrying a BaseAI. The next two
            // lines set how quickly its aim vector follows the target.
            BaseAI baseAI = master.GetComponent<BaseAI>();
            baseAI.aimVectorDampTime = 0.1f;
            baseAI.aimVectorMaxSpeed = 360;

            // Top priority: inside 8m with the secondary ready, the AI holds the knife button. The
            // primary driver covers the same 0 to 8m band, so punches only come while the knives
            // are on cooldown.
            AISkillDriver knifeDriver = master.AddComponent<AISkillDriver>();
            knifeDriver.customName = "Use Secondary Knife Throw";
            knifeDriver.skillSlot = SkillSlot.Secondary;
            knifeDriver.requireSkillReady = true;
            knifeDriver.minDistance = 0f;
            knifeDriver.maxDistance = 8;
            knifeDriver.selectionRequiresTargetLoS = false;
            knifeDriver.selectionRequiresOnGround = false;
            knifeDriver.selectionRequiresAimTarget = false;
            // A value of -1 puts no cap on how many times this driver can be picked; the other
            // drivers that set it use the same value.
            knifeDriver.maxTimesSelected = -1;
            knifeDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            knifeDriver.activationRequiresTargetLoS = false;
            knifeDriver.activationRequiresAimTargetLoS = false;
            // Only this driver waits for BaseAI to confirm its aim before pressing, so knives
            // leave once the aim has caught up.
            knifeDriver.activationRequiresAimConfirmation = true;
            knifeDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            knifeDriver.moveInputScale = 1f;
            knifeDriver.aimType = AISkillDriver.AimType.MoveDirection;
            knifeDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            // Covers 8 to 20m and is the only driver that needs line of sight to be chosen.
            // Example: a visible target 12m away with the utility ready gets the dash. If that
            // target is hidden, the AI falls through to the special if it is ready, otherwise to
            // chase, because the punch stops at 8m.
            AISkillDriver dashDriver = master.AddComponent<AISkillDriver>();
            dashDriver.customName = "Use Utility Dash";
            dashDriver.skillSlot = SkillSlot.Utility;
            dashDriver.requireSkillReady = true;
            dashDriver.minDistance = 8;
            dashDriver.maxDistance = 20;
            dashDriver.selectionRequiresTargetLoS = true;
            dashDriver.selectionRequiresOnGround = false;
            dashDriver.selectionRequiresAimTarget = false;
            dashDriver.maxTimesSelected = -1;
            dashDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            dashDriver.activationRequiresTargetLoS = false;
            dashDriver.activationRequiresAimTargetLoS = false;
            dashDriver.activationRequiresAimConfirmation = false;
            // Strafes around the target while dashing instead of running straight at it.
            dashDriver.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            dashDriver.moveInputScale = 1f;
            dashDriver.aimType = AISkillDriver.AimType.MoveDirection;
            dashDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            // Special
            AISkillDriver specialDriver = master.AddComponent<AISkillDriver>();
            specialDriver.customName = "Use Special Muda Rush";
            specialDriver.skillSlot = SkillSlot.Special;
            specialDriver.requireSkillReady = true;
            specialDriver.minDistance = 0f;
            specialDriver.maxDistance = 20;
            specialDriver.selectionRequiresTargetLoS = false;
            specialDriver.selectionRequiresOnGround = false;
            specialDriver.selectionRequiresAimTarget = false;
            specialDriver.maxTimesSelected = -1;
            specialDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            specialDriver.activationRequiresTargetLoS = false;
            specialDriver.activationRequiresAimTargetLoS = false;
            specialDriver.activationRequiresAimConfirmation = false;
            specialDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            specialDriver.moveInputScale = 1f;
            specialDriver.aimType = AISkillDriver.AimType.MoveDirection;
            specialDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            // Needs no ready skill and opens every health-fraction bound to infinity. Within 8m
            // nothing else gates it, so it is the melee fallback.
            AISkillDriver punchDriver = master.AddComponent<AISkillDriver>();
            punchDriver.customName = "Use Primary Swing";
            punchDriver.skillSlot = SkillSlot.Primary;
            punchDriver.requiredSkill = null;
            punchDriver.requireSkillReady = false;
            punchDriver.requireEquipmentReady = false;
            punchDriver.minUserHealthFraction = float.NegativeInfinity;
            punchDriver.maxUserHealthFraction = float.PositiveInfinity;
            punchDriver.minTargetHealthFraction = float.NegativeInfinity;
            punchDriver.maxTargetHealthFraction = float.PositiveInfinity;
            punchDriver.minDistance = 0f;
            punchDriver.maxDistance = 8;
            punchDriver.selectionRequiresTargetLoS = false;
            punchDriver.selectionRequiresOnGround = false;
            punchDriver.selectionRequiresAimTarget = false;
            punchDriver.maxTimesSelected = -1;
            punchDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            punchDriver.activationRequiresTargetLoS = false;
            punchDriver.activationRequiresAimTargetLoS = false;
            punchDriver.activationRequiresAimConfirmation = false;
            punchDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            punchDriver.moveInputScale = 1f;
            punchDriver.aimType = AISkillDriver.AimType.MoveDirection;
            punchDriver.ignoreNodeGraph = false;
            punchDriver.shouldSprint = false;
            punchDriver.shouldFireEquipment = false;
            punchDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            punchDriver.driverUpdateTimerOverride = -1f;
            punchDriver.resetCurrentEnemyOnNextDriverSelection = false;
            punchDriver.noRepeat = false;
            punchDriver.nextHighPriorityOverride = null;

            // Last resort, with no skill slot and no distance cap. When every driver above fails,
            // the AI still closes in on its current enemy.
            AISkillDriver chaseDriver = master.AddComponent<AISkillDriver>();
            chaseDriver.customName = "Chase";
            chaseDriver.skillSlot = SkillSlot.None;
            chaseDriver.requireSkillReady = false;
            chaseDriver.minDistance = 0f;
            chaseDriver.maxDistance = float.PositiveInfinity;
            chaseDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            chaseDriver.activationRequiresTargetLoS = false;
            chaseDriver.activationRequiresAimTargetLoS = false;
            chaseDriver.activationRequiresAimConfirmation = false;
            chaseDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            chaseDriver.moveInputScale = 1f;
            chaseDriver.aimType = AISkillDriver.AimType.MoveDirection;
            chaseDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
        }
    }
}
