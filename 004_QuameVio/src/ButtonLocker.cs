/*
 * Keeps a set of string lock ids and makes the assigned Button interactable only while that set is
 * empty. Callers add or remove their own id, and the button becomes interactable again only after
 * every id has been removed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ButtonLocker : MonoBehaviour {

	[SerializeField]
	private Button m_button;

	public Button button
	{
		get
		{
			return m_button;
		}
		set
		{
			m_button = value;
		}
	}
	
	HashSet<string> lockers;

	void Awake()
	{
		Init();
	}

	/// <summary>
	/// Creates the set on demand, so AddLock, RemoveLock and isLocked still work if they are called
	/// before Awake.
	/// </summary>
	void Init()
	{
		if(lockers == null)
		{
			lockers = new HashSet<string>();
		}
	}

	void Start () 
	{
		UpdateButtonInteractable();
	}

	void UpdateButtonInteractable()
	{
		if(m_button == null)
		{
			LogIt.Error(this, "null m_button");
			return;
		}

		m_button.interactable = !isLocked;	
	}

	public bool isLocked
	{		
		get
		{
			Init();
			return lockers.Count > 0;			
		}		
	}

	public void AddLock(string lockId)
	{
		Init();
		if(!string.IsNullOrEmpty(lockId) && !lockers.Contains(lockId))
		{
			lockers.Add(lockId);
		}

		UpdateButtonInteractable();
	}

	public void RemoveLock(string lockId)
	{
		Init();
		if(!string.IsNullOrEmpty(lockId) && lockers.Contains(lockId))
		{
			lockers.Remove(lockId);
		}

		UpdateButtonInteractable();
	}

	public bool HasLock(string lockId)
	{
		Init();

		if(string.IsNullOrEmpty(lockId))
		{
			return false;
		}

		return lockers.Contains(lockId);
	}
}
