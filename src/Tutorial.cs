/*
 * Runs a scripted, resumable tutorial and story dialogue for the game, along with an animated
 * pointing hand that guides the player's taps and drags. Start spawns the hand and runs DoTutorial
 * as a coroutine. DoTutorial walks through numbered steps in ascending order, and each step is
 * guarded by IsSkip, which skips any step whose number is below the saved progress and otherwise
 * records that number in tutorialId. Serialize saves and restores tutorialId, so a reloaded game
 * resumes at the last step reached. Most steps wait on game state such as tower level, restart
 * count, open panels or dialog activity, and point the hand at a target through HandData, whose
 * Update is driven from LateUpdate to place, scale and fade the hand image.
 */
using System; // Exception
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The inspector fields hold the UI pieces that the tutorial hides, enables or points at.
/// IAPButton, CosmeticsButton, RankUI, AutoDrop_RevealParticles, Sound_AutoDropReveal and
/// DLG_CastleFusion are null-checked before each use. The rest are used directly by DoTutorial at
/// some point and need to be assigned.
/// </summary>
public class Tutorial : MonoBehaviour
{
    /// <summary>
    /// Tower levels at which the stage cycles begin. WaitingForTower uses S2TStartId (6),
    /// S3TStartId (12) and S4StartId (18) as thresholds in the steps that comment on reaching a new
    /// stage.
    /// </summary>
    const int S1TStartId = 0;
    const int S2TStartId = 6;
    const int S3TStartId = 12;
    const int S4StartId = 18;

    /// <summary>
    /// These step numbers are marked with IsSkip but guard no step of their own. 202 is recorded
    /// right after step 200 finishes, and 7000 after the last step (6000). HasPassed with either
    /// value therefore tells whether the player has got that far.
    /// </summary>
    public const int TutId_Stability = 7000;
    public const int TutId_StarterPack = 202;

    /// <summary>
    /// Instantiated by Start for the main hand, and again in step 230 for a second hand placed
    /// under the menu. HandData treats its first child as the hand image.
    /// </summary>
    public Transform HandPrefab;

    public UISTowers ShopUI;
    public DLG_MessageBox MessageBox;
    public Button StoreButton;
    public LayoutGroup StoreGrid;
    public Button StoreCloseButton;

    public Button UpgradesButton;
    public RectTransform UpgradesGrid;
    public Button UpgradesCloseButton;
    public UIShop UpgradesUI;

    public Button CosmeticsButton;

    public Game Game { get { return Game.Instance; } }
        
    /// <summary>
    /// Step number most recently passed to IsSkip. It stays at -1 until the first numbered call,
    /// and until then IsSkip() never reports a skip.
    /// </summary>
    private int lastTutId = -1;

    public Button IAPButton;
    public Button BTN_PreviousStage;
    public Button BTN_NextStage;
    public DialogManager Dialog;
    public UIRank RankUI;
    public ParticleSystem AutoDrop_RevealParticles;
    public AudioSourceRandomizer Sound_AutoDropReveal;
    public DLG_ConfirmTxt DLG_ConfirmGeneric;
    public DialogBox DLG_CastleFusion;
    public UIMenu MenuUI;
    public UIStarterPackOffer DLG_StarterPack;

    /// <summary>
    /// Returns null once DoTutorial has finished, because the end of the coroutine clears hand.
    /// </summary>
    public HandData GetHand() { return hand; }
    public HandData hand;

    /// <summary>
    /// Rebuilds the tutorial from scratch. It destroys any hand left from an earlier run, spawns a
    /// fresh one under this object, and restarts DoTutorial. ResetToFactory relies on this to
    /// replay the tutorial after zeroing tutorialId.
    /// </summary>
    public void Start()
    {
        if (hand != null && hand.Hand != null)
            Destroy(hand.Hand.gameObject);
        hand = new HandData();
        hand.Hand = UnityExt.Instantiate(HandPrefab, transform, true, false);

        // Stopping the previous coroutine first keeps two runs from driving the same dialog and
        // hand at once.
        if (tutorialRoutine != null)
            StopCoroutine(tutorialRoutine);

        tutorialRoutine = StartCoroutine(DoTutorial());
    }

    /// <summary>
    /// HandData is a plain class with no Unity callbacks, so the main hand is animated from here
    /// every frame. Once DoTutorial ends and nulls hand, nothing runs.
    /// </summary>
    public void LateUpdate()
    {
        if (hand != null)
            hand.Update();
    }

    /// <summary>
    /// Both checks and records progress. Passing a step number makes it the current step. If the
    /// saved tutorialId is already past that step, the step is reported as skipped; otherwise
    /// tutorialId is moved to that step. Example: with a saved tutorialId of 50, IsSkip(10) through
    /// IsSkip(40) return true, IsSkip(50) returns false and keeps 50, and IsSkip(60) returns false
    /// and stores 60. Called with no argument, it rechecks the current step, so if tutorialId is
    /// raised by other code (for example a Serialize load) while a step is waiting, the wait loops
    /// see a skip and end early.
    /// </summary>
    bool IsSkip(int tutId = -1)
    {
        if (tutId >= 0)
            lastTutId = tutId;

        if (lastTutId >= 0)
        {
            // The comparison is strict, so the step equal to the saved id is replayed rather than
            // skipped. A step interrupted by quitting the game is therefore shown again on the
            // next run.
            if (tutorialId > lastTutId)
                return true;

            // This can only raise tutorialId here, because the branch above already returned for
            // lower current values.
            tutorialId = lastTutId;
        }

        return false;
    }

    /// <summary>
    /// Inclusive, so it returns true as soon as the given step has been entered, not only after it
    /// has finished.
    /// </summary>
    public bool HasPassed(int tutId)
    {
        return (this.tutorialId >= tutId);
    }

    public WaitForEndOfFrame Wait() { return waitForEndOfFrame; }
    /// <summary>
    /// Shared cached yield instructions, so the many one-frame and tenth-of-a-second waits in
    /// DoTutorial reuse one object each.
    /// </summary>
    static WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
    static WaitForSeconds waitTenthSecond = new WaitForSeconds(0.1f);

    /// <summary>
    /// Loop condition for waiting on a speech. It returns false, ending the wait, when the dialog
    /// closes or when the step becomes skipped. In the skipped case it also cancels the speech, so
    /// nothing is left talking over a later step.
    /// </summary>
    bool WaitingForDialog()
    {
        if (IsSkip())
        {
            Dialog.CancelSpeech();
            return false;
        }

        return Dialog.IsActive;
    }

    /// <summary>
    /// Same pattern as WaitingForDialog, but for MessageBox: on a skip the box is hidden before the
    /// wait ends.
    /// </summary>
    bool WaitForMessageBox()
    {
        if (IsSkip())
        {
            MessageBox.Hide();
            return false;
        }

        return MessageBox.IsShowing;
    }

