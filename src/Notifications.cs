/*
 * Wraps Android local notifications in static calls that log failures instead of throwing. Clear
 * cancels only ids 0 to 4, so notifications sent with other ids survive it.
 */
using UnityEngine;

public class Notifications : MonoBehaviour
{
	public static void RequestPermission()
	{
		try
		{
		}
		catch {}
	}
	
	public static void Clear()
	{
		try
		{
			// All five cancels share one try block, so the first exception skips the remaining
			// ones.
			AndroidLocalNotification.CancelNotification(0);
			AndroidLocalNotification.CancelNotification(1);
			AndroidLocalNotification.CancelNotification(2);
			AndroidLocalNotification.CancelNotification(3);
			AndroidLocalNotification.CancelNotification(4);
		}
		catch (System.Exception e)
		{
			Debug.LogError("Unable to clear notifications because: "+e);
		}

	}
	
	public static void SendNotification(int id, System.TimeSpan delay, string title, string text)
	{
		try
		{
			AndroidLocalNotification.SendNotification(id, delay, title, text);
		}
		catch (System.Exception e)
		{
			Debug.LogError("Unable to set notification because: "+e);
		}
	}
}
