/*
 * Shows the black-hole panel once the game nears the black-hole stage, with its level, a tinted
 * recreate button and a stability button unlocked by a tutorial. Recreate either refuses or, after
 * confirmation, restarts the game.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBlackHole : MonoBehaviour 
{
	#region Public Variables

    public RectTransform Contents;
    public Text TXT_Level;
    public Button BTN_Recreate;
    public Button BTN_Stable;
    public DLG_Confirm DLG_FailRecreate;
    public DLG_Confirm DLG_ConfirmRecreate;

    public Color Recreate_DisabledColor = new Color(1, .5f, .5f, .5f);
    public Color Recreate_EnabledColor = Color.white;

	#endregion

	#region Public Properties

    public Game Game { get { return Game.Instance; } }
    public int ReqRecreateLevel { get { return Game.Stats.RequiredCriticalMass; } }

	#endregion

	#region Public Functions

    public void Update()
    {
        if (Game == null)
        {
            return;
        }

        float softId = Game.GetStageSoftId();
        // The panel appears as the soft stage id goes from 2.5 to 3.
        float show = Mathf2.Unlerp(2.5f, 3, softId);

        Contents.gameObject.SetActive(show > 0);
        if (Contents.gameObject.activeInHierarchy)
        {
            // Scale is 1 / Lerp(.5, 1, show): 2 when just shown, about 1.33 at show 0.5 and 1 when
            // fully shown, so the panel shrinks into place.
            Contents.localScale = Vector3.one / Mathf.Lerp(.5f, 1f, show);

            StageBlackHole blackhole = Game.Stages[3] as StageBlackHole;

            TXT_Level.text = "Level: " + blackhole.Level;

            if (BTN_Recreate != null)
            {
                ColorBlock col = BTN_Recreate.colors;
                // Only the tint changes; the button stays clickable, and Recreate handles a level
                // that is too low.
                col.normalColor = blackhole.Level < ReqRecreateLevel ? Recreate_DisabledColor : Recreate_EnabledColor;
                BTN_Recreate.colors = col;
            }

            if (BTN_Stable != null)
            {
                BTN_Stable.gameObject.SetActive(Game.Tutorial.HasPassed(Tutorial.TutId_Stability));
            }
        }
    }

    public void Recreate()
    {
        StageBlackHole blackhole = Game.Stages[3] as StageBlackHole;

        // Below the level required by the stats, only a notice is shown and its result is ignored.
        if (blackhole.Level < ReqRecreateLevel)
        {
            DLG_FailRecreate.Show((result) =>
            {

            });
        }
        else
        {
            DLG_ConfirmRecreate.Show((result) =>
            {
                if (result)
                {
                    Game.RestartGame();
                }
            });
        }
    }
	#endregion
}