    /// <summary>
    /// Waits until the combined tower power is high enough, not just until one tower reaches a
    /// level. The loop sums power^id over every tower on every stage and takes log base 3 of that
    /// sum. With the default power 3, a single level-12 tower gives exactly 12, while two give 12 +
    /// log3(2), about 12.63. A threshold of 12.01 used with power 3 therefore needs more than one
    /// level-12 tower, or one of a higher level.
    /// </summary>
    bool WaitingForTower(float towerId, float power = 3.0f)
    {
        if (IsSkip())
            return false;

        // An open tower-unlocked reveal keeps the wait going, so no speech starts on top of the
        // reveal.
        if (Reveal_TowerUnlocked.ShowCount > 0)
            return true;

        // Cheap early exit: while the highest tower level is still below the integer part of
        // towerId, the sum cannot matter yet.
        if (Game.Stats.GameTowerLevel < Mathf.FloorToInt(towerId))
            return true;

        var stages = Game.Stages;
        var tot = 0.0f;
        for (int s = 0; s < stages.Length; ++s)
        {
            var stage = stages[s];
            for (int t = 0; t < stage.Towers.Count; ++t)
            {
                var tower = stage.Towers[t];
                var tid = Game.GetTowerId(tower);
                tot += Mathf.Pow(power, tid);
            }
        }

        // With no towers at all, tot is 0 and the logarithm is negative infinity, which keeps the
        // wait going.
        tot = Mathf.Log(tot, 3.0f);

        return tot < towerId;
    }

    /// <summary>
    /// Integer overload: waits while a tower reveal is showing or until the game's tower level
    /// reaches towerId. It stops at once if the step becomes skipped.
    /// </summary>
    bool WaitingForTower(int towerId)
    {
        return !IsSkip() && (Reveal_TowerUnlocked.ShowCount > 0 || Game.Stats.GameTowerLevel < towerId);
    }

    /// <summary>
    /// Waits until the restart count reaches resetId. Like the tower waits, it holds while a reveal
    /// is showing and stops if the step is skipped.
    /// </summary>
    bool WaitingForReset(int resetId)
    {
        return !IsSkip() && (Reveal_TowerUnlocked.ShowCount > 0 || Game.Stats.RestartCount < resetId);
    }

