/*
 * Shared animation view for enemies that maps idle, run, fall, land, hurt and death requests to
 * named animations, with Idle_01 and Run looping. Subclasses override the states their enemy
 * lacks, either with empty bodies or with InvalidStateError.
 */
using System;
using System.Collections.Generic;

namespace Goth {
    public abstract class EnemyView : CharacterView {
        static readonly HashSet<string> k_loopingAnimations = new HashSet<string> {
        "Idle_01",
        "Run"
    };

        public override HashSet<string> LoopingAnimations => k_loopingAnimations;

        public override void TriggerIdle() {
            TriggerAnimation("Idle_01", null, 0);
        }

        public override void TriggerSliding() {
            // Sliding plays a randomly chosen idle animation from AnimationIdentifiers rather than
            // a fixed name.
            string animationName = AnimationIdentifiers.GetRandomIdle();
            TriggerAnimation(animationName, null, 0);
        }

        public override void TriggerRun() {
            TriggerAnimation("Run", null, 0);
        }

        public override void TriggerFalling() {
            TriggerAnimation("Jump_Fall", null, 0);
        }

        public override void TriggerGrounded() {
            TriggerAnimation("Jump_Land", null, 1);
        }

        public override void TriggerHurt(Action callback = null) {
            TriggerAnimation("Hurt", callback, 1);
        }

        public override void TriggerDeath(Action callback = null) {
            TriggerAnimation("Destroyed", callback, 2);
        }
    }
}
