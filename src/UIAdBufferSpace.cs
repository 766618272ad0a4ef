using UnityEngine;
using UnityEngine.UI;

public class UIAdBufferSpace : MonoBehaviour 
{
    #region Public Variables

    /// <summary>
    /// Hidden whenever the offset is within half a unit of zero.
    /// </summary>
    public Image BufferBacking;
    public Image AdBanner;

    #endregion
	
    #region Private Variables

    private UIDVLMode dVLMode;
    private float bannerChangeTime;

    #endregion
	
    #region Public Functions

    public void Update()
	{
        RectTransform rt = (RectTransform)transform;

        Scene scene = Scene.Instance;
        if (scene != null && scene.Advertisements != null)
		{
			AdvertManager advertManager = Scene.Instance.Advertisements;
            float bannerY = 0;
            if (AdBanner != null) 
                bannerY -= AdBanner.rectTransform.rect.height;

            // Check for DVL Mode
            Settings settings = Scene.Instance.Settings;
            bool dvl = settings.GetDvlMode();

            if (dvl && dVLMode == null)
            {
                dVLMode = UIDVLMode.RequireInstance();
                if (dVLMode != null)
                {
                    dVLMode.transform.SetParent(BufferBacking.transform, false);
                }
            }

            if (dVLMode != null && dvl != dVLMode.gameObject.activeSelf)
            {
                dVLMode.gameObject.SetActive(dvl);
            }

            // Offset the ad spacing for extra room
            if (dvl)
            {
                // Debug mode always keeps at least 100 units of room, even with no banner.
                bannerY = Mathf.Min(bannerY, -100);
            }

            // Update bottom position
			float height = advertManager.BannerHeight;
			if (height > 0)
			{
				Canvas panelCanvas = GetComponentInParent<Canvas>();
				RectTransform panelTrans = (RectTransform)panelCanvas.transform;

				// The banner height is multiplied by the display density to turn it into screen
				// pixels, then the base offset's room (bannerY is negative) is added to it.
				float heightPixels = height * DisplayMetricsAndroid.Density - bannerY;
				Vector2 newPivotPos;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(panelTrans, new Vector2(0.0f,heightPixels), panelCanvas.worldCamera, out newPivotPos);

				// Measured down from the canvas top, so a taller banner gives a more negative
				// offset.
				bannerY = -(panelTrans.rect.yMax + newPivotPos.y);
			}

            // Update to the new position
            Vector2 offsetMax = rt.offsetMax;
            // The ease timer restarts only when the target differs and the last restart is over
            // 0.2 s old, so a target that moves every frame does not keep resetting the ease.
            if (Time.time > bannerChangeTime + .2f && offsetMax.y != bannerY)
            {
                bannerChangeTime = Time.time;
            }
            offsetMax.y = Mathf.Lerp(offsetMax.y, bannerY, Easing.StatefulPowerInOut(Time.time - bannerChangeTime, Time.deltaTime, .2f, 4));
            rt.offsetMax = offsetMax;

            // Enable the background
            BufferBacking.gameObject.SetActive(Mathf.Abs(offsetMax.y) > .5f);
		}
	}

	#endregion
}
