/*
 * Spawns characters through an ObjectStorage and, when summon options are given, hands those
 * options to every created object that has a logic character and sets it to the Prepare state.
 * SummonOptions carries deploy-jump settings. FillOptionsForProducedCharacters loads a fixed
 * preset with the JumpOutFromProductionBuilding trajectory, and Copy and Reset let one instance be
 * refilled.
 */
using System.Collections.Generic;
using LorbeRen;
using Assets.Scripts.BattleSystem.ObjectStorageFacilities.Storage;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using Mathfp;

namespace Assets.Scripts.Logic
{
    public class LogicSummoner
    {
        private ObjectStorage _objectStorage;

        public LogicSummoner(ObjectStorage objectStorage)
        {
            _objectStorage = objectStorage;
        }

        public void SummonCharacter(CardIdEnum cardId, ushort level, FixedPointVector2 position, LogicPlayerType playerType, int count = 0, SummonOptions summonOptions = null, bool dontCenterInsideCell = false)
        {
            // The storage only learns whether options exist, as a bool; the options themselves are
            // applied to each character below. The ushort level is narrowed to a byte here.
            List<GameObjectBase> objects = _objectStorage.CreateObjectsOnScene(cardId, (byte)level, position, playerType, count, summonOptions != null, dontCenterInsideCell);
            foreach (GameObjectBase gameObject in objects)
            {
                LogicCharacter logicCharacter = gameObject.GetLogicCharacter();
                // GetLogicCharacter is a plain cast, so it yields null only when the object's
                // logic part is null.
                if (logicCharacter == null) continue;

                if (summonOptions != null)
                {
                    logicCharacter.SetSummonOptions(summonOptions);
                    // Without options the loop changes nothing, so each character stays as the
                    // storage created it.
                    logicCharacter.SetState(LogicGameObject.State.Prepare);
                }
            }
        }
    }

    public class SummonOptions
    {
        public bool UseDeployJump;
        public float DeployJumpAltitude;
        public float DeployJumpDurationInSeconds;
        public JumpFXTrajectoryTypes DeployJumpTrajectory;

        public void Copy(SummonOptions source)
        {
            UseDeployJump = source.UseDeployJump;
            DeployJumpAltitude = source.DeployJumpAltitude;
            DeployJumpDurationInSeconds = source.DeployJumpDurationInSeconds;
            DeployJumpTrajectory = source.DeployJumpTrajectory;
        }

        /// <summary>
        /// Only the flag is cleared; altitude, duration and trajectory keep their previous values.
        /// </summary>
        public void Reset()
        {
            UseDeployJump = false;
        }

        public void FillOptionsForProducedCharacters()
        {
            UseDeployJump = true;
            DeployJumpAltitude = 2f;
            DeployJumpDurationInSeconds = 0.5f;
            DeployJumpTrajectory = JumpFXTrajectoryTypes.JumpOutFromProductionBuilding;
        }
    }
}