    /// <summary>
    /// Waits until the player is ready to restart for the resetId-th time. That means having
    /// resetId-1 restarts and reaching tower level 21+(resetId-1). Example: resetId 3 waits for 2
    /// restarts and then tower level 23. Any restart count at or above resetId ends the wait
    /// immediately.
    /// </summary>
    bool WaitingForRestartReady(int resetId)
    {
        if (IsSkip())
            return false;

        if (Reveal_TowerUnlocked.ShowCount > 0)
            return true;

        if (Game.Stats.RestartCount < resetId - 1)
            return true;

        if (Game.Stats.RestartCount == resetId - 1)
        {
            // The required tower level rises by one with each cycle, starting from 21 for the
            // first restart.
            if (WaitingForTower(21 + (resetId - 1)))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Persists tutorial progress. A null tutorial still writes 0 and still reads a value, so the
    /// stream layout stays the same whether or not a Tutorial exists. On reading, the loaded value
    /// replaces tutorialId directly, without passing through IsSkip.
    /// </summary>
    public static void Serialize(Serializer serializer, Tutorial tutorial)
    {
        var tutId = serializer.SerializeInline(tutorial != null ? tutorial.tutorialId : 0);

        if (tutorial != null)
            tutorial.tutorialId = tutId;

        // Old levels info are deleted, to force players to restart
        if (serializer.Version < 15)
        {
            // When writing, a zero count with no strings after it is emitted, so the loop body
            // never runs.
            if (serializer.IsWriting)
            {
                const int count = 0;
                serializer.SerializeInline(count);

                for (int i = 0; i < count; i++)
                {
                    // Dump the string
                    var empty = string.Empty;
                    serializer.SerializeInline(empty);
                }
            }
            else
            {
                // When reading, the stored count is read and that many strings are read and
                // discarded, keeping the stream aligned for whatever follows.
                int count = 0;
                serializer.Serialize(ref count);

                for (int i = 0; i < count; i++)
                    serializer.SerializeInline(string.Empty);
            }
        }
    }

    /// <summary>
    /// Furthest step reached. It is persisted by Serialize, advanced by IsSkip, and zeroed by
    /// ResetToFactory.
    /// </summary>
    int tutorialId;
    Coroutine tutorialRoutine;
    /// <summary>
    /// The tutorial script. Each block calls IsSkip with the next step number, which records
    /// progress and skips blocks the player has already passed. Inside a block, IsSkip() guards
    /// each wait so a skip ends it promptly. Some setup lines sit outside the guards, such as
    /// enabling buttons and restoring interactability, so returning players get the same UI state
    /// even when every guided step is skipped.
    /// </summary>
    public System.Collections.IEnumerator DoTutorial()
    {
        // Compared against the nullable result of the battle-report dialog at step 305, where it
        // selects the positive reply.
        var ad = true;
        while (!Game.IsLoaded()) yield return Wait();

        var stage0 = Game.Stages[0];
        
        var sgtJackson = Dialog.GetCharacter("Sergeant");
        var offWalter = Dialog.GetCharacter("Officer");
        var liuSimmons = Dialog.GetCharacter("Lieutenant");
        var cptONiel = Dialog.GetCharacter("Captain");
    
        var gameUI = global::Game.Instance.EarthUI;

        // Hides the shop, upgrades, cosmetics and purchase buttons at the start; the later steps
        // reveal each one in turn.
        if (StoreButton != null)
            StoreButton.gameObject.SetActive(false);

        if (UpgradesButton != null)
            UpgradesButton.gameObject.SetActive(false);

        if (CosmeticsButton != null)
            CosmeticsButton.gameObject.SetActive(false);

        if (IAPButton != null)
            IAPButton.gameObject.SetActive(false);

        // Welcome
        if (!IsSkip(10))
        {
            Dialog.BeginSpeech(sgtJackson, "Welcome to the front line Captain,\nSergeant Jackson reporting in!", 4.0f);

            var startTime = Time.time;
            // The welcome speech is capped at 10 seconds, even if the dialog stays active longer.
            while (WaitingForDialog() && Time.time < startTime + 10.0f)
                yield return Wait();

            Dialog.CancelSpeech();
        }

        // First automatic drop pod
        if (!IsSkip(20))
        {
            Log("Force drop");

            // Drops the first pod into slot 4 only if that slot is still free, so a reloaded game
            // does not try to drop into an occupied slot.
            if (stage0.TowerSlots[4].Available)
                stage0.BoxDropper.DropTower(20.0f, stage0.TowerSlots[4]);

            if (!IsSkip())
                yield return new WaitForSeconds(0.5f);
        }

        // The first deployed turret
        if (!IsSkip(30))
        {
            Log("First drop pod");
            
            if (!IsSkip())
				yield return new WaitForSeconds(0.5f);

            // Every slot holding an unopened pod is collected, and the hand cycles over all of
            // them. The wait itself watches only the first pod.
            var boxSlots = stage0.GetSlotsForTower<TowerBox>();

            if (!IsSkip() && boxSlots.Length > 0)
            {
                Dialog.BeginSpeech(sgtJackson, "We've delivered your first turret, tap the drop pod to open it.", -1.0f);
                var towers = new Tower[boxSlots.Length];

                for (int i = 0; i < boxSlots.Length; ++i)
                    towers[i] = boxSlots[i].Tower;

                hand.DoPressAnim(towers);

                TowerBox box = boxSlots[0].Tower as TowerBox;

                // Ends once the first pod is open. It also ends if the slot held something that is
                // not a TowerBox, since the cast then gives null.
                while (!IsSkip() && box != null && box.IsOpen == false)
                    yield return Wait();

                hand.Stop();

                Dialog.CancelSpeech();

                while (!IsSkip() && !stage0.Towers.Any<TowerLaser>()) yield return Wait();

                var tower = stage0.GetTower<TowerLaser>();

                if (tower != null)
                    tower.Shoot.SetTimeN(0.3f);
            }

            if (!IsSkip())
                yield return new WaitForSeconds(2.5f);
        }

        // Harvest biomass explnation
        if (!IsSkip(40))
        {
            Dialog.BeginSpeech(sgtJackson, "Destroying invaders will earn us biomass.", 3.0f);
            while (WaitingForDialog())
                yield return Wait();
        }

        // Force the player to purchase a laser and have it on the second slot
        StoreButton.gameObject.SetActive(true);
        if (!IsSkip(50))
        {
            Log("Buy tower");

            // The shop's close button is disabled so the player cannot leave before buying; it is
            // re-enabled once the purchase is done.
            StoreCloseButton.interactable = false;

            // SetRotation is applied after DoPressAnim because SetAction resets the rotation to
            // zero.
            hand.DoPressAnim(StoreButton).SetRotation(140.0f);
            while (!IsSkip() && ShopUI.gameObject.activeSelf == false) yield return Wait();
            hand.Stop();

            if (StoreGrid.gameObject.activeInHierarchy)
            {
                if (!IsSkip())
                    yield return new WaitForSeconds(0.3f);

                // A failure to find the first shop item is logged instead of thrown. An exception
                // in a coroutine would stop DoTutorial entirely.
                try
                {
                    var item = ShopUI.GetItem(0);
                    var itemBtn = item != null ? item.BTN_BuyBio : null;
                    if (itemBtn != null)
                        hand.DoPressAnim(itemBtn.transform);
                }catch(Exception e) { Debug.LogException(e); }

                if (!IsSkip())
                    yield return new WaitForSeconds(0.2f);

                Dialog.BeginSpeech(offWalter, "Science Officer Walter reporting! We can use this biomass to manufacture turrets.", -1.0f);
                while (!IsSkip() && stage0.Towers.Count == 1) yield return Wait();
                Dialog.CancelSpeech();

                hand.Stop();

                // Moves the second tower from the slot it landed in to slot 7. It is unbound from
                // the old slot before being bound to the new one, and only if slot 7 is free.
                if (stage0.Towers.Count >= 2 && stage0.TowerSlots[7].Available)
                {
                    var tower = stage0.Towers[1];
                    var oldSlot = stage0.GetSlotForTower(tower);

                    oldSlot.Unbind(tower);

                    stage0.TowerSlots[7].Bind(tower, false);
                }
            }

            if (ShopUI.gameObject.activeSelf)
            {
                StoreCloseButton.interactable = true;

                hand.DoPressAnim(StoreCloseButton);
                while (!IsSkip() && ShopUI.gameObject.activeSelf) yield return Wait();
                hand.Stop();
                StoreButton.interactable = false;
            }
        }

        // Force the player to put two towers together
        if (!IsSkip(60) && (stage0.Towers.Count >= 2))
        {
            Log("Merge towers");

            Tower tower1 = stage0.Towers[0], tower2 = stage0.Towers[1];

            // The drag animation runs from the second tower to the first, and Targets keeps that
            // order.
            hand.DoDragAnim(tower2, tower1);

            Dialog.BeginSpeech(offWalter, "Our scientists have developed matter fusing technology. Try dragging these two towers together Captain!", -1.0f);

            while (!IsSkip() && tower1 != null && tower2 != null) yield return Wait();

            hand.Stop();
            Dialog.CancelSpeech();

            // Waits for any tower-unlocked reveal to close before explaining the fusion.
            while (!IsSkip() && Reveal_TowerUnlocked.ShowCount > 0)
                yield return Wait();

            if (!IsSkip())
            {
                Dialog.BeginSpeech(sgtJackson, "Two identical towers will fuse into a more powerful one.", 3.0f);
                while (WaitingForDialog())
                    yield return Wait();
            }
        }

        UpgradesButton.gameObject.SetActive(true);
        // Runs only while automatic drops are still off. If they are already on, steps 70 and 80
        // are passed over, and step 90 records a higher id anyway.
        if (!IsSkip(70) && (stage0.BoxDropper.AllowDrop == false))
        {
            Log("Upgrade drop");

            UpgradesCloseButton.interactable = false;
            hand.DoPressAnim(UpgradesButton).SetRotation(140.0f);
            while (!IsSkip() && UpgradesUI.gameObject.activeSelf == false) yield return Wait();
            hand.Stop();

            if (!IsSkip())
                yield return new WaitForSeconds(0.2f);

            if (UpgradesGrid.gameObject.activeInHierarchy)
            {
                try
                {
                    // Looks up the upgrade item by its display name. A failed lookup is logged,
                    // and the step carries on without pointing at the item.
                    var item = UpgradesUI.GetItem("Tower Drop In");
                    var itemBtn = item != null ? item.BTN_Buy : null;
                    if (itemBtn != null)
                        hand.DoPressAnim(itemBtn.transform);
                } catch (Exception e) { Debug.LogException(e); }

                Dialog.BeginSpeech(offWalter, "Drop pods are ready! We can now call for a tower to be dropped every 10 seconds.", -1.0f);

                while (!IsSkip() && stage0.BoxDropper.AllowDrop == false) yield return Wait();

                Dialog.CancelSpeech();

                hand.Stop();

                // AllowDrop is switched off again right away, so no pod falls until the reveal a
                // few lines below turns it back on.
                stage0.BoxDropper.AllowDrop = false;

                if (!IsSkip())
                    yield return new WaitForSeconds(0.7f);
            }

            if (UpgradesUI.IsActive) UpgradesUI.NavigateBack();

            if (!IsSkip())
                yield return new WaitForSeconds(1.2f);

            stage0.BoxDropper.AllowDrop = true;
            // Sets the drop timer 0.7 seconds short of its interval and targets slot 7, which step
            // 50 left empty by moving a tower out of it.
            stage0.BoxDropper.Drop.SetTime(stage0.BoxDropper.Drop.Interval - 0.7f);
            stage0.BoxDropper.NextDropSlotId = 7;

            gameUI.DropPodProgress.gameObject.SetActive(true);

            if (AutoDrop_RevealParticles != null)
                AutoDrop_RevealParticles.Play();

            if (Sound_AutoDropReveal != null)
                Sound_AutoDropReveal.Play();

            if(!IsSkip())
                yield return new WaitForSeconds(1.6f);

            UpgradesCloseButton.interactable = true;

            if (UpgradesUI.IsActive)
            {
                hand.DoPressAnim(UpgradesCloseButton);
                while (!IsSkip() && UpgradesUI.gameObject.activeSelf) yield return Wait();
                hand.Stop();
            }
            UpgradesButton.interactable = false;

            // This step is nested inside step 70, so it only runs on the same pass that revealed
            // the automatic drops.
            if (!IsSkip(80))
            {
                Dialog.BeginSpeech(sgtJackson, "Low level towers will now fall onto any spare platforms.", 3.0f);
                while (WaitingForDialog())
                    yield return Wait();
            }
        }

        if (!IsSkip(90))
        {
            int t = 0;
            // Polls for up to one second, ten tenths, for a second laser to appear by itself.
            while (t < 10 && !IsSkip() && stage0.Towers.CountWhere<TowerLaser>() <= 1)
            {
                yield return waitTenthSecond;
                ++t;
            }

            // If a pod is still closed, the hand points at every pod until the player has two
            // lasers.
            if (stage0.Towers.CountWhere<TowerLaser>() == 1 && stage0.Towers.CountWhere<TowerBox>() > 0)
            {
                hand.DoPressAnim(stage0.GetTowers<TowerBox>());

                while (!IsSkip() && stage0.Towers.CountWhere<TowerLaser>() < 2) yield return Wait();

                hand.Stop();
            }
        }

        // Always runs after the early steps, whether they were skipped or not. It turns automatic
        // drops on and makes all four shop and upgrade buttons usable again.
        stage0.BoxDropper.AllowDrop = true;

        StoreButton.interactable = true;
        StoreCloseButton.interactable = true;
        UpgradesButton.interactable = true;
        UpgradesCloseButton.interactable = true;

        // Profiles
        if (!IsSkip())
            yield return new WaitForSeconds(0.5f);

        if (IAPButton != null)
        {
            IAPButton.gameObject.SetActive(true);
        }

        // Skins
        if (!IsSkip())
            yield return new WaitForSeconds(0.5f);

        if (CosmeticsButton != null)
        {
            CosmeticsButton.gameObject.SetActive(true);
        }

        // From here on, most steps wait for a tower-level or restart threshold and then play a
        // short conversation. Each WaitingForDialog loop holds until that line finishes or the
        // step is skipped.
        if (!IsSkip(110))
        {
            while (WaitingForTower(2)) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Such power!", 2.0f);
            while (WaitingForDialog())
                yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "This level of tower will be able to destroy the largest of creatures with ease!", 3.0f);
            while (WaitingForDialog())
                yield return Wait();
        }

        // Free Coins
        if (!IsSkip(115) && Game.Coins == 0.0)
        {
            while (Game.Coins == 0.0 && WaitingForTower(3)) yield return Wait();

            // The coin speech is only given if a coin actually arrived; reaching level 3 without a
            // coin silently ends the step.
            if (Game.Coins > 0.0)
            {
                if (!IsSkip())
                    yield return new WaitForSeconds(2.5f);

                Dialog.BeginSpeech(sgtJackson, "That drop pod contained a coin! We'll need those to purchase advanced upgrades.", 3.0f);
                while (WaitingForDialog())
                    yield return Wait();
            }
        }

        if (!IsSkip(120))
        {
            while (WaitingForTower(3)) yield return Wait();

            Dialog.BeginSpeech(offWalter, "These new turrets should make short work of the enemy!", 3.0f);
            while (WaitingForDialog())
                yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "And we are harvesting biomass now at a record rate!", 3.0f);
            while (WaitingForDialog())
                yield return Wait();
        }

        if (!IsSkip(130))
        {
            while (WaitingForTower(4)) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "Excellent work Captain!", 2.0f);
            while (WaitingForDialog())
                yield return Wait();

            Dialog.BeginSpeech(offWalter, "Don't forget to use the extra biomass we're harvesting to manufacture more turrets.", 3.0f);
            while (WaitingForDialog())
                yield return Wait();
        }

