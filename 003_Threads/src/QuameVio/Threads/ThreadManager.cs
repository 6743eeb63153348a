using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using JetBrains.Annotations;
using UnityEngine;

namespace QuameVio.Threads
{
	public class ThreadManager : MonoBehaviour
	{
		#region FIELDS

		static ThreadManager _instance;
		
		Thread m_mainThread;
		Queue<Action> m_actionQueue;
		bool m_currentlyProcessing;

		#endregion
		
		#region PUBLIC API

		[PublicAPI]
		public static void RunOnUnityThread(Action actionToRun)
		{
			if (actionToRun == null)
			{
				return;
			}

			// On the main thread the action runs at once and is never queued.
			if (UnityThreadIsActive)
			{
				actionToRun();
				return;
			}

			// Before the instance exists or has run Awake, off-thread actions are dropped
			// silently.
			if (_instance == null || _instance.m_actionQueue == null)
			{
				return;
			}

			lock (_instance.m_actionQueue)
			{
				_instance.m_actionQueue.Enqueue(actionToRun);
			}
			
			// From another thread this call returns at once; the queued action runs on a later
			// Update.
			_instance.ProcessActions();
		}

		#endregion

		#region PROPERTIES

		/// <summary>
		/// Is this thread the main Unity thread?
		/// </summary>
		public static bool UnityThreadIsActive
		{
			get
			{
				// This is false until Awake has recorded the main thread.
				return _instance != null && _instance.m_mainThread != null && _instance.m_mainThread.Equals((Thread.CurrentThread));
			}
		}

		#endregion
		
		#region SETUP

		void Awake()
		{
			m_actionQueue = new Queue<Action>();
			m_mainThread = Thread.CurrentThread;
		}

		void Update()
		{
			if (m_actionQueue != null && m_actionQueue.Count > 0)
			{
				ProcessActions();
			}
		}

		// Called when app starts up.
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		static void CreateInstance()
		{
			if (_instance != null)
			{
				return;
			}
			
			GameObject g = new GameObject("ThreadManager");
			_instance = g.AddComponent<ThreadManager>();
			DontDestroyOnLoad( g );
		}

		#endregion

		#region INTERNAL METHODS

		void ProcessActions()
		{
			// The flag keeps a second coroutine from draining the queue while one is already
			// running.
			if (!UnityThreadIsActive || m_currentlyProcessing)
			{
				return;
			}

			StartCoroutine(ProcessActionsRoutine());
		}
		
		IEnumerator ProcessActionsRoutine()
		{
			if (m_currentlyProcessing)
			{
				yield break;
			}

			if (!UnityThreadIsActive || m_actionQueue == null)
			{
				yield break;
			}

			m_currentlyProcessing = true;

			Action actionToRun = null;
			// The loop ends once the queue is empty after a dequeue; actions enqueued during the
			// drain are also run in the same pass.
			int numActions = m_actionQueue.Count;
			do
			{
				lock (m_actionQueue)
				{
					if (m_actionQueue.Count > 0)
					{
						actionToRun = m_actionQueue.Dequeue();
						numActions = m_actionQueue.Count;
					}
				}

				if (actionToRun != null)
				{
					// An action that throws is logged, and the drain goes on with the next one.
					try
					{
						actionToRun();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			} while (numActions > 0);

			m_currentlyProcessing = false;
		}

		#endregion
	}
}
