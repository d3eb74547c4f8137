/*
 * Holds the skier physics body and the snow condition for derived controllers, with empty virtual
 * Release, OnExit and Update hooks that subclasses override.
 */
namespace Skiing {
    public class SkierControllerBase {
        protected SkierPhysics Body;
        protected Magic.Game.Common.User.Weather SnowCondition;

        public SkierControllerBase(SkierPhysics body,
                  Magic.Game.Common.User.Weather snowCondition) {
            Body = body;
            SnowCondition = snowCondition;
        }

        public virtual void Release() {
        }

        public virtual void OnExit() {
        }

        public virtual void Update(bool triggerFlagSound) {
        }
    }
}
