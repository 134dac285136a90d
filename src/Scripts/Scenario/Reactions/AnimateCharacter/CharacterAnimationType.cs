/*
 * Appear and disappear variants of a character animation, each in normal and fast form.
 */
namespace HOGFramework.model.scenario.reaction {

	public enum CharacterAnimationType {

		Appear,

		Disappear,

		AppearFast,

		DisappearFast

	} // enum CharacterAnimationType

} // namespace HOGFramework.model.scenario.reaction
