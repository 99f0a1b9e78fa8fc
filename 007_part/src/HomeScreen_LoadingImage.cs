/*
 * Alternates a sprite between two frames about once per second while the component is enabled,
 * restarting the timer on each enable.
 */
using UnityEngine;

public class HomeScreen_LoadingImage : MonoBehaviour
{
	public UISprite m_Sprite;
	private float dt;
	private const int TimeDuration = 1;		//Making sprite change every second.

	void OnEnable()
	{
		dt = 0;
	}
	
	void Update()
	{
		dt += Time.deltaTime;

		if(dt > TimeDuration)
		{
			// Resetting to zero rather than subtracting drops any overshoot, so swaps drift
			// slightly later than exact one-second steps.
			dt = 0;
			// Any other current sprite name, including an unexpected one, switches to frame 1.
			if(m_Sprite.spriteName == "search_minifig_1_200x160-px")
			{
				m_Sprite.spriteName = "search_minifig_2_200x160-px";
			}
			else
			{
				m_Sprite.spriteName = "search_minifig_1_200x160-px";
			}
		}
	}
}