        // Towers overload explanation
        if (!IsSkip(140))
        {
            while (WaitingForTower(5)) yield return Wait();

            Dialog.BeginSpeech(offWalter, "The power of these new turrets...I didn't think it was possible!", 3.0f);
            while (WaitingForDialog())
                yield return Wait();

            // The overpower hint is only explained when force touch is enabled. Otherwise a plain
            // congratulation replaces it.
            if (Game.EnableForceTouch)
            {
                Dialog.BeginSpeech(sgtJackson, "Lets push it even further. We can inspire the troops to increase efficiency.", 3.0f);
                while (WaitingForDialog()) yield return Wait();

                Dialog.BeginSpeech(offWalter, "Excellent point sir! Press harder along the path to temporarily overpower nearby turrets.", 3.0f);

                // The speech is cut short as soon as the player triggers a buff.
                while (WaitingForDialog() && stage0.BuffEntity == null)
                    yield return Wait();

                Dialog.CancelSpeech();

                int t = 0;
                // Allows up to two more seconds for the buff to appear. Without one, the success
                // line is not spoken.
                while (t < 20 && stage0.BuffEntity == null)
                {
                    yield return waitTenthSecond;
                    ++t;
                }

                if (stage0.BuffEntity != null)
                {
                    Dialog.BeginSpeech(sgtJackson, "Great work. All turrets within your influence have doubled output.", 3.0f);
                    while (WaitingForDialog()) yield return Wait();
                }
            }
            else
            {
                Dialog.BeginSpeech(sgtJackson, "Excellent work sir! This should really help our troops on the front line!", 3.0f);
                while (WaitingForDialog()) yield return Wait();
            }
        }

