/*
 * Plays a page transition that dims the screen and pulls the camera back, swaps pages at the
 * midpoint, then fades the dim out and returns the camera. NotifyUpdate maps the new page's active
 * time onto a 0..1 progress value, and UpdateTimeN applies it. End forces progress to 1 and
 * releases the camera modification.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITEarthAlien : UITransition
{
  public UIGamePage OldPage;
  public UIGamePage NewPage;
  public Graphic DimGraphic;
  private CameraManager.Modification camModification;

  public float Duration = 0.5f;
  public float Hold = 0.2f;

  public override bool Expired { get { return !NewPage.IsActive || NewPage.TimeSinceActivation > Duration; } }

  public void Begin(UIGamePage oldPage, UIGamePage newPage)
  {
    OldPage = oldPage;
    NewPage = newPage;
    gameObject.SetActive(true);
    UpdateTimeN(0);
    // The modification is created after UpdateTimeN(0), so that first call leaves the camera
    // offset alone.
    camModification = Scene.Instance.CameraManager.BeginModification(Vector3.zero, Quaternion.identity, 0f, float.MaxValue);
  }

  public override void NotifyUpdate()
  {
    base.NotifyUpdate();

    float time = NewPage.TimeSinceActivation;
    float halfHold = Hold / 2;
    float holdStart = Duration / 2 - halfHold;
    float holdEnd = Duration / 2 + halfHold;
    // With Duration 0.5 and Hold 0.2, the hold runs from 0.15 to 0.35 s. At time 0.075, timeN is
    // 0.25; between 0.15 and 0.35 s it stays at 0.5.
    float timeN = time < holdStart ? Mathf.Lerp(0, 0.5f, Mathf.InverseLerp(0, holdStart, time))
      : time > holdEnd ? Mathf.Lerp(0.5f, 1, Mathf.InverseLerp(holdEnd, Duration, time))
      : 0.5f;
    UpdateTimeN(timeN);
  }

  public override void End()
  {
    UpdateTimeN(1);
    // UpdateTimeN(1) has already deactivated this object before the camera is released.
    Scene.Instance.CameraManager.EndModification(ref camModification, 0);
    base.End();
  }

  private void UpdateTimeN(float timeN)
  {
    float firstHalf = Mathf.InverseLerp(0.0f, 0.5f, timeN);
    float secondHalf = Mathf.InverseLerp(0.5f, 1.0f, timeN);

    gameObject.SetActive(timeN < 1);

    DimGraphic.color = DimGraphic.color.SetA(timeN < 0.5f ? Easing.PowerInOut(0, 1, 3, firstHalf) : Easing.PowerInOut(1, 0, 3, secondHalf));
    // The dim blocks input until the fade-out is 10% done.
    DimGraphic.raycastTarget = secondHalf <= 0.1f;

    // At exactly 0.5, during the hold, neither page is active.
    OldPage.gameObject.SetActive(timeN < 0.5f);
    NewPage.gameObject.SetActive(timeN > 0.5f);

    Camera cam = Camera.main;
    if (camModification != null && cam != null)
      camModification.Offset = cam.transform.forward * (timeN < 0.5f ? Easing.PowerIn(0, -5, 3, firstHalf) : Easing.PowerOut(-5, 0, 3, secondHalf));
  }
}
