using JJBAMod.Modules;
using RoR2;
using UnityEngine;
using RoR2.CharacterAI;

namespace JJBAMod.Survivors.Diego
{
    /// <summary>
    /// Builds the AI master for this body. Risk of Rain 2's AI tries skill drivers in the order
    /// they are added, so the order below is the priority order.
    /// </summary>
    public static class DiegoAI
    {
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            // The master prefab is tied to this body prefab. Every driver below is added to it.
            GameObject master = Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);

            BaseAI baseAI = master.GetComponent<BaseAI>();
            // A short damp time with a 360 degree per second cap lets the aim swing onto a new
            // target within about a second.
            baseAI.aimVectorDampTime = 0.1f;
            baseAI.aimVectorMaxSpeed = 360f;

            // Tried first: within 8m the primary is held whether or not it is ready, so melee
            // always comes ahead of the other skills at close range.
            AISkillDriver swordDriver1 = master.AddComponent<AISkillDriver>();
            swordDriver1.customName = "Use Primary Swing";
            swordDriver1.skillSlot = SkillSlot.Primary;
            swordDriver1.requiredSkill = null;
            swordDriver1.requireSkillReady = false;
            swordDriver1.requireEquipmentReady = false;
            // Infinite health bounds mean health never rules this driver out.
            swordDriver1.minUserHealthFraction = float.NegativeInfinity;
            swordDriver1.maxUserHealthFraction = float.PositiveInfinity;
            swordDriver1.minTargetHealthFraction = float.NegativeInfinity;
            swordDriver1.maxTargetHealthFraction = float.PositiveInfinity;
            swordDriver1.minDistance = 0f;
            swordDriver1.maxDistance = 8f;
            swordDriver1.selectionRequiresTargetLoS = false;
            swordDriver1.selectionRequiresOnGround = false;
            swordDriver1.selectionRequiresAimTarget = false;
            // -1 means this driver can be selected any number of times.
            swordDriver1.maxTimesSelected = -1;
            swordDriver1.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            swordDriver1.activationRequiresTargetLoS = false;
            swordDriver1.activationRequiresAimTargetLoS = false;
            swordDriver1.activationRequiresAimConfirmation = false;
            swordDriver1.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            swordDriver1.moveInputScale = 1f;
            swordDriver1.aimType = AISkillDriver.AimType.AtMoveTarget;
            swordDriver1.ignoreNodeGraph = false;
            swordDriver1.shouldSprint = false;
            swordDriver1.shouldFireEquipment = false;
            swordDriver1.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            swordDriver1.driverUpdateTimerOverride = -1f;
            swordDriver1.resetCurrentEnemyOnNextDriverSelection = false;
            swordDriver1.noRepeat = false;
            swordDriver1.nextHighPriorityOverride = null;

            // Same 0-8m range as the primary, which sits above it. This driver is only reached
            // when the primary driver is passed over.
            AISkillDriver fireBomb1 = master.AddComponent<AISkillDriver>();
            fireBomb1.customName = "Use Secondary First Bomb";
            fireBomb1.skillSlot = SkillSlot.Secondary;
            fireBomb1.requireSkillReady = true;
            fireBomb1.minDistance = 0f;
            fireBomb1.maxDistance = 8f;
            fireBomb1.selectionRequiresTargetLoS = false;
            fireBomb1.selectionRequiresOnGround = false;
            fireBomb1.selectionRequiresAimTarget = false;
            fireBomb1.maxTimesSelected = -1;
            fireBomb1.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            fireBomb1.activationRequiresTargetLoS = false;
            fireBomb1.activationRequiresAimTargetLoS = false;
            // Unlike the primary, this driver fires only once the aim is confirmed on the target.
            fireBomb1.activationRequiresAimConfirmation = true;
            fireBomb1.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            fireBomb1.moveInputScale = 1f;
            fireBomb1.aimType = AISkillDriver.AimType.AtMoveTarget;
            fireBomb1.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            // Covers the 8-20m gap and needs line of sight. Strafing keeps the body at range while
            // the utility recharges.
            AISkillDriver fireBomb2 = master.AddComponent<AISkillDriver>();
            fireBomb2.customName = "Use Utility Bomb Dash";
            fireBomb2.skillSlot = SkillSlot.Utility;
            fireBomb2.requireSkillReady = true;
            fireBomb2.minDistance = 8f;
            fireBomb2.maxDistance = 20f;
            fireBomb2.selectionRequiresTargetLoS = true;
            fireBomb2.selectionRequiresOnGround = false;
            fireBomb2.selectionRequiresAimTarget = false;
            fireBomb2.maxTimesSelected = -1;
            fireBomb2.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            fireBomb2.activationRequiresTargetLoS = false;
            fireBomb2.activationRequiresAimTargetLoS = false;
            fireBomb2.activationRequiresAimConfirmation = false;
            fireBomb2.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            fireBomb2.moveInputScale = 1f;
            fireBomb2.aimType = AISkillDriver.AimType.AtMoveTarget;
            fireBomb2.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            // Overlaps both ranges above. Because it is added after them, the special is used only
            // when the earlier drivers do not apply.
            AISkillDriver movementBTFO = master.AddComponent<AISkillDriver>();
            movementBTFO.customName = "Use Special Sheer Heart Attack";
            movementBTFO.skillSlot = SkillSlot.Special;
            movementBTFO.requireSkillReady = true;
            movementBTFO.minDistance = 0f;
            movementBTFO.maxDistance = 20f;
            movementBTFO.selectionRequiresTargetLoS = false;
            movementBTFO.selectionRequiresOnGround = false;
            movementBTFO.selectionRequiresAimTarget = false;
            movementBTFO.maxTimesSelected = -1;
            movementBTFO.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            movementBTFO.activationRequiresTargetLoS = false;
            movementBTFO.activationRequiresAimTargetLoS = false;
            movementBTFO.activationRequiresAimConfirmation = false;
            movementBTFO.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            movementBTFO.moveInputScale = 1f;
            movementBTFO.aimType = AISkillDriver.AimType.AtMoveTarget;
            movementBTFO.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            // Fallback with no skill and no distance limit. It has to stay last, or the AI would
            // close in without ever attacking.
            AISkillDriver chase = master.AddComponent<AISkillDriver>();
            chase.customName = "Chase";
            chase.skillSlot = SkillSlot.None;
            chase.requireSkillReady = false;
            chase.minDistance = 0f;
            chase.maxDistance = float.PositiveInfinity;
            chase.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            chase.activationRequiresTargetLoS = false;
            chase.activationRequiresAimTargetLoS = false;
            chase.activationRequiresAimConfirmation = false;
            chase.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            chase.moveInputScale = 1f;
            chase.aimType = AISkillDriver.AimType.AtMoveTarget;
            chase.buttonPressType = AISkillDriver.ButtonPressType.Hold;
        }
    }
}