        // Rising up
        if (!IsSkip(200))
        {
            while (WaitingForTower(S2TStartId)) yield return Wait();

            while (!IsSkip() && Game.Stage == stage0) yield return Wait();

            if (!IsSkip() && RankUI != null)
            {
                RankUI.AttemptRankUp();
                // This wait sits inside the IsSkip guard, so a skip during the rank-up still
                // delays the speech by 2.5 seconds.
                yield return new WaitForSeconds(2.5f);
            }

            Dialog.BeginSpeech(sgtJackson, "Command have promoted you to Major!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "Hmmph, so it looks like anyone can make it to Major these days...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "Lieutenant Simmons!", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "...", 1.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "You can now use the above buttons to change between the different levels of our defense.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Don't forget to check back at ground zero for un-opened drop pods!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            if (Game.Stage != stage0)
            {
                if (!IsSkip())
                    yield return new WaitForSeconds(0.8f);

                // If the player is still on another stage, the hand points at the previous-stage
                // button until they return to stage0.
                hand.DoPressAnim(BTN_PreviousStage);

                while (!IsSkip() && Game.Stage != stage0) yield return Wait();

                hand.Stop();
            }
        }

        // Records step 202 between steps 200 and 205; the skip result is not needed here.
        IsSkip(TutId_StarterPack);

        // Merge on the second stage
        if (!IsSkip(205))
        {
            var stage1 = Game.Stages[1];

            while (!IsSkip() && stage1.Towers.Count < 2) yield return Wait();

            hand.DoPressAnim(BTN_NextStage);
            while (!IsSkip() && Game.Stage != stage1) yield return Wait();
            hand.Stop();

            if (!IsSkip() && stage1.Towers.Count >= 2)
            {
                Tower tower1 = stage1.Towers[0], tower2 = stage1.Towers[1];

                // Only towers of the same type are dragged together. Otherwise the step ends
                // without a hint.
                if (tower1.Type == tower2.Type)
                {
                    hand.DoDragAnim(tower2, tower1);

                    while (!IsSkip() && tower1 != null && tower2 != null && Game.Stage == stage1) yield return Wait();

                    hand.Stop();

                    while (!IsSkip() && Reveal_TowerUnlocked.ShowCount > 0 && Game.Stage == stage1)
                        yield return Wait();
                }
            }
        }

        if (!IsSkip(210))
        {
            while (WaitingForTower(7))
                yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "It seems that your tactics are generating more biomass for now...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "We're pegging them back Major! These new towers are shredding them to pieces!", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        if (!IsSkip(215))
        {
            // Ends at tower level 8, or earlier once GetTowerCount(6) is nonzero and
            // GetStageSoftId is at least 0.99.
            while (WaitingForTower(8) && (Game.GetTowerCount(6) == 0 || Game.GetStageSoftId() < 0.99f))
                yield return Wait();

            var endWait = Time.time + 0.2f;
            while(!IsSkip() && Time.time < endWait)
                yield return Wait();

            var spack = Game.Instance.RemoteSetting.StarterPackNPI;
            // The starter-pack offer runs only when its remote setting is not Off, the player is
            // still below tower level 8, and the purchase item reports ready.
            if (spack != Game.RemoteSettingData.States.Off && WaitingForTower(8) && DLG_StarterPack.IAPItem.ReadyForPurchase)
            {
                Dialog.BeginSpeech(sgtJackson, "We could sure use a boost right now.", 3.0f);
                while (WaitingForDialog()) yield return Wait();
                Dialog.BeginSpeech(offWalter, "I'll see if I can strike a deal.", 3.0f);
                while (WaitingForDialog()) yield return Wait();
                
                // Stays true for settings below AskAndBuy, so the pack is shown without asking
                // first.
                var accept = true;
                if (spack >= Game.RemoteSettingData.States.AskAndBuy)
                {
                    // The title and text come from Unity RemoteSettings, with the literal strings
                    // as fallbacks when the keys are absent.
                    var starterTitle = UnityEngine.RemoteSettings.GetString("StarterTitle", "Starter Pack");
                    var starterText = UnityEngine.RemoteSettings.GetString("StarterText", "Want to see Walters deal?");
                    DLG_ConfirmGeneric.Initialise(starterTitle, starterText, "Show me!");
                    var hasValue = false;

                    DLG_ConfirmGeneric.Show(result => { accept = result; hasValue = true; });

                    while (DLG_ConfirmGeneric.isActiveAndEnabled || !hasValue) yield return Wait();
                }

                if (accept)
                {
                    endWait = Time.time + 0.5f;
                    while (!IsSkip() && Time.time < endWait)
                        yield return Wait();

                    if (!IsSkip())
                        DLG_StarterPack.Show();
                }
            }
        }

        if (!IsSkip(220))
        {
            while (WaitingForTower(8)) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "They're sending more invaders Major, but we're pushing back just as hard!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "Hmm I guess you aren't completely incompetent...", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Gain a Counterattack
        if (!IsSkip(230))
        {
            while (WaitingForTower(9))
                yield return Wait();

            Dialog.BeginSpeech(offWalter, "Permission to speak!", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "Out with it Walter!", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Our deep space radar has picked up a signal...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "What kind of signal?", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "A big one sir, we'll need more time to determine the threat...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "I hope you've got a plan Major...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            // The banner-ads prompt is only given when banner ads are currently off.
            if (!Scene.Instance.Settings.GetBannerAds())
            {
                if (!IsSkip())
                    yield return new WaitForSeconds(0.3f);

                // A second hand is parented under the menu so it can point at the settings toggle
                // there. It is not the hand field, so LateUpdate does not drive it, and the loop
                // below updates it manually.
                var menuHand = new HandData();
                menuHand.Hand = UnityExt.Instantiate(HandPrefab, MenuUI.transform, true, false);

                DLG_ConfirmGeneric.Initialise("Bonus", "Enable banner ads in settings for a 20% boost!", "Show me!");
                // Only a positive answer opens the settings and starts the press animation on the
                // ads toggle.
                DLG_ConfirmGeneric.Show(result => { if (result) { MenuUI.NavigateToSelf(); MenuUI.OpenSettings(); menuHand.DoPressAnim(MenuUI.AdsToggle.transform); } });

                // Continues while the prompt is open, or while settings stay open with ads still
                // off. Turning ads on, or closing settings, ends it.
                while (DLG_ConfirmGeneric.isActiveAndEnabled
                        || (!Scene.Instance.Settings.GetBannerAds() && MenuUI.SettingsUI.isActiveAndEnabled))
                {
                    menuHand.Update();
                    yield return Wait();
                }

                Debug.Log("Settings ended");

                menuHand.Stop();
                // The extra hand is destroyed here, so each pass through this step creates and
                // removes its own.
                Destroy(menuHand.Hand.gameObject);
            }
        }

        // Spiraling downwards
        if (!IsSkip(240))
        {
            while (WaitingForTower(10))
                yield return Wait();

            Dialog.BeginSpeech(offWalter, "More news from the radar team!", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "Well?!", 1.5f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Look at these read outs...the alien invaders...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "...they're sending everything they've got...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "Major?! How's that plan coming along?!", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Test Buff
        if (!IsSkip(250))
        {
            while (WaitingForTower(11)) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Some good news! Our scientists are close to a breakthrough, we just need to hold them off a bit longer!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "We're holding them back for now, but for how long...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "Major! If we don't push them back soon it may be too late...", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Test Cycle
        if (!IsSkip(300))
        {
            while (WaitingForTower(S3TStartId))
                yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "...you've done it...we're finally taking the battle to the enemy...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            if (!IsSkip() && RankUI != null)
            {
                RankUI.AttemptRankUp();
                yield return new WaitForSeconds(2.5f);
            }

            Dialog.BeginSpeech(sgtJackson, "Congratulations! You've been promoted to Colonel!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "Yes...\nCongratulations...\nColonel.", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Battle report
        if (!IsSkip(305))
        {
            var waitTime = Time.time + 10.0f;
            // Continues while no report has been completed, tower level 13 is not reached, and
            // either the combined power is under 12.01 or fewer than 10 seconds have passed.
            // Ending by the last two needs both the 10 seconds and the power threshold.
            while (!IsSkip() && (Game.ReviewTask.CompleteCount == 0) && WaitingForTower(13) && (WaitingForTower(12.01f, 3.0f) || Time.time < waitTime))
                yield return Wait();

            waitTime = Time.time + 0.5f;
            while (!IsSkip() && Time.time < waitTime)
                yield return Wait();

            if(!IsSkip() && Game.ReviewTask.CompleteCount == 0)
            { 
                Dialog.BeginSpeech(liuSimmons, "Command wants a battle report.", 3.0f);
                while (WaitingForDialog()) yield return Wait();
                Dialog.BeginSpeech(offWalter, "Right, I'll open a channel.", 3.0f);
                while (WaitingForDialog()) yield return Wait();

                waitTime = Time.time + 0.5f;
                while (!IsSkip() && Time.time < waitTime)
                    yield return Wait();

                bool? dlgResult = null;

                // A positive reply also counts the report as completed.
                Game.ReviewTask.BeginDlg(result => { if (result) Game.ReviewTask.CompleteCount++; dlgResult = result; });

                waitTime = Time.time + 15.0f;
                // The reply gets 15 seconds; after that dlgResult may still be null.
                while (!IsSkip() && dlgResult == null && Time.time < waitTime)
                    yield return Wait();

                waitTime = Time.time + 0.3f;
                while (!IsSkip() && Time.time < waitTime)
                    yield return Wait();

                if (!IsSkip())
                {
                    // True gives the praise lines and false gives the postpone lines. A null
                    // result from the timeout gives neither.
                    if (dlgResult == ad)
                    {
                        Dialog.BeginSpeech(liuSimmons, "What a glowing endorsement!", 3.0f);
                        while (WaitingForDialog()) yield return Wait();
                        Dialog.BeginSpeech(offWalter, "That should inspire even our most pessimistic officers.", 3.0f);
                        while (WaitingForDialog()) yield return Wait();
                    }
                    else if (dlgResult == false)
                    {
                        Dialog.BeginSpeech(sgtJackson, "The report can wait!", 3.0f);
                        while (WaitingForDialog()) yield return Wait();
                        Dialog.BeginSpeech(offWalter, "Ok, lets leave it for later...", 3.0f);
                        while (WaitingForDialog()) yield return Wait();
                    }
                }
            }
        }

        if (!IsSkip(310))
        {
            while (WaitingForTower(13)) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "These new spacecraft are incredible Colonel! The aliens don't stand a chance!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Don't get cocky Simmons. Nice to finally meet you Colonel.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "What are you doing up here O'Neill?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Me? Now that the Colonel's made it, I'm just here for the view.", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Beaten By Force, Level 14?
        if (!IsSkip(320))
        {
            while (WaitingForTower(14)) yield return Wait();

            Dialog.BeginSpeech(offWalter, "They just keep on coming Colonel...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "That they do Walter.", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "How can you be so calm O'Neill?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Scented candles?", 2.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // The Weapon! Fourth Cycle Begin
        if (!IsSkip(330))
        {
            while (WaitingForTower(15)) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "...what a weapon!", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "Surely this will break the deadlock...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "More invaders en-route!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "The more the merrier.", 2.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Invader Home World Detected
        if (!IsSkip(340))
        {
            while (WaitingForTower(16)) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Oh a new toy Colonel?", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Sorry to interrupt but we've found the invader's home galaxy!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "That's good news...so what's the catch.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "It seems they have the ability to fabricate new planets to colonise at will!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "You mean to say...", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Yes sir, an entire galaxy full of invaders and growing!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "I'm sure the Colonel will figure something out, right Colonel?", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // New Idea
        if (!IsSkip(350))
        {
            while (WaitingForTower(17)) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "So what do you think the Colonel is cooking up?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "I don't know, but it's going to have to be big.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "I think we have it, but you may not like it.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "There's not one thing about this whole thing that I do like. What is it?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "I think it's best I let the Colonel show you.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "I hate surprises Walter.", 2.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // The Weapon 2.0
        if (!IsSkip(400))
        {
            while (WaitingForTower(S4StartId)) yield return Wait();

            // Unlike most pauses, this one and the 2.5-second rank-up waits are not skipped.
            yield return new WaitForSeconds(1.5f);

            Dialog.BeginSpeech(cptONiel, "...is that what I think it is?", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "...it's madness...", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "...but will it end the war?", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "A controlled black hole, thanks to our newly promoted General!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            if (!IsSkip() && RankUI != null)
            {
                RankUI.AttemptRankUp();
                yield return new WaitForSeconds(2.5f);
            }


            Dialog.BeginSpeech(sgtJackson, "Reports are showing Alien spread slowing down!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "But they are still colonising planets faster than we can destroy them! ", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "The General is working on increasing the power of The Weapon while keeping it under our control.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "I don't know about this...", 2.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Where does all the biomass go?
        if (!IsSkip(410))
        {
            while (WaitingForTower(19)) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "The biomass we need to upgrade The Weapon is enormous!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Where does it all go?", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Well sir according to the theory of general relativity...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "It was a rhetorical question Walter.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Sorry sir.", 2.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Winning!
        if (!IsSkip(420))
        {
            while (WaitingForTower(20)) yield return Wait();

            Dialog.BeginSpeech(offWalter, "I have updated data on the alien spread!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "It looks like the tide is turning! We're catching up to them!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "At this rate we're still going to need a ridiculous amount of biomass to increase the power of The Weapon.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Lighten up Simmons, I foresee happier events on the horizon.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "...", 1.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "...", 1.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "...", 1.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        if (!IsSkip(430))
        {
            while (WaitingForRestartReady(1)) yield return Wait();

            Dialog.BeginSpeech(offWalter, "That's it! We have enough power to turn back the invasion!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "The reports say that The Weapon is a little unstable...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "About that...", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Yes?", 1.5f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "The extra power may possibly start a chain reaction.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "I'm not sure if I understand the gravity of this situation Walter.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "This is no time for jokes O'Neill!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Well it seems that if we add more power to The Weapon we may create a...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "...gravitational singularity...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Well what happens if we do that? Do we win?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "No one knows...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Only one way to find out right General?", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Black Hole!!
        if (!IsSkip(1000))
        {
            while (WaitingForReset(1)) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "What the hell just happened?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "Are we dead?", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "I feel pretty good for someone who's dead.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Amazing! My readings indicate we've gone back in time...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "...back to the beginning of the invasion!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "What!? But we were so close to victory!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "We're not quite back at square one however.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "It sure feels like we are, what are you talking about Walter?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Well we may not have our turret plans but  we still retain our past knowledge of the alien biomass.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "Yes, we should be able to harvest biomass much more efficiently this time around!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "If at first you don't succeed...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Give up and go fishing?", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            MessageBox.Show("Bonus", "All biomass production is now 10% faster!");
            while (WaitForMessageBox()) yield return Wait();
        }

        // Restart; Commentary
        if (!IsSkip(1010))
        {
            while (WaitingForTower(1)) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Anyone else getting a sense of deja vu?", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Speed runs
        if (!IsSkip(1020))
        {
            while (WaitingForTower(S2TStartId))
                yield return Wait();

            Dialog.BeginSpeech(offWalter, "We're making good time General!", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        if (!IsSkip(1030))
        {
            while (WaitingForTower(S3TStartId))
                yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Space...the Final Frontier...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Not as exciting the second time around.", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Speed runs
        if (!IsSkip(1040))
        {
            while (WaitingForTower(S4StartId))
                yield return Wait();

            if (!IsSkip())
                yield return new WaitForSeconds(1.0f);

            Dialog.BeginSpeech(liuSimmons, "Here we go again. Is there any way to stop history repeating?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "I'm not sure, but we can't stop progress on The Weapon if we want to save Earth!", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Commentary
        if (!IsSkip(1045))
        {
            while (WaitingForTower(19))
                yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Anyone want a drink?", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "You know you can't drink on duty O'Neill!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Hey, what happens in a Black Hole, stays in a Black Hole, am I right?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "...", 1.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "...", 1.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "...", 1.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Sorry Colonel I guess that joke sucked.", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Commentary 2
        if (!IsSkip(1050))
        {
            while (WaitingForTower(21)) yield return Wait();

            Dialog.BeginSpeech(offWalter, "I think I can keep the black hole stable for a little longer than the last time.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "What does that mean?", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "It means we might be able to keep it open long enough to stop the invasion!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Correct! I'm not sure if it will be enough but...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "No hurry Walter, we've got all the time in the world.", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        // Commentary 3rd cycle
        if (!IsSkip(1060))
        {
            while (WaitingForRestartReady(2)) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Sorry sir, we're at the limit.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "You can't push it just a little further?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "I'll need more data to analyse from another singularity.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Ok, lets try this again.", 1.5f);
            while (WaitingForDialog()) yield return Wait();
        }

        if (!IsSkip(2000))
        {
            while (WaitingForRestartReady(3)) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "Jackson, how are we looking?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "We're getting closer but I'm not sure if even this is turning back the tide!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "So...", 1.5f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Yes sir we need to re-create the singularity.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Let me finish.", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Sorry sir.", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "I'm done. let's go around again.", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        if (!IsSkip(3000))
        {
            while (WaitingForRestartReady(4)) yield return Wait();

            Dialog.BeginSpeech(offWalter, "This is as far as we can take it sir, we'll have to create the singularity again!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Hey Walter.", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Yes sir?", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Why is it that we keep going back to exactly the same time and place?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "I'm not sure? It may be that oscillation of gravitational waves that...", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Just push the button.", 2.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        if (!IsSkip(4000))
        {
            while (WaitingForRestartReady(5)) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Urgh, anyone else getting sick of this?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "Sir! The fate of the universe is in our hands!", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "If we don't keep fighting the enemy wins!", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Alright alright, I was just kidding.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "This is as far as we can go this cycle! We must create the singularity now!", 3.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        if (!IsSkip(5000))
        {
            while (WaitingForRestartReady(6)) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "I'm guessing we don't have enough power to stop the tide?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "I'm looking into it sir, it seems the enemy are able to keep up with our advances in power.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(sgtJackson, "What can we do?", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "We might need one more cycle, but I'm close to being able to keep the black hole stable no matter the power!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(liuSimmons, "Then let's do it!", 2.0f);
            while (WaitingForDialog()) yield return Wait();
        }

        if (!IsSkip(6000))
        {
            while (WaitingForReset(6)) yield return Wait();

            while (WaitingForTower(S4StartId)) yield return Wait();

            if (!IsSkip())
                yield return new WaitForSeconds(1.0f);

            Dialog.BeginSpeech(liuSimmons, "So Walter, how's the black hole research?", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "I'm done! The black hole is stable.", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "So what now? We win?", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "Well, the enemy seem to be able to multiply as fast as we can upgrade the weapon.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "So we just keep upgrading?", 2.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(offWalter, "We can sir! Or if we trigger another singularity we may be able to increase our efficiency for the next cycle!", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            Dialog.BeginSpeech(cptONiel, "Well don't look at me, let the boss sort this one out.", 3.0f);
            while (WaitingForDialog()) yield return Wait();

            if (DLG_CastleFusion != null)
                DLG_CastleFusion.Show();
        }

        // Marks the stability id after the last step. HasPassed(TutId_Stability) is then true, and
        // the saved tutorialId makes every earlier step skip on the next run.
        IsSkip(TutId_Stability);

        Log("Tutorial end");

        // Removes the hand and nulls the field, which stops LateUpdate from animating it.
        if (hand != null && hand.Hand != null)
            Destroy(hand.Hand.gameObject);

        hand = null;
    }

    /// <summary>
    /// Zeroes progress and calls Start, which destroys the hand, stops the running coroutine and
    /// replays the tutorial from the first step.
    /// </summary>
    public void ResetToFactory()
    {
        tutorialId = 0;

        Start();
    }

    void Log(string str)
    {
    }

    /// <summary>
    /// Pushes the first child of the given transform along its forward axis in a two-second loop.
    /// Clamp01(t*1.5) sweeps from 0 to 1 over the first 0.67 s, and |cos| of that times about 6.28
    /// falls to 0 twice. The offset therefore reaches 0.3 twice, at about t = 0.17 and 0.5, and
    /// rests at 0 for the remaining 1.33 s.
    /// </summary>
    void PressAnim(Transform hand)
    {
        var t = Time.time % 2.0f;
        var img = hand.transform.GetChild(0);
        img.localPosition = img.forward * Mathf.Lerp(0.3f, 0, Mathf.Abs(Mathf.Cos(Mathf.Clamp01(t * 1.5f) * 3.14f * 4 / 2)));
    }

    /// <summary>
    /// State for one pointing hand. Targets is the list of components to point at, and Action
    /// selects press, drag or hidden. StartTime and fromPosition let a change of action first fade
    /// the hand out from where it was before the new animation starts.
    /// </summary>
    public class HandData
    {
        public Transform Hand;
        public Component[] Targets;
        public float StartTime;
        Vector3 fromPosition;

        public Actions Action = Actions.Stop;
        public enum Actions
        {
            Press,
            Drag,
            Stop,
        };
        
        /// <summary>
        /// Rotation of the hand image about the screen's Z axis. SetAction resets it, so
        /// SetRotation is called after DoPressAnim or DoDragAnim.
        /// </summary>
        Quaternion desiredRotation = Quaternion.identity;

        /// <summary>
        /// Returns this so it can be chained after DoPressAnim, as the store and upgrades steps do.
        /// </summary>
        public HandData SetRotation(float rot)
        {
            desiredRotation = Quaternion.AngleAxis(rot, Vector3.forward);

            return this;
        }

        /// <summary>
        /// Cycles presses over all the items in order, pressing each once per cycle.
        /// </summary>
        public HandData DoPressAnim(params Component[] items)
        {
            Targets = items;

            return SetAction(Actions.Press);
        }
        
        /// <summary>
        /// Moves through the items in order, dragging from each to the next. The calls in
        /// DoTutorial pass two items, a start and an end.
        /// </summary>
        public HandData DoDragAnim(params Component[] items)
        {
            Targets = items;

            return SetAction(Actions.Drag);
        }

        public HandData Stop()
        {
            Targets = null;

            return SetAction(Actions.Stop);
        }
        
        /// <summary>
        /// Starts a transition. StartTime is delayed by up to 0.3 s in proportion to the image's
        /// current alpha, so a visible hand gets that long to fade out, while a hidden one starts
        /// at once. fromPosition is zero only when the previous action was Stop and the image is
        /// fully transparent; in that case Update skips the sliding-away motion.
        /// </summary>
        HandData SetAction(Actions action)
        {
            SetRotation(0.0f);
            var img = Hand.GetComponentInChildren<Image>();
            StartTime = Time.time + img.color.a * 0.3f;
            // Action is read before it is overwritten, so this tests the previous action.
            fromPosition = Action == Actions.Stop && img.color.a <= 0 ? Vector3.zero : Hand.position;
            Action = action;

            return this;
        }

        /// <summary>
        /// Returns a screen-space point for a target, or zero for a null target or when there is no
        /// main camera. Update takes a zero point to mean "stay where you are".
        /// </summary>
        Vector3 GetTargetPosition(Component cmp)
        {
            if(cmp == null)
                return Vector3.zero;

            // For UI elements the centre is the average of the four world corners, projected with
            // the owning canvas's camera. That canvas needs a worldCamera.
            if (cmp.transform is RectTransform)
            {
                var rect = (RectTransform)cmp.transform;
                var canvas = cmp.GetComponentInParent<Canvas>();
                rect.GetWorldCorners(_corners);

                var pos = Vector3.zero;

                for (int i = 0; i < _corners.Length; ++i)
                    pos += _corners[i];
                
                return canvas.worldCamera.WorldToScreenPoint(pos / 4);
            }

            var p = cmp.transform.position;
            
            // Towers are aimed 0.2 units above their position. Other scene objects are aimed 0.1
            // units back along their forward axis.
            if (cmp is Tower)
            {
                p += Vector3.up * 0.2f;
            }
            else
            {
                p += cmp.transform.forward * -0.1f;
            }

            var cam = Camera.main;

            if(cam == null) return Vector3.zero;

            return cam.WorldToScreenPoint(p);
        }

        /// <summary>
        /// With lerp above zero, it blends toward the next target. The caller keeps index+1 in
        /// range: the drag code clamps index to Length-2, and the press code passes zero.
        /// </summary>
        Vector3 GetPosition(int index, float lerp)
        {
            Vector3 p = GetTargetPosition(Targets[index]);

            if (lerp > 0.0f)
                p = Vector3.Lerp(p, GetTargetPosition(Targets[index + 1]), lerp);

            return p;
        }

        /// <summary>
        /// Shared scratch buffer for GetWorldCorners, reused by every HandData.
        /// </summary>
        static Vector3[] _corners = new Vector3[4];

        /// <summary>
        /// Computes the hand's screen target, the image offset and scale, and the alpha for the
        /// current action, then moves the hand. time is negative during the fade-out set up by
        /// SetAction and positive afterwards. alpha fades in over the first half second (t*2).
        /// </summary>
        public void Update()
        {
            var time = Time.time - StartTime;
            var t = Mathf.Max(time, 0);
            var a = Mathf.Clamp01(t * 2);
            var p2 = Vector2.zero;
            var pos = (Vector2)Vector3.zero;
            var scale = 0.0f;

            switch (Action)
            {
                case Actions.Press:
                {
                    // Each press lasts 2 s, or 2.5 s when there are several targets. Example: with
                    // three targets at t = 6, secondsPerPress is 2.5, pressIndex is 2 and mT is
                    // 1.0, so the third target is being pressed halfway through its cycle.
                    var secondsPerPress = 2.0f + (Targets.Length > 1 ? 0.5f : 0);
                    var pressIndex = Mathf.FloorToInt(t / secondsPerPress);
                    var mT = t - pressIndex * secondsPerPress;
                    p2 = GetPosition(pressIndex % Targets.Length, 0);

                    // The clamped argument ramps from 0 to 1 between 1/3 and 2/3 of a second
                    // either side of mid-cycle, and |cos| dips to zero twice in that window. scale
                    // is therefore 1 at two taps and 0 elsewhere, and pos.y lowers the image from
                    // 10 to 0 on each tap.
                    scale = Mathf.Lerp(1, 0, Mathf.Abs(Mathf.Cos(Mathf.Clamp01((mT - secondsPerPress/2) * 1.5f + 0.5f) * 3.14f * 4 / 2)));

                    pos.y = Mathf.Lerp(10.0f, 0, scale);

                    // With several targets, the hand fades out over 0.2 s at the end of each cycle
                    // and back in at the start of the next, so it disappears between targets
                    // instead of sliding across.
                    if (Targets.Length > 1)
                        a *= Mathf.Clamp01((secondsPerPress / 2 - Mathf.Abs(mT - secondsPerPress / 2)) / 0.2f);
                }
                    break;
                case Actions.Drag:
                {
                    // One drag cycle takes 0.8 s plus one second per leg. Example: with two
                    // targets it is 1.8 s. dT2 stays 0 until 0.5 s, rises to 1 by 1.5 s, and holds
                    // for the last 0.3 s, so the hand waits on the first tower, eases to the
                    // second, and pauses there.
                    var secondsPerDrag = Targets.Length - 1 + 0.8f;
                    var dragT = t % secondsPerDrag;
                    var dT = (dragT - 0.5f) / 1.0f;
                    var d0 = Mathf.Clamp(Mathf.FloorToInt(dT), 0, Targets.Length - 2);
                    var dT2 = Mathf.Clamp01(dT - d0);
                    p2 = GetPosition(d0, Easing.PowerInOut(0.0f, 1.0f, 3, dT2));

                    // The window value rises over 0.4 s at each end of the cycle. Remapped from
                    // -0.3 to 0.7, it makes the image about 1.18 times as large while lifted at
                    // the edges and about 0.74 times as large mid-drag. pos.y lifts the image by
                    // 10 at the edges.
                    scale = Easing.PowerOut(0.0f, 1.0f, 2, Mathf.Clamp01((secondsPerDrag / 2 - Mathf.Abs(dragT - secondsPerDrag / 2)) / 0.4f));
                    pos.y = Mathf.Lerp(10.0f, 0, scale);
                    scale = Mathf.Lerp(-0.3f, 0.7f, scale);
                    a *= Mathf.Clamp01((secondsPerDrag / 2 - Mathf.Abs(dragT - secondsPerDrag / 2)) / 0.2f);
                }
                    break;
                case Actions.Stop:
                    a = 0.0f;
                    break;
            }

            if (Targets != null && Targets.Length > 0)
            {
                // A tower target cannot be located without an active main camera, so the hand is
                // hidden in that case.
                if (Targets[0] is Tower)
                {
                    var mainCam = Camera.main;

                    if (mainCam == null || !mainCam.isActiveAndEnabled)
                        a = 0.0f;
                }
            }

            var canvas = Hand.GetComponentInParent<Canvas>();
            var cam = canvas.worldCamera;
            // The screen point is turned back into a world position through the hand's own canvas
            // camera, using the ray and the ProjectTo extension. A zero point leaves the hand
            // where it is.
            var toPos = p2 == Vector2.zero ? Hand.position : cam.ScreenPointToRay(p2).ProjectTo(Vector3.forward, 10);

            var handImg = Hand.transform.GetChild(0);

            // After the transition, the hand starts half a unit back along the line from its
            // current position and eases onto the target over 0.5 s. The offset, rotation and
            // scale computed above are applied here.
            if (time >= 0)
            {
                var dir = (Hand.position - toPos).normalized * 0.5f;
                toPos += dir * Easing.PowerOut(1, 0, 2, Mathf2.Unlerp(0, 0.5f, time));
                handImg.localRotation = desiredRotation;
                handImg.localPosition = pos.Z(handImg.localPosition.z);
                // Example: a full press (scale 1) shrinks the image to 1/1.5, about 0.67.
                handImg.localScale = Vector3.one / (1 + scale * 0.5f);
            }
            else
            {
                // During the transition, t2 runs from 0 at time -0.3 to 1 at time 0, and alpha
                // fades from 1 to 0 across it.
                var t2 = 1 + time / 0.3f;
                a = Mathf.Lerp(1, 0, t2);

                // If the hand was visible, it drifts up to half a unit from its old position
                // toward the new target while it fades.
                if (fromPosition != Vector3.zero)
                {
                    var d = Easing.PowerIn(0, 1, 2, t2);
                    var dir = (toPos - fromPosition).normalized * 0.5f;
                    toPos = fromPosition + dir * d;
                }
                var f = Easing.StatefulPowerInOut(t2, Time.deltaTime / 0.3f, 1, 2);
                handImg.localScale = Vector3.Lerp(handImg.localScale, Vector3.one, f);
                handImg.localPosition = Vector3.Lerp(handImg.localPosition, Vector3.one, f);
            }

            var img = Hand.GetComponentInChildren<Image>();

            if (img != null)
            {
                var c = img.color;
                c.a = a;
                img.color = c;
                // The image is disabled whenever alpha is zero, for example after Stop or while a
                // tower target has no camera.
                img.enabled = c.a > 0;
            }

            // Position is applied last, after the alpha, so the hand moves whether or not it is
            // visible.
            Hand.position = toPos;
        }
    }
}
