/*
 * Kept alive across scene loads, it logs a low-memory warning and an error with device name, model
 * and seconds since startup when ReceivedMemoryWarning is called.
 */
using UnityEngine;

public class MemoryManager : MonoBehaviour
{
	void Start()
	{
		DontDestroyOnLoad(this.gameObject);
	}

	public void ReceivedMemoryWarning(string message)
	{
		LogIt.Warn("Memory Manager RECEIVED LOW MEMORY WARNING!");
		LogIt.Error("MemoryManager", "Received low memory warning on Device Name: " + SystemInfo.deviceName + " Device model: " + SystemInfo.deviceModel + " Session time: " + Time.realtimeSinceStartup);
	}
}
