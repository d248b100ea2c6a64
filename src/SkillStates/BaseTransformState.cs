/*
 * Bare skill state that forwards OnEnter, Update and OnExit to the base and carries a
 * BastionStateDef field.
 */
using EntityStates;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    internal class BaseTransformState : BaseSkillState
    {
        public BastionStateDef stateDef;

        public override void OnEnter() { base.OnEnter(); }
        public override void Update() { base.Update(); }
        public override void OnExit() { base.OnExit(); }
    }
}
