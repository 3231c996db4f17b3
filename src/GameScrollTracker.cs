/*
 * Tracks the horizontal scroll of the welcome-screen game logos, which sit kScreenWidth apart so
 * that game i is centered at x = -i * kScreenWidth. Update highlights the nearest game and shrinks
 * logos away from the center, OnReleased snaps to a game, and ScrollToGame springs the panel
 * there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameScrollTracker : MonoBehaviour
{
    public GUIController guiController;
    public Games games;
    public List<UISprite> gameButtons;
    public List<Transform> gameLogos;

    private const float kScreenWidth = GUIController.kGameLogoSpace;

    private float lastPos = -1;
    
    void Start()
    {
        StartCoroutine(InitSoftClip());
    }

    private IEnumerator InitSoftClip()
    {
        // Initialize on the next frame (for widest screen).
        yield return null;

        UIPanel panel = GetComponent<UIPanel>();
        // Softness is half the clip width left after one logo space and both anchor offsets,
        // fading the logos beside the centered one.
        panel.clipSoftness = new Vector2((panel.baseClipRegion.z - kScreenWidth - panel.leftAnchor.relative * 2) / 2, 0);
    }

    public void OnReleased()
    {
        float v = GetComponent<UIScrollView>().currentMomentum.x * 1000;
        float pos = transform.localPosition.x;

        // Above a momentum of 50 the snap follows the scroll direction: at game 1.3, negative
        // momentum gives 2 and positive gives 1, while a slower release rounds to 1.
        float game = -pos / kScreenWidth;
	if (Mathf.Abs(v) > 50) {
	    // Fast scroll
	    if (v < 0) {
		game = Mathf.Ceil(game);
	    } else {
		game = Mathf.Floor(game);
	    }
	} else {
	    // Slow scroll
	    game = Mathf.Round(game);
	}

        int gameIndex = (int)game;
        // Releasing on the already selected game only springs back into place; any other game is
        // selected through the controller.
        if (gameIndex == guiController.GetSelectedGame()) {
            ScrollToGame(gameIndex);
        } else {
            guiController.SelectWelcomeModel(gameIndex, -1, false);
        }
    }

    public int GetSelected()
    {
	int game = Mathf.RoundToInt(-transform.localPosition.x / kScreenWidth);
	return Mathf.Clamp(game, 0, games.games.Length - 1);
    }

    public void Update()
    {
	float pos = transform.localPosition.x;
	// Work is redone only when the position changes; lastPos starts at -1, so the first frame
	// normally updates.
	if (pos != lastPos) {
	    lastPos = pos;
	    int hl = GetSelected(); // Game to highlight
	    for (int i = 0; i < gameButtons.Count; i++) {
		bool select = (i == hl);
		gameButtons[i].spriteName = GUIController.GetGameButtonSprite(select);

		float dist = Mathf.Abs(pos + i * kScreenWidth) / kScreenWidth;
		// Scale falls from 1 at the center to 0.95 one spacing away, e.g. half a spacing gives
		// 0.975.
		gameLogos[i].localScale = Vector3.one * Mathf.Lerp(1, 0.95f, Mathf.Clamp01(dist));
	    }
	}
    }

    public void ScrollToGame(float index)
    {
	index = Mathf.Clamp(index, 0, games.games.Length - 1);
        Vector3 target = transform.localPosition;
        target.x = -index * kScreenWidth;
        SpringPanel.Begin(gameObject, target, 5);
    }
}
