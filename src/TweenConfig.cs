/*
 * Serializable inspector settings turned into a GoTweenConfig that carries the delay and ease
 * type.
 */
using UnityEngine;

[System.Serializable]
public class TweenConfig {
	public float duration;
	public GoEaseType easeType;

	public float delay;

	public GoTweenConfig CreateGoTweenConfig (){
		return new GoTweenConfig {
			delay = this.delay,
			easeType = this.easeType,
		};
	}
}
